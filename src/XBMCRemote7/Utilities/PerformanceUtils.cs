/*
 * Switches a progress bar between hidden and idle, and visible with indeterminate animation, based
 * only on its current visibility. Each call flips the state, so shows and hides must come in
 * pairs.
 */
using System.Windows;
using System.Windows.Controls;

namespace XBMCRemote7.Utilities
{
    public class PerformanceUtils
    {
        public static void ToggleProgressBar(ProgressBar progressBar)
        {
            // Any visibility other than Collapsed counts as shown, so one unmatched extra call
            // leaves the bar inverted from then on.
            if(progressBar.Visibility == Visibility.Collapsed)
            {
                progressBar.IsIndeterminate = true;
                progressBar.Visibility = Visibility.Visible;
            }
            else
            {
                progressBar.IsIndeterminate = false;
                progressBar.Visibility = Visibility.Collapsed;
            }
        }
    }
}
