/*
 * Backs the AI management view with a filtered view over the shared RuntimeData.AIYOLOs list,
 * commands to add, edit, delete and test models, and the port and on/off state of the AI HTTP
 * listener. Add and edit open a WinNewAI dialog. Delete removes the model through the provider and
 * from the shared list, then reindexes. Testing asks for an image and either shows OCR text or
 * draws detections onto the bitmap and opens a saved JPEG copy. OpenServer checks the port, writes
 * it to the user config, and starts or stops AIHttpListenerServer depending on the flag and
 * RuntimeData.AllowUseAI.
 */
using GalvaTro.Wpf.Util.Extensions;
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Entitys;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ZdfFlatUI;
using GalvaTro.Models.Datas;
using ElfControl.Providers;
using static ElfControl.Extensions.Extensions;
using ElfControl.Views;
using System.Windows.Data;
using ElfControl.Servers;

namespace ElfControl.ViewModels
{
    public class UCAIViewModel : ViewModelBase
    {
        public UCAIViewModel()
        {
            // In the designer the port is left unset, so the user config is not read at design
            // time.
            if (!this.IsInDesignMode())
            {
                HttpPort = GetUserConfig().AIHttpPort.ToString();
            }

            //新增AI
            AddAIYOLOCommand = new RelayCommand(() => 
            {
                new WinNewAI().ShowOwnerDialog();
            });
            //编辑AI
            EditAIYOLOCommand = new RelayCommand<AIYOLO>((ai) =>
            {
                new WinNewAI(ai).ShowOwnerDialog();
            },(ai) => ai != null && ai.Type == AIType.YOLO);
            //删除AI
            DelAIYOLOCommand = new RelayCommand<AIYOLO>((ai) =>
            {
                // Nothing is removed unless the user answers Yes. The provider deletes first, then
                // the model leaves the shared list, then the indices are refreshed.
                if (ZMessageBox.Show(System.Windows.Application.Current.MainWindow, "是否删除" + ai.Name + "？", "提示", MessageBoxButton.YesNo, EnumPromptType.Question) == System.Windows.MessageBoxResult.Yes)
                {
                    SingleInstance<AIYOLOProvider>.Instance.Del(ai);
                    RuntimeData.AIYOLOs.Remove(ai);
                    RuntimeData.RefreshAIYOLOIndex();
                }
            }, (ai) => ai != null && ai.Type == AIType.YOLO);
            //测试
            TestAIYOLOCommand = new RelayCommand<AIYOLO>(async (ai) =>
            {
                var fileName = SelectImageFileWpf();
                if (fileName != null)
                {
                    // OCR models return text directly, and a null or empty result is reported as
                    // no text found.
                    if (ai.Type == AIType.OCR)
                    {
                        var msg = ai.DetectOCR(fileName);
                        ZMessageBox.Show(string.IsNullOrEmpty(msg) ? "该图片检测不到文字信息" : msg);
                    }
                    else
                    {
                        // Every non-OCR type goes through DetectAsync on a Bitmap loaded from the
                        // chosen file. The bitmap is disposed after the result is handled, whether
                        // or not anything was found.
                        var source = new Bitmap(fileName);
                        var results = await ai.DetectAsync(source, 0.2);
                        if (results != null && results.Length > 0)
                        {
                            // Boxes are drawn into the same bitmap. It is then saved under a
                            // random name in a "temp" folder relative to the working directory,
                            // created on first use, and opened with the shell's default handler
                            // for JPEG files.
                            DrawYoloPrediction(source, results, Brushes.DodgerBlue, Brushes.DodgerBlue);
                            var dir = "temp";
                            if (!Directory.Exists(dir))
                            {
                                Directory.CreateDirectory(dir);
                            }
                            var tempFile = Path.Combine(dir, Path.GetRandomFileName() + ".jpg");
                            source.Save(tempFile, ImageFormat.Jpeg);
                            Process.Start(new ProcessStartInfo(tempFile) { UseShellExecute = true });
                        }
                        else
                        {
                            ZMessageBox.Show("该图片检测不到特征信息");
                        }
                        source.Dispose();
                    }
                }
            },(ai) => ai != null && ai.IsLoaded);

            DisplayAIYOLOs = new ListCollectionView(RuntimeData.AIYOLOs)
            {
                Filter = (o) =>
                {
                    if (string.IsNullOrEmpty(SearchText))
                    {
                        return true;
                    }
                    else
                    {
                        var ai = (AIYOLO)o;
                        if (ai.Name.Contains(SearchText))
                        {
                            return true;
                        }
                        return false;
                    }
                }
            };

            //如果有记录状态
            if (GetUserConfig().IsAIHttpOpen && RuntimeData.AllowUseAI)
            {
                IsHttpOpen = true;
            }
        }

        public ListCollectionView DisplayAIYOLOs
        {
            get;set;
        }
        public string SearchText
        {
            get => GetProperty(() => SearchText);
            set => SetProperty(() => SearchText, value, OnSearchText);
        }

        public bool IsHttpOpen
        {
            get => GetProperty(() => IsHttpOpen);
            set => SetProperty(() => IsHttpOpen, value);
        }

        public string HttpPort
        {
            get => GetProperty(() => HttpPort);
            // After each change, a value that does not parse as an int is rolled back. For
            // example, typing "80a" over "8080" restores "8080". If the old value parses, the
            // rollback does not trigger a further rollback.
            set => SetProperty(() => HttpPort, value, (old)=> 
            {
                if (!int.TryParse(HttpPort, out int port))
                {
                    HttpPort = old;
                }
            });
        }
        public RelayCommand AddAIYOLOCommand { get; set; }
        public RelayCommand<AIYOLO> EditAIYOLOCommand { get; set; }
        public RelayCommand<AIYOLO> TestAIYOLOCommand { get; set; }
        public RelayCommand<AIYOLO> DelAIYOLOCommand { get; set; }

        public void OnSearchText()
        {
            DisplayAIYOLOs.RefreshEx();
        }

        /// <summary>
        /// The port is checked first; on failure nothing else changes. When opening is refused
        /// because AllowUseAI is false, IsHttpOpen is forced back to false so the toggle reverts.
        /// IsAIHttpOpen in the config is written only after Start or Stop was reached.
        /// </summary>
        public void OpenServer(bool isOpen)
        {
            if (!int.TryParse(HttpPort, out int port))
            {
                ZMessageBox.Show("端口错误");
                return;
            }
            // The parsed port is written even when opening is refused below.
            GetUserConfig().AIHttpPort = port;
            if (isOpen)
            {
                if (!RuntimeData.AllowUseAI)
                {
                    IsHttpOpen = false;
                    ZMessageBox.Show("该功能必须设备量大于" + RuntimeData.AllowUseAICount + "台可开启");
                    return;
                }
                AIHttpListenerServer.Start();
            }
            else
            {
                AIHttpListenerServer.Stop();
            }
            GetUserConfig().IsAIHttpOpen = isOpen;
        }

        /// <summary>
        /// Returns the chosen path, or null when the dialog is cancelled or closed.
        /// </summary>
        private string SelectImageFileWpf()
        {
            var dialog = new OpenFileDialog
            {
                Filter = "(*.jpg,*.png,*.jpeg,*.bmp,*.gif)|*.jpg;*.png;*.jpeg;*.bmp;*.gif",//过滤文件类型
                Title = "选择一张待检测的图片"
            };
            if (dialog.ShowDialog() == true)
            {
                //获取图片源文件路径
                return dialog.FileName;
            }
            return null;
        }


        /// <summary>
        /// Modifies source in place. Each prediction gets a rectangle drawn with a pen of width 2,
        /// and its label with the probability to two decimals (for example "cat, 0.87") drawn at
        /// the box's top-left corner.
        /// </summary>
        private void DrawYoloPrediction(Bitmap source, YOLO.DetectData[] predictions, Brush boxColor, Brush labelColor)
        {
            if (predictions == null || predictions.Length == 0) return;
            using var font = new Font("Arial", 8f);
            using (var gd = Graphics.FromImage(source))
            {
                foreach (YOLO.DetectData prediction in predictions)
                {
                    using var pen = new Pen(boxColor, 2);
                    gd.DrawRectangle(pen, new Rectangle(prediction.x, prediction.y, prediction.width, prediction.height));
                    gd.DrawString($"{prediction.label}, {prediction.prob:0.00}", font, labelColor, prediction.x, prediction.y);
                }
            }
        }
    }
}
