using System;
using System.Collections.Generic;
using GalvaTro.Models.Base;
using LiteDB;

namespace ElfControl.Entitys
{
    /// <summary>
    /// Timed task stored with LiteDB. NextRunTime and Interval are plain properties and raise no
    /// change notification, unlike the others.
    /// </summary>
    public class TimerTask : BaseDb
    {
        /// <summary>
        /// 计时器是否已经启动
        /// </summary>
        public bool IsOpen
        {
            get => GetProperty(() => IsOpen);
            set => SetProperty(() => IsOpen, value);
        }

        /// <summary>
        /// 当时间间隔时为开始时间 当计划时定时为每天要运行的时间
        /// </summary>
        public DateTime StartTime
        {
            get => GetProperty(() => StartTime);
            set => SetProperty(() => StartTime, value);
        }

        /// <summary>
        /// 时间间隔任务下次执行时间
        /// </summary>
        public DateTime? NextRunTime { get; set; }

        /// <summary>
        /// 时间间隔
        /// </summary>
        public TimeSpan Interval { get; set; }
        
        /// <summary>
        /// 脚本操作分组Id
        /// </summary>
        public List<string> GroupIds
        {
            get => GetProperty(() => GroupIds);
            set => SetProperty(() => GroupIds, value);
        }

        /// <summary>
        /// 脚本操作分组
        /// </summary>
        public List<string> GroupNames
        {
            get => GetProperty(() => GroupNames);
            set => SetProperty(() => GroupNames, value);
        }

        /// <summary>
        /// 定时计划任务类型
        /// </summary>
        public TimerType TimerType
        {
            get => GetProperty(() => TimerType);
            set => SetProperty(() => TimerType, value);
        }

        /// <summary>
        /// 任务类型
        /// </summary>
        public TaskType TaskType
        {
            get => GetProperty(() => TaskType);
            set => SetProperty(() => TaskType, value);
        }

        /// <summary>
        /// 移机任务目标分组ID
        /// </summary>
        public string MoveGroupId
        {
            get => GetProperty(() => MoveGroupId);
            set => SetProperty(() => MoveGroupId, value);
        }

        /// <summary>
        /// 移机任务目标分组名称
        /// </summary>
        public string MoveGroupName
        {
            get => GetProperty(() => MoveGroupName);
            set => SetProperty(() => MoveGroupName, value);
        }

        /// <summary>
        /// Display text for StartTime, not stored. Once shows date and time, e.g. 2024-01-02
        /// 08:30:00; Cycle and Interval show only 08:30:00. Any other TimerType throws, so a new
        /// type needs a case here.
        /// </summary>
        [BsonIgnore] public string StartTimeFormat =>
            TimerType switch
            {
                TimerType.Once => StartTime.ToString("yyyy-MM-dd HH:mm:ss"),
                TimerType.Cycle => StartTime.ToString("HH:mm:ss"),
                TimerType.Interval => StartTime.ToString("HH:mm:ss"),
                _ => throw new ArgumentOutOfRangeException()
            };

        /// <summary>
        /// Joins names with commas, e.g. ["A","B"] gives "A,B"; a null list shows as empty text.
        /// </summary>
        [BsonIgnore] public string GroupNamesFormat => GroupNames != null ? string.Join(",", GroupNames) : "";
    }
}
