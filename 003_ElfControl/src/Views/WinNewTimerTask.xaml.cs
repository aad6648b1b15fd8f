using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ElfControl.Entitys;
using ElfControl.ViewModels;
using ZdfFlatUI;

namespace ElfControl.Views;

/// <summary>
/// 添加定时任务
/// </summary>
public partial class WinNewTimerTask : ZWindow
{
    public WinNewTimerTask()
    {
        InitializeComponent();
        // The DialogResult action lets the view model close this dialog.
        DataContext = new WinNewTimerTaskViewModel
        {
            GetSelectedGroupIds = GetSelectedGroups(),
            DialogResult = b => { DialogResult = b; }
        };
    }

    public WinNewTimerTask(TimerTask task)
    {
        InitializeComponent();

        DataContext = new WinNewTimerTaskViewModel(task, SetSelectGroupInfos())
        {
            GetSelectedGroupIds = GetSelectedGroups(),
            DialogResult = b => { DialogResult = b; }
        };
    }

    /// <summary>
    /// 获取选择的分组
    /// </summary>
    /// <returns></returns>
    private Func<List<GroupInfoEx>> GetSelectedGroups()
    {
        // This returns a delegate, so the view model reads the selection at the moment it calls
        // it, not when the window is built.
        return () => ComboBoxGroup.SelectedObjList.Cast<GroupInfoEx>().ToList();
    }

    private Action<List<GroupInfoEx>> SetSelectGroupInfos()
    {
        return (infos) =>
        {
            // The saved groups are added only once the combo box has loaded. Both the object list
            // and the name list are filled before the value is refreshed.
            ComboBoxGroup.Loaded += (s, e) =>
            {
                infos.ForEach(o =>
                {
                    ComboBoxGroup.SelectedObjList.Add(o);
                    ComboBoxGroup.SelectedStrList.Add(o.Name);
                });
                ComboBoxGroup.RefreshValue();
            };

        };
    }
}
