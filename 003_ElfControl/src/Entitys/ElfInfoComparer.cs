/*
 * Two IComparer implementations sort device lists by DevName or by DevAlias. Both compare with
 * StringLogicalComparer and flip the sign for descending order.
 */
using GalvaTro.Models.Util;
using System.Collections;
using System.ComponentModel;

namespace ElfControl.Entitys
{
    /// <summary>
    /// 设备设备名比较器
    /// </summary>
    public class ElfInfoDevNameComparer : IComparer
    {
        private readonly ListSortDirection _direction;

        public ElfInfoDevNameComparer(ListSortDirection direction)
        {
            _direction = direction;
        }

        public int Compare(object x, object y)
        {
            if (x is ElfInfo xItem && y is ElfInfo yItem)
            {
                var result = StringLogicalComparer.Compare(xItem.DevName, yItem.DevName);
                if (_direction == ListSortDirection.Ascending)
                {
                    return result;
                }

                // Negating the ascending result reverses the order without a second comparison.
                return result * -1;
            }

            // If either argument is not an ElfInfo, the result is -1 regardless of argument order
            // or direction.
            return -1;
        }
    }

    /// <summary>
    /// 设备设备备注比较器
    /// </summary>
    public class ElfInfoDevAliasComparer : IComparer
    {
        private readonly ListSortDirection _direction;

        public ElfInfoDevAliasComparer(ListSortDirection direction)
        {
            _direction = direction;
        }

        public int Compare(object x, object y)
        {
            if (x is ElfInfo xItem && y is ElfInfo yItem)
            {
                var result = StringLogicalComparer.Compare(xItem.DevAlias, yItem.DevAlias);
                if (_direction == ListSortDirection.Ascending)
                {
                    return result;
                }

                return result * -1;
            }

            // If either argument is not an ElfInfo, the result is -1 regardless of argument order
            // or direction.
            return -1;
        }
    }
}
