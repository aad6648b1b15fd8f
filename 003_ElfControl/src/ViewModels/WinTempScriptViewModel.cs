using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ElfControl.Data;
using ElfControl.Entitys;
using ElfControl.Providers;
using ElfControl.Views;
using GalvaTro.Models.Datas;
using GalvaTro.Wpf.Util.Extensions;
using GalvaTro.Wpf.Util.Mvvm;

namespace ElfControl.ViewModels
{
    /// <summary>
    /// Saved temporary scripts: edit one and run it on the checked devices (RunTempScriptEvent).
    /// </summary>
    public class WinTempScriptViewModel : ViewModelBase, IWindow
    {
        public WinTempScriptViewModel()
        {
            if (this.IsInDesignMode()) return;
            LoadTempScripts();
            NewCommand = new RelayCommand(() =>
            {
                if (new WinScriptName().ShowOwnerDialog(Window) != true) return;
                LoadTempScripts();
                SelectedTempScript = TempScripts.LastOrDefault();
            });
            SaveCommand = new RelayCommand(() =>
            {
                SelectedTempScript.Content = Content;
                SingleInstance<TempScriptProvider>.Instance.Update(SelectedTempScript);
            }, () => SelectedTempScript != null);
            DelCommand = new RelayCommand(() =>
            {
                SingleInstance<TempScriptProvider>.Instance.Del(SelectedTempScript);
                TempScripts.Remove(SelectedTempScript);
                SelectedTempScript = null;
            }, () => SelectedTempScript != null);
            RunCommand = new RelayCommand(() => this.GetEvent<RunTempScriptEvent>().Publish(Content),
                () => !string.IsNullOrWhiteSpace(Content));
        }

        private void LoadTempScripts()
        {
            TempScripts = new ObservableCollection<TempScript>(SingleInstance<TempScriptProvider>.Instance.FindAll().OrderBy(x => x.DateTime));
        }

        public Window Window { get; set; }

        public ObservableCollection<TempScript> TempScripts
        {
            get => GetProperty(() => TempScripts);
            set => SetProperty(() => TempScripts, value);
        }

        public TempScript SelectedTempScript
        {
            get => GetProperty(() => SelectedTempScript);
            set
            {
                SetProperty(() => SelectedTempScript, value);
                Content = value?.Content;
            }
        }

        public string Content
        {
            get => GetProperty(() => Content);
            set => SetProperty(() => Content, value);
        }

        public RelayCommand NewCommand { get; }
        public RelayCommand SaveCommand { get; }
        public RelayCommand DelCommand { get; }
        public RelayCommand RunCommand { get; }
    }
}
