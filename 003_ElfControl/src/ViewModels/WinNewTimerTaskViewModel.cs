/*
 * View model for the dialog that creates or edits a timer task. Both constructors fill the
 * combo-box lists and the custom groups that match the current SoftType. The edit constructor also
 * preselects the task's groups and its move target. SaveCommand reads the checked groups through
 * GetSelectedGroupIds and validates the groups, the interval and the move target. It then adds or
 * updates the task through TimerTaskProvider and calls DialogResult(true).
 */
using GalvaTro.Models.Datas;
using GalvaTro.Wpf.Util.Extensions;
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Entitys;
using ElfControl.Providers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using ZdfFlatUI;

namespace ElfControl.ViewModels
{
    public class WinNewTimerTaskViewModel : BindableBase
    {
        public string Title
        {
            get => GetProperty(() => Title);
            set => SetProperty(() => Title, value);
        }
        public List<ComboBoxEntity<TimerType>> TimerTypes { get => GetProperty(() => TimerTypes); set => SetProperty(() => TimerTypes, value); }
        public List<ComboBoxEntity<TaskType>> TaskTypes { get => GetProperty(() => TaskTypes); set => SetProperty(() => TaskTypes, value); }
        public List<GroupInfoEx> GroupInfos { get => GetProperty(() => GroupInfos); set => SetProperty(() => GroupInfos, value); }


        public TimerTask TimerTask
        {
            get => GetProperty(() => TimerTask);
            set => SetProperty(() => TimerTask, value);
        }


        public GroupInfoEx SelectMoveGroup
        {
            get => GetProperty(() => SelectMoveGroup);
            set => SetProperty(() => SelectMoveGroup, value);
        }

        /// <summary>
        /// Supplied by the owning view. SaveCommand calls this and DialogResult without a null
        /// check, so both must be set before saving.
        /// </summary>
        public Func<List<GroupInfoEx>> GetSelectedGroupIds;
        public Action<bool> DialogResult;



        /// <summary>
        /// Set only by the constructors; decides whether SaveCommand adds a new task or updates the
        /// existing one.
        /// </summary>
        private readonly bool _isNew;
        public WinNewTimerTaskViewModel()
        {
            _isNew = true;
            Title = "新建定时任务";
            // A new task starts one hour ahead, and DateTime records the moment it was created.
            TimerTask = new TimerTask
            {
                StartTime = DateTime.Now.AddHours(1),
                DateTime = DateTime.Now
            };

            Init();
        }

        public WinNewTimerTaskViewModel(TimerTask task, Action<List<GroupInfoEx>> setSelectGroupInfos)
        {
            _isNew = false;
            Title = "编辑定时任务";
            // The passed object itself is edited, and SaveCommand writes GroupIds and GroupNames
            // into it before validating.
            TimerTask = task;
            Init(task);
            // Runs after Init, so the callback receives the groups already marked from
            // task.GroupIds.
            setSelectGroupInfos(GroupInfos.Where(x => x.IsChecked).ToList());
        }

        public RelayCommand SaveCommand { get; set; }

        private void Init(TimerTask task = null)
        {
            TimerTypes = Enum.GetValues(typeof(TimerType)).Cast<TimerType>().Select(x => new ComboBoxEntity<TimerType>
            {
                Value = x,
                Display = x.GetDescription()
            }).ToList();
            TaskTypes = Enum.GetValues(typeof(TaskType)).Cast<TaskType>().Select(x => new ComboBoxEntity<TaskType>
            {
                Value = x,
                Display = x.GetDescription()
            }).ToList();
            // Offers only Custom groups whose Script is null or whose script SoftType matches the
            // running SoftType. IsChecked is true when the edited task lists the group id, and
            // false for a new task.
            GroupInfos = RuntimeData.GroupInfos.Where(x => x.Type == GroupType.Custom && (x.Script == null || x.Script?.SoftType == RuntimeData.SoftType)).Select(x => new GroupInfoEx
            {
                Id = x.Id,
                Name = x.Name,
                IsChecked = task?.GroupIds.Contains(x.Id) ?? false
            }).ToList();
            if (task != null)
            {
                if (task.TaskType == TaskType.MoveGroupRun)
                {
                    if (!string.IsNullOrWhiteSpace(task.MoveGroupId))
                    {
                        // Stays null when the stored move group is not among the offered groups,
                        // so saving then asks for a move group again.
                        SelectMoveGroup = GroupInfos.FirstOrDefault(x => x.Id == task.MoveGroupId);
                    }
                }
            }
            SaveCommand = new RelayCommand(() =>
            {
                // Ids and names are written to the task before any check, in the order of the
                // returned list.
                List<GroupInfoEx> groupInfos = GetSelectedGroupIds();
                TimerTask.GroupIds = groupInfos.Select(x => x.Id).ToList();
                TimerTask.GroupNames = groupInfos.Select(x => x.Name).ToList();
                if (TimerTask.GroupIds.Count == 0)
                {
                    ZMessageBox.Show("请选择分组");
                    return;
                }

                if (TimerTask.TimerType == TimerType.Interval)
                {
                    // The interval is the time of day of StartTime, with zero days. 00:01:30 gives
                    // 90 seconds; 00:00:20 gives 20 seconds and is rejected below.
                    TimerTask.Interval = new TimeSpan(0, TimerTask.StartTime.Hour, TimerTask.StartTime.Minute, TimerTask.StartTime.Second);
                    if (TimerTask.Interval.TotalSeconds < 30)
                    {
                        ZMessageBox.Show("最短运行间隔时间必须 ≥30秒");
                        return;
                    }
                }
                // Cleared on every save; only a move task sets it again below.
                TimerTask.MoveGroupName = "";
                if (TimerTask.TaskType == TaskType.MoveGroupRun)
                {
                    if (SelectMoveGroup == null)
                    {
                        ZMessageBox.Show("请设置移至分组");
                        return;
                    }
                    // The script is read from RuntimeData.GroupInfos because GroupInfoEx copies
                    // only id, name and checked state. First throws if the id is no longer in that
                    // list.
                    if (RuntimeData.GroupInfos.First(x => x.Id == SelectMoveGroup.Id).Script == null)
                    {
                        ZMessageBox.Show(SelectMoveGroup.Name + " 分组需要先设置脚本，请重试");
                        return;
                    }
                    TimerTask.MoveGroupId = SelectMoveGroup.Id;
                    TimerTask.MoveGroupName = SelectMoveGroup.Name;
                }
                if (_isNew)
                {
                    SingleInstance<TimerTaskProvider>.Instance.Add(TimerTask);
                }
                else
                {
                    SingleInstance<TimerTaskProvider>.Instance.Update(TimerTask);
                }
                // Reached only when every check has passed; each failed check returns before the
                // provider is touched.
                DialogResult(true);
            });
            
        }
    }
}
