/*
 * Tells the dark theme from the light one by that resource's visibility; the unboxing throws when
 * the resource is missing or not a Visibility.
 */
using System.Windows;

namespace XBMCRemote7.Utilities
{
    public enum Theme
    {
        Dark,
        Light
    }

    public class ThemeUtils
    {
        // the phone shows PhoneDarkThemeVisibility only under the dark theme
        public static Theme GetCurrentTheme()
        {
            var darkThemeVisibility = (Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"];
            return darkThemeVisibility == Visibility.Visible ? Theme.Dark : Theme.Light;
        }
    }
}
