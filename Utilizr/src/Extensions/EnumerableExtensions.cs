/*
 * Small sequence helpers. ForEach runs an action on each item in enumeration order, optionally
 * with a zero-based index that this method counts. ToObservableCollection copies a sequence into a
 * new ObservableCollection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Utilizr.Extensions
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T, int> action)
        {
            var index = 0;
            foreach (var item in source)
                action(item, index++);
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }
    }
}
