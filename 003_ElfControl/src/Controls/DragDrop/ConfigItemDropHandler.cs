/*
 * Decides whether checked devices dragged from a list may be dropped onto a configuration plan,
 * and applies the plan when they are. DragOver calls CanAcceptData and, for any result other than
 * None, sets the effect and the adorner. Drop copies the plan's Config and ConfigHashCode to each
 * checked ElfInfo, saves it, updates its group and uploads both config files to devices that are
 * connected and running Lua. CanAcceptData accepts checked devices only on a plan target whose
 * Config is set and whose ScriptId matches the group ScriptId of every checked device.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using ElfControl.Data;
using ElfControl.Controls.DragDrop.Utilities;
using ElfControl.Entitys;

namespace ElfControl.Controls.DragDrop
{
    public class ConfigItemDropHandler : IDropTarget
    {
        /**
        * 检查是否应该复制数据
        * 通过检查dropInfo参数中的拖放操作相关数据，判断是否应该执行复制行为
        */
        public static bool ShouldCopyData(IDropInfo dropInfo)
        {
            if (dropInfo?.DragInfo == null)
            {
                return false;
            }

            // Copy is chosen when a copy key state is configured and held in the current key
            // states, or when the configured copy state includes the left mouse button; for
            // example, a copy state of Control with Control held gives true.
            var shouldCopyData = (dropInfo.DragInfo.DragDropCopyKeyState != DragDropKeyStates.None && dropInfo.KeyStates.HasFlag(dropInfo.DragInfo.DragDropCopyKeyState)) ||
                                 dropInfo.DragInfo.DragDropCopyKeyState.HasFlag(DragDropKeyStates.LeftMouseButton);
            // Drags whose source item is a headered control or a ListBoxItem are always treated as
            // moves, even with the copy keys held.
            shouldCopyData = shouldCopyData && dropInfo.DragInfo.SourceItem is not HeaderedContentControl && dropInfo.DragInfo.SourceItem is not HeaderedItemsControl && dropInfo.DragInfo.SourceItem is not ListBoxItem;

            return shouldCopyData;
        }

        /**
        * 方法用于处理拖拽过程中的悬响应，如果数据接受检查通过，会设置相应的拖拽效果和目标适配器，以指示当前拖拽状态和适配器的行为
        */
        public virtual void DragOver(IDropInfo dropInfo)
        {
            var effects = CanAcceptData(dropInfo);
            // Any accepted effect, including Link from CanAcceptData, is replaced here by Copy or
            // Move, so a Link result is shown as Move unless ShouldCopyData holds.
            if (effects != DragDropEffects.None)
            {
                dropInfo.Effects = ShouldCopyData(dropInfo) ? DragDropEffects.Copy : DragDropEffects.Move;
                // Dropping onto the middle of a TreeViewItem highlights that item as a container;
                // other positions show an insertion line.
                var insertToCenterOfTreeViewItem = dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter) && dropInfo.VisualTargetItem is TreeViewItem;
                dropInfo.DropTargetAdorner = insertToCenterOfTreeViewItem ? DropTargetAdorners.Highlight : DropTargetAdorners.Insert;
            }
        }

        /**
         * 用于处理数据拖拽到目标对象时的操作，如果目标对象是特定的Border控件，并且数据源中有符合条件的元素，则根据具体情况更新这些元素的状态以及进行相关的设备配置同步操作
         */
        public virtual async void Drop(IDropInfo dropInfo)
        {
            if (dropInfo?.DragInfo == null) return;
            UIElement dropTargetControl = dropInfo.VisualTarget;

            // Only a Border whose DataContext is a ConfigPlan triggers any work; every other
            // target ignores the drop.
            if (dropTargetControl is Border p && p.DataContext is ConfigPlan plan)
            {
                // The busy indicator is disposed when the using block ends, which is after every
                // awaited upload has finished.
                using (var busy = BusyFactory.Start("执行中"))
                {
                    // The foreach casts each source item to ElfInfo, so the collection must hold
                    // only ElfInfo objects; unchecked items are skipped.
                    foreach (ElfInfo elfInfo in dropInfo.DragInfo.SourceCollection)
                    {
                        if (elfInfo.IsChecked)
                        {
                            elfInfo.Config = plan.Config;
                            elfInfo.ConfigHashCode = plan.ConfigHashCode;
                            Providers.ElfInfoProvider.Instance.Update(elfInfo);

                            // Grouped devices also push the new config into their group, and that
                            // group is then saved.
                            if (elfInfo.Group != null)
                            {
                                elfInfo.Group.SetDeviceConfig(elfInfo);
                                Providers.GroupProvider.Instance.Update(elfInfo.Group);
                            }

                            // Only connected devices whose Lua status is Run receive files: the
                            // main config goes first, then the specialty config tagged with the
                            // plan's SpecialtyId.
                            if (elfInfo.IsConnect && elfInfo.LuaStatus == LuaStatus.Run)
                            {
                                await elfInfo.Control.UploadConfigFile(plan.Config);
                                await elfInfo.Control.UploadConfigFile(plan.SpecialtyConfig, plan.SpecialtyId);
                                busy.SetText("正在同步配置 设备名称：" + (elfInfo.DevAlias ?? elfInfo.DevName));
                            }
                        }
                    }
                }
            }

        }

        /**
        * 用于检查在拖拽操作中是否能够接受特定的数据，并返回相应的拖放效果（如移动、复制等）
        */
        public static DragDropEffects CanAcceptData(IDropInfo dropInfo)
        {
            if (dropInfo?.DragInfo == null)
            {
                return DragDropEffects.None;
            }
            else if (!dropInfo.IsSameDragDropContextAsSource)
            {
                return DragDropEffects.None;
            }
            else if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter) &&
                    dropInfo.VisualTargetItem is TreeViewItem &&
                    dropInfo.VisualTargetItem == dropInfo.DragInfo.VisualSourceItem)
            {
                // 返回无效操作
                return DragDropEffects.None;
            }
            else if (dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection &&
                     TypeUtilities.TryGetList(dropInfo.TargetCollection) != null)
            {
                // Reordering within the same collection is a move when that collection resolves to
                // a list.
                return DragDropEffects.Move;
            }
            else if (dropInfo.DragInfo.Data is GroupInfo)
            {
                // Dragged groups and plans themselves are never accepted by this handler.
                return DragDropEffects.None;
            }
             else if (dropInfo.DragInfo.Data is ConfigPlan)
            {
                return DragDropEffects.None;
            }else
            {
                ConfigPlan? targetPlan = null;
                // The target plan comes from the DataContext of a Border; a plan without a Config
                // rejects the drop.
                if (dropInfo.VisualTarget is Border p && p.DataContext is ConfigPlan plan)
                {
                    targetPlan = plan;
                    if (plan.Config == null)
                    {
                        return DragDropEffects.None;
                    }
                }

                if (targetPlan == null)
                {
                    return DragDropEffects.None;
                }

                // Selection is read from the IsChecked flags of the whole source collection, not
                // from the dragged item itself.
                List<ElfInfo> checkedElfInfos = dropInfo.DragInfo.SourceCollection.Cast<ElfInfo>().Where(x => x.IsChecked).ToList();
                if (checkedElfInfos != null && checkedElfInfos.Count > 0)
                {
                    //拖放数组
                    string? id = checkedElfInfos.First().Group?.ScriptId;

                    // The first checked device's group ScriptId must equal the plan's, and the
                    // loop below requires every other checked device to share it. For example,
                    // groups with ScriptId A and A and a plan with A give Link, while an ungrouped
                    // device, whose ScriptId reads as null, gives None.
                    if (id != targetPlan.ScriptId)
                    {
                        return DragDropEffects.None;
                    }

                    foreach (ElfInfo info in checkedElfInfos)
                    {
                        if (info.Group?.ScriptId != id)
                        {
                            return DragDropEffects.None;
                        }
                    }

                    return DragDropEffects.Link;
                }
                else if (dropInfo.TargetCollection == null)
                {
                    // This fallback runs only when nothing is checked and still needs a plan
                    // Border as the target.
                    return DragDropEffects.None;
                }
                else if (TestCompatibleTypes(dropInfo.TargetCollection, dropInfo.Data))
                {
                    // A tree item cannot be moved into one of its own descendants.
                    var isTreeViewItemDescendant = IsChildOf(dropInfo.VisualTargetItem, dropInfo.DragInfo.VisualSourceItem);
                    return !isTreeViewItemDescendant ? DragDropEffects.Move : DragDropEffects.None;
                }
                return DragDropEffects.None;
            }
        }

        public static IEnumerable ExtractData(object data)
        {
            // Strings are enumerable but stay a single item; any other non-enumerable object is
            // wrapped in a one-element sequence.
            if (data is IEnumerable enumerable && data is not string)
            {
                return enumerable;
            }

            return Enumerable.Repeat(data, 1);
        }

        /**
        * 用于判断目标元素是否为源元素的子项，通过获取目标元素的所有父级容器进行比较，最终确定源元素是否是目标元素的祖先（即目标元素是源元素的子项）
        */
        protected static bool IsChildOf(UIElement targetItem, UIElement sourceItem)
        {
            // Walks up through the owning ItemsControl of each container to the root and returns
            // true as soon as the source item appears.
            for (var current = ItemsControl.ItemsControlFromItemContainer(targetItem); current != null; current = ItemsControl.ItemsControlFromItemContainer(current))
            {
                if (current == sourceItem)
                {
                    return true;
                }
            }

            return false;
        }

        /**
        * 用于检查两个数据类型是否兼容 通过比较目标集合元素的公共类型和数据类型，来判断目标集合是否能够接受指定类型的数据
        */
        protected static bool TestCompatibleTypes(IEnumerable target, object data)
        {
            // Collects the T of every IEnumerable<T> that the target's runtime type implements.
            // For an ObservableCollection<ElfInfo> this is ElfInfo, and a dragged ElfInfo has the
            // common base ElfInfo, so the check passes.
            var targetEnumerableTypes = target.GetType().FindInterfaces(
                (t, o) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>), null);
            var itemsTypes = targetEnumerableTypes.Select(i => i.GetGenericArguments().Single());
            // ReSharper disable PossibleMultipleEnumeration
            var itemsTypesArray = itemsTypes as Type[] ?? itemsTypes.ToArray();
            // A target with no generic IEnumerable interface accepts data only when it is a
            // non-generic IList.
            if (itemsTypesArray.Any())
            {
                var dataType = TypeUtilities.GetCommonBaseClass(ExtractData(data));
                return itemsTypesArray.Any(t => t.IsAssignableFrom(dataType));
            }
            // ReSharper restore PossibleMultipleEnumeration

            return target is IList;
        }
    }
}
