using System.Collections.Concurrent;
using ElfControl.Controls;
using ElfControl.Entitys;

namespace ElfControl.Providers
{
    /// <summary>
    /// One list mirror image per device, keyed by device Id and kept for the whole run. Create on
    /// the UI thread; lookups may run from render workers.
    /// </summary>
    public static class ElfImageProvider
    {
        private static readonly ConcurrentDictionary<string, ElfImage> Images = new ConcurrentDictionary<string, ElfImage>();

        public static ElfImage GetElfImage(ElfInfo elfInfo)
        {
            return Images.GetOrAdd(elfInfo.Id, _ => new ElfImage { Arg = new ElfImageArg { ElfInfo = elfInfo } });
        }

        public static bool TryGetElfImage(ElfInfo elfInfo, out ElfImage image)
        {
            return Images.TryGetValue(elfInfo.Id, out image);
        }
    }
}
