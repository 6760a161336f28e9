/*
 * Adds a new stored XBMC connection or edits an existing one. OnNavigatedTo loads the saved
 * connection list and reads the "add" query flag. In edit mode it finds the entry whose IP address
 * equals the "ipAddress" query value and fills the text boxes from it. Saving validates the boxes,
 * then either appends a new connection or changes the found one in place. It then writes the whole
 * list back, makes that connection the current server and opens the cache page. Both fields are
 * set in OnNavigatedTo and used by the save handler, so saving relies on navigation having
 * happened first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using XBMCJsonRpcAsync;
using XBMCRemote7.Utilities;

namespace XBMCRemote7.Views.Configuration
{
    public partial class EditConnectionsView
    {
        // config
        private bool _add;

        // results
        private XbmcConnection _xbmcConnectionToAddOrEdit;
        /// <summary>
        /// Loaded on every navigation. In edit mode the connection being edited is an element of
        /// this list, so changes to it are included when the list is saved.
        /// </summary>
        private List<XbmcConnection> _allConnections;

        public EditConnectionsView()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            _allConnections = PersistentDataStorage.GetXbmcConnections();

            //determine mode (add/edit)
            _add = Convert.ToBoolean(NavigationContext.QueryString["add"]);
            // Edit mode expects an "ipAddress" query value that matches a stored connection,
            // because the text boxes are filled from the match.
            if (!_add)
            {
                var existingConnectionIpAddress = NavigationContext.QueryString["ipAddress"];
                // If several stored connections share the IP address, the loop keeps the last one.
                foreach (var xbmcConnection in _allConnections.Where(xbmcConnection => String.Equals(existingConnectionIpAddress, xbmcConnection.IpAddress)))
                {
                    _xbmcConnectionToAddOrEdit = xbmcConnection;
                }
                
                TextBoxName.Text = _xbmcConnectionToAddOrEdit.Name;
                TextBoxIpAddress.Text = _xbmcConnectionToAddOrEdit.IpAddress;
                // Port is stored as an int and shown as text; saving turns it back into a number
                // with Convert.ToInt32.
                TextBoxPort.Text = _xbmcConnectionToAddOrEdit.Port.ToString();
                TextBoxUsername.Text = _xbmcConnectionToAddOrEdit.Username;
                TextBoxPassword.Text = _xbmcConnectionToAddOrEdit.Password;
            }
        }

        private void ButtonSaveClick(object sender, RoutedEventArgs e)
        {
            if (ValidateConnectionDetails())
            {
                if (_add)
                {
                    // An empty username or password is stored as "" rather than null.
                    _xbmcConnectionToAddOrEdit = new XbmcConnection
                    {
                        Name = TextBoxName.Text,
                        IpAddress = TextBoxIpAddress.Text,
                        Port = Convert.ToInt32(TextBoxPort.Text),
                        Username = string.IsNullOrEmpty(TextBoxUsername.Text) ? "" : TextBoxUsername.Text,
                        Password = string.IsNullOrEmpty(TextBoxPassword.Text) ? "" : TextBoxPassword.Text
                    };
                    // Added only to the in-memory list here; it is written to storage a few lines
                    // below.
                    _allConnections.Add(_xbmcConnectionToAddOrEdit);
                }
                else
                {
                    // These assignments change the object that sits inside _allConnections, so the
                    // save below includes them without adding it again.
                    _xbmcConnectionToAddOrEdit.Name = TextBoxName.Text;
                    _xbmcConnectionToAddOrEdit.IpAddress = TextBoxIpAddress.Text;
                    _xbmcConnectionToAddOrEdit.Port = Convert.ToInt32(TextBoxPort.Text);
                    _xbmcConnectionToAddOrEdit.Username = string.IsNullOrEmpty(TextBoxUsername.Text) ? "" : TextBoxUsername.Text;
                    _xbmcConnectionToAddOrEdit.Password = string.IsNullOrEmpty(TextBoxPassword.Text) ? "" : TextBoxPassword.Text;
                }

                // Any add or edit marks the connection as not cached. HomePage's ping callback
                // then asks the user to cache it before use.
                _xbmcConnectionToAddOrEdit.FirstTimeCacheComplete = false;
                // The full list is rewritten, not only this entry.
                PersistentDataStorage.SaveFile(_allConnections, PersistentDataStorage.ConnectionsFileName);

                // The current server is replaced before the cache page opens, so that page works
                // against the saved details.
                CurrentXbmc.XboxMediaCenter = new XboxMediaCenter(_xbmcConnectionToAddOrEdit.IpAddress, _xbmcConnectionToAddOrEdit.Port, _xbmcConnectionToAddOrEdit.Username, _xbmcConnectionToAddOrEdit.Password);
                NavigationService.Navigate(new Uri("/Views/Setup/CacheView.xaml", UriKind.Relative));
            }
        }

        /// <summary>
        /// The name, IP and port checks form an else-if chain, so only the first missing field is
        /// reported. The port parse check runs on its own, so an empty port shows two messages: the
        /// "enter a port" message, then the invalid-port message, because "" fails TryParse. A
        /// successful TryParse means the Convert.ToInt32 calls in the save handler get a parseable
        /// Int32. Any Int32 value is accepted, such as "-5".
        /// </summary>
        private bool ValidateConnectionDetails()
        {
            var result = true;

            if (string.IsNullOrEmpty(TextBoxName.Text))
            {
                MessageBox.Show("Please enter a name for this connection.");
                result = false;
            }
            else if (string.IsNullOrEmpty(TextBoxIpAddress.Text))
            {
                MessageBox.Show("Please enter an ip address for this connection.");
                result = false;
            }
            else if (string.IsNullOrEmpty(TextBoxPort.Text))
            {
                MessageBox.Show("Please enter a port for this connection.");
                result = false;
            }

            int port;
            if (!int.TryParse(TextBoxPort.Text, out port))
            {
                MessageBox.Show("The port you entered doesn't appear to be a valid port number.");
                result = false;
            }

            return result;
        }

        // called when cancel button is tapped
        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            // Nothing has been changed or stored before Save, so going back leaves the saved
            // connections as they were.
            NavigationService.GoBack();
        }

    }
}
