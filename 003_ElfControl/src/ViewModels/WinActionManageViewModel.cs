/*
 * Loads every stored script action from the ScriptActionProvider singleton into a bindable
 * collection, and lets the view delete one from both the provider and the list.
 */
using GalvaTro.Models.Datas;
using GalvaTro.Wpf.Util.Extensions;
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Entitys;
using ElfControl.Providers;
using System.Collections.ObjectModel;

namespace ElfControl.ViewModels
{
    public class WinActionManageViewModel : ViewModelBase
    {
        public ObservableCollection<ScriptActions> ScriptActions
        {
            get { return GetProperty(() => ScriptActions); }
            set { SetProperty(() => ScriptActions, value); }
        }

        public WinActionManageViewModel()
        {
            // In design mode, ScriptActions and DelCommand stay null.
            if (this.IsInDesignMode()) return;
            ScriptActions = new ObservableCollection<ScriptActions>(SingleInstance<ScriptActionProvider>.Instance.FindAll());
            DelCommand = new RelayCommand<ScriptActions>(action =>
            {
                // The provider delete runs first, so if it throws, the entry stays in the visible
                // list.
                SingleInstance<ScriptActionProvider>.Instance.Del(action);
                ScriptActions.Remove(action);
            });
        }
        public RelayCommand<ScriptActions> DelCommand { get; set; }
    }
}
