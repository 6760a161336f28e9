/*
 * Media item types parsed from library replies, plus helpers that order and group items by label.
 * Parser returns the function Post calls with the reply's "result". That function deserialises
 * each element with Json.NET, whose name matching fills the properties. It then sets Id from the
 * type's own id field, because each kind of item carries its id under a different name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace XBMCJsonRpcAsync.Media
{
    public class MediaItem
    {
        public int Id { get; set; }
        public string Label { get; set; }
        public string Thumbnail { get; set; }
        public string Fanart { get; set; }

        public static int CompareByLabel(MediaItem a, MediaItem b)
        {
            // Ordinal and case-insensitive; a null label sorts before any non-null one.
            return string.Compare(a.Label, b.Label, StringComparison.OrdinalIgnoreCase);
        }

        // the item's group in "#abcdefghijklmnopqrstuvwxyz"
        public static string GetLabelKey(MediaItem item)
        {
            // "Zodiac" gives "z", while "12 Monkeys", "Éclair" and a null or empty label all give
            // "#", since only ASCII a-z count as letters.
            var first = string.IsNullOrEmpty(item.Label) ? '#' : char.ToLowerInvariant(item.Label[0]);
            return first >= 'a' && first <= 'z' ? first.ToString() : "#";
        }

        // parses result[key] into items whose Id is read from idField
        internal static Func<JToken, List<T>> Parser<T>(string key, string idField) where T : MediaItem
        {
            return result =>
            {
                var items = new List<T>();
                // A result without the key yields an empty list; a null result throws, and Post
                // reports that as null.
                foreach (var token in (IEnumerable<JToken>)result[key] ?? new JArray())
                {
                    var item = token.ToObject<T>();
                    // An element without the id field makes this cast throw, so Post reports null
                    // for the whole list rather than a partial one. Id is set after ToObject and
                    // replaces anything it filled in.
                    item.Id = (int)token[idField];
                    items.Add(item);
                }
                return items;
            };
        }
    }

    public class Movie : MediaItem
    {
        public Movie()
        {
        }

        public Movie(int id, string fanart, string label, string thumbnail, string title, string plot, string director, string writer, string studio, string genre, int year, string runtime, float rating, string tagline, string plotOutline)
        {
            Id = id;
            Fanart = fanart;
            Label = label;
            Thumbnail = thumbnail;
            Title = title;
            Plot = plot;
            Director = director;
            Writer = writer;
            Studio = studio;
            Genre = genre;
            Year = year;
            Runtime = runtime;
            Rating = rating;
            Tagline = tagline;
            PlotOutline = plotOutline;
        }

        public string Title { get; set; }
        public string Plot { get; set; }
        public string PlotOutline { get; set; }
        public string Director { get; set; }
        public string Writer { get; set; }
        public string Studio { get; set; }
        public string Genre { get; set; }
        public int Year { get; set; }
        public string Runtime { get; set; }
        public float Rating { get; set; }
        public string Tagline { get; set; }
    }

    public class TvShow : MediaItem
    {
        public string Plot { get; set; }
    }

    // Id is the season number
    public class Season : MediaItem
    {
    }

    public class Episode : MediaItem
    {
        public string Plot { get; set; }
        public int Season { get; set; }
        /// <summary>
        /// Maps the JSON "episode" field; the other properties match their JSON names without
        /// regard to case.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("episode")]
        public int EpisodeNumber { get; set; }
        public string Runtime { get; set; }
        public int Year { get; set; }
    }

    public class Artist : MediaItem
    {
    }

    public class Album : MediaItem
    {
    }

    public class Song : MediaItem
    {
    }
}
