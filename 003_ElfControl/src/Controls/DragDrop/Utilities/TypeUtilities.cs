using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ElfControl.Controls.DragDrop.Utilities
{
    public static class TypeUtilities
    {
        /// <summary>Builds a List&lt;T&gt; of the items, T being their common base class.</summary>
        public static IList CreateDynamicallyTypedList(IEnumerable source)
        {
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(GetCommonBaseClass(source)));
            foreach (var item in source)
                list.Add(item);
            return list;
        }

        /// <summary>Nearest class every non-null item derives from; object when there are none.</summary>
        public static Type GetCommonBaseClass(IEnumerable items)
        {
            var types = items.Cast<object>().Where(x => x != null).Select(x => x.GetType()).Distinct().ToArray();
            if (types.Length == 0) return typeof(object);
            var type = types[0];
            while (type != typeof(object) && !types.All(type.IsAssignableFrom))
                type = type.BaseType ?? typeof(object);
            return type;
        }

        /// <summary>The collection as an IList (a collection view gives its source collection); null otherwise.</summary>
        public static IList TryGetList(IEnumerable enumerable)
        {
            if (enumerable is ICollectionView view)
                return view.SourceCollection as IList;
            return enumerable as IList;
        }
    }
}
