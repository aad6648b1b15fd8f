/*
 * View model for a window that sends one chosen local file to every device in ElfInfos. The
 * constructor sets the remote roots and the default folder from RuntimeData.SoftType.
 * BrowseFileCommand fills FileName from a file dialog. UploadFileCommand then uploads that file to
 * each device in turn under SelectedRoot and Path, while IsBusy and BusyContent report progress.
 * ElfInfos must be assigned before the upload runs, because the loop reads it without a null
 * check.
 */
using GalvaTro.Util;
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Entitys;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq.Expressions;
using ZdfFlatUI;
using Path = System.IO.Path;

namespace ElfControl.ViewModels
{
    public class WinFileUploadViewModel : ViewModelBase
    {
        public WinFileUploadViewModel()
        {
            SoftType = RuntimeData.SoftType;

            // TouchSprite devices get five named roots, with res selected and "/" as Path; every
            // other kind gets the single root "/" and /scripts as Path.
            if (RuntimeData.SoftType == SoftType.TouchSprite)
            {
                #region 触动X
                Roots = new List<string> { "lua", "res", "config", "plugin", "log" };
                SelectedRoot = "res";
                Path = "/";
                #endregion
            }
            else
            {
                #region 精灵
                Roots = new List<string> { "/" };
                SelectedRoot = "/";
                Path = "/scripts";
                #endregion
            }

            BrowseFileCommand = new RelayCommand(() =>
            {
                FileName = SelectFileWpf();
            });

            UploadFileCommand = new RelayCommand(async () =>
            {
                // A cancelled dialog leaves FileName null, and File.Exists returns false for null,
                // so nothing happens until a real file is chosen.
                if (!System.IO.File.Exists(FileName)) return;
                IsBusy = true;

                // Devices are handled one after another, and each upload is awaited with a 60000
                // timeout value before the next starts. The value UploadFile returns is not used,
                // so the closing message is the same whatever each upload did.
                foreach (var elfInfo in ElfInfos)
                {
                    BusyContent = "上传文件 设备名称：" + (elfInfo.DevAlias ?? elfInfo.DevName);
                    await elfInfo.Control.UploadFile(FileName, SelectedRoot, Path, 60000);
                }

                // BusyContent goes back to its idle text so the next run starts from the same
                // state.
                IsBusy = false;
                BusyContent = "上传中";
                ZMessageBox.Show("上传完毕");
            });
        }

        public List<ElfInfo> ElfInfos { get; set; }


        public List<string> Roots { get => GetProperty(() => Roots); set => SetProperty(() => Roots, value); }
        public string SelectedRoot { get => GetProperty(() => SelectedRoot); set => SetProperty(() => SelectedRoot, value); }

        public string Path
        {
            get => GetProperty(() => Path);
            set => SetProperty(() => Path, value);
        }
        public string FileName { get => GetProperty(() => FileName); set => SetProperty(() => FileName, value); }

        public SoftType SoftType { get => GetProperty(() => SoftType); set => SetProperty(() => SoftType, value); }


        public RelayCommand BrowseFileCommand { get; set; }
        public RelayCommand UploadFileCommand { get; set; }

        /// <summary>
        /// Any file type is offered; the method returns the chosen path, or null when the dialog is
        /// cancelled or closed.
        /// </summary>
        private string SelectFileWpf()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "All files (*.*)|*.*";
            if (openFileDialog.ShowDialog() == true)
            {
                return openFileDialog.FileName;
            }
            else return null;
        }
    }
}
