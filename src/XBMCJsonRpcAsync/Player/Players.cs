/*
 * Player status and transport commands over JSON-RPC. XbmcPlayer asks which players are active.
 * MediaPlayer puts its prefix, "VideoPlayer" or "AudioPlayer" as XboxMediaCenter supplies it,
 * before each method name, so one class serves both players. Every reply passes through Post, so
 * failures reach callbacks as null.
 */
using System;
using XBMCJsonRpcAsync.Communication;
using XBMCJsonRpcAsync.Data;

namespace XBMCJsonRpcAsync.Player
{
    public class XbmcPlayer
    {
        private readonly XboxMediaCenter _xbmc;

        internal XbmcPlayer(XboxMediaCenter xbmc)
        {
            _xbmc = xbmc;
        }

        public void GetActivePlayers(Action<ActivePlayers, object> callback, object userState = null)
        {
            // A reply missing "video" or "audio" makes the bool cast throw, so the callback gets
            // null.
            JsonHttpClient.Post(_xbmc, "Player.GetActivePlayers", null, r => new ActivePlayers
            {
                IsVideoPlayerActive = (bool)r["video"],
                IsAudioPlayerActive = (bool)r["audio"]
            }, callback, userState);
        }
    }

    // the video or the audio player, by method prefix
    public class MediaPlayer
    {
        private readonly XboxMediaCenter _xbmc;
        private readonly string _prefix;

        internal MediaPlayer(XboxMediaCenter xbmc, string prefix)
        {
            _xbmc = xbmc;
            _prefix = prefix;
        }

        public void GetPlayedTime(Action<PlayedTime, object> callback, object userState = null)
        {
            // For example, {"time": 42, "total": 7020} gives "0:42 / 1:57:00" from
            // TimeFormattedString.
            JsonHttpClient.Post(_xbmc, _prefix + ".GetTime", null, r => new PlayedTime((int)r["time"], (int)r["total"]), callback, userState);
        }

        public void PlayPause(Action<CommandSuccessful, object> callback, object userState = null)
        {
            Command("PlayPause", callback, userState);
        }

        public void Stop(Action<CommandSuccessful, object> callback, object userState = null)
        {
            Command("Stop", callback, userState);
        }

        public void SkipNext(Action<CommandSuccessful, object> callback, object userState = null)
        {
            Command("SkipNext", callback, userState);
        }

        public void SkipPrevious(Action<CommandSuccessful, object> callback, object userState = null)
        {
            Command("SkipPrevious", callback, userState);
        }

        private void Command(string method, Action<CommandSuccessful, object> callback, object userState)
        {
            // For example, the audio player's Stop posts "AudioPlayer.Stop"; FromResult also
            // accepts the object that PlayPause returns.
            JsonHttpClient.Post(_xbmc, _prefix + "." + method, null, CommandSuccessful.FromResult, callback, userState);
        }
    }
}
