/*
 * Settings page: it loads and saves the DisplayMediaHeadings flag, shows the count of cached
 * images and clears the cache on request. Clearing turns the progress bar on, and
 * CacheClearedCallback refreshes the count and toggles the bar back through
 * Dispatcher.BeginInvoke, so it may be called on any thread.
 */
using System.Windows;
using System.Windows.Navigation;

using XBMCRemote7.Performance.Cache;
using XBMCRemote7.Utilities;

namespace XBMCRemote7.Views.Configuration
{
    public partial class SettingsView
    {
        public SettingsView()
        {
            InitializeComponent();
            ApplicationLifeCycleUtils.RegisterLifeCycle();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            ApplicationLifeCycleUtils.OnNavigatedTo();

            CheckBoxDisplayMediaHeadings.IsChecked = PersistentDataStorage.LoadSetting<bool>("DisplayMediaHeadings");
            TextBlockCachedImages.Text = ImageCacheManager.GetCountOfCachedImage().ToString();
        }

        private void CheckBoxDisplayMediaHeadingsClick(object sender, RoutedEventArgs e)
        {
            // IsChecked == true stores false for both unchecked and null.
            PersistentDataStorage.SaveSetting("DisplayMediaHeadings", CheckBoxDisplayMediaHeadings.IsChecked == true);
        }

        private void ButtonClearCacheClick(object sender, RoutedEventArgs e)
        {
            // Toggled here and again in CacheClearedCallback, so the two calls must stay paired or
            // the bar is left showing.
            PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);
            ImageCacheManager.ClearCache(CacheClearedCallback);
        }

        private void CacheClearedCallback()
        {
            Dispatcher.BeginInvoke(() =>
            {
                TextBlockCachedImages.Text = ImageCacheManager.GetCountOfCachedImage().ToString();
                PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);
            });
        }
    }
}
