/*
 * Orders ElfInfo items by DevAlias using StringLogicalComparer, in the direction fixed when the
 * comparer is built.
 */
using ns;
using System.Collections;
using System.ComponentModel;

namespace ElfControl.Entitys
{
    public class ElfInfoDevAliasComparer : IComparer
    {
        private readonly ListSortDirection _direction;

        public ElfInfoDevAliasComparer(ListSortDirection direction)
        {
            _direction = direction;
        }

        /// <summary>
        /// Descending negates the ascending result.
        /// </summary>
        public int Compare(object x, object y)
        {
            var info1 = x as ElfInfo;
            if (info1 != null && y is ElfInfo info2)
            {
                int result = StringLogicalComparer.Compare(info1.DevAlias, info2.DevAlias);
                if (_direction == ListSortDirection.Ascending)
                {
                    return result;
                }
                else
                {
                    return result * -1;
                }
            }

            // When either argument is not an ElfInfo, the result is -1, which places x first.
            return -1;
        }
    }
}
