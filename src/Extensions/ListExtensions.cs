/*
 * Copies any enumerable into a new ObservableCollection, adding items one at a time in enumeration
 * order, so the source itself is never modified.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RainforestExcavator.Extensions
{
    public static class ListExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> collection)
        {
            var result = new ObservableCollection<T>();
            foreach (var item in collection)
                result.Add(item);

            return result;
        }
    }
}
