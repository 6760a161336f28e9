/*
 * Result types handed to the library's callbacks. CommandSuccessful has no members; whether the
 * callback receives one or null is the whole answer. PlayedTime turns second counts into display
 * text.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace XBMCJsonRpcAsync.Data
{
    public class PingResponse
    {
        public bool Pong { get; set; }
    }

    public class CommandSuccessful
    {
        // "OK", or PlayPause's {"playing","paused"}
        internal static CommandSuccessful FromResult(JToken result)
        {
            // Any JSON object passes, and a string passes only if it equals "OK"; other values
            // give null. An array makes the string cast throw, which Post also reports as null.
            return result.Type == JTokenType.Object || (string)result == "OK" ? new CommandSuccessful() : null;
        }
    }

    public class ActivePlayers
    {
        public bool IsVideoPlayerActive { get; set; }
        public bool IsAudioPlayerActive { get; set; }
    }

    public class Playlist
    {
        public List<PlaylistItem> PlaylistItems { get; set; }
        public int CurrentIndex { get; set; }
        public bool Paused { get; set; }
    }

    public class PlaylistItem
    {
        public string Label { get; set; }
    }

    public class PlayedTime
    {
        public PlayedTime(int time, int total)
        {
            Time = time;
            Total = total;
        }

        // seconds
        public int Time { get; }
        public int Total { get; }

        // e.g. "0:42 / 1:57:00"
        public string TimeFormattedString
        {
            get { return Format(Time) + " / " + Format(Total); }
        }

        private static string Format(int seconds)
        {
            // Under an hour gives m:ss, otherwise h:mm:ss; 42 gives "0:42" and 7020 gives
            // 7020/3600 = 1, 7020/60 % 60 = 57, 7020 % 60 = 0, so "1:57:00".
            return seconds < 3600
                ? string.Format("{0}:{1:00}", seconds / 60, seconds % 60)
                : string.Format("{0}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
        }
    }
}
