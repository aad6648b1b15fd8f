/*
 * Orders ElfInfo items by DevName using StringLogicalComparer, in the direction given to the
 * constructor.
 */
using ns;
using System.Collections;
using System.ComponentModel;

namespace ElfControl.Entitys
{
    public class ElfInfoDevNameComparer : IComparer
    {
        private readonly ListSortDirection _direction;

        public ElfInfoDevNameComparer(ListSortDirection direction)
        {
            _direction = direction;
        }

        /// <summary>
        /// Descending just negates the ascending result.
        /// </summary>
        public int Compare(object x, object y)
        {
            var info1 = x as ElfInfo;
            if(info1 != null && y is ElfInfo info2)
            {
                int result = StringLogicalComparer.Compare(info1.DevName, info2.DevName);
                if (_direction == ListSortDirection.Ascending)
                {
                    return result;
                }
                else
                {
                    return result * -1;
                }
            }

            // Any pair where x or y is not an ElfInfo returns -1, placing x first.
            return -1;
        }
    }
}
