// Stand-in for ZdfFlatUI's ZMessageBox (ZdfFlatUI is not served): the system message box.
using System;
using System.Windows;

namespace ZdfFlatUI
{
    /// <summary>
    /// Message box with a prompt type; shown through the system message box.
    /// </summary>
    public static class ZMessageBox
    {
        public const string DefaultCaption = "提示";

        public static MessageBoxResult Show(string message, string hintMessage = DefaultCaption,
            MessageBoxButton buttons = MessageBoxButton.OK, EnumPromptType type = EnumPromptType.Info,
            Action<bool> ischeck = null)
        {
            return Show(null, message, hintMessage, buttons, type, ischeck);
        }

        public static MessageBoxResult Show(string message, string hintMessage, EnumPromptType type)
        {
            return Show(null, message, hintMessage, MessageBoxButton.OK, type);
        }

        /// <summary>
        /// Shows the box over <paramref name="owner"/> (if given). <paramref name="ischeck"/> is the
        /// "do not remind again" callback: the system box has no such check box, so after the box
        /// closes it is called with false (not ticked).
        /// </summary>
        public static MessageBoxResult Show(Window owner, string message, string hintMessage = DefaultCaption,
            MessageBoxButton buttons = MessageBoxButton.OK, EnumPromptType type = EnumPromptType.Info,
            Action<bool> ischeck = null)
        {
            var dispatcher = owner?.Dispatcher ?? Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                return dispatcher.Invoke(() => Show(owner, message, hintMessage, buttons, type, ischeck));
            }

            var image = ToImage(type);
            var caption = hintMessage ?? string.Empty;
            var text = message ?? string.Empty;
            MessageBoxResult result;
            // A window that is not (or no longer) shown has no handle to own the box.
            if (owner != null && owner.IsLoaded && owner.IsVisible)
                result = MessageBox.Show(owner, text, caption, buttons, image);
            else
                result = MessageBox.Show(text, caption, buttons, image);

            ischeck?.Invoke(false);
            return result;
        }

        private static MessageBoxImage ToImage(EnumPromptType type)
        {
            if (type.IsWarn()) return MessageBoxImage.Warning;
            if (type.IsError()) return MessageBoxImage.Error;
            if (type == EnumPromptType.Question) return MessageBoxImage.Question;
            return MessageBoxImage.Information;
        }
    }
}
