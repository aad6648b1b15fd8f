/*
 * Backs the code-sample view. Each menu entry names a resource file and a language, and selecting
 * an entry loads that resource as UTF-8 text into Content and into the editor's TextDocument. The
 * constructor creates the document before assigning SelectedMenu, because the selection callback
 * writes into it.
 */
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Entitys;
using ICSharpCode.AvalonEdit.Document;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace ElfControl.ViewModels
{
    public class UCLuaInterfaceViewModel : ViewModelBase
    {
        public UCLuaInterfaceViewModel()
        {
            Document = new TextDocument();
            // Arg is the file name looked up under /Resources/. Language is the value published
            // with the loaded text, "Lua" or "JavaScript" here.
            MenuList =
            [
                new() { GroupName = "触动代码示例" ,Name = "综合例子",Arg="ts_code.lua",Language="Lua"},
                new() { GroupName = "触动代码示例" ,Name = "基于企业UI开发",Arg="enterprise.lua",Language="Lua"},
                new() { GroupName = "触动代码示例" ,Name = "基于便捷UI开发",Arg="profession.lua",Language="Lua"},
                new() { GroupName = "触动代码示例" ,Name = "zk.lua",Arg="zk_ts.lua",Language="Lua"},

                new() { GroupName = "触摸代码示例" ,Name = "综合例子",Arg="te_code.lua",Language="Lua"},
                new() { GroupName = "触摸代码示例" ,Name = "zk.lua",Arg="zk_te.lua",Language="Lua"},
                
                new() { GroupName = "EasyClick示例" ,Name = "综合例子",Arg="easyclick.js",Language="JavaScript"},
                new() { GroupName = "EasyClick示例" ,Name = "zkHelper.js",Arg="zkHelper.js",Language="JavaScript"},
            ];
            // Selecting the first entry loads its sample immediately.
            SelectedMenu = MenuList.First();
        }

        public ObservableCollection<MenuInfo> MenuList
        {
            get => GetProperty(() => MenuList);
            set => SetProperty(() => MenuList, value);
        }

        public MenuInfo SelectedMenu
        {
            get => GetProperty(() => SelectedMenu);
            set => SetProperty(() => SelectedMenu, value, OnSelectedMenuChange);
        }

        public string Content
        {
            get => GetProperty(() => Content);
            set => SetProperty(() => Content, value);
        }

        public TextDocument Document
        {
            get => GetProperty(() => Document);
            set => SetProperty(() => Document, value);
        }

        public string Language 
        {
            get => GetProperty(() => Language);
            set => SetProperty(() => Language, value);
        }

        /// <summary>
        /// Arg is resolved as a relative URI under /Resources/. When GetResourceStream returns
        /// null, the previous text and language stay as they were.
        /// </summary>
        public void OnSelectedMenuChange()
        {
            if (SelectedMenu != null)
            { 
                var uri = new Uri("/Resources/" + SelectedMenu.Arg, UriKind.Relative);
                var info = Application.GetResourceStream(uri);
                if (info != null)
                {
                    using var reader = new StreamReader(info.Stream, Encoding.UTF8);
                    Content = reader.ReadToEnd();
                    // Only the text of the existing Document is replaced, not the object, so
                    // anything bound to that document keeps the same instance.
                    Document.Text = Content;
                    Language = SelectedMenu.Language;
                }
            }
        }
    }
}
