/*
 * Page that shows one TV show's seasons, episodes and episode details, and starts episode
 * playback. On navigation it reads the show id, fanart and label from the query string, then asks
 * the library for the show's seasons. Choosing a season requests that season's episodes, and
 * choosing an episode binds the details item. Callbacks update the UI through
 * Dispatcher.BeginInvoke. The progress bar is toggled once when each request starts and once in
 * its callback, so the calls stay paired.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Primitives;
using XBMCJsonRpcAsync.Library;
using XBMCJsonRpcAsync.Media;
using XBMCRemote7.Performance.Cache;
using XBMCRemote7.Utilities;

namespace XBMCRemote7.Views.Television
{
    public partial class TvShowView : PhoneApplicationPage
    {
        /// <summary>
        /// Kept from the query string so later episode and play requests use the same show.
        /// </summary>
        private int _tvShowId;
        /// <summary>
        /// Set by a tap on an episode's play image so that the next episode selection change leaves
        /// the details alone; every selection change clears it again.
        /// </summary>
        private bool _blockSelectionChanged;

        /// <summary>
        /// Passed as the "fields" entry of each GetEpisodes request.
        /// </summary>
        private readonly string[] _allEpisodeFields =
            new[]
                {
                    "season",
                    "episode",
                    "runtime",
                    "year",
                    "plot"
                };

        /// <summary>
        /// Initializes a new instance of the TvShowView class.
        /// </summary>
        public TvShowView()
        {
            InitializeComponent();
            ApplicationLifeCycleUtils.RegisterLifeCycle();
        }

        protected override void OnNavigatedTo( System.Windows.Navigation.NavigationEventArgs e )
        {
            base.OnNavigatedTo( e );
            ApplicationLifeCycleUtils.OnNavigatedTo();

            // All three query keys must be present, and tvShowId must parse as an integer.
            int tvShowId = Convert.ToInt32( NavigationContext.QueryString[ "tvShowId" ] );
            string tvshowFanart = NavigationContext.QueryString[ "tvShowFanart" ];
            string tvShowLabel = NavigationContext.QueryString[ "tvShowLabel" ];
            // Paired with the toggle in GetSeasonsCallback.
            PerformanceUtils.ToggleProgressBar( ProgressBarLoadingAsync );

            // Seasons come sorted by label ascending, with only the season and rating fields.
            CurrentXbmc.XboxMediaCenter.VideoLibrary.GetSeasons( tvShowId, new SortParameters( "label", "ascending", null, null ), new Dictionary<string, object>
                {{
                     "fields", new object[]
                         {"season", "rating"}
                 }},
                GetSeasonsCallback, tvShowId );

            _tvShowId = tvShowId;
            Dispatcher.BeginInvoke( ()=>
                {
                    if ( PersistentDataStorage.LoadSetting<bool>( "DisplayMediaHeadings" ) )
                    {
                        PanoramaTvShow.Title = tvShowLabel;

                        //The Panorama title goes from near the top to the bottom of the screen.  If we show the headings
                        //we need to shrink these controls so they won't go outside the screen.  We don't want to shrink
                        //these controls normally because that would waste screen real estate
                        ListBoxSeasons.Height = 500;
                        ListBoxEpisodes.Height = 500;
                        TextBlockPlot.Height = 275;
                    }

                    // The size parameter uses "width,height" text, here 960 by 800 for the fanart
                    // background.
                    PanoramaTvShow.Background = new XbmcImageToImageBrushConverter().Convert( tvshowFanart, null, 
                        "960,800", null ) as ImageBrush;
                    
                } );
            
        }

        private void GetSeasonsCallback( List<Season> seasons, object userstate)
        {
            Dispatcher.BeginInvoke( ()=>
                {
                    ListBoxSeasons.ItemsSource = seasons;
                    PerformanceUtils.ToggleProgressBar( ProgressBarLoadingAsync );
                } );
        }

        private void ListBoxSeasonsSelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // Each season selection sends a new episode request and turns the progress bar on;
            // GetEpisodesCallback turns it off.
            if(ListBoxSeasons.SelectedItem != null)
            {
                var season = ListBoxSeasons.SelectedItem as Season;
                if ( season != null )
                {
                    PerformanceUtils.ToggleProgressBar( ProgressBarLoadingAsync );
                    // Episodes come sorted by episode id ascending.
                    CurrentXbmc.XboxMediaCenter.VideoLibrary.GetEpisodes( _tvShowId, season.Id,
                                                         new SortParameters( "episodeid", "ascending", null, null ),
                                                         new Dictionary<string, object>
                                                             {
                                                                 {
                                                                     "fields",
                                                                     _allEpisodeFields
                                                                     }
                                                             },
                                                         GetEpisodesCallback, null ) ;
                }
            }
        }

        private void GetEpisodesCallback( List<Episode> episodes, object userstate)
        {
            Dispatcher.BeginInvoke( ()=>
                {
                    ListBoxEpisodes.ItemsSource = episodes;
                    
                    PerformanceUtils.ToggleProgressBar( ProgressBarLoadingAsync );
                } );
        }

        private void ListBoxEpisodesSelectionChanged( object sender, SelectionChangedEventArgs e )
        {

            // When the play image has set the flag, this change does not update the details; the
            // flag is cleared on every call, so only one change is skipped.
            if ( !_blockSelectionChanged )
            {
                if ( ListBoxEpisodes.SelectedItem != null )
                {
                    var episode = ListBoxEpisodes.SelectedItem as Episode;
                    PanoramaItemEpisode.DataContext = episode;
                }
            }
            _blockSelectionChanged = false;
        }

        private void ImagePlayEpisodeMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _blockSelectionChanged = true;
            var image = sender as Image;
            // The image's DataContext is the episode of the row that holds it.
            var episode = image.DataContext as Episode;
            var season = ListBoxSeasons.SelectedItem as Season;
            // A selected season is needed for its id; without one, nothing is played, but the flag
            // stays set and the event is still handled.
            if ( episode != null && season != null )
            {
                PerformanceUtils.ToggleProgressBar( ProgressBarLoadingAsync );
                CurrentXbmc.XboxMediaCenter.Control.PlayEpisode( _tvShowId, season.Id, episode.Id, PlayEpisodeCallback, null );
            }
            // Marks the routed event handled so it stops bubbling up the element tree.
            e.Handled = true;
        }

        private void PlayEpisodeCallback( XBMCJsonRpcAsync.Data.CommandSuccessful xbmcresult, object userstate )
        {
           // Turns the progress bar back off whatever result the play command returns.
           Dispatcher.BeginInvoke( ()=> PerformanceUtils.ToggleProgressBar( ProgressBarLoadingAsync ) );
        }
    }
}
