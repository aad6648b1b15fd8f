/*
 * Drives the home navigation with a fixed menu of pages grouped by category and a cache from menu
 * entry to the page control made for it. Entries marked IsInit get their control created in the
 * constructor. Other entries get theirs created by reflection the first time they are selected,
 * and the control is reused afterwards. Each selection change sets PageContent to the cached or
 * new instance.
 */
using GalvaTro.Util;
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Entitys;
using ElfControl.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace ElfControl.ViewModels
{
    public class UCHomeViewModel : BindableBase
    {
        /// <summary>
        /// Keyed by MenuInfo instance, so a page control keeps its state across later selections of
        /// the same entry.
        /// </summary>
        private readonly Dictionary<MenuInfo, object> _pageDictionary = [];

        public UCHomeViewModel()
        {
            MenuList =
            [
                new MenuInfo {Name = "我的设备", GroupName = MenuIType.中控.ToString(),ContentType=typeof(UCElfList)},
                new MenuInfo {Name = "脚本管理", GroupName = MenuIType.中控.ToString(), ContentType=typeof(UCScript)},
                new MenuInfo {Name = "AI管理", GroupName = MenuIType.中控.ToString(), ContentType=typeof(UCAI)},
                new MenuInfo {Name = "系统设置", GroupName = MenuIType.设置.ToString(), ContentType=typeof(UCSetup),IsInit = true},
                new MenuInfo {Name = "PING", GroupName = MenuIType.工具.ToString(), ContentType=typeof(UCToolPing)},
                new MenuInfo {Name = "DEB安装", GroupName = MenuIType.工具.ToString(), ContentType=typeof(UCToolUsbDeb)},
                new MenuInfo {Name = "使用教程", GroupName = MenuIType.文档.ToString(), ContentType=typeof(UCDocs)},
                new MenuInfo {Name = "代码示例", GroupName = MenuIType.文档.ToString(), ContentType=typeof(UCLuaInterface)},
                new MenuInfo {Name = "调试日志", GroupName = MenuIType.其他.ToString(), ContentType=typeof(UCDebugLog),IsInit = true},
                new MenuInfo {Name = "更新日志", GroupName = MenuIType.其他.ToString(), ContentType=typeof(UCUpdateLog)},
                new MenuInfo {Name = "问题反馈", GroupName = MenuIType.其他.ToString(), ContentType=typeof(UCFeedbackIssue)},
                new MenuInfo {Name = "关于软件", GroupName = MenuIType.其他.ToString(), ContentType=typeof(UCAbout)}
            ];

            // Two entries in the list carry IsInit, and both are built eagerly here.
            foreach (var menuInfo in MenuList.Where(x => x.IsInit))
            {
                _pageDictionary.Add(menuInfo, Activator.CreateInstance(menuInfo.ContentType));
            }

            // Assigning SelectedMenu runs OnChange, so the first entry's page is created and shown
            // during construction.
            SelectedMenu = MenuList.First();
            ShowGroup = true;
        }

        public ObservableCollection<MenuInfo> MenuList
        {
            get => GetProperty(() => MenuList);
            set => SetProperty(() => MenuList, value);
        }

        public MenuInfo SelectedMenu
        {
            get => GetProperty(() => SelectedMenu);
            set => SetProperty(() => SelectedMenu, value, OnChange);
        }

        public bool ShowGroup
        {
            get => GetProperty(() => ShowGroup);
            set => SetProperty(() => ShowGroup, value);
        }

        public object PageContent
        {
            get => GetProperty(() => PageContent);
            set => SetProperty(() => PageContent, value);
        }

        /// <summary>
        /// When the argument is null, the first menu entry is used for the lookup. A cached control
        /// is reused. Otherwise, if the entry has a ContentType, a new instance is made with
        /// Activator, which needs a public parameterless constructor. Creation is timed through
        /// WatchHelper, and the instance is cached and shown. An entry without a ContentType leaves
        /// PageContent unchanged.
        /// </summary>
        public void OnChange(MenuInfo info)
        {
            var curInfo = SelectedMenu;
            if (info == null)
            {
                curInfo = MenuList.First();
            }

            if (_pageDictionary.ContainsKey(curInfo))
            {
                PageContent = _pageDictionary[curInfo];
            }
            else if (curInfo.ContentType != null)
            {
                using (WatchHelper.BeginWatch(this, "Init Page " + SelectedMenu.Name))
                {
                    PageContent = _pageDictionary[SelectedMenu] = Activator.CreateInstance(curInfo.ContentType);
                }
            }
        }
    }
}
