/*
 * Moves dragged devices into a group shown as a Border and saves them. DragOver asks
 * CanAcceptData, which accepts a single dragged ElfInfo or any drag whose source collection has
 * checked items, and then sets a Copy or Move effect. Drop works on the checked devices, or on the
 * dragged ElfInfo when none are checked. A System group detaches the device and clears its config;
 * any other group keeps the config only when the script ids match, then becomes the device's
 * group. Each changed device is saved, and a RefreshGroupEvent is published.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using GalvaTro.Wpf.Util.Extensions;
using ElfControl.Data;
using ElfControl.Controls.DragDrop.Utilities;
using ElfControl.Entitys;

namespace ElfControl.Controls.DragDrop
{
    public class GroupDropHandler : IDropTarget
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

            // Same rule as the config handler: the configured copy key must be held, or the copy
            // state must include the left mouse button.
            var shouldCopyData = (dropInfo.DragInfo.DragDropCopyKeyState != DragDropKeyStates.None && dropInfo.KeyStates.HasFlag(dropInfo.DragInfo.DragDropCopyKeyState)) ||
                                 dropInfo.DragInfo.DragDropCopyKeyState.HasFlag(DragDropKeyStates.LeftMouseButton);
            // Headered controls and ListBoxItem sources always give a move.
            shouldCopyData = shouldCopyData && dropInfo.DragInfo.SourceItem is not HeaderedContentControl && dropInfo.DragInfo.SourceItem is not HeaderedItemsControl && dropInfo.DragInfo.SourceItem is not ListBoxItem;

            return shouldCopyData;
        }

        /**
        * 方法用于处理拖拽过程中的悬响应，如果数据接受检查通过，会设置相应的拖拽效果和目标适配器，以指示当前拖拽状态和适配器的行为
        */
        public virtual void DragOver(IDropInfo dropInfo)
        {
            // When the drop is refused, Effects and the adorner are left unchanged.
            if (CanAcceptData(dropInfo))
            {
                dropInfo.Effects = ShouldCopyData(dropInfo) ? DragDropEffects.Copy : DragDropEffects.Move;
                var insertToCenterOfTreeViewItem = dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter) && dropInfo.VisualTargetItem is TreeViewItem;
                dropInfo.DropTargetAdorner = insertToCenterOfTreeViewItem ? DropTargetAdorners.Highlight : DropTargetAdorners.Insert;
            }
        }

        /**
        * 用于处理数据拖拽到目标对象时的操作，如果目标对象是分组的Border控件，则将选中的设备移入该分组并保存，必要时清除设备配置
        */
        public virtual void Drop(IDropInfo dropInfo)
        {
            if (dropInfo?.DragInfo == null) return;
            UIElement dropTargetControl = dropInfo.VisualTarget;

            // Only a Border bound to a GroupInfo is handled; every other target ignores the drop.
            if (dropTargetControl is Border p && p.DataContext is GroupInfo groupInfo)
            {
                // Cast requires every source item to be an ElfInfo; checked items take precedence
                // over the dragged data.
                List<ElfInfo>? checkedElfInfos = dropInfo.DragInfo.SourceCollection.Cast<ElfInfo>().Where(x => x.IsChecked).ToList();
                if (checkedElfInfos != null && checkedElfInfos.Count > 0)
                {
                    //拖放数组
                    foreach (ElfInfo info in checkedElfInfos)
                    {
                        // A drop onto the group with this name returns at the first checked
                        // device, so nothing is saved and no refresh event is published.
                        if (groupInfo.Name == "全部设备")
                        {
                            return;
                        }

                        // Dropping onto a System-type group removes the device from its group and
                        // clears its config and hash.
                        if (groupInfo.Type == GroupType.System)
                        {
                            info.GroupId = null;
                            info.Group = null;
                            info.Config = null;
                            info.ConfigHashCode = 0;
                        }
                        else
                        {
                            // The config survives only when the old and new groups share a
                            // ScriptId. An ungrouped device has a null ScriptId, so it loses its
                            // config unless the target's ScriptId is also null.
                            if (info.Group?.ScriptId != groupInfo.ScriptId)
                            {
                                info.Config = null;
                                info.ConfigHashCode = 0;
                            }

                            // TryRecoverDeviceConfig runs after the clear and before Group is
                            // reassigned, so it still sees the device's previous group.
                            groupInfo.TryRecoverDeviceConfig(info);

                            info.GroupId = groupInfo.Id;
                            info.Group = groupInfo;
                        }

                        // Each device is saved on its own inside the loop.
                        Providers.ElfInfoProvider.Instance.Update(info);
                    }
                }
                else if (dropInfo.DragInfo.Data is ElfInfo info)
                {
                    // Reached only when nothing is checked and the dragged data is a single
                    // ElfInfo; the same group rules as the loop apply.
                    if (groupInfo.Name == "全部设备")
                    {
                        return;
                    }

                    if (groupInfo.Type == GroupType.System)
                    {
                        info.GroupId = null;
                        info.Group = null;
                        info.Config = null;
                        info.ConfigHashCode = 0;
                    }
                    else
                    {
                        if (info.Group?.ScriptId != groupInfo.ScriptId)
                        {
                            info.Config = null;
                            info.ConfigHashCode = 0;
                        }
                        groupInfo.TryRecoverDeviceConfig(info);
                        info.GroupId = groupInfo.Id;
                        info.Group = groupInfo;
                    }

                    Providers.ElfInfoProvider.Instance.Update(info);
                }


                // Published after either branch, even when nothing was checked and the data is not
                // an ElfInfo, but not after the early returns above.
                this.GetEvent<RefreshGroupEvent>().Publish();
            }
        }

        /**
        * 用于检查在拖拽操作中是否能够接受特定的数据，并返回是否可以放置
        */
        public static bool CanAcceptData(IDropInfo dropInfo)
        {
            if (dropInfo?.DragInfo == null)
            {
                return false;
            }
            else if (!dropInfo.IsSameDragDropContextAsSource)
            {
                return false;
            }
            else if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter) &&
                    dropInfo.VisualTargetItem is TreeViewItem &&
                    dropInfo.VisualTargetItem == dropInfo.DragInfo.VisualSourceItem)
            {
                // 返回无效操作
                return false;
            }
            else if (dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection)
            {
                // Within the same collection, the answer depends only on whether that collection
                // resolves to a list.
                return TypeUtilities.TryGetList(dropInfo.TargetCollection) != null;
            }
            else if (dropInfo.DragInfo.Data is GroupInfo)
            {
                return false;
            }else if (dropInfo.DragInfo.Data is ConfigPlan)
            {
                return false;
            }
            else
            {
                // A single dragged ElfInfo is always accepted. Other data is accepted when the
                // source collection holds at least one checked ElfInfo.
                if (dropInfo.DragInfo.Data is not ElfInfo)
                {
                    List<ElfInfo>? checkedElfInfos = dropInfo.DragInfo.SourceCollection.Cast<ElfInfo>().Where(x => x.IsChecked).ToList();
                    if (checkedElfInfos != null && checkedElfInfos.Count > 0)
                    {
                        //拖放数组
                        return true;
                    }
                }
                else
                {
                    return true;
                }


                // Reached only when the data is not an ElfInfo and nothing is checked; the generic
                // list rules then decide.
                if (dropInfo.TargetCollection == null)
                {
                    return false;
                }
                else if (TestCompatibleTypes(dropInfo.TargetCollection, dropInfo.Data))
                {
                    // Refuses a move that would place a tree item under one of its own
                    // descendants.
                    var isTreeViewItemDescendant = IsChildOf(dropInfo.VisualTargetItem, dropInfo.DragInfo.VisualSourceItem);
                    return !isTreeViewItemDescendant;
                }
                else
                {
                    return false;
                }


            }
        }

        public static IEnumerable ExtractData(object data)
        {
            // Strings stay a single item despite being enumerable; other non-enumerable data
            // becomes a one-element sequence.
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
            // Climbs the chain of owning ItemsControls from the target and returns true on
            // reaching the source item.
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
            // Gathers the element types of the generic IEnumerable interfaces of the target's
            // runtime type and tests whether one of them accepts the common base class of the
            // data.
            var targetEnumerableTypes = target.GetType().FindInterfaces(
                (t, o) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>), null);
            var itemsTypes = targetEnumerableTypes.Select(i => i.GetGenericArguments().Single());
            // ReSharper disable PossibleMultipleEnumeration
            var itemsTypesArray = itemsTypes as Type[] ?? itemsTypes.ToArray();
            // A target with no generic IEnumerable interface is compatible only when it is a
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
