/*
 * Drives a remote file browser for the device in ElfInfo, with every listing and file operation
 * going through ElfInfo.Control. The root list depends on RuntimeData.SoftType: five named roots
 * for TouchSprite, otherwise a single "/". Picking a root resets NavigatePath to "/" and reloads
 * the listing. Clicking a directory goes one level deeper and Back climbs one level. Text-like
 * files open in an editor and are saved back on confirm. Upload, download, delete and create all
 * act on the selected root and NavigatePath, and most of them reload the listing after they
 * succeed.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Entitys;
using ElfControl.Views;
using ZdfFlatUI;

namespace ElfControl.ViewModels
{
    public class WinFileManageViewModel : ViewModelBase
    {
        public WinFileManageViewModel()
        {
            SoftType = RuntimeData.SoftType;
            if (RuntimeData.SoftType == SoftType.TouchSprite)
            {
                RootMenuList = new ObservableCollection<MenuInfo>()
                {
                    new MenuInfo(){ GroupName = "根目录",Name = "lua"},
                    new MenuInfo(){ GroupName = "根目录",Name = "res"},
                    new MenuInfo(){ GroupName = "根目录",Name = "config"},
                    new MenuInfo(){ GroupName = "根目录",Name = "plugin"},
                    new MenuInfo(){ GroupName = "根目录",Name = "log"},
                };
            }
            else
            {
                RootMenuList = new ObservableCollection<MenuInfo>()
                {
                    new MenuInfo(){ GroupName = "根目录",Name = "/"}
                };
            }

            FileMenuList = new ObservableCollection<MenuInfo>();
            // SelectedRootMenu's setter passes OnRootChange to SetProperty, which is what loads
            // the listing for a root.
            SelectedRootMenu = RootMenuList.First();
            FileItemCommand = new RelayCommand<MenuInfo>(async (item) =>
            {
                if (item.IsDir)
                {
                    // The new path is built from the item's own ParentPath: "/" with "a" gives
                    // "/a", and "/a" with "b" gives "/a/b".
                    NavigatePath = item.ParentPath == "/" ? $"/{item.Name}" : item.ParentPath + $"/{item.Name}";
                    await LoadDir(SelectedRootMenu.Name, NavigatePath);
                }
                else
                {
                    // Only these extensions open in the editor, and the check is case-sensitive,
                    // so "X.LUA" does nothing.
                    if (item.Name.EndsWith(".lua") || item.Name.EndsWith(".cfg") || item.Name.EndsWith(".txt") ||
                        item.Name.EndsWith(".config") || item.Name.EndsWith(".log") || item.Name.EndsWith(".json"))
                    {
                        // The bytes are decoded as UTF-8 and the edited text is encoded back as
                        // UTF-8, overwriting the same name in the same folder.
                        var bytes = await ElfInfo.Control.GetFileBytes(SelectedRootMenu.Name, NavigatePath, item.Name, 10000);
                        var textEditor = new WinTextEditor(item.Name, Encoding.UTF8.GetString(bytes));
                        if (textEditor.ShowOwnerDialog() == true)
                        {
                            await ElfInfo.Control.UploadFile(Encoding.UTF8.GetBytes(textEditor.Txt.Text),
                                item.Name, SelectedRootMenu.Name, NavigatePath, 60000);
                        }
                    }
                }
            });
            BackCommand = new RelayCommand(async () =>
                {
                    // Example: "/a/b" has its last slash at index 2, giving "/a". "/a" has it at
                    // index 0, giving "/". The CanExecute below disables Back at "/" or null.
                    var index = NavigatePath.LastIndexOf("/", StringComparison.Ordinal);
                    if (index >= 0)
                    {
                        NavigatePath = index == 0 ? "/" : NavigatePath.Substring(0, index);
                    }

                    await LoadDir(SelectedRootMenu.Name, NavigatePath);
                },
                () => NavigatePath != null && NavigatePath != "/");
            DelFileCommand = new RelayCommand(async () =>
                {
                    // Deletes the selected item from the current folder, then reloads the listing
                    // on success or shows a message on failure.
                    if (await ElfInfo.Control.RemoveFile(SelectedRootMenu.Name, NavigatePath, SelectedFileMenu.Name))
                        await LoadDir(SelectedRootMenu.Name, NavigatePath);
                    else
                    {
                        ZMessageBox.Show("删除失败");
                    }
                },
                () => SelectedFileMenu != null && (RuntimeData.SoftType == SoftType.TouchElf ||
                                                   (RuntimeData.SoftType == SoftType.TouchSprite &&
                                                    !SelectedFileMenu.IsDir)));
            DownloadCommand = new RelayCommand(async () =>
                {
                    // Offers the item's name as the default and returns null on cancel, in which
                    // case nothing is fetched.
                    var fileName = ChooseSaveFile("保存至", SelectedFileMenu.Name,
                        System.IO.Path.GetExtension(SelectedFileMenu.Name));
                    if (fileName != null)
                    {
                        var bytes = await ElfInfo.Control.GetFileBytes(SelectedRootMenu.Name, NavigatePath,
                            SelectedFileMenu.Name, 60000);
                        // Overwrites the chosen local file if it already exists.
                        File.WriteAllBytes(fileName, bytes);
                    }
                },
                () => SelectedFileMenu != null && !SelectedFileMenu.IsDir);
            UploadCommand = new RelayCommand(async () =>
            {
                var fileName = SelectFileWpf();
                if (fileName != null)
                {
                    await UploadFile(fileName);
                }
            });
            CreateCommand = new RelayCommand(async () =>
            {
                var win = new WinSetContent("创建目录", "");
                if (win.ShowDialog().GetValueOrDefault() && !string.IsNullOrWhiteSpace(win.TextContent))
                {
                    // The path is NavigatePath plus "/" plus the typed name, for example "/a" and
                    // "x" give "/a/x", and no root name is passed. Nothing is shown if creation
                    // fails.
                    if (await ElfInfo.Control.CreateDirectory(NavigatePath + "/" + win.TextContent, 10000))
                    {
                        await LoadDir(SelectedRootMenu.Name, NavigatePath);
                    }
                }
            });
        }


        public ElfInfo ElfInfo { get; set; }

        public ObservableCollection<MenuInfo> RootMenuList
        {
            get => GetProperty<ObservableCollection<MenuInfo>>();
            set => SetProperty<ObservableCollection<MenuInfo>>(value);
        }

        public MenuInfo SelectedRootMenu
        {
            get => GetProperty<MenuInfo>();
            set => SetProperty<MenuInfo>(value, OnRootChange);
        }

        public ObservableCollection<MenuInfo> FileMenuList
        {
            get => GetProperty<ObservableCollection<MenuInfo>>();
            set => SetProperty<ObservableCollection<MenuInfo>>(value);
        }

        public MenuInfo SelectedFileMenu
        {
            get => GetProperty<MenuInfo>();
            set => SetProperty<MenuInfo>(value);
        }

        public string NavigatePath
        {
            get => GetProperty<string>();
            set => SetProperty<string>(value);
        }


        public SoftType SoftType
        {
            get => GetProperty<SoftType>();
            set => SetProperty<SoftType>(value);
        }

        public RelayCommand<MenuInfo> FileItemCommand { get; set; }
        public RelayCommand BackCommand { get; set; }
        public RelayCommand DelFileCommand { get; set; }
        public RelayCommand DownloadCommand { get; set; }
        public RelayCommand UploadCommand { get; set; }
        public RelayCommand CreateCommand { get; set; }

        /// <summary>
        /// Reloads the selected root from "/", dropping the current sub-path.
        /// </summary>
        public void RefreshRoot()
        {
            OnRootChange(SelectedRootMenu);
        }


        /// <summary>
        /// Builds a new collection with directories first and then files, each group sorted by
        /// name. Only directories carry ParentPath, because FileItemCommand uses it to navigate. If
        /// the listing is null, the previous FileMenuList stays in place.
        /// </summary>
        private async Task LoadDir(string root, string path = "/")
        {
            IsBusy = true;
            var fileList = await ElfInfo.Control.GetFileList(root, path);
            if (fileList != null)
            {
                FileMenuList = new ObservableCollection<MenuInfo>();

                FileMenuList.AddRange(fileList.Dirs.Select(x => new MenuInfo()
                {
                    Name = x,
                    IsDir = true,
                    ParentPath = path
                }).OrderBy(x => x.Name));
                FileMenuList.AddRange(fileList.Files.Select(x => new MenuInfo() { Name = x })
                    .OrderBy(x => x.Name));
            }

            IsBusy = false;
        }

        /// <summary>
        /// Async void because it is a property callback. It returns on a null argument, but
        /// otherwise lists whatever SelectedRootMenu holds.
        /// </summary>
        private async void OnRootChange(MenuInfo info)
        {
            var switchMenu = SelectedRootMenu;
            if (info == null) return;
            NavigatePath = "/";
            await LoadDir(switchMenu.Name, "/");
        }

        private string SelectFileWpf()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog()
            {
                Filter = "所有文件 (*.*)|*.*"
            };
            if (dialog.ShowDialog() == true)
            {
                return dialog.FileName;
            }

            return null;
        }

        /// <summary>
        /// Returns the chosen path, or null when the dialog is cancelled.
        /// </summary>
        private static string ChooseSaveFile(string title, string fileName, string defaultExt)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Title = title;
            dialog.FileName = fileName;
            dialog.DefaultExt = defaultExt;
            dialog.Filter = "所有文件 (*.*)|*.*";

            if (dialog.ShowDialog() == true)
            {
                return dialog.FileName;
            }

            return null;
        }

        /// <summary>
        /// Rejects files of 100 MB or more: 104857600 bytes gives exactly 100.0 and is refused.
        /// Smaller files are read whole into memory and sent to the current folder, with a reload
        /// on success.
        /// </summary>
        public async Task UploadFile(string fileName)
        {
            var info = new FileInfo(fileName);
            if (info.Length / 1024.0 / 1024.0 >= 100)
            {
                ZMessageBox.Show("文件过大，上传已取消");
                return;
            }

            byte[] bytes = File.ReadAllBytes(fileName);
            var ret = await ElfInfo.Control.UploadFile(bytes, Path.GetFileName(fileName),
                SelectedRootMenu.Name, NavigatePath, 60000);
            if (ret)
            {
                await LoadDir(SelectedRootMenu.Name, NavigatePath);
            }
            else
            {
                ZMessageBox.Show("文件上传失败");
            }
        }
    }
}
