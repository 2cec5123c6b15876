/*
 * Copies a sequence into a list the caller owns, so a buffer can be reused across reads instead of
 * allocating a new list each time.
 */
using System.Collections.Generic;

namespace Branevia.DataStructures {
    public static class EnumerableExtensions {
        /// <summary>
        /// Clears buffer, fills it with source and returns it.
        /// </summary>
        public static List<T> ToList<T>(this IEnumerable<T> source, List<T> buffer) {
            buffer.Clear();
            buffer.AddRange(source);
            return buffer;
        }
    }
}
