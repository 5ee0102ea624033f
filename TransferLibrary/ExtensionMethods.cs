/*
 * Try and TryGet run a delegate only when the receiver is not null, or has a value for a nullable
 * struct; otherwise TryGet returns the fallback. In, ForEach and ForEachIndex are small helpers
 * over sequences.
 */
namespace TransferLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using TransferLibrary.Managers;

    /// <summary>
    /// Null-safe helpers used across the library and the GUI; events are raised through Try.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Runs the action only when the object (or delegate) is not null.
        /// </summary>
        public static void Try<T>(this T obj, Action<T> action) where T : class
        {
            if (obj != null) action(obj);
        }

        public static TResult TryGet<T, TResult>(this T obj, Func<T, TResult> func) where T : class
        {
            // The fallback is default(TResult), so a null receiver yields null for reference types
            // and 0 for numbers.
            return obj.TryGet(func, default(TResult));
        }

        public static TResult TryGet<T, TResult>(this T obj, Func<T, TResult> func, TResult fallback) where T : class
        {
            return obj != null ? func(obj) : fallback;
        }

        public static TResult TryGet<T, TResult>(this T? obj, Func<T, TResult> func, TResult fallback) where T : struct
        {
            return obj.HasValue ? func(obj.Value) : fallback;
        }

        /// <summary>
        /// Uses the default equality of Contains: 3.In(1, 2, 3) is true.
        /// </summary>
        public static bool In<T>(this T value, params T[] set)
        {
            return set.Contains(value);
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            // Runs at once, enumerating items a single time.
            foreach (var item in items) action(item);
        }

        public static void ForEachIndex<T>(this IEnumerable<T> items, Action<int, T> action)
        {
            int i = 0;
            // The index starts at 0 and follows the order of enumeration: for ["a", "b"] the
            // action gets (0, "a"), then (1, "b").
            foreach (var item in items) action(i++, item);
        }

        public static bool IsEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static string GetExceptionMessage(this Exception exc)
        {
            return Common.GetExceptionMessage(exc);
        }
    }
}
