using System.Collections.Generic;
using System.Collections.ObjectModel;
using ElfControl.Entitys;
using ElfControl.Providers;
using ElfControl.ViewModels;
using GalvaTro.Models;
using GalvaTro.Models.Datas;
using GalvaTro.Wpf.Util.Extensions;
using GalvaTro.Wpf.Util.Mvvm;
using Prism.Events;

namespace ElfControl.ViewModels
{
    public class WinActionManageViewModel : ViewModelBase
    {
        public WinActionManageViewModel()
        {
            if (this.IsInDesignMode()) return;
            // The list is loaded once at construction and is not refreshed afterwards.
            ScriptActions = new ObservableCollection<Entitys.ScriptActions>(SingleInstance<ScriptActionProvider>.Instance.FindAll());
            DelCommand = new RelayCommand<ScriptActions>(action =>
            {
                // The entry is removed from the provider before the list. If Del throws, the item
                // stays visible.
                SingleInstance<ScriptActionProvider>.Instance.Del(action);
                ScriptActions.Remove(action);
            });
        }

        public ObservableCollection<ScriptActions> ScriptActions
        {
            get => this.GetProperty(() => ScriptActions);
            set => this.SetProperty(() => ScriptActions, value);
        }

        public RelayCommand<ScriptActions> DelCommand { get; set; }
    }
}
