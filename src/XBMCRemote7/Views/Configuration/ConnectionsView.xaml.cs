/*
 * Page that lists the stored XBMC connections and lets the user add, edit, delete, mark as
 * startup, switch to, or recache one. The list is reloaded from persistent storage each time the
 * page is navigated to and held in the static XbmcConnections field, which the list box shows.
 * Delete and recache change that list in memory and write it back to the connections file. Editing
 * happens on a separate page reached by a relative URI whose query carries an add flag. Every
 * action except add needs a selected XbmcConnection, and every action except add and edit also
 * asks for OK in a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using System.IO;
using Microsoft.Phone.Controls;
using System.Windows.Controls.Primitives;
using XBMCRemote7.Utilities;
using XBMCJsonRpcAsync;

namespace XBMCRemote7.Views.Configuration
{

    public partial class ConnectionsView : PhoneApplicationPage
    {

        /// <summary>
        /// Static, so the list is shared by every instance of this page and outlives any one of
        /// them; each successful reload replaces the list rather than clearing it.
        /// </summary>
        public static List<XbmcConnection> XbmcConnections = new List<XbmcConnection>( );
        

        public ConnectionsView()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo( NavigationEventArgs e )
        {
            base.OnNavigatedTo( e );
            RefreshConnectionsFromFile();
        }

        /// <summary>
        /// Replaces the list with what storage returns. A null result keeps the previous list and
        /// item source, and a missing file is swallowed, so the page keeps whatever was bound
        /// before, or nothing on first use.
        /// </summary>
        private void RefreshConnectionsFromFile()
        {
            try
            {
                var connectionList = PersistentDataStorage.GetXbmcConnections();
                if( connectionList != null )
                {
                    XbmcConnections = connectionList;
                    ListBoxConnections.ItemsSource = XbmcConnections;
                }
            }
            catch ( FileNotFoundException )
            {
            } 
        }

        private void ApplicationBarIconButtonAddClick(object sender, EventArgs e)
        {
            // Only the add flag is passed, so this works with no selection.
            NavigationService.Navigate(new Uri("/Views/Configuration/EditConnectionsView.xaml?add=true", UriKind.Relative ));
        }

        private void ApplicationBarIconButtonEditClick(object sender, EventArgs e)
        {
            if( ListBoxConnections.SelectedItem != null )
            {
                var xbmcConnection = ListBoxConnections.SelectedItem as XbmcConnection;
                if ( xbmcConnection != null )
                {
                    // The connection is passed only by its IP address in the query string, the
                    // same key the recache handler uses to match entries.
                    NavigationService.Navigate(
                        new Uri( string.Format( "/Views/Configuration/EditConnectionsView.xaml?add=false&ipAddress={0}",
                                                xbmcConnection.IpAddress ), UriKind.Relative ) );
                }
            }
        }

        private void ApplicationBarMenuItemDeleteClick(object sender, EventArgs e)
        {
            if( ListBoxConnections.SelectedItem != null )
            {
                var xbmcConnection = ListBoxConnections.SelectedItem as XbmcConnection;
                if ( xbmcConnection != null )
                {
                    if (MessageBox.Show(string.Format("Are you sure you want to delete Xbox Media Center {0}?",xbmcConnection.Name), "Delete Connection", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        XbmcConnections.Remove( xbmcConnection );
                        // The save must come before the reload: RefreshConnectionsFromFile reads
                        // the file back, and without the save the deleted entry would reappear.
                        PersistentDataStorage.SaveFile<List<XbmcConnection>>( XbmcConnections, PersistentDataStorage.ConnectionsFileName );
                        RefreshConnectionsFromFile();
                    }
                }
            }
        }

        private void ApplicationBarIconButtonStartupClick(object sender, EventArgs e)
        {
            if (ListBoxConnections.SelectedItem != null)
            {
                var xbmcConnection = ListBoxConnections.SelectedItem as XbmcConnection;
                if (xbmcConnection != null)
                {
                    if (MessageBox.Show(string.Format("Would you like to set Xbox Media Center {0} as your startup connection?", xbmcConnection.Name), "Startup Connection", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        // Only the IP address is stored, under the key StartupConnectionIpAddress;
                        // port and credentials are not saved by this handler.
                        PersistentDataStorage.SaveSetting( "StartupConnectionIpAddress", xbmcConnection.IpAddress );
                    }
                }
            }
        }

        private void ApplicationBarIconButtonMakeCurrentClick(object sender, EventArgs e)
        {
            if (ListBoxConnections.SelectedItem != null)
            {
                var xbmcConnection = ListBoxConnections.SelectedItem as XbmcConnection;
                if (xbmcConnection != null)
                {
                    if (MessageBox.Show(string.Format("Would you like to connect to Xbox Media Center {0}?", xbmcConnection.Name), "Change Connection", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        // Replacing CurrentXbmc.XboxMediaCenter changes the connection that other
                        // code reads; for example, the image converter builds its URIs from this
                        // object's IpAddress and Port.
                        CurrentXbmc.XboxMediaCenter = new XboxMediaCenter(xbmcConnection.IpAddress, xbmcConnection.Port, xbmcConnection.Username, xbmcConnection.Password);
                    }
                }
            }
        }

        private void ApplicationBarMenuItemRecacheClick(object sender, EventArgs e)
        {
            if( ListBoxConnections.SelectedItem != null )
            {
                var selectedConnection = ListBoxConnections.SelectedItem as XbmcConnection;
                if ( selectedConnection != null )
                {
                    if(MessageBox.Show(string.Format("Are you sure you want to recache Xbox Media Center {0}?", selectedConnection.Name), "Recache Connection", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        // Every stored entry whose IP address equals the selected one is reset, so
                        // several entries with the same address are all marked for a fresh cache.
                        foreach ( XbmcConnection xbmcConnection in XbmcConnections.Where( xbmcConnection => string.Equals(selectedConnection.IpAddress, xbmcConnection.IpAddress) ) )
                        {
                            xbmcConnection.FirstTimeCacheComplete = false;
                            // The whole list is written once per matching entry; with no match,
                            // nothing is written.
                            PersistentDataStorage.SaveFile<List<XbmcConnection>>( XbmcConnections, PersistentDataStorage.ConnectionsFileName );
                        }

                        // The selected connection is made current before navigating, so the cache
                        // page opens with it as the active connection.
                        CurrentXbmc.XboxMediaCenter = new XboxMediaCenter(selectedConnection.IpAddress, selectedConnection.Port, selectedConnection.Username, selectedConnection.Password);
                        NavigationService.Navigate(new Uri("/Views/Setup/CacheView.xaml", UriKind.Relative));
                    }
                }
            }
        }
    }
}
