namespace GalvaTro.Models.Util
{
    /// <summary>
    /// 自然排序：数字段按数值比较，如 "a2" 在 "a10" 之前
    /// </summary>
    public static class StringLogicalComparer
    {
        public static int Compare(string x, string y)
        {
            if (x == null || y == null) return x == null ? (y == null ? 0 : -1) : 1;

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int si = i, sj = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;
                    var a = x.Substring(si, i - si).TrimStart('0');
                    var b = y.Substring(sj, j - sj).TrimStart('0');
                    if (a.Length != b.Length) return a.Length < b.Length ? -1 : 1;
                    var c = string.CompareOrdinal(a, b);
                    if (c != 0) return c;
                    continue;
                }

                var r = string.Compare(x[i].ToString(), y[j].ToString(), System.StringComparison.CurrentCultureIgnoreCase);
                if (r != 0) return r;
                i++;
                j++;
            }

            return (x.Length - i).CompareTo(y.Length - j);
        }
    }
}
