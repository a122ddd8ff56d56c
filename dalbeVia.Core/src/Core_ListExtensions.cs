/*
 * Removes list items matching a predicate, optionally running an action on each first, and returns
 * the number removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace dalbeVia.Core
{
    public static class Core_ListExtensions
    {
        public static int RemoveWhere<T>(this List<T> InList, Predicate<T> InPredicate, Action<T> InAction = null)
        {
            if (InList == null)
            {
                throw new ArgumentNullException(nameof(InList));
            }

            // Lazy query enumerated before RemoveAll, so with an action the predicate runs twice
            // per item and the action must not change the list.
            IEnumerable<T> InItems = InList.Where(X => InPredicate(X));
            if (InAction != null)
            {
                foreach (T InItem in InItems)
                {
                    InAction(InItem);
                }
            }
            return InList.RemoveAll(InPredicate);
        }
    }
}
