using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GalvaTro.Wpf.Util.Mvvm
{
    public static class ObservableCollectionExtensions
    {
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }
    }
}
