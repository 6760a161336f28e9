/*
 * Entry point to the library: it holds the connection details and creates one instance of each API
 * object, passing itself in. Each of those objects then reads IpAddress, Port, Username and
 * Password on every call. The prefix strings given to MediaPlayer and MediaPlaylist become the
 * JSON-RPC namespace of their methods. Ping checks whether the host answers.
 */
using System;
using XBMCJsonRpcAsync.Communication;
using XBMCJsonRpcAsync.Control;
using XBMCJsonRpcAsync.Data;
using XBMCJsonRpcAsync.Library;
using XBMCJsonRpcAsync.Player;
using XBMCJsonRpcAsync.Playlist;

namespace XBMCJsonRpcAsync
{
    public class XboxMediaCenter
    {
        public XboxMediaCenter(string ipAddress, int port, string username, string password)
        {
            IpAddress = ipAddress;
            Port = port;
            Username = username;
            Password = password;
            VideoLibrary = new VideoLibrary(this);
            AudioLibrary = new AudioLibrary(this);
            Control = new XbmcControl(this);
            Player = new XbmcPlayer(this);
            // "VideoPlayer" makes this player's methods post VideoPlayer.GetTime, VideoPlayer.Stop
            // and so on.
            VideoPlayer = new MediaPlayer(this, "VideoPlayer");
            AudioPlayer = new MediaPlayer(this, "AudioPlayer");
            VideoPlaylist = new MediaPlaylist(this, "VideoPlaylist");
            AudioPlaylist = new MediaPlaylist(this, "AudioPlaylist");
            VirtualRemote = new VirtualRemote(this);
        }

        public string IpAddress { get; }
        public int Port { get; }
        public string Username { get; }
        public string Password { get; }

        public VideoLibrary VideoLibrary { get; }
        public AudioLibrary AudioLibrary { get; }
        public XbmcControl Control { get; }
        public XbmcPlayer Player { get; }
        public MediaPlayer VideoPlayer { get; }
        public MediaPlayer AudioPlayer { get; }
        public MediaPlaylist VideoPlaylist { get; }
        public MediaPlaylist AudioPlaylist { get; }
        public VirtualRemote VirtualRemote { get; }

        public void Ping(Action<PingResponse, object> callback, object userState = null)
        {
            // Only a result equal to the string "pong" gives a PingResponse; any other result, a
            // connection failure or an error reply gives null.
            JsonHttpClient.Post(this, "JSONRPC.Ping", null, r => (string)r == "pong" ? new PingResponse { Pong = true } : null, callback, userState);
        }
    }
}
