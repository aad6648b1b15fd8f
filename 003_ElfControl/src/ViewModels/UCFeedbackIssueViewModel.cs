/*
 * Gathers a feedback text, a contact and image attachments, then submits them to the server and
 * notifies over TCP. FileUploadCommand turns an array of file paths into Attachment entries, and
 * DelCommand removes one. SubmitCommand first uploads each attachment that has no server path yet,
 * then posts the feedback with all server paths. On success it clears the form. Submitting is
 * enabled only while Issue is not blank.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Data;
using ElfControl.Entitys;
using ElfControl.Servers;

namespace ElfControl.ViewModels
{
    public class UCFeedbackIssueViewModel : ViewModelBase
    {
        public UCFeedbackIssueViewModel()
        {
            UploadFileList = new ObservableCollection<Attachment>();
            FileUploadCommand = new RelayCommand<object>(param =>
            {
                // Any parameter that is not an Array is ignored. The cap counts entries of this
                // call, not images added, so with four paths whose first is a .txt only two images
                // are added. Earlier calls are not counted.
                if (param is Array files)
                {
                    int len = files.Length;
                    if (files.Length > 3)
                        len = 3;   //最大3
                    for (var i = 0; i < len; i++)
                    {
                        string f = files.GetValue(i).ToString();
                        var fileExt = Path.GetExtension(f).ToLowerInvariant();
                        // The extension match ignores case, so a file ending in ".PNG" or ".JPG"
                        // is added too.
                        if (fileExt == ".bmp" || fileExt == ".jpeg" || fileExt == ".jpg" || fileExt == ".png")
                            UploadFileList.Add(new Attachment { FilePath = f, Name = Path.GetFileName(f), Extension = Path.GetExtension(f) });
                    }
                }
            });

            DelCommand = new RelayCommand<object>(param =>
            {
                // The parameter is cast to Attachment, so a value of another type throws. An
                // attachment not in the list leaves it unchanged.
                UploadFileList.Remove((Attachment)param);
            });

            SubmitCommand = new RelayCommand(async () =>
            {
                using (BusyFactory.Start())
                {
                    foreach (var attachment in UploadFileList)
                    {
                        // Attachments that already have a ServerPath are skipped. A retry after a
                        // failed submit therefore reuses earlier uploads.
                        if (string.IsNullOrWhiteSpace(attachment.ServerPath))
                        {
                            var u = await ApiServer.UploadFile(attachment.FilePath);
                            if (u != null)
                                attachment.ServerPath = u.path;
                            else
                            {
                                ZdfFlatUI.ZMessageBox.Show("上传图片发生异常");
                                // One failed upload ends the whole submit, and the using block
                                // still ends the busy state. Uploads that finished before it keep
                                // their ServerPath.
                                return;
                            }
                        }
                    }
                    // For example, contact "abc" and account "u1" give "abc[u1]". A null Contact
                    // gives "[u1]".
                    var account = Contact + "[" + RuntimeData.CurrentUser.Account + "]";
                    var res = await ApiServer.Feedback(Issue, account, UploadFileList.Select(x => x.ServerPath).ToList());
                    if (res != null && res.ErrorCode == 0 && res.Data)
                    {
                        // The TCP notice is sent only after the API reports success, and the form
                        // is cleared only after that.
                        await TCPServer.Instance.FeedbackIssue(Issue, account);
                        Issue = string.Empty;
                        Contact = string.Empty;
                        UploadFileList.Clear();
                        ZdfFlatUI.ZMessageBox.Show("提交成功，感谢您的支持");
                    }
                    else
                    {
                        if (res != null)
                            Console.WriteLine(res.Msg);
                        ZdfFlatUI.ZMessageBox.Show("提交失败，服务器可能繁忙，请稍后再试");
                    }
                }
            }, () => !string.IsNullOrWhiteSpace(Issue));
        }

        public ObservableCollection<Attachment> UploadFileList
        {
            get => GetProperty<ObservableCollection<Attachment>>(() => UploadFileList);
            set => SetProperty(() => UploadFileList, value);
        }

        public string Issue
        {
            get => GetProperty(() => Issue);
            set => SetProperty(() => Issue, value);
        }

        public string Contact
        {
            get => GetProperty(() => Contact);
            set => SetProperty(() => Contact, value);
        }

        public RelayCommand<object> FileUploadCommand { get; }

        public RelayCommand<object> DelCommand { get; }

        public RelayCommand SubmitCommand { get; }
    }
}
