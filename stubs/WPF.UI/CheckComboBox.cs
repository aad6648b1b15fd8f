// Stand-in for ZdfFlatUI's CheckComboBox (ZdfFlatUI is not served): a drop-down list with check boxes.
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace ZdfFlatUI
{
    /// <summary>Item of a <see cref="CheckComboBox"/> that carries its own check state.</summary>
    public interface ICheckComboBoxItem
    {
        bool IsChecked { get; set; }
    }

    /// <summary>
    /// Drop-down list with a check box per item, for picking several items. The checked items are
    /// in <see cref="SelectedObjList"/> and their display texts (<c>DisplayMemberPath</c>, else
    /// ToString) in <see cref="SelectedStrList"/>, in the order they were checked; the box shows
    /// <see cref="Value"/>, the texts joined by commas. After changing the two lists in code, call
    /// <see cref="RefreshValue"/>.
    /// </summary>
    public class CheckComboBox : ComboBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(string), typeof(CheckComboBox), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty SelectedObjListProperty = DependencyProperty.Register(
            nameof(SelectedObjList), typeof(ObservableCollection<object>), typeof(CheckComboBox), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedStrListProperty = DependencyProperty.Register(
            nameof(SelectedStrList), typeof(ObservableCollection<string>), typeof(CheckComboBox), new PropertyMetadata(null));

        /// <summary>Display texts of the checked items joined by ",".</summary>
        public string Value
        {
            get => (string)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public ObservableCollection<object> SelectedObjList
        {
            get => (ObservableCollection<object>)GetValue(SelectedObjListProperty);
            set => SetValue(SelectedObjListProperty, value);
        }

        public ObservableCollection<string> SelectedStrList
        {
            get => (ObservableCollection<string>)GetValue(SelectedStrListProperty);
            set => SetValue(SelectedStrListProperty, value);
        }

        private bool _syncing;

        public CheckComboBox()
        {
            SetCurrentValue(SelectedObjListProperty, new ObservableCollection<object>());
            SetCurrentValue(SelectedStrListProperty, new ObservableCollection<string>());
            // The editable text part is used (read-only) to show Value.
            IsEditable = true;
            IsReadOnly = true;
            IsTextSearchEnabled = false;
        }

        /// <summary>Recomputes <see cref="Value"/> and the check boxes from the two lists.</summary>
        public void RefreshValue()
        {
            var strs = SelectedStrList;
            Value = strs == null ? string.Empty : string.Join(",", strs);
            Text = Value;

            _syncing = true;
            try
            {
                foreach (var item in Items)
                {
                    var isChecked = SelectedObjList?.Contains(item) == true;
                    if (item is ICheckComboBoxItem checkItem) checkItem.IsChecked = isChecked;
                    if (ItemContainerGenerator.ContainerFromItem(item) is ComboBoxItem container &&
                        container.Content is CheckBox box)
                        box.IsChecked = isChecked;
                }
            }
            finally
            {
                _syncing = false;
            }
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            if (!(element is ComboBoxItem container) || ReferenceEquals(element, item)) return;

            var box = new CheckBox
            {
                Content = GetDisplayText(item),
                IsChecked = SelectedObjList?.Contains(item) == true,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Tag = item
            };
            box.Checked += (s, e) => OnItemChecked(item, true);
            box.Unchecked += (s, e) => OnItemChecked(item, false);

            container.ContentTemplate = null;
            container.ContentTemplateSelector = null;
            container.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            container.Content = box;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Items are picked by their check boxes, not by selection; a selection (from a click
            // beside a check box or the keyboard) toggles the item instead.
            if (SelectedItem != null)
            {
                var item = SelectedItem;
                SelectedIndex = -1;
                OnItemChecked(item, SelectedObjList?.Contains(item) != true);
                RefreshValue();
            }
            else
            {
                Text = Value;
            }
        }

        private void OnItemChecked(object item, bool isChecked)
        {
            if (_syncing) return;

            var objs = SelectedObjList;
            var strs = SelectedStrList;
            if (objs == null || strs == null) return;

            var index = objs.IndexOf(item);
            if (isChecked && index < 0)
            {
                objs.Add(item);
                strs.Add(GetDisplayText(item));
            }
            else if (!isChecked && index >= 0)
            {
                objs.RemoveAt(index);
                if (index < strs.Count && strs[index] == GetDisplayText(item)) strs.RemoveAt(index);
                else strs.Remove(GetDisplayText(item));
            }

            if (item is ICheckComboBoxItem checkItem) checkItem.IsChecked = isChecked;
            RefreshValue();
        }

        private string GetDisplayText(object item)
        {
            if (item == null) return string.Empty;
            var path = DisplayMemberPath;
            if (!string.IsNullOrEmpty(path))
            {
                object value = item;
                foreach (var part in path.Split('.'))
                {
                    if (value == null) break;
                    var property = value.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
                    if (property == null) { value = item; break; }
                    value = property.GetValue(value);
                }
                return value?.ToString() ?? string.Empty;
            }

            if (item is ContentControl cc) return cc.Content?.ToString() ?? string.Empty;
            return item.ToString();
        }
    }
}
