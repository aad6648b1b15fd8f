/*
 * View model for the timer task list window. The list is reloaded from TimerTaskProvider when the
 * view model is built and again after each add or edit dialog returns, sorted by each task's
 * DateTime. Deleting asks for confirmation, then removes the task from both the bound collection
 * and the provider.
 */
using GalvaTro.Models.Datas;
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Entitys;
using ElfControl.Providers;
using ElfControl.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using ZdfFlatUI;

namespace ElfControl.ViewModels
{
    public class WinTimerTaskViewModel : ViewModelBase
    {
        public WinTimerTaskViewModel()
        {
            RefreshTasks();
            AddCommand = new RelayCommand(() =>
            {
                // The list is refreshed after ShowOwnerDialog returns, whether or not the task was
                // saved.
                WindowEx.ShowOwnerDialog(new WinNewTimerTask());
                RefreshTasks();
            });

            EditCommand = new RelayCommand<TimerTask>(task =>
            {
                WindowEx.ShowOwnerDialog(new WinNewTimerTask(task));
                RefreshTasks();
            });

            DelCommand = new RelayCommand<TimerTask>(task =>
            {
                if (ZMessageBox.Show(Application.Current.MainWindow, "是否删除任务？", "提示", MessageBoxButton.YesNo, EnumPromptType.Warn) != MessageBoxResult.Yes) return;
                // The item is removed in place rather than the list being reloaded, so the
                // remaining tasks keep their order.
                TimerTasks.Remove(task);
                SingleInstance<TimerTaskProvider>.Instance.Del(task);
            });
        }



        public ObservableCollection<TimerTask> TimerTasks
        {
            get => GetProperty(() => TimerTasks);
            set => SetProperty(() => TimerTasks, value);
        }


        public RelayCommand AddCommand { get; set; }
        public RelayCommand<TimerTask> EditCommand { get; set; }
        public RelayCommand<TimerTask> DelCommand { get; set; }


        private void RefreshTasks()
        {
            // A new collection replaces the old one, so the binding sees a property change rather
            // than item changes.
            TimerTasks = new ObservableCollection<TimerTask>(SingleInstance<TimerTaskProvider>.Instance.FindAll().OrderBy(x => x.DateTime));
        }
    }
}
