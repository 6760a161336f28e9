/*
 * Saves the current XBMC connection details to transient storage when the phone app is deactivated
 * and rebuilds the connection from them on reactivation. RegisterLifeCycle must run first, since
 * it subscribes the static handlers to PhoneApplicationService.Current. Pages can also call
 * OnNavigatedTo directly to restore the connection.
 */
using System.Windows;
using Microsoft.Phone.Shell;
using XBMCJsonRpcAsync;
using XBMCRemote7.Utilities;

namespace XBMCRemote7.Utilities
{
    public class ApplicationLifeCycleUtils
    {
        /// <summary>
        /// Used to register this class with your app to manage page and transient state
        /// </summary>
        public static void RegisterLifeCycle()
        {
            PhoneApplicationService.Current.Deactivated += Deactivated;
            PhoneApplicationService.Current.Activated += Activated;
        }

        static void Activated(object sender, ActivatedEventArgs e)
        {
            // The connection is restored before the trial check runs.
            OnNavigatedTo();

            // review trial status
            TrialUtilities.CheckTrialMode();
        }
        static void Deactivated(object sender, DeactivatedEventArgs e)
        {
            // With no current media center nothing is saved here.
            if (CurrentXbmc.XboxMediaCenter != null)
            {
                // store for when we return
                var transientXbmcConnection = new XbmcConnection
                {
                    IpAddress = CurrentXbmc.XboxMediaCenter.IpAddress,
                    Port = CurrentXbmc.XboxMediaCenter.Port,
                    Username = CurrentXbmc.XboxMediaCenter.Username,
                    Password = CurrentXbmc.XboxMediaCenter.Password
                };
                TransientDataStorage.SaveSetting("XbmcConnection", transientXbmcConnection);
            }
        }

        public static void OnNavigatedTo()
        {
            var transientXbmcConnection = TransientDataStorage.LoadSetting<XbmcConnection>("XbmcConnection");
            // A null result leaves CurrentXbmc.XboxMediaCenter as it was.
            if (transientXbmcConnection != null)
            {
                // Each call builds a new XboxMediaCenter, replacing any current one.
                CurrentXbmc.XboxMediaCenter = new XboxMediaCenter(transientXbmcConnection.IpAddress, transientXbmcConnection.Port, transientXbmcConnection.Username, transientXbmcConnection.Password);
            }
        }
    }
}
