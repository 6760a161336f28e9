// Stand-in for XBMC (Xbox Media Center): answers its JSON-RPC and HTTP APIs from a library file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace XbmcStandIn
{
    public class XbmcServer : IDisposable
    {
        private readonly object _lock = new object();
        private readonly string _folder;
        private readonly string _authorization;
        private readonly List<JObject> _movies;
        private readonly List<JObject> _tvShows;
        private readonly List<JObject> _artists;
        private readonly List<string> _commands = new List<string>();
        private HttpListener _listener;

        // playback: one playlist, video or audio
        private List<JObject> _playlist = new List<JObject>();
        private bool _video;
        private int _current;
        private bool _playing;
        private bool _paused;
        private double _elapsed;
        private DateTime _resumedAt;

        public XbmcServer(string libraryPath, string user = null, string password = null)
        {
            _folder = Path.GetDirectoryName(Path.GetFullPath(libraryPath));
            var library = JObject.Parse(File.ReadAllText(libraryPath));
            _movies = Children(library, "movies");
            _tvShows = Children(library, "tvshows");
            _artists = Children(library, "artists");
            if (!string.IsNullOrEmpty(user))
            {
                _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            }
            Volume = 80;
        }

        public int Port { get; private set; }
        public int Volume { get; private set; }
        public bool Muted { get; private set; }

        public string[] Commands
        {
            get { lock (_lock) return _commands.ToArray(); }
        }

        public bool Playing
        {
            get { lock (_lock) { Advance(); return _playing; } }
        }

        public bool Paused
        {
            get { lock (_lock) return _paused; }
        }

        public int CurrentIndex
        {
            get { lock (_lock) { Advance(); return _current; } }
        }

        public string[] PlaylistLabels
        {
            get { lock (_lock) return _playlist.Select(i => (string)i["label"]).ToArray(); }
        }

        // port 0 picks a free loopback port
        public void Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _listener = new HttpListener();
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            _listener.Start();
            Task.Run(Serve);
        }

        public void Stop()
        {
            _listener.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var request = context.Request;
                var path = request.Url.AbsolutePath;
                var file = path.StartsWith("/vfs/") ? Path.Combine(_folder, Path.GetFileName(Uri.UnescapeDataString(path))) : null;
                if (_authorization != null && request.Headers["Authorization"] != _authorization)
                {
                    response.StatusCode = 401;
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"XBMC\"");
                }
                else if (path == "/jsonrpc" && request.HttpMethod == "POST")
                {
                    var body = new StreamReader(request.InputStream).ReadToEnd();
                    Write(response, "application/json", Encoding.UTF8.GetBytes(JsonRpc(body).ToString(Formatting.None)));
                }
                else if (path == "/xbmcCmds/xbmcHttp")
                {
                    lock (_lock)
                    {
                        Command(request.QueryString["command"] ?? "");
                    }
                    Write(response, "text/html", Encoding.UTF8.GetBytes("<html><li>OK</html>"));
                }
                else if (File.Exists(file))
                {
                    // Only the last segment of the /vfs/ path is used, and that name is looked up
                    // in the library file's folder, so any subfolders in the request are dropped.
                    // Every file found is sent as image/png whatever its content.
                    Write(response, "image/png", File.ReadAllBytes(file));
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error " + e.Message);
                response.StatusCode = 500;
            }
            response.Close();
        }

        private static void Write(HttpListenerResponse response, string contentType, byte[] bytes)
        {
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private JObject JsonRpc(string body)
        {
            var answer = new JObject { { "jsonrpc", "2.0" } };
            try
            {
                var request = JObject.Parse(body);
                answer["id"] = request["id"];
                lock (_lock)
                {
                    Advance();
                    answer["result"] = Call((string)request["method"] ?? "", request["params"] as JObject ?? new JObject());
                }
            }
            catch (RpcException e)
            {
                answer["error"] = new JObject { { "code", e.Code }, { "message", e.Message } };
            }
            catch (JsonReaderException)
            {
                answer["error"] = new JObject { { "code", -32700 }, { "message", "Parse error." } };
            }
            catch (Exception)
            {
                answer["error"] = new JObject { { "code", -32602 }, { "message", "Invalid params." } };
            }
            return answer;
        }

        private JToken Call(string method, JObject p)
        {
            switch (method)
            {
                case "JSONRPC.Ping":
                    return "pong";
                case "VideoLibrary.GetMovies":
                    return List(p, _movies, "movies", "movieid");
                case "VideoLibrary.GetTvShows":
                    return List(p, _tvShows, "tvshows", "tvshowid");
                case "VideoLibrary.GetSeasons":
                    return List(p, Children(Find(_tvShows, "tvshowid", p), "seasons"), "seasons", "season");
                case "VideoLibrary.GetEpisodes":
                    return List(p, Children(Find(Children(Find(_tvShows, "tvshowid", p), "seasons"), "season", p), "episodes"), "episodes", "episodeid");
                case "AudioLibrary.GetArtists":
                    return List(p, _artists, "artists", "artistid");
                case "AudioLibrary.GetAlbums":
                    return List(p, p["artistid"] == null ? Albums() : Children(Find(_artists, "artistid", p), "albums"), "albums", "albumid");
                case "AudioLibrary.GetSongs":
                    return List(p, p["albumid"] == null ? Songs(Albums()) : Children(Find(Albums(), "albumid", p), "songs"), "songs", "songid");
                case "XBMC.Play":
                    return Play(p);
                case "Player.GetActivePlayers":
                    // This stub has no picture slideshow, so "picture" is fixed at false, whereas
                    // XBMC reports its picture player as active during a slideshow.
                    return new JObject { { "video", _playing && _video }, { "audio", _playing && !_video }, { "picture", false } };
            }
            var dot = method.IndexOf('.');
            var prefix = dot < 0 ? "" : method.Substring(0, dot);
            var video = prefix.StartsWith("Video");
            var active = _playing && _video == video;
            var player = prefix == "VideoPlayer" || prefix == "AudioPlayer";
            if (player && method.EndsWith(".GetTime"))
            {
                return new JObject
                {
                    { "time", active ? (int)Time() : 0 },
                    { "total", active ? Total(_playlist[_current]) : 0 },
                    { "playing", active },
                    { "paused", active && _paused }
                };
            }
            if (player && new[] { ".PlayPause", ".Stop", ".SkipNext", ".SkipPrevious" }.Any(method.EndsWith))
            {
                return Player(method.Substring(dot + 1), active);
            }
            if (method == "VideoPlaylist.GetItems" || method == "AudioPlaylist.GetItems")
            {
                var mine = _video == video;
                return new JObject
                {
                    { "items", new JArray(mine ? _playlist.Select(i => Item(i, null, new string[0])) : new JObject[0]) },
                    { "current", mine ? _current : 0 },
                    { "playing", active },
                    { "paused", active && _paused }
                };
            }
            throw new RpcException(-32601, "Method not found.");
        }

        // the asked fields, sorted and sliced; id, label, thumbnail and fanart always
        private static JObject List(JObject p, List<JObject> items, string key, string idField)
        {
            IEnumerable<JObject> sorted = items;
            var sort = p["sort"] as JObject;
            var by = sort == null ? null : (string)sort["method"];
            if (by != null)
            {
                var comparer = Comparer<JToken>.Create(Compare);
                sorted = (string)sort["order"] == "descending" ? items.OrderByDescending(i => i[by], comparer) : items.OrderBy(i => i[by], comparer);
            }
            var fields = (p["fields"] as JArray ?? new JArray()).Select(f => (string)f).ToArray();
            var total = items.Count;
            var start = Math.Min(Math.Max((int?)p["start"] ?? 0, 0), total);
            var end = (int?)p["end"] ?? total;
            end = end < start ? start : Math.Min(end, total);
            return new JObject
            {
                { key, new JArray(sorted.Skip(start).Take(end - start).Select(i => Item(i, idField, fields))) },
                { "start", start },
                { "end", end },
                { "total", total }
            };
        }

        private static JObject Item(JObject item, string idField, string[] fields)
        {
            var result = new JObject();
            foreach (var field in new[] { idField, "label", "thumbnail", "fanart" }.Concat(fields))
            {
                if (field != null && item[field] != null && !(item[field] is JArray))
                {
                    result[field] = item[field];
                }
            }
            return result;
        }

        // numbers (and numeric strings) numerically, text case-insensitively
        private static int Compare(JToken a, JToken b)
        {
            if (a == null || b == null)
            {
                return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            }
            double x, y;
            if (double.TryParse((string)a, NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse((string)b, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
            {
                return x.CompareTo(y);
            }
            return string.Compare((string)a, (string)b, StringComparison.OrdinalIgnoreCase);
        }

        private static List<JObject> Children(JObject parent, string key)
        {
            return (parent[key] as JArray ?? new JArray()).OfType<JObject>().ToList();
        }

        private static JObject Find(List<JObject> items, string idField, JObject p)
        {
            var id = p[idField];
            var item = id != null && id.Type == JTokenType.Integer ? items.FirstOrDefault(i => (int)i[idField] == (int)id) : null;
            if (item == null)
            {
                throw new RpcException(-32602, "Invalid params.");
            }
            return item;
        }

        private List<JObject> Albums()
        {
            return _artists.SelectMany(a => Children(a, "albums")).ToList();
        }

        private static List<JObject> Songs(List<JObject> albums)
        {
            return albums.SelectMany(a => Children(a, "songs")).ToList();
        }

        private JToken Play(JObject p)
        {
            var episodes = _tvShows.SelectMany(s => Children(s, "seasons")).SelectMany(s => Children(s, "episodes")).ToList();
            Start(p["movieid"] != null ? new List<JObject> { Find(_movies, "movieid", p) }
                : p["episodeid"] != null ? new List<JObject> { Find(episodes, "episodeid", p) }
                : p["songid"] != null ? new List<JObject> { Find(Songs(Albums()), "songid", p) }
                : p["albumid"] != null ? Children(Find(Albums(), "albumid", p), "songs")
                : Songs(Children(Find(_artists, "artistid", p), "albums")), p["movieid"] != null || p["episodeid"] != null);
            return "OK";
        }

        private void Start(List<JObject> playlist, bool video)
        {
            _playlist = playlist;
            _video = video;
            _current = 0;
            _playing = playlist.Count > 0;
            _paused = false;
            _elapsed = 0;
            _resumedAt = DateTime.UtcNow;
        }

        /// <summary>
        /// Unlike XBMC, this stub plays nothing: playback is only a clock. The position is _elapsed
        /// plus the wall-clock time since _resumedAt, and Advance moves to the next playlist item
        /// only when some state is read, not on a timer.
        /// </summary>
        private double Time()
        {
            return _elapsed + (_playing && !_paused ? (DateTime.UtcNow - _resumedAt).TotalSeconds : 0);
        }

        // seconds: runtime is in minutes, duration in seconds
        private static int Total(JObject item)
        {
            return item["runtime"] != null ? int.Parse((string)item["runtime"]) * 60 : (int?)item["duration"] ?? 0;
        }

        // moves on when the current item has run out
        private void Advance()
        {
            while (_playing && Time() >= Total(_playlist[_current]))
            {
                var over = Time() - Total(_playlist[_current]);
                if (_current + 1 >= _playlist.Count)
                {
                    StopPlaying();
                    return;
                }
                _current++;
                _elapsed = over;
                _resumedAt = DateTime.UtcNow;
                _paused = false;
            }
        }

        // PlayPause, Stop, SkipNext, SkipPrevious: from JSON-RPC and from the remote's actions
        private JToken Player(string command, bool active)
        {
            switch (active ? command : null)
            {
                case "PlayPause":
                    _elapsed = Time();
                    _resumedAt = DateTime.UtcNow;
                    _paused = !_paused;
                    break;
                case "Stop":
                    StopPlaying();
                    break;
                case "SkipNext":
                case "SkipPrevious":
                    if (command == "SkipNext" && _current + 1 >= _playlist.Count)
                    {
                        StopPlaying();
                    }
                    else
                    {
                        var next = Math.Max(0, _current + (command == "SkipNext" ? 1 : -1));
                        Start(_playlist, _video);
                        _current = next;
                    }
                    break;
            }
            return command == "PlayPause" ? new JObject { { "playing", active }, { "paused", active && _paused } } : (JToken)"OK";
        }

        private void StopPlaying()
        {
            _playing = false;
            _paused = false;
            _elapsed = 0;
        }

        // XBMC's HTTP API: Action(ID) and ExecBuiltIn(...)
        private void Command(string command)
        {
            var match = Regex.Match(command, @"^(Action|ExecBuiltIn)\((.*)\)$");
            if (!match.Success)
            {
                return;
            }
            var line = (match.Groups[1].Value == "Action" ? "action " : "builtin ") + match.Groups[2].Value;
            Console.WriteLine(line);
            _commands.Add(line);
            // ExecBuiltIn commands are only logged and kept in Commands, not carried out as XBMC
            // would. Action codes not named in the switch below are recorded and then have no
            // effect.
            if (match.Groups[1].Value != "Action")
            {
                return;
            }
            Advance();
            switch (match.Groups[2].Value)
            {
                case "12":
                case "79" when _paused:
                    Player("PlayPause", _playing);
                    break;
                case "13":
                    Player("Stop", _playing);
                    break;
                case "14":
                    Player("SkipNext", _playing);
                    break;
                case "15":
                    Player("SkipPrevious", _playing);
                    break;
                case "88":
                    Volume = Math.Min(100, Volume + 10);
                    break;
                case "89":
                    Volume = Math.Max(0, Volume - 10);
                    break;
                case "91":
                    Muted = !Muted;
                    break;
            }
        }

        private class RpcException : Exception
        {
            public RpcException(int code, string message) : base(message)
            {
                Code = code;
            }

            public int Code { get; }
        }
    }
}
