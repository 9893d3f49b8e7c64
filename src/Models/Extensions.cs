/*
 * Adds an array slicing helper.
 */
using System;
using System.Linq;

namespace Manager.Models
{
    public static class Extensions
    {
        /// <summary>
        /// Copies length items from offset into a new array and reverses them if asked; a range
        /// past the end throws.
        /// </summary>
        public static T[] SubArray<T>(this T[] array, int offset, int length, bool reverse = false)
        {
            T[] result = new T[length];
            Array.Copy(array, offset, result, 0, length);

            if (reverse) Array.Reverse(result);

            return result;
        }
    }
}
