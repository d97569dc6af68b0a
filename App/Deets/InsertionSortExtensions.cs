using System;
using System.Collections.Generic;

namespace Deets
{
    public static class InsertionSortExtensions
    {
        /// <summary>
        /// Sorts in place, keeping items that compare equal in their original order (a stable sort).
        /// </summary>
        public static void InsertionSort<T>(this IList<T> list, Comparison<T> comparison)
        {
            for (int i = 1; i < list.Count; i++)
            {
                var item = list[i];
                int j = i - 1;
                while (j >= 0 && comparison(list[j], item) > 0)
                {
                    list[j + 1] = list[j];
                    j--;
                }
                list[j + 1] = item;
            }
        }
    }
}
