using Microsoft.Phone.Marketplace;
using System.Windows;
using Microsoft.Phone.Tasks;

namespace XBMCRemote7.Utilities
{
    public class TrialUtilities
    {
        public static void CheckTrialMode()
        {
            LicenseInformation info = new LicenseInformation();
            bool trial = true;

#if DEBUG
            trial = true;
#endif

            if(trial)
            {
                PersistentDataStorage.SaveSetting("IsTrial", true);
                var result = MessageBox.Show("XBMC Remote7 is running in trial mode. Trial mode limits your library views to a maximum of 30 media items each however all other features are enabled. Would you like to purchase XBMC Remote7 and unlock your entire Xbox Media Center Library?", "Trial Mode", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
                    marketplaceDetailTask.Show();
                }
                
            }
            else
            {
                if(PersistentDataStorage.LoadSetting<bool>("IsTrial"))
                {
                    //Restore person to proper mode. If they rebooted phone while using trial mode
                    //They will be stuck in offline trial mode. Restore their settings and only
                    //leave one setting. Never cached and go get new data
                    var connections = PersistentDataStorage.GetXbmcConnections();
                    foreach (var xbmcConnection in connections)
                    {
                        xbmcConnection.FirstTimeCacheComplete = false;
                    }
                    PersistentDataStorage.SaveFile(connections, "connections.dat");

                    PersistentDataStorage.SaveSetting("IsTrial", false);
                    MessageBox.Show(
                        "Thank your for purchasing XBMC Remote7. You now have access to all media items in your Xbox Media Center library. The next time you access your library all new media items will be cached. Enjoy!");
                }
            }
        }
    }
}
