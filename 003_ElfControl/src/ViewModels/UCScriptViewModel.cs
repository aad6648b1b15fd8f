/*
 * Backs the script management view with a filtered, numbered view over RuntimeData.Scripts plus
 * commands to add, edit, open the folder of, and delete scripts. The view shows only scripts whose
 * SoftType matches RuntimeData.SoftType and, when search text is set, whose name contains it. Each
 * refresh renumbers the visible scripts from 1. A refresh comes from a search change, a
 * SoftTypeChangedEvent handled on the UI thread, or the constructor.
 */
using GalvaTro.Wpf.Util.Extensions;
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Data;
using ElfControl.Entitys;
using ElfControl.Providers;
using ElfControl.Views;
using Prism.Events;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using ZdfFlatUI;
using static ElfControl.Extensions.Extensions;
using GalvaTro.Models.Datas;

namespace ElfControl.ViewModels
{
    public class UCScriptViewModel : ViewModelBase
    {
        public UCScriptViewModel()
        {
            AddScriptCommand = new RelayCommand(() =>
            {
                new WinNewScript().ShowOwnerDialog();
            });
            // Enabled only for local scripts, and does nothing if the folder no longer exists on
            // disk.
            OpenFolderCommand = new RelayCommand<ElfScript>((script) =>
            {
                if (Directory.Exists(script.Folder))
                {
                    Process.Start(new ProcessStartInfo(script.Folder) { UseShellExecute = true });
                }
            },(script) => script?.Type == ElfScriptType.Local);

            EditScriptCommand = new RelayCommand<ElfScript>((script) =>
            {
                new WinNewScript(script).ShowOwnerDialog();
            });

            DelScriptCommand = new RelayCommand<ElfScript>((script) =>
            {
                // After confirmation, groups and config plans whose ScriptId matches the script
                // are deleted first. Then the script is removed through the provider and from the
                // shared list, and the list indices are refreshed.
                if (ZMessageBox.Show(System.Windows.Application.Current.MainWindow, "是否删除脚本？", "提示", MessageBoxButton.YesNo, EnumPromptType.Question) == System.Windows.MessageBoxResult.Yes)
                {
                    foreach (var item in RuntimeData.GroupInfos.Where(x => x.ScriptId == script.Id))
                    {
                        item.DeleteGroup();
                    }
                    foreach (var item in RuntimeData.ConfigPlans.Where(x => x.ScriptId == script.Id))
                    {
                        item.DeletePlan();
                    }
                    SingleInstance<ElfScriptProvider>.Instance.Del(script);
                    RuntimeData.Scripts.Remove(script);
                    RuntimeData.RefreshScriptsIndex();
                }
            });

            DisplayScripts = new ListCollectionView(RuntimeData.Scripts)
            {
                Filter = (o) => 
                {
                    var script = (ElfScript)o;

                    // A SoftType mismatch hides a script whatever the search text is.
                    if (script.SoftType != RuntimeData.SoftType)
                    {
                        return false;
                    }
                    if (string.IsNullOrEmpty(SearchText))
                    {
                        return true;
                    }
                    else
                    {
                        // Name matching uses string.Contains, so it is case-sensitive.
                        if (script.Name.Contains(SearchText))
                        {
                            return true;
                        }
                        return false;
                    }
                }
            };
            // The handler runs on the UI thread because OnSearchText refreshes the view and writes
            // Index on the displayed scripts.
            this.GetEvent<SoftTypeChangedEvent>().Subscribe((SoftType e)=> 
            {
                OnSearchText();
            }, ThreadOption.UIThread);

            // Applies the SoftType filter and assigns the first indices before the view is shown.
            OnSearchText();
        }

        public ListCollectionView DisplayScripts { get; set; }
        public string SearchText
        {
            get => GetProperty(() => SearchText);
            set => SetProperty(() => SearchText, value, OnSearchText);
        }
        
        public RelayCommand AddScriptCommand { get; set; }
        public RelayCommand<ElfScript> OpenFolderCommand { get; set; }
        public RelayCommand<ElfScript> EditScriptCommand { get; set; }
        public RelayCommand<ElfScript> DelScriptCommand { get; set; }

        /// <summary>
        /// Index follows the position in the filtered view. For example, with three of five scripts
        /// visible, those three get 1, 2 and 3, and the hidden two keep whatever Index they had.
        /// </summary>
        public void OnSearchText()
        {
            DisplayScripts.RefreshEx();
            var index = 1;
            foreach (var item in DisplayScripts)
            {
                ((ElfScript)item).Index = index;
                ++index;
            }
        }
    }
}
