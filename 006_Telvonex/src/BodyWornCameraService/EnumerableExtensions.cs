/*
 * Adds IsEmpty, true when Any finds not even a first element.
 */
using System.Collections.Generic;
using System.Linq;

namespace Telvonex.BodyWornCameraService
{
    internal static class EnumerableExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> source) => !source.Any();
    }
}
