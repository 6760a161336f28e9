/*
 * Shows one artist's albums and, once an album is picked, that album's songs, both loaded
 * asynchronously through the shared XBMC connection. The artist id and label come from the
 * navigation query string. Each request shows the shared progress bar, and its callback hides the
 * bar again on the UI thread, so each request must be matched by exactly one callback toggle.
 * Tapping a play control starts playback and sets a flag. That flag stops the list selection
 * change that follows the tap from also loading songs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

using XBMCJsonRpcAsync.Data;
using XBMCJsonRpcAsync.Media;
using XBMCRemote7.Utilities;

namespace XBMCRemote7.Views.Music
{
    public partial class MusicView
    {
        /// <summary>
        /// Set by both play handlers and cleared at the end of every selection change, so it
        /// suppresses at most one song load.
        /// </summary>
        private bool _blockSelectionChanged;

        public MusicView()
        {
            InitializeComponent();

            //Register Lifecycle events for animations
            ApplicationLifeCycleUtils.RegisterLifeCycle();
        }

        #region Navigation

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            //Set the view to light or dark mode if it is
            ApplicationLifeCycleUtils.OnNavigatedTo();

            // Both keys must be in the query string, and artistId must parse as an integer, or
            // navigation to this page throws.
            var artistId = Convert.ToInt32(NavigationContext.QueryString["artistId"]);
            var artistLabel = NavigationContext.QueryString["artistLabel"];

            //Toggle Progress Bar
            PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);

            // Albums arrive in GetAlbumsCallback, which hides the progress bar shown just above.
            CurrentXbmc.XboxMediaCenter.AudioLibrary.GetAlbumsByArtist(artistId, new SortParameters("label", "ascending"), null, GetAlbumsCallback);

            // With headings enabled, the panorama title shows the artist name and both lists get a
            // fixed height of 500. Otherwise the layout from the markup stays.
            this.Dispatcher.BeginInvoke(() =>
            {
                if (PersistentDataStorage.LoadSetting<bool>("DisplayMediaHeadings"))
                {
                    PanoramaMusic.Title = artistLabel;
                    ListBoxSongs.Height = 500;
                    ListBoxAlbums.Height = 500;
                }
            });
        }

        #endregion

        #region Callbacks

        private void GetAlbumsCallback(List<Album> albums, object userstate)
        {
            // The list and the progress bar are touched only through the dispatcher, because the
            // callback is not assumed to run on the UI thread.
            this.Dispatcher.BeginInvoke(() =>
            {
                ListBoxAlbums.ItemsSource = albums;

                //Remove Progress Bar
                PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);
            });
        }

        private void GetSongsCallback(List<Song> songs, object userstate)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                ListBoxSongs.ItemsSource = songs;

                //Remove Progress Bar
                PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);
            });
        }

        #endregion

        private void ListBoxAlbumsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection is skipped, so clearing the selection does not start a load or show
            // the bar.
            if (!_blockSelectionChanged && ListBoxAlbums.SelectedItem != null)
            {
                var album = ListBoxAlbums.SelectedItem as Album;

                //Toggle Progress Bar
                PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);

                CurrentXbmc.XboxMediaCenter.AudioLibrary.GetSongsByAlbum(album.Id, new SortParameters("label", "ascending"), null, GetSongsCallback);
            }

            // Reset on every call, whether or not the load was skipped, so the next real selection
            // loads normally.
            _blockSelectionChanged = false;
        }

        #region Play Click Events

        private void GridPlayAlbumMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Set before the null check, so even a tap on an item without an Album context
            // suppresses the next song load.
            _blockSelectionChanged = true;

            var album = ((Grid)sender).DataContext as Album;
            if (album != null)
            {
                //Toggle Progress Bar
                PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);

                CurrentXbmc.XboxMediaCenter.Control.PlayAlbum(album.Id, PlayAlbumCallback);
            }

            // Marked handled so that parent handlers registered in the normal way do not see this
            // tap.
            e.Handled = true;
        }

        /// <summary>
        /// Only hides the progress bar. The command result is not examined, so a failed play looks
        /// the same as a successful one.
        /// </summary>
        private void PlayAlbumCallback(CommandSuccessful xbmcresult, object userstate)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                //Toggle Progress Bar
                PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);
            });
        }

        private void ImagePlaySongMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _blockSelectionChanged = true;

            // The same flag and progress bar rules as the album play handler apply here, with the
            // Song bound to the tapped image.
            var song = ((Image)sender).DataContext as Song;
            if (song != null)
            {
                //Toggle Progress Bar
                PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);

                CurrentXbmc.XboxMediaCenter.Control.PlaySong(song.Id, PlaySongCallback);
            }

            e.Handled = true;
        }

        private void PlaySongCallback(CommandSuccessful xbmcresult, object userstate)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                //Toggle Progress Bar
                PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);
            });
        }

        #endregion
    }
}
