/*
 * Holds the sort and range part of a library request and merges it with a caller's parameters and
 * id filters. Merge builds a new dictionary, leaving both the caller's dictionary and this
 * instance unchanged, and later sources overwrite earlier keys.
 */
using System.Collections.Generic;

namespace XBMCJsonRpcAsync.Media
{
    public class SortParameters
    {
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public SortParameters(string method, string order = null, int? start = null, int? end = null)
        {
            // For example, ("label", "ascending", 0, 10) stores {"sort": {"method": "label",
            // "order": "ascending"}, "start": 0, "end": 10}; a null order or range is simply left
            // out.
            var sort = new Dictionary<string, object> { { "method", method } };
            if (order != null)
            {
                sort["order"] = order;
            }
            _parameters["sort"] = sort;
            if (start.HasValue)
            {
                _parameters["start"] = start.Value;
            }
            if (end.HasValue)
            {
                _parameters["end"] = end.Value;
            }
        }

        // the callers' parameters, then sort/start/end, then name/value pairs such as "tvshowid", 5
        internal static Dictionary<string, object> Merge(SortParameters sort, Dictionary<string, object> parameters, params object[] pairs)
        {
            var merged = new Dictionary<string, object>(parameters ?? new Dictionary<string, object>());
            foreach (var entry in sort == null ? new Dictionary<string, object>() : sort._parameters)
            {
                merged[entry.Key] = entry.Value;
            }
            for (var i = 0; i < pairs.Length; i += 2)
            {
                // Pairs must alternate a string name and a value: an odd count throws
                // IndexOutOfRangeException, and a non-string name throws InvalidCastException.
                merged[(string)pairs[i]] = pairs[i + 1];
            }
            return merged;
        }
    }
}
