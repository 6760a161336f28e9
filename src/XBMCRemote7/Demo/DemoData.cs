/*
 * Supplies a fixed, in-memory sample movie list. The static constructor creates the shared Movies
 * list and fills it through PopulateMovies before any code can read the field. The list gets one
 * entry, built from literal values with its long strings split across lines by concatenation.
 */
using System.Collections.Generic;
using XBMCJsonRpcAsync.Media;

namespace XBMCJsonRpcAsync.Demo
{
    public class DemoData
    {
        /// <summary>
        /// Shared by all callers and filled once by the static constructor, so it starts with
        /// exactly one Movie.
        /// </summary>
        public static List<Movie> Movies;

        /// <summary>
        /// The runtime runs this once, before the first access to any static member, so a read of
        /// Movies never sees it unfilled.
        /// </summary>
        static DemoData()
        {
            // Must come before PopulateMovies, which calls Add on this list and would throw on a
            // null field.
            Movies = new List<Movie>();

            PopulateMovies();
        }

        private static void PopulateMovies()
        {
            // Movie's constructor takes its values by position, so this argument order must match
            // its parameter order. Adjacent literals joined with + each form one string argument.
            var movie1 = new Movie(1, "", "28 Weeks Later", "",
                                   "", "In the country nearby London, Don, his wife " +
                                       "Alice and a few survivors live hidden in a farmhouse. When infected people " +
                                       "break in the house, Dan panics and does not help his wife to escape, running " +
                                       "away and leaving Alice trapped inside the room. Twenty eight weeks after the " +
                                       "outbreak that annihilated the population of Great Britain, London is considered " +
                                       "safe and the British survivors return under the coordination of the American Army, " +
                                       "that keeps the city under permanent surveillance. The teenager Tammy and her younger " +
                                       "brother Andy travel back from Spain to live with their father Don in London. They miss " +
                                       "their mother and decide to escape to their old house to retrieve pictures and some other " +
                                       "personal belongings. However, they find Alice surprisingly alive and the Army brings her to " +
                                       "the base. After some blood test, the biologist Scarlet discovers that Alice is a carrier of the " +
                                       "lethal virus and somehow has immunity to it. Meanwhile, Don sneaks through the facility to say " +
                                       "how sorry he is to Alice, who forgives him. When he kisses her, he is immediately contaminated, " +
                                       "spreading a new epidemic.", "Juan Carlos Fresnadillo", "", "",
                                   "Horror", 2007, "95 min", 9.0f, "",
                                   "Six months after the rage virus was inflicted on the population of Great Britain, " +
                                       "the US Army helps to secure a small area of London for the survivors to repopulate " +
                                       "and start again. But not everything goes to plan.");
            Movies.Add(movie1);
        }
    }
}
