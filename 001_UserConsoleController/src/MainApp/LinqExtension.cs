/*
 * Adds an IndexOf extension that gives the zero-based position of the first element matching a
 * predicate, or -1 if none does.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VideoOS.ServerConfigurator.MainApp
{
    public static class LinqExtension
    {
        public static int IndexOf<T>(this IEnumerable<T> collection, Predicate<T> predicate)
        {
            var index = collection.TakeWhile(x => !predicate(x)).Count();
            return index >= collection.Count() ? -1 : index;
        }
    }
}
