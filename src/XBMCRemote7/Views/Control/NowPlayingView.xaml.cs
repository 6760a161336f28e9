/*
 * Shows what XBMC is currently playing and refreshes it once a second. On navigation the page asks
 * for the active players, and the callback picks a video or audio player and its playlist, stores
 * them in static fields and starts a shared timer. Each tick requests the played time and the
 * playlist items. Their callbacks move onto the UI thread to update the time text, the now-playing
 * pane, the play/pause icon and the playlist list. Leaving the page stops the timer, unhooks the
 * tick handler and clears the static state. The toolbar buttons send their command to whichever
 * player is stored.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;

using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

using XBMCJsonRpcAsync.Data;
using XBMCJsonRpcAsync.Media;
using XBMCRemote7.Utilities;

namespace XBMCRemote7.Views.Control
{
    public partial class NowPlayingView
    {
        
        private static XBMCJsonRpcAsync.Player.MediaPlayer _activePlayer;

        /// <summary>
        /// The timer is static and shared by every page instance, so its Tick handler must be
        /// removed on each navigation away; otherwise a later visit would add a second handler and
        /// each tick would issue duplicate requests.
        /// </summary>
        private static readonly DispatcherTimer GetNowPlayingTimer = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 0, 1) };

        private static XBMCJsonRpcAsync.Playlist.MediaPlaylist _activePlaylist;
        private static PlaylistItem _currentPlaylistItem;

        public NowPlayingView()
        {
            InitializeComponent();

            //Register Lifecycle events for animations
            ApplicationLifeCycleUtils.RegisterLifeCycle();
        }

        #region Navigation Overloads

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            //Set the view to light or dark mode if it is
            ApplicationLifeCycleUtils.OnNavigatedTo();

            //Get Active Players
            CurrentXbmc.XboxMediaCenter.Player.GetActivePlayers(GetActivePlayersCallback);
            
            // Subscribing here does not start the ticks; the timer only starts in
            // GetActivePlayersCallback, and only when a non-null player list comes back.
            GetNowPlayingTimer.Tick += GetNowPlayingTimerTick;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            //Stop Timer
            GetNowPlayingTimer.Stop();
            // Clearing the remembered item makes the first tick of the next visit bind the
            // now-playing pane again instead of comparing against a stale item.
            _currentPlaylistItem = null;
            GetNowPlayingTimer.Tick -= GetNowPlayingTimerTick;
            
            _activePlayer = null;
            _activePlaylist = null;
        }
        #endregion

        #region Ticker Event
        
        private void GetNowPlayingTimerTick(object sender, EventArgs e)
        {
            // The player and the playlist are always assigned together in
            // GetActivePlayersCallback, so checking the player alone also covers the playlist.
            if (_activePlayer != null)
            {
                _activePlayer.GetPlayedTime(GetPlayedTimeCallback);
                _activePlaylist.GetItems(GetCurrentItemCallback);
            }
        }

        #endregion

        #region Callbacks

        private void GetActivePlayersCallback(ActivePlayers activePlayers, object userstate)
        {   
            if(activePlayers != null)
            {
                // The two checks are independent: if both flags are true the audio branch runs
                // second and wins; if neither is true the player stays null and ticks do nothing.
                if (activePlayers.IsVideoPlayerActive)
                {
                    _activePlayer = CurrentXbmc.XboxMediaCenter.VideoPlayer;
                    _activePlaylist = CurrentXbmc.XboxMediaCenter.VideoPlaylist;
                }

                if (activePlayers.IsAudioPlayerActive)
                {
                    _activePlayer = CurrentXbmc.XboxMediaCenter.AudioPlayer;
                    _activePlaylist = CurrentXbmc.XboxMediaCenter.AudioPlaylist;
                }
                
                // The result may arrive off the UI thread, so the timer is started through the
                // page's dispatcher.
                this.Dispatcher.BeginInvoke(() => 
                                                {
                                                    //Start Ticker Every 1 second
                                                    GetNowPlayingTimer.Start();
                                                });
            }
        }

        private void GetCurrentItemCallback(Playlist playlist, object userstate)
        {
            if(playlist != null)
            {
                //Updates 2 Separate Panes
                PlaylistItem currentPlaylistItem = playlist.PlaylistItems.ElementAtOrDefault(playlist.CurrentIndex);
                
                // ElementAtOrDefault yields null when CurrentIndex is outside the list, for
                // example -1 or a value past the last item; then only the playlist list below is
                // refreshed.
                this.Dispatcher.BeginInvoke(() =>
                 {
                     if (currentPlaylistItem != null)
                     {
                         //PlaylistItem COmparison
                         //if diff then update

                         if (_currentPlaylistItem == null)
                         {
                             // The first tick after navigation has nothing to compare against, so
                             // it binds the pane directly.
                             PivotItemNowPlaying.DataContext = currentPlaylistItem;
                             _currentPlaylistItem = currentPlaylistItem;
                         }

                         // After that the pane is rebound only when the label changes, so an
                         // unchanged item is not rebound every second; two items with the same
                         // label count as the same item.
                         if (!String.Equals(_currentPlaylistItem.Label, currentPlaylistItem.Label))
                         {
                             PivotItemNowPlaying.DataContext = currentPlaylistItem;
                             _currentPlaylistItem = currentPlaylistItem;
                         }

                         //Updates the PlayPause Button
                         if (playlist.Paused)
                         {
                             ((ApplicationBarIconButton)ApplicationBar.Buttons[1]).IconUri = new Uri("/Images/AppBarIconPlay.png", UriKind.Relative);
                         }
                         else
                         {
                             ((ApplicationBarIconButton)ApplicationBar.Buttons[1]).IconUri = new Uri("/Images/AppBarIconPause.png", UriKind.Relative);
                         }
                     }

                     // The playlist list is reassigned on every tick, whether or not a current
                     // item was found.
                     ListBoxPlaylist.ItemsSource = playlist.PlaylistItems;
                 });
            }
        }

        private void GetPlayedTimeCallback(PlayedTime playedTime, object userstate)
        {
            if(playedTime != null)
            {
                this.Dispatcher.BeginInvoke(() =>
                                                {
                                                    // The played time is shown exactly as the server
                                                    // formats it.
                                                    TextBlockPlayedTime.Text = playedTime.TimeFormattedString;
                                                });
            }
        }

        #endregion

        #region Toolbar Events
        
        private void ApplicationBarIconPreviousClick(object sender, EventArgs e)
        {
            if (_activePlayer != null)
            {
                // Each toolbar command is ignored until an active player is known, and no callback
                // is passed, so the result is not handled.
                _activePlayer.SkipPrevious(null);
            }
        }

        private void ApplicationBarIconNextClick(object sender, EventArgs e)
        {
            if (_activePlayer != null)
            {
                _activePlayer.SkipNext(null);
            }
        }

        private void ApplicationBarIconStopClick(object sender, EventArgs e)
        {
            if (_activePlayer != null)
            {
                _activePlayer.Stop(null);
            }
        }

        private void ApplicationBarIconPlayPauseClick(object sender, EventArgs e)
        {
            if (_activePlayer != null)
            {
                _activePlayer.PlayPause(null);
            }
        }

        #endregion

    }
}
