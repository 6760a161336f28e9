/*
 * Artist list page. On its first navigation it asks the current server for artists sorted by label
 * in ascending order, and GotArtists wraps the result in MediaItemsByLabel as the long list's
 * source. Selecting an artist opens MusicView with the artist's id and escaped label. Tapping an
 * artist's play image starts playback and sets _blockSelectionChanged, which stops the next
 * selection change from navigating. The progress bar is toggled when each request starts and again
 * in its callback.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using XBMCJsonRpcAsync.Communication;
using XBMCJsonRpcAsync.Data;
using XBMCJsonRpcAsync.Media;
using XBMCRemote7.LongListHelpers;
using XBMCRemote7.Utilities;

namespace XBMCRemote7.Views.Music
{
    public partial class MusicBrowserByArtist
    {
        /// <summary>
        /// Cleared as soon as the artist request is sent, so coming back to the same page instance
        /// reuses the loaded list instead of fetching it again.
        /// </summary>
        private bool _firstRequest = true;
        /// <summary>
        /// Set by a tap on the play image and cleared at the end of every SelectionChanged call, so
        /// it suppresses navigation for exactly one selection change.
        /// </summary>
        private bool _blockSelectionChanged;

        public MusicBrowserByArtist()
        {
            InitializeComponent();
            ApplicationLifeCycleUtils.RegisterLifeCycle();

            // alter to the current theme to get the correct images to draw properly.
            if (ThemeUtils.GetCurrentTheme() == Theme.Dark)
            {
                ImageMusic.Source = new BitmapImage(new Uri("/XBMCRemote7;component/Images/Music_Black.png", UriKind.Relative));
            }
            else
            {
                ImageMusic.Source = new BitmapImage(new Uri("/XBMCRemote7;component/Images/Music_White.png", UriKind.Relative));
            }
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            ApplicationLifeCycleUtils.OnNavigatedTo();

            if (_firstRequest)
            {
                PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);
                // Needs CurrentXbmc.XboxMediaCenter to be set; HomePage opens this page only after
                // a successful ping.
                CurrentXbmc.XboxMediaCenter.AudioLibrary.GetArtists(
                    new SortParameters("label", "ascending", null, null), 
                    null, 
                    GotArtists,
                    null);
                // The flag is cleared when the request is sent, not when it succeeds, so a failed
                // request is not repeated on a later visit to the same page instance.
                _firstRequest = false;
            }
        }

        private void GotArtists(List<Artist> artists, object userState)
        {
            Dispatcher.BeginInvoke(() =>
            {
                // A null result leaves the list source unchanged but still toggles the progress
                // bar, matching the toggle made before the request.
                if (artists != null)
                {
                    var mediaItems = new MediaItemsByLabel<Artist>(artists);
                    LongListSelectorArtists.ItemsSource = mediaItems;
                }

                PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);
            });
        }

        private void LongListSelectorArtistsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_blockSelectionChanged == false && LongListSelectorArtists.SelectedItem != null)
            {
                var artist = LongListSelectorArtists.SelectedItem as Artist;
                if (artist != null)
                {
                    // The label is escaped so spaces or '&' do not break the query string; for
                    // example, "Rock & Roll" becomes "Rock%20%26%20Roll".
                    NavigationService.Navigate(new Uri(string.Format("/Views/Music/MusicView.xaml?artistId={0}&artistLabel={1}", artist.Id, Uri.EscapeDataString(artist.Label)),
                        UriKind.Relative));
                }
            }

            // Clearing the selection lets a tap on the same artist count as a new selection.
            // Resetting the flag here limits the play-image block to this one call.
            LongListSelectorArtists.SelectedItem = null;
            _blockSelectionChanged = false;
        }
        private void ImagePlayArtistMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _blockSelectionChanged = true;
            var artist = ((FrameworkElement) sender).DataContext as Artist;
            if (artist != null)
            {
                PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);
                CurrentXbmc.XboxMediaCenter.Control.PlayArtist(artist.Id, PlayArtistCallback, null);
            }

            // Marking the event as handled stops it from bubbling up to parent elements.
            e.Handled = true;
        }

        /// <summary>
        /// The command result is not checked; the callback only toggles the progress bar back.
        /// </summary>
        private void PlayArtistCallback(CommandSuccessful xbmcresult, object userstate)
        {
            Dispatcher.BeginInvoke(() =>
            {
                PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);
            });
        }
    }
}
