using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Resources;
using GalvaTro.Models.Datas;
using ElfControl.Entitys;
using ElfControl.Providers;
using ElfControl.Servers;
using ElfControl.Servers.TouchElf;
using ElfControl.Servers.TouchSprite;
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using ZdfFlatUI;

namespace ElfControl.Views
{
    /// <summary>
    /// WinNewScript.xaml 的交互逻辑
    /// </summary>
    public partial class WinNewScript : ZWindow
    {
        private readonly ElfScript _elfScript;
        private readonly bool      _isEdit;
        
        /// <summary>
        /// A null script opens in add mode with a new script owned by the current user. Otherwise
        /// edit mode locks the source type and platform. CmbType index 0 is local and 1 is remote.
        /// </summary>
        public WinNewScript(ElfScript? script = null)
        {
            InitializeComponent();
            // Attached before the editor text is assigned below, so that assignment goes through
            // the preview handler.
            TxtUI.TextChanged += TxtUI_OnTextChanged;
            PreviewTip.Visibility =  Visibility.Collapsed;
            if (script == null)
            {
                _isEdit   = false;
                Title     = "新增脚本";
                _elfScript = new ElfScript(){Account = RuntimeData.CurrentUser.Account};
                SetPlatformIndex(RuntimeData.SoftType);
                TxtUI.Document.Text = "";
            }
            else
            {
                _isEdit   = true;
                Title     = "编辑脚本 - " + script.Name;
                _elfScript = script;
                CmbType.IsEnabled        = false;
                CmbType.SelectedIndex    = script.Type ==  ElfScriptType.Local ? 0 : 1;
                PlatformType.IsEnabled   = false;
                SetPlatformIndex(script.SoftType);
                TxtName.Text             = script.Name;
                TxtFolder.Text           = script.Folder;
                // A keyword takes precedence over the URL when both are set.
                TxtUrl.Text              = script.Keyword ?? script.Url;
                TxtDesc.Text             = script.Desc;
                TxtUI.Document.Text      = script.UIContent ?? "";
                ckbAutoUiBinding.IsChecked = script.IsAutoUIBinding;
                PreviewTip.Visibility =  Visibility.Visible; //是否显示预览提示
            }
        }

        private void SetPlatformIndex(SoftType type)
        {
            // The combo index is the SoftType value, so the items must stay in enum order. The
            // save path casts the index back.
            PlatformType.SelectedIndex = (int)type;
        }

        private void TxtUI_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            
            // The preview is rebuilt on every edit. Debug is enabled only while the text yields a
            // preview.
            PreviewControl.Content = ElfConfigServer.PreviewConfigUI(TxtUI.Document.Text);
            BtnDebug.IsEnabled     = PreviewControl.Content != null;
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://account.touchsprite.com/show-ui") { UseShellExecute = true });
        }

        private void BtnDebug_OnClick(object sender, RoutedEventArgs e)
        {
            // Only a TabControl preview can be debugged. Each saved setting is shown as one
            // key=value line.
            if (PreviewControl.Content is TabControl control)
            {
                var config = ElfConfigServer.SaveConfig(control);
                if(config==null) return;
                var dict = config.ConfigDictionary;
                var sb   = new StringBuilder();
                foreach (var kv in dict)
                {
                    sb.AppendLine($"{kv.Key}={kv.Value}");
                }

                var winCode = new WinCode("调试", sb.ToString(), "Lua");
                winCode.ShowDialog();
            }
        }
        
        private void BtnGenerateUICode_OnClick(object sender, RoutedEventArgs e)
        {
            // Nothing is shown when the script folder has no script.json.
            var path = Path.Combine(_elfScript.Folder, "script.json");
            if (File.Exists(path))
            {
                var content = File.ReadAllText(path);
                var code = TouchElfConfigServer.GenerateUICode(content);
                var winCode = new WinCode("触摸精灵代码", code, "Lua");
                winCode.ShowDialog();
            }
        }

        private async void BtnSave_OnClick(object sender, RoutedEventArgs e)
        {
            // Index 0 saves a local folder and anything else a remote source. Duplicate checks
            // compare exactly after trimming, and in edit mode they exclude the script's own Id.
            if (CmbType.SelectedIndex == 0)//本地
            {
                var name = TxtName.Text.Trim(); 
                if (string.IsNullOrWhiteSpace(name))
                {
                    ZMessageBox.Show("请输入名称");
                    return;
                }
                if (_isEdit)
                {
                    if (RuntimeData.Scripts.Any(x=>x.Name==name&&x.Id!=_elfScript.Id))
                    {
                        ZMessageBox.Show(name+" 名字已经存在");
                        return;
                    }
                }
                else
                {
                    if (RuntimeData.Scripts.Any(x=>x.Name==name))
                    {
                        ZMessageBox.Show(name+" 名字已经存在");
                        return;
                    }
                }
                _elfScript.Name = name;
                if (string.IsNullOrWhiteSpace(TxtFolder.Text))
                {
                    ZMessageBox.Show("请选择脚本文件夹");
                    return;
                }
                //检查脚本文件夹中是否包含执行文件
                var folderFiles =  Directory.GetFiles(TxtFolder.Text);
                if ( !ElfSourceUpdateServer.HasRunFile(folderFiles))
                {
                    ZMessageBox.Show("选择的文件夹中不包含可执行脚本");
                    return;
                }

                // The folder's MD5 is stored with the script.
                _elfScript.FileMd5    = ElfAutoUpdateServer.GetFolderMd5(TxtFolder.Text);
                _elfScript.Type       = ElfScriptType.Local;
                _elfScript.Desc       = TxtDesc.Text;
                _elfScript.SoftType   = (SoftType)PlatformType.SelectedIndex;
                _elfScript.UIContent  = TxtUI.Document.Text.Trim();       
                
            }
            else
            {
                if (string.IsNullOrWhiteSpace(TxtUrl.Text))
                {
                    ZMessageBox.Show("请输入关键字或者源地址");
                    return;
                }
                
                // The trimmed text is written back, so the duplicate check and the stored Url or
                // Keyword both use it.
                TxtUrl.Text   = TxtUrl.Text.Trim();
                // Every return after this point must clear IsBusy first.
                Indicator.IsBusy = true;
                // CheckApi also refreshes the preview. Any failure comes back as null.
                var updateInfo = await CheckApi(TxtUrl.Text);
                if (updateInfo == null)
                {
                    Indicator.IsBusy = false;
                    ZMessageBox.Show("源地址无效");
                    return;
                }
                if (_isEdit)
                {
                    // This compares against the stored Url only, so a script stored by Keyword is
                    // not matched here.
                    if (RuntimeData.Scripts.Any(x=>x.Url==TxtUrl.Text&&x.Id!=_elfScript.Id))
                    {
                        Indicator.IsBusy = false;
                        ZMessageBox.Show(TxtUrl.Text+" 数据源已经存在");
                        return;
                    }
                }
                else
                {
                    if (RuntimeData.Scripts.Any(x=>x.Url==TxtUrl.Text))
                    {
                        Indicator.IsBusy = false;
                        ZMessageBox.Show(TxtUrl.Text+" 数据源已经存在");
                        return;
                    }
                }
                //检查moduleId是否存在
                if (string.IsNullOrWhiteSpace(updateInfo.ModuleId))
                {
                    Indicator.IsBusy = false;
                    ZMessageBox.Show("源地址moduleId属性无效");
                    return;
                }
                //限制moduleId
                if (_isEdit)
                {
                    if (RuntimeData.Scripts.Any(x=>x.ModuleId==updateInfo.ModuleId&&x.Id!=_elfScript.Id))
                    {
                        Indicator.IsBusy = false;
                        ZMessageBox.Show("该脚本已经存在，无法重复添加");
                        return;
                    }
                }
                else
                {
                    if (RuntimeData.Scripts.Any(x=>x.ModuleId==updateInfo.ModuleId))
                    {
                        Indicator.IsBusy = false;
                        ZMessageBox.Show("该脚本已经存在，无法重复添加");
                        return;
                    }
                }
                
                
                //检查是否是zip
                if (!updateInfo.ResUrl.EndsWith(".zip"))
                {
                    Indicator.IsBusy = false;
                    ZMessageBox.Show("源地址资源必须是zip");
                    return;
                }
                //先下载资源
                var dir = ElfSourceUpdateServer.GetDir(updateInfo);
                // The package has to be downloaded before its contents can be checked for a run
                // file.
                var downloadRes =  await ElfSourceUpdateServer.DownloadRes(updateInfo, dir);
                //检查是否包含run文件
                if ( !ElfSourceUpdateServer.HasRunFile(downloadRes))
                {
                    Indicator.IsBusy = false;
                    ZMessageBox.Show("源地址资源异常，请联系源地址提供者");
                    return;
                }
                Indicator.IsBusy = false;
                _elfScript.Folder       = dir;
                _elfScript.Name         = updateInfo.Name;
                _elfScript.ModuleId     = updateInfo.ModuleId;
                _elfScript.Version      = updateInfo.Version;
                // Version and NewVersion both start at the fetched version.
                _elfScript.NewVersion   = updateInfo.Version;
                _elfScript.Desc         = updateInfo.Desc;
                _elfScript.DateTime     = updateInfo.DateTime;
                _elfScript.UIContent    = updateInfo.UIContent;
                _elfScript.SoftType     = (SoftType)PlatformType.SelectedIndex;
                _elfScript.Type         = ElfScriptType.NetWork;
                // Only text starting with "http:" is kept as Url. All other text is kept as
                // Keyword.
                if (TxtUrl.Text.StartsWith("http:"))
                {
                    _elfScript.Url = TxtUrl.Text;
                }
                else
                {
                    _elfScript.Keyword = TxtUrl.Text;
                }
            }

            // Both branches end here, and the stored time is the moment of saving.
            _elfScript.DateTime = DateTime.Now;
            // A new script is persisted first, then added to the runtime cache. In edit mode, the
            // group, device and plan configs that use this script are refreshed before the
            // database update. Devices with no Config are skipped.
            if (!_isEdit)//新增
            {
                //保存到数据库
                SingleInstance<ElfScriptProvider>.Instance.Add(_elfScript);
                //更新本地缓存
                RuntimeData.Scripts.Add(_elfScript);
            }
            else//编辑
            {
                //更新分组配置和设备配置
                foreach (var groupInfo in RuntimeData.GroupInfos.Where(x=>x.ScriptId==_elfScript.Id))
                {
                    groupInfo.RefreshGroupConfig();
                }
                foreach (var elfInfo in RuntimeData.ElfInfos.Where(x=>x.Config!=null&&x.Group?.Script?.Id == _elfScript.Id))
                {
                    elfInfo.RefreshConfig();
                }
                foreach (var configPlan in RuntimeData.ConfigPlans.Where(x=>x.ScriptId==_elfScript.Id))
                {
                    configPlan.RefreshConfig();
                }

                //更新数据库
                SingleInstance<ElfScriptProvider>.Instance.Update(_elfScript);
            }
            
            // Reached only after every check has passed, so the caller sees true.
            DialogResult = true;
        }

        
        /// <summary>
        /// Any exception is swallowed and returns null. On success the fetched UI content is stored
        /// on the info and previewed, so both Save and Check refresh the preview.
        /// </summary>
        private async Task<ElfUpdateInfo?> CheckApi(string uri)
        {
            try
            {
                var info = await ElfSourceUpdateServer.GetUpdateInfo(uri);
                if (info != null)
                {
                    //获取UI配置并展示配置
                    var content = await ElfSourceUpdateServer.GetUiContent(info);
                    info.UIContent = content;
                    PreviewControl.Content = ElfConfigServer.PreviewConfigUI(content);
                    BtnDebug.IsEnabled = PreviewControl.Content != null;
                }

                return info;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return null;
            }
        }

        private async void BtnCheckSource_OnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtUrl.Text))
            {
                ZMessageBox.Show("关键字/源地址无效");
                return;
            }
            Indicator.IsBusy = true;
            var updateInfo = await CheckApi(TxtUrl.Text);
            if (updateInfo == null)
            {
                Indicator.IsBusy = false;
                ZMessageBox.Show("关键字/源地址无效");
            }
            else
            {
                // The tip is shown only after a successful check.
                PreviewTip.Visibility =  Visibility.Visible;
            }
            Indicator.IsBusy = false;
        }

        private void BtnFolder_OnClick(object sender, RoutedEventArgs e)
        {
            var dialog = new CommonOpenFileDialog
            {
                Title = "选择脚本文件夹",
                Multiselect  = false,
                IsFolderPicker = true
            };
            //打开对话框方法
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // Picking a folder updates both the text box and the script. The name is filled
                // from the folder's last segment only when it is empty.
                TxtFolder.Text = _elfScript.Folder = dialog.FileName;
                //输入脚本名字和说明
                if (string.IsNullOrWhiteSpace(TxtName.Text))
                {
                    TxtName.Text = Path.GetFileName(dialog.FileName);
                }
                // This replaces the UI editor text with script.json when present, and otherwise
                // empties it.
                ReadScriptJson();
            }
        }

        private void HyperlinkCode_OnClick(object sender, RoutedEventArgs e)
        {
            var resourceUri = new Uri("/Resources/luacode.txt", UriKind.Relative);
            StreamResourceInfo info = Application.GetResourceStream(resourceUri);
            if (info != null)
            {
                var sr = new StreamReader(info.Stream, Encoding.UTF8);
                var win = new WinCode("代码", sr.ReadToEnd(), "Lua");
                win.MinimizeBox            = false;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                win.Owner = this;
                win.ShowDialog();
            }
        }

        private void BtnHidePreviewTip_OnClick(object sender, RoutedEventArgs e)
        {
            PreviewTip.Visibility = Visibility.Collapsed;
        }

        private void CkbAutoUiBinding_OnClick(object sender, RoutedEventArgs e)
        {
            // Unchecking leaves the current UI content. A failed read unchecks the box again.
            if (ckbAutoUiBinding.IsChecked == true)
            {
                var result = ReadScriptJson();
                if (!result)
                {
                    ZMessageBox.Show(this,"本地文件夹中必须包含script.json才能自动绑定");
                }
            }
        }

        /// <summary>
        /// Returns true only when the script folder holds script.json, which is read as UTF-8 and
        /// also turns on auto binding. Otherwise the editor text and UIContent are cleared and auto
        /// binding is turned off.
        /// </summary>
        private bool ReadScriptJson()
        {
            //绑定页面布局
            if (_elfScript?.Folder != null)
            {
                var scriptJson = Path.Combine(_elfScript.Folder, "script.json");
                if (File.Exists(scriptJson))
                {
                    ckbAutoUiBinding.IsChecked = true;
                    _elfScript.IsAutoUIBinding = true;
                    _elfScript.UIContent       = File.ReadAllText(scriptJson,Encoding.UTF8);
                    TxtUI.Document.Text        = _elfScript.UIContent;
                    return true;
                }
            }
            TxtUI.Document.Text        = String.Empty;
            if (_elfScript != null)
            {
                _elfScript.UIContent       = String.Empty;
                _elfScript.IsAutoUIBinding = false;
            }
            ckbAutoUiBinding.IsChecked = false;
            return false;
        }
    }
}
