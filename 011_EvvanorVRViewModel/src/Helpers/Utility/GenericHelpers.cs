/*
 * Extension methods that return the element after or before a given item or index in a list,
 * wrapping around at either end.
 */
using System.Collections;
using System.Collections.Generic;

namespace Evvanor.VR.ViewModel.Helpers.Utility
{
    public static class GenericHelpers
    {
        public static T NextOf<T>(this IList<T> list, T item)
        {
            // With Count 3, an item at index 2 gives index 0; an item not found gives IndexOf -1,
            // so the first element is returned.
            return list[list.IndexOf(item) + 1 == list.Count ? 0 : list.IndexOf(item) + 1];
        }

        public static T NextOf<T>(this IList<T> collection, int index)
        {
            return collection[index == collection.Count - 1 ? 0 : index + 1];
        }

        public static T PreviousOf<T>(this IList<T> list, T item)
        {
            return list[list.IndexOf((item)) - 1 == -1 ? list.Count - 1 : list.IndexOf(item) - 1];
        }

        public static T PreviousOf<T>(this IList<T> collection, int index)
        {
            return collection[index == 0 ? collection.Count - 1 : index - 1];
        }
    }
}
