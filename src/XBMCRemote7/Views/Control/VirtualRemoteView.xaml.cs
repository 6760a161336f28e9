/*
 * Turns taps on the remote-control page into commands for the media center object held by
 * CurrentXbmc. Each click handler reads CurrentXbmc.XboxMediaCenter at the moment of the click and
 * passes one fixed VirtualRemote key code to SendAction. Home is the exception and goes through
 * SendExec instead. The handlers keep no state of their own, so what they reach depends only on
 * what CurrentXbmc holds when the click happens. The constructor and OnNavigatedTo both call into
 * ApplicationLifeCycleUtils, at creation and on every navigation to the page.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Primitives;
using XBMCJsonRpcAsync.Control;
using XBMCRemote7.Performance.Cache;
using XBMCRemote7.Utilities;
using XBMCJsonRpcAsync.Media;

namespace XBMCRemote7.Views.Control
{
    public partial class VirtualRemoteView : PhoneApplicationPage
    {

        /// <summary>
        /// Initializes a new instance of the VirtualRemoteView class.
        /// </summary>
        public VirtualRemoteView()
        {
            InitializeComponent();
            // Runs once per page instance, after the XAML has been loaded by InitializeComponent.
            ApplicationLifeCycleUtils.RegisterLifeCycle();
        }

        protected override void OnNavigatedTo( System.Windows.Navigation.NavigationEventArgs e )
        {
            // The base navigation handling runs before the shared lifecycle helper is notified.
            base.OnNavigatedTo( e );
            ApplicationLifeCycleUtils.OnNavigatedTo();
        }

        private void ButtonOkClick( object sender, RoutedEventArgs e )
        {
            // OK sends the Enter key code; there is no separate OK code here.
            CurrentXbmc.XboxMediaCenter.VirtualRemote.SendAction( VirtualRemote.KeyCode.Enter );
        }

        private void ButtonUpClick( object sender, RoutedEventArgs e )
        {
            CurrentXbmc.XboxMediaCenter.VirtualRemote.SendAction( VirtualRemote.KeyCode.Up );
        }

        private void ButtonLeftClick( object sender, RoutedEventArgs e )
        {
            CurrentXbmc.XboxMediaCenter.VirtualRemote.SendAction( VirtualRemote.KeyCode.Left );
        }

        private void ButtonRightClick( object sender, RoutedEventArgs e )
        {
            CurrentXbmc.XboxMediaCenter.VirtualRemote.SendAction( VirtualRemote.KeyCode.Right );
        }

        private void ButtonDownClick( object sender, RoutedEventArgs e )
        {
            CurrentXbmc.XboxMediaCenter.VirtualRemote.SendAction( VirtualRemote.KeyCode.Down );
        }

        private void ButtonBackClick( object sender, RoutedEventArgs e )
        {
            // Back sends Backspace rather than a navigation command.
            CurrentXbmc.XboxMediaCenter.VirtualRemote.SendAction( VirtualRemote.KeyCode.Backspace );
        }

        private void ButtonMuteClick( object sender, RoutedEventArgs e )
        {
            CurrentXbmc.XboxMediaCenter.VirtualRemote.SendAction( VirtualRemote.KeyCode.Mute );
        }

        private void ButtonInfoClick( object sender, RoutedEventArgs e )
        {
            CurrentXbmc.XboxMediaCenter.VirtualRemote.SendAction(VirtualRemote.KeyCode.Info);
        }

        private void ButtonToggleClick( object sender, RoutedEventArgs e )
        {
            // Sends the single toggle code, separate from the Play and Pause handlers further
            // down.
            CurrentXbmc.XboxMediaCenter.VirtualRemote.SendAction(VirtualRemote.KeyCode.Player_toggle);
        }

        private void ButtonVolUpClick( object sender, RoutedEventArgs e )
        {
            CurrentXbmc.XboxMediaCenter.VirtualRemote.SendAction(VirtualRemote.KeyCode.Vol_Up);
        }

        private void ButtonVolDownClick( object sender, RoutedEventArgs e )
        {
            CurrentXbmc.XboxMediaCenter.VirtualRemote.SendAction( VirtualRemote.KeyCode.Vol_Dn );
        }

        private void ButtonMenuClick( object sender, RoutedEventArgs e )
        {
            // The Menu button maps to the Contextmenu key code.
            CurrentXbmc.XboxMediaCenter.VirtualRemote.SendAction(VirtualRemote.KeyCode.Contextmenu);
        }

        private void ButtonHomeClick( object sender, RoutedEventArgs e )
        {
            // This is the only handler that uses SendExec with VirtualRemote.Home instead of
            // SendAction with a KeyCode value.
            CurrentXbmc.XboxMediaCenter.VirtualRemote.SendExec( VirtualRemote.Home);
        }

        private void ButtonPrevClick( object sender, RoutedEventArgs e )
        {
            // Previous and Next (below) map to Skip_Minus and Skip_Plus.
            CurrentXbmc.XboxMediaCenter.VirtualRemote.SendAction(VirtualRemote.KeyCode.Skip_Minus);
        }

        private void ButtonRewindClick( object sender, RoutedEventArgs e )
        {
            CurrentXbmc.XboxMediaCenter.VirtualRemote.SendAction(VirtualRemote.KeyCode.Rewind);
        }

        private void ButtonPlayClick( object sender, RoutedEventArgs e )
        {
            CurrentXbmc.XboxMediaCenter.VirtualRemote.SendAction(VirtualRemote.KeyCode.Play);
        }

        private void ButtonPauseClick( object sender, RoutedEventArgs e )
        {
            CurrentXbmc.XboxMediaCenter.VirtualRemote.SendAction(VirtualRemote.KeyCode.Pause);
        }

        private void ButtonNextClick( object sender, RoutedEventArgs e )
        {
            CurrentXbmc.XboxMediaCenter.VirtualRemote.SendAction(VirtualRemote.KeyCode.Skip_Plus);
        }

        private void ButtonStopClick( object sender, RoutedEventArgs e )
        {
            CurrentXbmc.XboxMediaCenter.VirtualRemote.SendAction(VirtualRemote.KeyCode.Stop);
        }

        private void ButtonFastForwardClick( object sender, RoutedEventArgs e )
        {
            // Fast forward and Rewind send their own key codes rather than repeated skips.
            CurrentXbmc.XboxMediaCenter.VirtualRemote.SendAction(VirtualRemote.KeyCode.FastForward);
        }

    }
}
