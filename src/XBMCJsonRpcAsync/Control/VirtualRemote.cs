/*
 * Drives XBMC through its HTTP command interface, building a GET URL with a command query and
 * sending it through JsonHttpClient.Get with no callback and no response read, so results and
 * failures are both discarded. SendAction wraps a KeyCode's number and SendExec wraps an escaped
 * built-in.
 */
using System;
using XBMCJsonRpcAsync.Communication;

namespace XBMCJsonRpcAsync.Control
{
    // buttons sent over XBMC's HTTP API
    public class VirtualRemote
    {
        public const string Home = "ActivateWindow(Home)";

        // XBMC's action ids
        public enum KeyCode
        {
            Left = 1,
            Right = 2,
            Up = 3,
            Down = 4,
            Enter = 7,
            Backspace = 9,
            Info = 11,
            Pause = 12,
            Stop = 13,
            Skip_Plus = 14,
            Skip_Minus = 15,
            Player_toggle = 18,
            FastForward = 77,
            Rewind = 78,
            Play = 79,
            Vol_Up = 88,
            Vol_Dn = 89,
            Mute = 91,
            Contextmenu = 117
        }

        private readonly XboxMediaCenter _xbmc;

        internal VirtualRemote(XboxMediaCenter xbmc)
        {
            _xbmc = xbmc;
        }

        public void SendAction(KeyCode keyCode)
        {
            // For example, KeyCode.Enter sends "Action(7)".
            Send("Action(" + (int)keyCode + ")");
        }

        public void SendExec(string command)
        {
            // Only the command text is escaped; the ExecBuiltIn( ) wrapper is added unescaped.
            Send("ExecBuiltIn(" + Uri.EscapeDataString(command) + ")");
        }

        private void Send(string command)
        {
            var uri = new Uri(string.Format("http://{0}:{1}/xbmcCmds/xbmcHttp?command={2}", _xbmc.IpAddress, _xbmc.Port, command));
            JsonHttpClient.Get(uri, null, _xbmc.Username, _xbmc.Password, null, false, false);
        }
    }
}
