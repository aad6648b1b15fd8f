using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace GalvaTro.Wpf.Util.Extensions
{
    public static class CommonExtensions
    {
        /// <summary>
        /// Refreshes a collection view on the UI thread; a pending add or edit is committed first,
        /// since Refresh is not allowed during one.
        /// </summary>
        public static void RefreshEx(this ICollectionView view)
        {
            if (view == null) return;
            DispatcherHelper.Invoke(() =>
            {
                if (view is IEditableCollectionView editable)
                {
                    if (editable.IsAddingNew) editable.CommitNew();
                    if (editable.IsEditingItem) editable.CommitEdit();
                }
                view.Refresh();
            });
        }

        /// <summary>
        /// The [Description] text of an enum value, else its name.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            if (value == null) return null;
            var name = value.ToString();
            var field = value.GetType().GetField(name);
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
        }

        /// <summary>
        /// The image in a base64 text (a "data:image/...;base64," prefix is allowed); null when the
        /// text is no base64 image.
        /// </summary>
        public static Bitmap Base64ToImage(this string base64)
        {
            if (string.IsNullOrWhiteSpace(base64)) return null;
            try
            {
                var comma = base64.IndexOf(',');
                if (base64.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && comma >= 0) base64 = base64.Substring(comma + 1);
                var bytes = Convert.FromBase64String(base64.Trim());
                using (var stream = new MemoryStream(bytes))
                using (var image = Image.FromStream(stream))
                {
                    return new Bitmap(image);
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException)
            {
                return null;
            }
        }
    }
}
