/*
 * Turns a script's configuration UI definition into WPF input controls and reads the entered
 * values back. The definition can be JSON in either the ElfConfig or the ElfConfigV1 layout, or a
 * line script of UINew/UILabel/... calls, and is parsed into an ElfConfig. ShowConfigUI keeps at
 * most one window open, tracked in _lastConfigWindow, and builds it with GeneratePage. Each input
 * control carries a ControlTag, which SaveConfig uses to produce an id-to-value dictionary plus a
 * "ui_tb_input::::" text; InsertConfigValue then adds server and time entries before okAction
 * receives them. The VerType set during parsing decides whether values are stored as option
 * indexes (QY) or as shown text (ZY). GetDefaultConfig and DiffDefaultConfig derive defaults from
 * the same definition and align a saved dictionary with a changed UI.
 */
using Newtonsoft.Json;
using GalvaTro.Util.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ElfControl.Entitys;
using ElfControl.Extensions;
using System.Text.RegularExpressions;
using ZdfFlatUI;
using GalvaTro.Util;
using System.IO;

namespace ElfControl.Servers.TouchSprite;

/// <summary>
/// 精灵全能助手脚本配置
/// </summary>
public static class ElfConfigServer
{
    /// <summary>
    /// The window ShowConfigUI opened last. It is closed before a new one opens, so at most one
    /// config window from here stays open. The delete and save buttons set it to null when they
    /// close the window.
    /// </summary>
    private static Window _lastConfigWindow;

    /// <summary>
    /// 读取配置文件
    /// </summary>
    /// <param name="path"></param>
    /// <param name="hashCode"></param>
    /// <returns></returns>
    private static ElfConfig ReadConfigFile(string path, out int hashCode)
    {
        // Zero is the hash callers get when the file is missing or cannot be read.
        hashCode = 0;
        if (!File.Exists(path))
            return null;

        try
        {
            var fileContent = File.ReadAllText(path);

            // The hash of the raw text is taken before parsing, so a file that reads but fails to
            // deserialize still hands back its hash alongside null. DiffDefaultConfig compares
            // hashes of this kind to skip work when the UI text has not changed.
            hashCode = fileContent.GetHashCode();

            // Only the JSON ElfConfig layout is read here; the UINew script and the ElfConfigV1
            // layout that ConvertElfConfig accepts are not tried.
            return JsonConvert.DeserializeObject<ElfConfig>(fileContent);
        }
        catch (Exception)
        {
        }

        return null;
    }


    #region 配置

    /// <summary>
    /// 获取默认配置
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static Dictionary<string, object> GetDefaultConfig(string path)
    {
        // Blank paths give null. The file hash is discarded, and a missing or unreadable file also
        // ends in null through the other overload.
        if (string.IsNullOrWhiteSpace(path)) return null;

        var elfConfig = ReadConfigFile(path, out var hashCode);

        return GetDefaultConfig(elfConfig);
    }


    /// <summary>
    /// 获取默认配置
    /// </summary>
    /// <returns></returns>
    public static Dictionary<string, object> GetDefaultConfig(ElfConfig elfConfig)
    {
        // Builds one entry per input control, keyed by its id; labels and unknown types add
        // nothing. Add throws ArgumentException on a repeated id, which this method does not
        // catch, though DiffDefaultConfig does.
        if (elfConfig == null) return null;

        var cfg = new Dictionary<string, object>();
        foreach (var pages in elfConfig.Params.pages)
        {
            foreach (var elfPage in pages)
            {
                switch (elfPage.type)
                {
                    case "RadioGroup":
                        // An empty selection defaults to "0", the index of the first option, the
                        // same fallback GeneratePage uses for radio groups.
                        cfg.Add(elfPage.id, string.IsNullOrWhiteSpace(elfPage.select) ? "0" : elfPage.select);
                        break;
                    case "Edit":
                        cfg.Add(elfPage.id, string.IsNullOrEmpty(elfPage.text) ? "" : elfPage.text);
                        break;
                    case "CheckBoxGroup":
                        // A comma in the id means one key per option: select holds the checked
                        // option indexes joined by '@', and list holds the option texts. Example:
                        // id "a,b,c", select "0@2" and list "x,y,z" give a="x", b="" and c="z".
                        // list needs at least as many entries as there are ids.
                        if (elfPage.id.Contains(','))
                        {
                            var ids = elfPage.id.Split(',');
                            var selects = elfPage.select.Split('@');
                            var lists = elfPage.list.Split(',');
                            for (var j = 0; j < ids.Length; j++)
                            {
                                var key = ids[j];
                                // Contains compares whole array entries, so index "1" does not
                                // match a selected "12".
                                cfg.Add(key, selects.Contains(j.ToString()) ? lists[j] : "");
                            }
                        }
                        else
                        {
                            // A single id keeps the '@'-joined index string as it stands, e.g.
                            // "0@2", or an empty string.
                            cfg.Add(elfPage.id, !string.IsNullOrWhiteSpace(elfPage.select) ? elfPage.select : "");
                        }

                        break;
                    case "ComboBox":
                        cfg.Add(elfPage.id, !string.IsNullOrWhiteSpace(elfPage.select) ? elfPage.select : "");
                        break;
                }
            }
        }

        return cfg;
    }

    /// <summary>
    /// 对比默认文件是否存在新·旧的
    /// </summary>
    /// <param name="uiContent"></param>
    /// <param name="config"></param>
    /// <param name="configHashCode"></param>
    /// <returns></returns>
    public static int DiffDefaultConfig(string uiContent, Dictionary<string, object> config, int configHashCode)
    {
        // Aligns a saved dictionary in place with the controls that a UI text defines, and returns
        // that text's hash for the caller to store. It returns 0 and leaves config untouched when
        // the hash is unchanged, the text does not parse, or anything throws, such as a repeated
        // id.
        try
        {
            // A null uiContent throws here and so yields 0.
            var hashCode = uiContent.GetHashCode();
            if (hashCode == configHashCode) return 0;

            var elfConfig = ConvertElfConfig(uiContent);

            var defaultConfig = GetDefaultConfig(elfConfig);
            if (defaultConfig == null) return 0;

            // Keys the new UI introduces get their default values; keys that already exist keep
            // their saved values.
            foreach (var defaultKv in defaultConfig)
            {
                if (!config.ContainsKey(defaultKv.Key))
                {
                    config.Add(defaultKv.Key, defaultKv.Value);
                }
            }

            // Keys are collected first because removing from a Dictionary while enumerating it
            // throws. Every key the defaults lack is dropped, including entries like those
            // InsertConfigValue writes. Example: saved {a:"1", old:"2"} with defaults {a:"0",
            // b:""} ends as {a:"1", b:""}.
            var deleteKeys = new List<string>();
            foreach (var kv in config)
            {
                if (!defaultConfig.ContainsKey(kv.Key))
                {
                    deleteKeys.Add(kv.Key);
                }
            }

            foreach (var key in deleteKeys)
            {
                config.Remove(key);
            }

            return hashCode;
        }
        catch (Exception)
        {
        }

        return 0;
    }

    #endregion


    /// <summary>
    /// 创建配置信息
    /// </summary>
    /// <returns></returns>
    public static ShowUICfg CreateUiShowConfig(string uiContent, Dictionary<string, object> config)
    {
        // Returns null when the text does not parse, has no Params.id, or building the text
        // throws.
        var elfConfig = ConvertElfConfig(uiContent);
        if (elfConfig == null) return null;
        if (elfConfig.Params.id == null) return null;

        try
        {
            var showUiConfig = new ShowUICfg
            {
                name = elfConfig.Params.id
            };

            // ui_tb_input::::key$$$value$$$EnumControl###
            var strBuilder = new StringBuilder("ui_tb_input::::");
            // With a null config the content is just the "ui_tb_input::::" prefix.
            if (config != null)
            {
                foreach (var pages in elfConfig.Params.pages)
                {
                    foreach (var elfPage in pages)
                    {
                        if (elfPage == null) continue;
                        if (elfPage.id == null) continue;

                        // Only ids present in the dictionary are written, in page order. A check
                        // box group whose id lists several keys is written only if the joined id
                        // is itself a key.
                        if (!config.ContainsKey(elfPage.id)) continue;

                        switch (elfPage.type)
                        {
                            case "RadioGroup":
                                strBuilder.Append($"{elfPage.id}$$${config[elfPage.id]}$$$RadioGroup###");
                                break;
                            case "Edit":
                                strBuilder.Append($"{elfPage.id}$$${config[elfPage.id]}$$$Edit###");
                                break;
                            case "CheckBoxGroup":
                                // Check box group and combo box entries have no "$$$" between the
                                // value and the type name, the same layout SaveConfig writes.
                                strBuilder.Append($"{elfPage.id}$$${config[elfPage.id]}CheckBoxGroup###");
                                break;
                            case "ComboBox":
                                strBuilder.Append($"{elfPage.id}$$${config[elfPage.id]}ComboBox###");
                                break;
                        }
                    }
                }
            }

            // TrimEnd removes the '#' characters left by the last entry's separator.
            showUiConfig.content = strBuilder.ToString().TrimEnd("###".ToCharArray());

            return showUiConfig;
        }
        catch (Exception)
        {
            // ignore
        }

        return null;
    }

    /// <summary>
    /// 预览制作的UI
    /// </summary>
    /// <param name="uiText"></param>
    /// <returns></returns>
    public static FrameworkElement PreviewConfigUI(string uiText)
    {
        // Any failure to parse or build gives null instead of throwing.
        if (string.IsNullOrWhiteSpace(uiText)) return null;

        try
        {
            var list = ConvertElfConfig(uiText);
            if (list == null)
            {
                return null;
            }

            return PreviewConfigUI(list);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// 预览制作的UI
    /// </summary>
    /// <param name="configs"></param>
    /// <returns></returns>
    public static FrameworkElement PreviewConfigUI(ElfConfig configs)
    {
        // titles is a comma-separated list with one title per page; any other count gives null.
        // Example: titles "Main,More" needs exactly two pages.
        var titleArray = configs.Params.titles.Split(',');
        if (titleArray.Length != configs.Params.pages.Count)
        {
            return null;
        }

        // No saved values are passed, so the preview shows each control's defaults.
        var tabControl = GeneratePage(configs.Type, configs.Params.pages, titleArray, null);

        return tabControl;
    }


    /// <summary>
    /// 显示配置窗口
    /// </summary>
    /// <param name="uiContent"></param>
    /// <param name="config">[可选]传入配置参数</param>
    /// <param name="showModifyMode"></param>
    /// <param name="okAction"></param>
    /// <param name="deleteAction"></param>
    public static void ShowConfigUI(string uiContent, Dictionary<string, object> config, bool showModifyMode, Action<UIConfigData> okAction,
        Action deleteAction)
    {
        try
        {
            // The previous window is closed first, even when the new text then turns out to be
            // blank or invalid.
            if (_lastConfigWindow != null)
            {
                _lastConfigWindow.Close();
            }

            if (string.IsNullOrWhiteSpace(uiContent)) return;

            var configs = ConvertElfConfig(uiContent);
            if (configs == null) return;

            // Width and height come from the definition as text. Values that do not parse fall
            // back to 520 by 740, and height is capped at 740 so a taller definition does not
            // enlarge the window.
            if (!int.TryParse(configs.Params.width, out var width))
            {
                width = 520;
            }

            if (!int.TryParse(configs.Params.height, out var height))
            {
                height = 740;
            }

            if (height > 740)
            {
                height = 740;
            }

            // A title count that differs from the page count ends the call silently, with no
            // window shown.
            var titleArray = configs.Params.titles.Split(',');
            if (titleArray.Length != configs.Params.pages.Count)
            {
                return;
            }

            var window = new ZWindow
            {
                Width = width,
                Height = height,
                MaximizeBox = false,
                MinimizeBox = false,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Title = "脚本配置",
                Topmost = true,
                FontSize = 14
            };

            // Saved values in config override the definition's defaults in the built controls.
            var tabControl = GeneratePage(configs.Type, configs.Params.pages, titleArray, config);
            // Row 0 takes the remaining height for the tabs and row 1 sizes to the button bar. The
            // tab control lands in row 0 because no row is set on it.
            var mainPanel = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(),
                    new RowDefinition()
                        { Height = GridLength.Auto }
                }
            };

            mainPanel.Children.Add(tabControl);

            var bPanel = new DockPanel();

            var delButton = new FlatButton
            {
                Margin = new Thickness(5, 5, 10, 10),
                Background = Brushes.IndianRed,
                Content = "删除配置",
                Width = 80,
                Height = 30
            };

            // Deletion asks for confirmation, then closes the window and clears _lastConfigWindow
            // before invoking deleteAction, which must not be null.
            delButton.Click += (s, e) =>
            {
                if (ZMessageBox.Show(window, "是否删除配置?", "提示", MessageBoxButton.YesNo, EnumPromptType.Warn) ==
                    MessageBoxResult.Yes)
                {
                    window.Close();
                    _lastConfigWindow = null;
                    deleteAction.Invoke();
                }
            };

            var refreshButton = new FlatButton
            {
                Margin = new Thickness(5, 5, 10, 10),
                Background = Brushes.IndianRed,
                Content = "恢复配置",
                Width = 80,
                Height = 30
            };

            // Restoring rebuilds the tabs from the definition alone, discarding both edits and
            // saved values. The captured tabControl variable is reassigned, so the save handler,
            // which reads the same variable, then saves the rebuilt controls. Insert at 0 puts the
            // tabs back ahead of the button bar.
            refreshButton.Click += (s, e) =>
            {
                if (ZMessageBox.Show(window, "是否恢复配置?", "提示", MessageBoxButton.YesNo, EnumPromptType.Warn) ==
                    MessageBoxResult.Yes)
                {
                    mainPanel.Children.Remove(tabControl);
                    tabControl = GeneratePage(configs.Type, configs.Params.pages, titleArray, null);
                    mainPanel.Children.Insert(0, tabControl);
                }
            };

            var saveButton = new FlatButton()
            {
                Margin = new Thickness(5, 5, 16, 10),
                Content = "保存",
                Width = 80,
                Height = 30
            };

            var segmentControl = new SegmentControl()
            {
                Height = 30,
                Margin = new Thickness(16, 5, 25, 10),
                SelectedIndex = 1.GetUserConfig().ConfigModifyIndex,
                ToolTip = "全量更新表示完整同步更新，差异更新表示仅修改项同步更新"
            };

            // Item order fixes the meaning of the stored index: 0 for full update, 1 for
            // difference update.
            segmentControl.Items.Add(new SegmentItem() { Content = "全量更新" });
            segmentControl.Items.Add(new SegmentItem() { Content = "差异更新" });

            // Each change of mode is stored in the user config and saved at once, so the next
            // window opens in the same mode.
            segmentControl.SelectionChanged += (s, e) =>
            {
                1.GetUserConfig().ConfigModifyIndex = segmentControl.SelectedIndex;
                1.SaveUserConfig();
            };

            // The mode switch appears only in modify mode; the three buttons are always added.
            if (showModifyMode)
            {
                bPanel.Children.Add(segmentControl);
            }

            var bPanel2 = new StackPanel()
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Orientation = Orientation.Horizontal
            };
            bPanel.Children.Add(bPanel2);

            bPanel2.Children.Add(delButton);
            bPanel2.Children.Add(refreshButton);
            bPanel2.Children.Add(saveButton);

            saveButton.Click += (s, e) =>
            {
                // A null result means SaveConfig has already shown an error, and the window stays
                // open so the entries can be corrected.
                var uiConfig = SaveConfig(tabControl);
                if (uiConfig == null) return;

                // SpecialtyId falls back from Params.id to titles to "game", then gets ".cfg"
                // appended. Example: id "demo" gives "demo.cfg", and a definition with no id and
                // titles "A,B" gives "A,B.cfg".
                var data = new UIConfigData
                {
                    IsSync = true,
                    Data = uiConfig.ConfigDictionary,
                    SpecialtyId = (configs.Params?.id ?? configs.Params?.titles ?? "game") + ".cfg",
                    SpecialtyConfig = uiConfig.SpecialtyConfig
                };

                // Server, account and time entries go into the same dictionary okAction receives.
                // They are written after the form values, so they replace any form id with the
                // same name.
                InsertConfigValue(data.Data);

                // okAction runs before the window closes and must not be null.
                okAction.Invoke(data);
                window.Close();
                _lastConfigWindow = null;
            };

            Grid.SetRow(bPanel, 1);
            mainPanel.Children.Add(bPanel);

            // Show is modeless, so ShowConfigUI returns at once and results arrive only through
            // okAction and deleteAction.
            _lastConfigWindow = window;
            window.Content = mainPanel;
            window.Show();
        }
        catch (Exception)
        {
            // Any exception while building the window, such as a non-numeric label size, ends in
            // this generic message before the window is shown.
            ZMessageBox.Show("配置文件可能出现错误", "错误", EnumPromptType.Error);
        }
    }


    /// <summary>
    /// 插入配置值
    /// </summary>
    /// <param name="config"></param>
    public static void InsertConfigValue(Dictionary<string, object> config)
    {
        // The reserved keys are written with the indexer, so they replace earlier values instead
        // of throwing on repeats. With network transmission on, the address is RuntimeData.ApiHttp
        // and _SERVERREMOTE_ is true; otherwise the local IP from the user config is used.
        if (1.GetUserConfig().IsUseNetTransmit)
        {
            config["_SERVERREMOTE_"] = true;
            config["_SERVERIP_"] = RuntimeData.ApiHttp;
        }
        else
        {
            config["_SERVERREMOTE_"] = false;
            config["_SERVERIP_"] = 1.GetUserConfig().LocalIp;
        }

        config["_SERVERPORT_"] = 1.GetUserConfig().LocalPort;
        config["_SERVERUSER_"] = 1.GetUserConfig().Account;
        // The run time is whole seconds since the Unix epoch, as a string.
        config["_ZKRUNTIME_"] = GetTimeStamp(true);
    }

    /// <summary>
    /// 获取精确到秒的时间戳,10位
    /// </summary>
    /// <param name="inSeconds">true：10位时间戳 false：13位时间戳</param>
    /// <returns></returns>
    private static string GetTimeStamp(bool inSeconds)
    {
        // Time elapsed since the Unix epoch, measured from the current UTC time.
        var ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
        // Convert.ToInt64 rounds to the nearest whole unit rather than truncating, with ties going
        // to the even value: 100.6 seconds gives "101" and 100.5 gives "100".
        var time = inSeconds ? Convert.ToInt64(ts.TotalSeconds).ToString() : Convert.ToInt64(ts.TotalMilliseconds).ToString();
        return time;
    }

    /// <summary>
    /// 保存配置，配置保存在 TAG 对应的变量上
    /// </summary>
    public static UIConfig SaveConfig(TabControl tabControl)
    {
        // def collects id-to-value pairs. spBuilder writes the same controls as "id$$$value...###"
        // text and always uses option indexes, while def uses indexes for QY and shown text for
        // ZY.
        var def = new Dictionary<string, object>();
        var spBuilder = new StringBuilder("ui_tb_input::::"); // 预留动态配置接口需要的字段内容，如果其它脚本不支持会忽略
        foreach (var item in tabControl.Items)
        {
            if (item is TabItem tabItem)
            {
                // Only tab content laid out as a ScrollViewer holding a StackPanel is read. Within
                // it, only direct children whose Tag is a ControlTag are read, so labels are
                // skipped.
                if (tabItem.Content is ScrollViewer scrollViewer && scrollViewer.Content is StackPanel panel)
                {
                    foreach (FrameworkElement ele in panel.Children)
                    {
                        if (ele.Tag is ControlTag tag)
                        {
                            try
                            {
                                switch (tag.Name)
                                {
                                    case "RadioGroup":
                                        if (ele is WrapPanel wrapPanel)
                                        {
                                            // Cast throws if the panel holds anything but radio
                                            // buttons, and that lands in the general catch below.
                                            var list = wrapPanel.Children.Cast<FlatRadionButton>().ToList();
                                            // QY stores the checked option's index, e.g. "1" for
                                            // the second option; with nothing checked, no entry is
                                            // added for this id.
                                            if (tag.Type == VerType.QY)
                                            {
                                                for (var i = 0; i < list.Count; i++)
                                                {
                                                    var btn = list[i];
                                                    if (btn.IsChecked == true)
                                                    {
                                                        def.Add(tag.Value, i.ToString());
                                                        spBuilder.Append($"{tag.Value}$$${i}$$$RadioGroup###");
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                for (var i = 0; i < list.Count; i++)
                                                {
                                                    var btn = list[i];
                                                    if (btn.IsChecked == true)
                                                    {
                                                        // ZY stores the checked option's text instead, e.g.
                                                        // "b", while the specialty text still gets the
                                                        // index.
                                                        def.Add(tag.Value, btn.Content.ToString() ?? "");
                                                        spBuilder.Append($"{tag.Value}$$${i}$$$RadioGroup###");
                                                    }
                                                }
                                            }
                                        }

                                        break;
                                    case "Edit":
                                        if (ele is IconTextBox textBox)
                                        {
                                            def.Add(tag.Value, textBox.Text);
                                            spBuilder.Append($"{tag.Value}$$${textBox.Text}$$$Edit###");
                                        }

                                        break;
                                    case "CheckBoxGroup":
                                        if (ele is WrapPanel checkPanel)
                                        {
                                            // Indexes of all checked boxes are collected in order;
                                            // first and third checked gives [0, 2].
                                            var list = checkPanel.Children.Cast<FlatCheckBox>().ToList();
                                            var indexs = new List<int>();
                                            for (var i = 0; i < list.Count; i++)
                                            {
                                                var btn = list[i];
                                                if (btn.IsChecked == true)
                                                {
                                                    indexs.Add(i);
                                                }
                                            }

                                            if (tag.Type == VerType.QY)
                                            {
                                                // QY stores the indexes joined by '@', e.g. "0@2",
                                                // or an empty string when nothing is checked.
                                                def.Add(tag.Value, string.Join("@", indexs));
                                                spBuilder.Append($"{tag.Value}$$${string.Join("@", indexs)}CheckBoxGroup###");
                                            }
                                            else
                                            {
                                                // ZY writes one entry per box, keyed by the box Name
                                                // that GeneratePage took from the comma-separated
                                                // id. Each entry holds the box text when checked and
                                                // an empty string otherwise.
                                                foreach (var btn in list)
                                                {
                                                    def.Add(btn.Name, btn.IsChecked == true ? btn.Content.ToString() : "");
                                                }

                                                spBuilder.Append($"{tag.Value}$$${string.Join("@", indexs)}CheckBoxGroup###");
                                            }
                                        }

                                        break;
                                    case "ComboBox":
                                        if (ele is ZComboBox box)
                                        {
                                            // QY stores SelectedIndex, which is "-1" when nothing
                                            // is selected; ZY stores the shown Text.
                                            def.Add(tag.Value, tag.Type == VerType.QY ? box.SelectedIndex.ToString() : box.Text);
                                            spBuilder.Append($"{tag.Value}$$${box.SelectedIndex}ComboBox###");
                                        }

                                        break;
                                }
                            }
                            catch (ArgumentException ae)
                            {
                                // A repeated key makes Add throw ArgumentException. The first
                                // failing control stops the whole save, and null is returned.
                                ae.LogError("SaveConfig");

                                ZMessageBox.Show($"配置文件可能出现错误，请检查id：'{tag.Value}'是否重复", "错误",
                                    EnumPromptType.Error);
                                return null;
                            }
                            catch (Exception ex)
                            {
                                // Other failures, such as a panel child of an unexpected type,
                                // also end the save with null.
                                ex.LogError("SaveConfig");

                                ZMessageBox.Show("配置文件可能出现错误", "错误", EnumPromptType.Error);
                                return null;
                            }
                        }
                    }
                }
            }
        }


        return new UIConfig()
        {
            ConfigDictionary = def,
            SpecialtyConfig = spBuilder.ToString().TrimEnd("###".ToCharArray())
        };
    }

    /// <summary>
    /// Stored in each input control's Tag and read by SaveConfig. Name is the element type
    /// ("RadioGroup", "Edit", ...), Value is the element id, and Type is the definition format.
    /// </summary>
    private class ControlTag
    {
        public ControlTag(string name, string value, VerType type = VerType.QY)
        {
            Name = name;
            Type = type;
            Value = value;
        }

        public string Name { get; private set; }
        public VerType Type { get; private set; }
        public string Value { get; private set; }
    }

    /// <summary>
    /// Builds one TabItem per page, with titles[i] as its header; titles needs at least as many
    /// entries as there are pages. Horizontal scrolling is disabled so wrapping panels wrap to the
    /// window width.
    /// </summary>
    private static TabControl GeneratePage(VerType type, List<List<ElfPage>> pages, string[] titles,
        Dictionary<string, object> config)
    {
        var tabControl = new ZTabControl();
        for (var i = 0; i < pages.Count; i++)
        {
            tabControl.Items.Add(new TabItem
            {
                Header = titles[i],
                Content = new ZScrollViewer()
                {
                    Content = GeneratePage(type, pages[i], config),
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
                }
            });
        }

        return tabControl;
    }

    /// <summary>
    /// Lays out one page's elements top to bottom. config may be null; when it holds an element's
    /// id, the saved value overrides the element's own default.
    /// </summary>
    private static Panel GeneratePage(VerType type, List<ElfPage> pages, Dictionary<string, object> config)
    {
        var margin = new Thickness(5);
        var panel = new StackPanel
        {
            Margin = margin
        };

        foreach (var item in pages)
        {
            // list is null when the element has no list; only the option-based types use it.
            var list = item.list?.Split(',');
            var foreground = Brushes.Black;
            // color is "r,g,b" with each part 0 to 255, e.g. "255,0,0" for red. Anything else
            // leaves the text black.
            if (!string.IsNullOrWhiteSpace(item.color))
            {
                var colors = item.color.Split(',');
                if (colors.Length == 3 && byte.TryParse(colors[0], out var r) && byte.TryParse(colors[1], out var g) && byte.TryParse(colors[2], out var b))
                {
                    foreground = new SolidColorBrush(Color.FromRgb(r, g, b));
                }
            }

            switch (item.type)
            {
                case "Label":
                    var lbl = new TextBlock()
                    {
                        Text = item.text,
                        FontWeight = FontWeights.Bold,
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(5, 8, 5, 5)
                    };

                    if (item.text.Contains("http"))
                    {
                        // A URL runs from its scheme and "://" up to the next whitespace.
                        var match = new Regex("[a-zA-z]+://[^\\s]*").Match(item.text);
                        // Match never returns null; an empty Value means no URL was found, and the
                        // label keeps its plain text.
                        if (match != null && !string.IsNullOrWhiteSpace(match.Value))
                        {
                            var index = lbl.Text.IndexOf(match.Value);
                            var hyperlink = new Hyperlink(new Run(match.Value)){
                                NavigateUri = new Uri(match.Value)
                            };
                            // Clicking opens the address through the shell, so the system's
                            // default handler for that scheme runs.
                            hyperlink.RequestNavigate += (s, e) =>
                            {
                                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(match.Value) { UseShellExecute = true });
                                e.Handled = true;
                            };
                            lbl.Inlines.Clear();
                            lbl.Inlines.Add(item.text.Substring(0, index));
                            lbl.Inlines.Add(hyperlink);
                            lbl.Inlines.Add(item.text.Substring(index + match.Value.Length));
                        }
                    }

                    if (item.align == "center")
                    {
                        lbl.HorizontalAlignment = HorizontalAlignment.Center;
                    }
                    else if (item.align == "right")
                    {
                        lbl.HorizontalAlignment = HorizontalAlignment.Right;
                    }

                    lbl.Foreground = foreground;
                    // size must be an integer string; anything else throws to the caller's catch.
                    lbl.FontSize = int.Parse(item.size);
                    panel.Children.Add(lbl);
                    break;
                case "RadioGroup":
                    var wrapPanel = new WrapPanel
                    {
                        Tag = new ControlTag(item.type, item.id, type),
                        Margin = margin
                    };

                    // The selection comes from the saved value first, then the element's select,
                    // then "0".
                    var select = item.select;
                    if (string.IsNullOrWhiteSpace(item.select))
                        select = "0";

                    if (config != null && config.ContainsKey(item.id))
                    {
                        select = config[item.id].ToString();
                    }

                    for (var i = 0; i < list.Length; i++)
                    {
                        var itemText = list[i];


                        // QY checks the option whose index equals the selection; with list "a,b,c"
                        // and "1", that is the second.
                        if (type == VerType.QY)
                        {
                            wrapPanel.Children.Add(new FlatRadionButton()
                            {
                                Margin = new Thickness(0, 0, 12, 8),
                                Content = itemText,
                                Foreground = foreground,
                                IsChecked = i.ToString() == select
                            });
                        }
                        else
                        {
                            // ZY also matches on option text because SaveConfig stores the text
                            // for ZY, so with list "a,b,c" either "b" or "1" checks the second
                            // option.
                            wrapPanel.Children.Add(new FlatRadionButton()
                            {
                                Margin = new Thickness(0, 0, 12, 8),
                                Content = itemText,
                                Foreground = foreground,
                                IsChecked = (itemText == select) || (i.ToString() == select)
                            });
                        }
                    }

                    panel.Children.Add(wrapPanel);
                    break;
                case "Edit":
                    var box = new IconTextBox
                    {
                        Tag = new ControlTag(item.type, item.id, type),
                        IsShowIcon = false,
                        Text = item.text,
                        Margin = margin,
                        Height = 26,
                        Foreground = foreground,
                        Watermark = item.prompt ?? ""
                    };

                    if (config != null && config.ContainsKey(item.id))
                    {
                        // A saved value replaces the definition text, and a saved null gives an
                        // empty box.
                        box.Text = (config[item.id] ?? "").ToString();
                    }

                    // A row value above 1 makes a multi-line box 26 units tall per row, so row "3"
                    // gives a height of 78.
                    if (int.TryParse(item.row, out var row) && row > 1)
                    {
                        box.AcceptsReturn = true;
                        box.TextWrapping = TextWrapping.Wrap;
                        box.Height = 26 * row;
                        box.HorizontalContentAlignment = HorizontalAlignment.Left;
                        box.VerticalContentAlignment = VerticalAlignment.Top;
                    }

                    panel.Children.Add(box);
                    break;
                case "CheckBoxGroup":
                    var checkPanel = new WrapPanel
                    {
                        Margin = margin
                    };

                    // noConfig decides below whether the '@'-joined index selection is applied.
                    var noConfig = true;
                    // ZY uses one key per box: id "a,b" names the boxes a and b, and each box is
                    // checked when its key has a non-blank saved value. The id needs at least as
                    // many keys as list has options.
                    if (type == VerType.ZY)
                    {
                        checkPanel.Tag = new ControlTag(item.type, item.id, type);

                        var keys = item.id.Split(',');
                        for (var i = 0; i < list.Length; i++)
                        {
                            var itemText = list[i];
                            checkPanel.Children.Add(new FlatCheckBox
                            {
                                Name = keys[i],
                                Margin = new Thickness(0, 0, 12, 8),
                                Content = itemText,
                                Foreground = foreground,
                                IsChecked = config != null && config.ContainsKey(keys[i]) &&
                                            !string.IsNullOrWhiteSpace(config[keys[i]]?.ToString())
                            });
                        }

                        // With saved values present, the per-key state above is final; without
                        // them, the select indexes below apply.
                        noConfig = (config == null);
                    }
                    else
                    {
                        // QY boxes carry no names, because the whole group is stored under the
                        // single id.
                        checkPanel.Tag = new ControlTag(item.type, item.id, type);
                        foreach (var itemText in list)
                        {
                            checkPanel.Children.Add(new FlatCheckBox
                            {
                                Margin = new Thickness(0, 0, 12, 8),
                                Foreground = foreground,
                                Content = itemText
                            });
                        }
                    }

                    // The selection is an '@'-joined index list taken from the saved value when
                    // the id is a key, else from the element's select, else "0". Example: "0@2"
                    // checks the first and third box.
                    if (noConfig)
                    {
                        var selectStr = item.select ?? "0";
                        if (config != null && config.ContainsKey(item.id))
                        {
                            selectStr = (config[item.id] ?? "").ToString();
                        }

                        var selects = selectStr.Split('@');
                        foreach (var indexText in selects)
                        {
                            // Non-numeric or out-of-range parts are skipped, so an empty string
                            // checks nothing.
                            if (int.TryParse(indexText, out var index) && index >= 0 && index < checkPanel.Children.Count)
                            {
                                ((FlatCheckBox)checkPanel.Children[index]).IsChecked = true;
                            }
                        }
                    }

                    panel.Children.Add(checkPanel);
                    break;
                case "ComboBox":
                    var comboBox = new ZComboBox()
                    {
                        Tag = new ControlTag(item.type, item.id, type),
                        Height = 26,
                        Foreground = foreground,
                        Margin = margin
                    };

                    // Items are added in list order, so each item's index equals its position in
                    // the comma list.
                    foreach (var itemText in list)
                    {
                        comboBox.Items.Add(new ComboBoxItem()
                        {
                            Foreground = foreground,
                            Content = itemText
                        });
                    }

                    // With no saved value, the element's select is used directly as an index.
                    var selText = item.select;
                    if (config != null && config.ContainsKey(item.id))
                    {
                        selText = (config[item.id] ?? "").ToString();
                        // ZY saves the shown text, which is turned back into its index.
                        if (type == VerType.ZY && list.Contains(selText))
                            selText = Array.IndexOf(list, selText).ToString();
                    }

                    // A selection that is not a valid index, including unmatched text, leaves the
                    // box with nothing selected.
                    if (int.TryParse(selText, out var sIndex) && sIndex >= 0 && sIndex < comboBox.Items.Count)
                    {
                        comboBox.SelectedIndex = sIndex;
                    }

                    panel.Children.Add(comboBox);
                    break;
            }
        }

        return panel;
    }

    /// <summary>
    /// Returns null for null text or when every parse attempt fails.
    /// </summary>
    public static ElfConfig ConvertElfConfig(string uiText)
    {
        try
        {
            if (uiText == null) return null;

            ElfConfig config;

            // Text containing "UINew(" is read as a line script and marked ZY; anything else is
            // treated as JSON.
            if (uiText.Contains("UINew("))
            {
                config = ConvertEasyUI(uiText);
                if (config != null)
                {
                    config.Type = VerType.ZY;
                }
            }
            else
            {
                try
                {
                    // JSON in the ElfConfig layout is marked QY.
                    config = JsonConvert.DeserializeObject<ElfConfig>(uiText);
                    if (config != null)
                    {
                        config.Type = VerType.QY;
                    }
                }
                catch (Exception)
                {
                    // If that layout fails to deserialize, the ElfConfigV1 layout is tried and
                    // converted. A failure there as well is caught by the outer catch.
                    config = JsonConvert.DeserializeObject<ElfConfigV1>(uiText)?.ToElfConfig();
                }
            }

            return config;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Each line is one call such as UILabel(page,text,size,align), with a 1-based page number as
    /// its first argument. On Params, this parser sets only titles and pages.
    /// </summary>
    private static ElfConfig ConvertEasyUI(string uiText)
    {
        if (uiText == null) return null;

        var config = new ElfConfig()
        {
            Params = new ElfParams()
        };
        
        // Each character of Environment.NewLine is a separator, and empty entries are removed, so
        // a two-character newline leaves no blank lines behind.
        var strArr = uiText.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        foreach (var line in strArr)
        {
            var splitArr = SplitLine(line);
            // Lines that are not UI calls give null. Calls with fewer than three arguments after
            // the page number are ignored.
            if (splitArr != null && splitArr.Count > 4)
            {
                var type = splitArr[0];

                // A page number that is not an integer skips the line; otherwise it becomes
                // 0-based, so page 1 is index 0.
                if (!int.TryParse(splitArr[1], out var index)) continue;

                index--;

                switch (type)
                {
                    // For UINew the first argument is the page count rather than a page:
                    // UINew(2,"Main,More",...) creates two empty pages. It must come before the
                    // lines that fill those pages, and a page number beyond the count throws,
                    // which makes ConvertElfConfig return null.
                    case "UINew":
                        config.Params.titles = splitArr[2];
                        config.Params.pages = new List<List<ElfPage>>();
                        for (var i = 0; i < index + 1; i++)
                        {
                            config.Params.pages.Add(new List<ElfPage>());
                        }

                        break;
                    case "UILabel":
                        config.Params.pages[index].Add(new ElfPage()
                        {
                            type = "Label",
                            text = splitArr[2],
                            size = splitArr[3],
                            align = splitArr[4],
                        });
                        break;
                    case "UIEdit":
                        // UIEdit takes id, prompt and default text, with size and align as
                        // optional sixth and seventh arguments.
                        config.Params.pages[index].Add(new ElfPage()
                        {
                            type = "Edit",
                            id = splitArr[2],
                            prompt = splitArr[3],
                            text = splitArr[4],
                            size = splitArr.Count > 5 ? splitArr[5] : "",
                            align = splitArr.Count > 6 ? splitArr[6] : ""
                        });
                        break;
                    case "UIRadio":
                        // Radio, check box and combo box calls share the same layout: id,
                        // comma-separated options, then the selection.
                        config.Params.pages[index].Add(new ElfPage()
                        {
                            type = "RadioGroup",
                            id = splitArr[2],
                            list = splitArr[3],
                            select = splitArr[4],
                        });
                        break;
                    case "UICheck":
                        config.Params.pages[index].Add(new ElfPage()
                        {
                            type = "CheckBoxGroup",
                            id = splitArr[2],
                            list = splitArr[3],
                            select = splitArr[4],
                        });
                        break;
                    case "UICombo":
                        config.Params.pages[index].Add(new ElfPage()
                        {
                            type = "ComboBox",
                            id = splitArr[2],
                            list = splitArr[3],
                            select = splitArr[4],
                        });
                        break;
                }
            }
        }

        return config;
    }

    /// <summary>
    /// Splits one script call into its name followed by its arguments. Returns null when the
    /// trimmed line does not start with "UI"; otherwise the line must contain '(' and end with one
    /// closing character, which is cut off.
    /// </summary>
    internal static List<string> SplitLine(string line)
    {
        line = line.Trim();
        if (!line.StartsWith("UI")) return null;

        var list = new List<string>();
        var index = line.IndexOf('(');
        list.Add(line.Substring(0, index));
        // value is the text between the first '(' and the last character, so
        // UILabel(1,"hi",14,center) gives 1,"hi",14,center.
        var value = line.Substring(index + 1, line.Length - index - 2);
        var contextBuilder = new StringBuilder();
        var isStr = false;
        // Commas split arguments only outside double quotes, and the quotes themselves are
        // dropped. A quoted last argument is added when its closing quote is the final character,
        // an unquoted one after the loop. Example: UIRadio(1,"r","a,b","0") gives
        // UIRadio, 1, r, a,b and 0.
        for (var i = 0; i < value.Length; i++)
        {
            char ch = value[i];
            if (ch == '"')
            {
                isStr = !isStr;
                if (!isStr)
                {
                    if (i == value.Length - 1)
                    {
                        list.Add(contextBuilder.ToString());
                        contextBuilder.Clear();
                    }
                }
            }
            else if (!isStr && ch == ',')
            {
                list.Add(contextBuilder.ToString());
                contextBuilder.Clear();
            }
            else contextBuilder.Append(ch);
        }

        // An unquoted last argument is added here. An empty one after a final comma is not, so
        // UIX(1,2,) yields only UIX, 1 and 2.
        if (contextBuilder.Length > 0) list.Add(contextBuilder.ToString());

        return list;
    }
}
