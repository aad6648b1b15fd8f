/*
 * Turns a script's UI description into WPF settings pages and turns the user's choices back into
 * key/value data. ConvertElfConfig accepts either JSON, marked as QY, or a line layout of
 * UI...(...) calls, marked as ZY. GeneratePage builds tabs of labels, text boxes, radio groups,
 * check groups and combo boxes, and tags each input with a ControlTag. SaveConfig walks those tags
 * to rebuild a dictionary plus a "ui_tb_input::::" string. GetDefaultConfig and DiffDefaultConfig
 * derive defaults and merge them into stored values. ShowConfigUI keeps only one window open at a
 * time through the static _lastConfigWindow, and on save adds the server entries from
 * InsertConfigValue.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ZdfFlatUI;

namespace ElfControl.Servers.TouchSprite
{
    /// <summary>
    /// 易语言UI布局加载
    /// </summary>
    public static class ElfConfigServer
    {
        /// <summary>
        /// Window opened most recently by ShowConfigUI, so the next call can close it first; the
        /// save and delete handlers reset it to null after closing the window.
        /// </summary>
        private static System.Windows.Window _lastConfigWindow = null;

        /// <summary>
        /// 读取配置文件
        /// </summary>
        /// <param name="path">脚本界面路径</param>
        /// <param name="hashCode">输出界面HashCode</param>
        /// <returns>返回ElfConfig实例</returns>
        private static Entitys.ElfConfig ReadConfigFile(string path, out int hashCode)
        {
            // Stays 0 when the file is missing, so a missing file and an unread hash look the same
            // to the caller.
            hashCode = 0;
            if (!System.IO.File.Exists(path))
                return null;

            try
            {
                string content = System.IO.File.ReadAllText(path);
                // The hash is taken before deserializing, so it is already set even when the JSON
                // below fails and null is returned. string.GetHashCode is only comparable with
                // hashes produced by the same runtime.
                hashCode = content.GetHashCode();
                // Only the JSON form is read here: no line-layout or V1 fallback as in
                // ConvertElfConfig, and Type is not set.
                return JsonConvert.DeserializeObject<Entitys.ElfConfig>(content);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 获取默认配置
        /// </summary>
        /// <param name="path">脚本界面路径</param>
        /// <returns></returns>
        public static Dictionary<string, object> GetDefaultConfig(string path)
        {
            // A blank path gives null rather than an empty dictionary.
            if (string.IsNullOrWhiteSpace(path))
                return null;

            // The content hash is not needed for defaults, so it is discarded.
            var elfConfig = ReadConfigFile(path, out _);
            return GetDefaultConfig(elfConfig);
        }

        /// <summary>
        /// 获取UI配置内容
        /// </summary>
        /// <param name="elfConfig"></param>
        /// <returns></returns>
        public static Dictionary<string, object> GetDefaultConfig(Entitys.ElfConfig elfConfig)
        {
            // Null input gives null, which DiffDefaultConfig treats as "nothing to merge".
            if (elfConfig == null)
                return null;

            // Keys are control ids. Labels have no case in the switch and add nothing. A duplicate
            // id makes Add throw ArgumentException, which leaves this method.
            var cfg = new Dictionary<string, object>();
            foreach (var page in elfConfig.Params.pages)
                foreach (var control in page)
                    switch (control.type)
                    {
                        case "RadioGroup":
                            // A blank select becomes "0", the index of the first radio option,
                            // which is also what GeneratePage checks by default.
                            cfg.Add(control.id, string.IsNullOrWhiteSpace(control.select) ? "0" : control.select);
                            break;
                        case "Edit":
                            cfg.Add(control.id, !string.IsNullOrEmpty(control.text) ? control.text : "");
                            break;
                        case "CheckBoxGroup":
                            // A comma in the id means one id per check box, as the ZY layout
                            // builds them; each box then gets its own key instead of one joined
                            // value.
                            if (control.id.Contains(','))
                            {
                                // Worked example: id "a,b,c", select "0@2", list "x,y,z" gives
                                // a="x", b="" and c="z". select and list must not be null here,
                                // and list needs at least as many entries as ids, or an exception
                                // is thrown.
                                var ids = control.id.Split(',');
                                var selects = control.select.Split('@');
                                var lists = control.list.Split(',');

                                // selects.Contains is the LINQ array test on whole strings, so "1"
                                // does not match an entry "12".
                                for (int i = 0; i < ids.Length; i++)
                                    cfg.Add(ids[i], selects.Contains(i.ToString()) ? lists[i] : "");
                            }
                            else
                            {
                                // A single-id group keeps the raw "@"-joined index string, e.g.
                                // "0@2", which GeneratePage splits back into box indices.
                                cfg.Add(control.id, !string.IsNullOrWhiteSpace(control.select) ? control.select : "");
                            }
                            break;
                        case "ComboBox":
                            // The combo value is the select text as written; GeneratePage uses
                            // it as an in-range index or, for ZY, as an item's text.
                            cfg.Add(control.id, !string.IsNullOrWhiteSpace(control.select) ? control.select : "");
                            break;
                    }

            return cfg;
        }

        /// <summary>
        /// 比较UIHashCode
        /// </summary>
        /// <param name="config"></param>
        public static int DiffDefaultConfig(string uiContent, Dictionary<string, object> config, int configHashCode)
        {
            // Updates the caller's config in place. Returns the new UI hash when a merge happened,
            // or 0 when the UI is unchanged or anything failed, so 0 means "keep the stored hash".
            try
            {
                // An equal hash means the description text is the same as when config was last
                // aligned, so no work is needed.
                int uiHashCode = uiContent.GetHashCode();
                if (uiHashCode == configHashCode)
                    return 0;

                var elfConfig = ConvertElfConfig(uiContent);
                var defaultConfig = GetDefaultConfig(elfConfig);
                // An unparseable description leaves config untouched.
                if (defaultConfig == null)
                    return 0;

                // New ids get their defaults; ids already present keep the user's value. Example:
                // config {a:"1", old:"x"} and defaults {a:"0", b:""} give {a:"1", b:""}.
                foreach (var kv in defaultConfig)
                    if (!config.ContainsKey(kv.Key))
                        config.Add(kv.Key, kv.Value);

                // Keys are collected first and removed in a second loop, because removing from a
                // Dictionary while enumerating it throws. This also drops any keys that are not
                // control ids, such as the _SERVER..._ entries written by InsertConfigValue.
                var deletes = new List<string>();
                foreach (var kv in config)
                    if (!defaultConfig.ContainsKey(kv.Key))
                        deletes.Add(kv.Key);

                foreach (var key in deletes)
                    config.Remove(key);

                // The caller should store this hash with config so the next call can skip the
                // merge.
                return uiHashCode;
            }
            catch (Exception)
            {
            }
            // Exceptions, e.g. from a null uiContent or config, or from duplicate ids in the
            // defaults, fall through to 0.
            return 0;
        }

        /// <summary>
        /// 创建脚本属性
        /// </summary>
        /// <param name="uiContent">UI界面</param>
        /// <param name="config">默认配置</param>
        /// <returns></returns>
        public static ShowUICfg CreateUiShowConfig(string uiContent, Dictionary<string, object> config)
        {
            // Needs a description with a non-null Params.id; line layouts from ConvertEasyUI do
            // not assign one here, so they give null.
            var elfConfig = ConvertElfConfig(uiContent);
            if (elfConfig == null || elfConfig.Params.id == null) return null;

            try
            {
                var scriptData = new ShowUICfg()
                {
                    name = elfConfig.Params.id
                };
                // The string has the form "ui_tb_input::::" followed by entries joined with "###".
                // Radio and edit entries are "id$$$value$$$Type".
                var content = new StringBuilder("ui_tb_input::::");

                // With no config, only the prefix is returned.
                if (config != null)
                {
                    foreach (var page in elfConfig.Params.pages)
                    {
                        foreach (var control in page)
                        {
                            // Labels and other controls without an id are skipped.
                            if (control == null || control.id == null) continue;

                            // Controls whose id is not in config are left out of the string.
                            if (config.ContainsKey(control.id))
                                switch (control.type)
                                {
                                    case "RadioGroup":
                                        content.Append($"{control.id}$$${config[control.id]}$$$RadioGroup###");
                                        break;
                                    case "Edit":
                                        content.Append($"{control.id}$$${config[control.id]}$$$Edit###");
                                        break;
                                    case "CheckBoxGroup":
                                        // Check and combo entries have no "$$$" between value and
                                        // type, e.g. "c$$$0@2CheckBoxGroup"; SaveConfig writes the
                                        // same shape, so the two must change together.
                                        content.Append($"{control.id}$$${config[control.id]}CheckBoxGroup###");
                                        break;
                                    case "ComboBox":
                                        content.Append($"{control.id}$$${config[control.id]}ComboBox###");
                                        break;
                                }
                        }
                    }
                }

                // TrimEnd takes a set of characters, so every trailing '#' is removed, including
                // any '#' at the end of the last value.
                scriptData.content = content.ToString().TrimEnd("###".ToCharArray());
                return scriptData;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 预览配置
        /// </summary>
        public static FrameworkElement PreviewConfigUI(string uiText)
        {
            // Any blank text, parse failure or exception while building gives null instead of a
            // control.
            if (string.IsNullOrWhiteSpace(uiText))
            {
                return null;
            }

            try
            {
                var configs = ConvertElfConfig(uiText);
                if (configs == null)
                {
                    return null;
                }

                // The overload below has no try/catch of its own, so its exceptions are caught
                // here for string input.
                return PreviewConfigUI(configs);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 预览配置
        /// </summary>
        public static FrameworkElement PreviewConfigUI(Entitys.ElfConfig configs)
        {
            // Titles are comma-separated, one per page; a count that differs from the number of
            // pages gives null instead of a partial preview.
            var titles = configs.Params.titles.Split(',');
            if (titles.Length != configs.Params.pages.Count)
            {
                return null;
            }

            // With a null config, every control shows the defaults written in the description.
            return GeneratePage(configs.Type, configs.Params.pages, titles, null);
        }

        /// <summary>
        /// 显示配置窗口
        /// </summary>
        public static void ShowConfigUI(string uiContent, Dictionary<string, object> config, bool showModifyMode, Action<UIConfigData> okAction, Action deleteAction)
        {
            try
            {
                // Closes the previous window first, so only the latest one stays open, even when
                // the new description then fails to load.
                _lastConfigWindow?.Close();

                if (string.IsNullOrWhiteSpace(uiContent)) return;

                var configs = ConvertElfConfig(uiContent);
                if (configs == null) return;

                // Missing or non-numeric width and height fall back to 520 and 740. Only height is
                // capped, at 740, so a description asking for 900 gets 740.
                if (!int.TryParse(configs.Params.width, out var width))
                {
                    width = 520;
                }

                if (!int.TryParse(configs.Params.height, out var height))
                {
                    height = 740;
                }

                if (height > 740) height = 740;

                // Same title-count check as PreviewConfigUI; on a mismatch no window opens.
                var titles = configs.Params.titles.Split(',');
                if (titles.Length != configs.Params.pages.Count)
                {
                    return;
                }

                // Show is used rather than ShowDialog, so this method returns at once and results
                // arrive only through okAction and deleteAction.
                var window = new ZWindow()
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

                // Stored values from config are applied over the description defaults.
                var tabControl = GeneratePage(configs.Type, configs.Params.pages, titles, config);
                // Row 0 takes the remaining height for the tabs; the Auto row 1 holds the mode
                // switch and the buttons.
                var grid = new Grid()
                {
                    RowDefinitions =
                        {
                            new RowDefinition(),
                            new RowDefinition()
                            {
                                Height = GridLength.Auto
                            }
                        }
                };
                grid.Children.Add(tabControl);

                var dockPanel = new DockPanel();
                var btnDelete = new FlatButton()
                {
                    Margin = new Thickness(5, 5, 10, 10),
                    Background = Brushes.IndianRed,
                    Content = "删除配置",
                    Width = 80,
                    Height = 30
                };
                // The button handlers run after this method has returned, so the surrounding
                // try/catch does not cover exceptions thrown in them.
                btnDelete.Click += (s, e) =>
                {
                    if (ZMessageBox.Show(window, "是否删除配置?", "提示", MessageBoxButton.YesNo, EnumPromptType.Warn) == MessageBoxResult.Yes)
                    {
                        window.Close();
                        _lastConfigWindow = null;
                        deleteAction.Invoke();
                    }
                };
                var btnRest = new FlatButton()
                {
                    Margin = new Thickness(5, 5, 10, 10),
                    Background = Brushes.IndianRed,
                    Content = "恢复配置",
                    Width = 80,
                    Height = 30
                };
                // Reset rebuilds the pages with no config, so every control goes back to the
                // description defaults. The lambdas capture the tabControl variable itself, so
                // reassigning it makes the save handler read the new pages.
                btnRest.Click += (s, e) =>
                {
                    if (ZMessageBox.Show(window, "是否恢复配置?", "提示", MessageBoxButton.YesNo, EnumPromptType.Warn) == MessageBoxResult.Yes)
                    {
                        grid.Children.Remove(tabControl);
                        tabControl = GeneratePage(configs.Type, configs.Params.pages, titles, null);
                        // Inserted at index 0 with no row set, so it lands in row 0 again.
                        grid.Children.Insert(0, tabControl);
                    }
                };

                var btnSave = new FlatButton()
                {
                    Margin = new Thickness(5, 5, 16, 10),
                    Content = "保存",
                    Width = 80,
                    Height = 30
                };

                // The selected update mode is read from and written to the user config; nothing
                // else in this method reads it.
                var segmentControl = new SegmentControl()
                {
                    Height = 30,
                    Margin = new Thickness(16, 5, 25, 10),
                    SelectedIndex = Extensions.Extensions.GetUserConfig().ConfigModifyIndex,
                    ToolTip = "全量更新表示完整同步更新，差异更新表示仅修改项同步更新"
                };
                segmentControl.Items.Add(new SegmentItem()
                {
                    Content = "全量更新"
                });
                segmentControl.Items.Add(new SegmentItem()
                {
                    Content = "差异更新"
                });
                segmentControl.SelectionChanged += (s, e) =>
                {
                    // Each change is persisted at once, not on save.
                    Extensions.Extensions.GetUserConfig().ConfigModifyIndex = segmentControl.SelectedIndex;
                    Extensions.Extensions.SaveUserConfig();
                };

                // The mode switch is added before the buttons, so it docks to the left, while the
                // button panel, as the last child, fills the rest and aligns right.
                if (showModifyMode) dockPanel.Children.Add(segmentControl);

                var buttons = new StackPanel()
                {
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Orientation = Orientation.Horizontal
                };
                dockPanel.Children.Add(buttons);
                buttons.Children.Add(btnDelete);
                buttons.Children.Add(btnRest);
                buttons.Children.Add(btnSave);

                btnSave.Click += (s, e) =>
                {
                    // SaveConfig has already shown its own error message when it returns null, and
                    // the window stays open so the user can correct the input.
                    var cfg = SaveConfig(tabControl);
                    if (cfg == null) return;

                    // SpecialtyId uses the description id, then its titles, then "game", plus
                    // ".cfg"; e.g. id "demo" gives "demo.cfg".
                    var entity = new UIConfigData()
                    {
                        IsSync = true,
                        Data = cfg.ConfigDictionary,
                        SpecialtyId = (configs.Params?.id ?? configs.Params?.titles ?? "game") + ".cfg",
                        SpecialtyConfig = cfg.SpecialtyConfig
                    };

                    // The server entries are added to Data after SaveConfig has run, so they do
                    // not appear in the SpecialtyConfig string.
                    InsertConfigValue(entity.Data);
                    okAction.Invoke(entity);
                    window.Close();
                    _lastConfigWindow = null;
                };

                Grid.SetRow(dockPanel, 1);
                grid.Children.Add(dockPanel);

                // Recorded before Show, so a following call can close this window.
                _lastConfigWindow = window;
                window.Content = grid;
                window.Show();
            }
            catch (Exception)
            {
                ZMessageBox.Show("配置文件可能出现错误", "错误", EnumPromptType.Error);
            }
        }

        /// <summary>
        /// 插入默认参数
        /// </summary>
        /// <param name="config"></param>
        public static void InsertConfigValue(Dictionary<string, object> config)
        {
            // Entries are set through the indexer, so calling this again on the same dictionary
            // overwrites them instead of throwing.
            if (Extensions.Extensions.GetUserConfig().IsUseNetTransmit)
            {
                config["_SERVERREMOTE_"] = true;
                // With network transmit on, the IP is the API address; otherwise it is the local
                // IP from the user config.
                config["_SERVERIP_"] = RuntimeData.ApiHttp;
            }
            else
            {
                config["_SERVERREMOTE_"] = false;
                config["_SERVERIP_"] = Extensions.Extensions.GetUserConfig().LocalIp;
            }

            // Port and account are written whichever transport is used.
            config["_SERVERPORT_"] = Extensions.Extensions.GetUserConfig().LocalPort;
            config["_SERVERUSER_"] = Extensions.Extensions.GetUserConfig().Account;
            // Unix time in seconds, as a string.
            config["_ZKRUNTIME_"] = GetTimeStamp(true);
        }

        private static string GetTimeStamp(bool inSeconds)
        {
            // Time elapsed since the Unix epoch in UTC; inSeconds true gives seconds, false gives
            // milliseconds.
            var ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Convert.ToInt64 on a double rounds to the nearest value (ties to even) instead of
            // truncating, so 1.6 s becomes "2".
            return inSeconds ? Convert.ToInt64(ts.TotalSeconds).ToString() : Convert.ToInt64(ts.TotalMilliseconds).ToString();
        }

        /// <summary>
        /// 保存配置
        /// </summary>
        /// <param name="tabControl"></param>
        /// <returns></returns>
        public static UIConfig SaveConfig(TabControl tabControl)
        {
            // Reads values back from the tree GeneratePage builds: TabItem, then ScrollViewer,
            // then StackPanel, then tagged controls. Pages with any other layout are skipped.
            var dictionary = new Dictionary<string, object>();
            StackPanel stackPanel = null;
            // Uses the same "id$$$value..." format and "###" separators as CreateUiShowConfig.
            var specialtyConfig = new StringBuilder("ui_tb_input::::");

            foreach (TabItem child in tabControl.Items)
            {
                if (child.Content is ScrollViewer scrollViewer && (stackPanel = scrollViewer.Content as StackPanel) != null)
                    foreach (FrameworkElement childControl in stackPanel.Children)
                        if (childControl.Tag is ControlTag tag)
                            try
                            {
                                // Labels carry no ControlTag and were already passed over; the
                                // tag's Name selects how the control is read.
                                switch (tag.Name)
                                {
                                    case "RadioGroup":
                                        if (childControl is WrapPanel wrapPanel)
                                        {
                                            // Cast throws if any child is not a FlatRadionButton;
                                            // the general catch below then reports it.
                                            var radionButtons = wrapPanel.Children.Cast<FlatRadionButton>().ToList();
                                            // QY stores the checked option's index, while ZY
                                            // stores its text; the string always records the
                                            // index. With options "x,y,z" and "y" checked, QY
                                            // stores "1" and ZY stores "y". If no option is
                                            // checked, the id gets no entry.
                                            if (tag.Type == Entitys.VerType.QY)
                                                for (var i = 0; i < radionButtons.Count; i++)
                                                {
                                                    if (radionButtons[i].IsChecked.GetValueOrDefault())
                                                    {
                                                        dictionary.Add(tag.Value, i.ToString());
                                                        specialtyConfig.Append($"{tag.Value}$$${i}$$$RadioGroup###");
                                                    }
                                                }
                                            else
                                                for (var i = 0; i < radionButtons.Count; i++)
                                                {
                                                    var radioButton = radionButtons[i];
                                                    if (radioButton.IsChecked.GetValueOrDefault())
                                                    {
                                                        dictionary.Add(tag.Value, radioButton.Content.ToString() ?? "");
                                                        specialtyConfig.Append($"{tag.Value}$$${i}$$$RadioGroup###");
                                                    }
                                                }
                                        }
                                        break;

                                    case "Edit":
                                        if (childControl is IconTextBox textBox)
                                        {
                                            dictionary.Add(tag.Value, textBox.Text);
                                            specialtyConfig.Append(tag.Value + "$$$" + textBox.Text + "$$$Edit###");
                                        }

                                        break;

                                    case "CheckBoxGroup":
                                        if (childControl is WrapPanel checkPanel)
                                        {
                                            // Indices of the checked boxes, in display order.
                                            var checkBoxs = checkPanel.Children.Cast<FlatCheckBox>().ToList();
                                            var indexs = new List<int>();
                                            for (var i = 0; i < checkBoxs.Count; i++)
                                                if (checkBoxs[i].IsChecked.GetValueOrDefault())
                                                    indexs.Add(i);

                                            if (tag.Type == Entitys.VerType.QY)
                                            {
                                                // QY keeps one "@"-joined value under the group id,
                                                // e.g. boxes 0 and 2 checked give "0@2".
                                                dictionary.Add(tag.Value, string.Join("@", indexs));
                                                specialtyConfig.Append(tag.Value + "$$$" + string.Join("@", indexs) + "CheckBoxGroup###");
                                            }
                                            else
                                            {
                                                // ZY gives each box its own key, taken from the box
                                                // Name (one of the comma-separated ids), holding its
                                                // text when checked and "" otherwise. This matches
                                                // the split done in GetDefaultConfig.
                                                foreach (var checkBox in checkBoxs)
                                                    dictionary.Add(checkBox.Name, checkBox.IsChecked.GetValueOrDefault() ? checkBox.Content.ToString() : "");

                                                // The string still records the joined indices under
                                                // the combined id.
                                                specialtyConfig.Append(tag.Value + "$$$" + string.Join("@", indexs) + "CheckBoxGroup###");
                                            }
                                        }
                                        break;

                                    case "ComboBox":
                                        if (childControl is ZComboBox comboBox)
                                        {
                                            // QY stores the selected index, ZY the shown text.
                                            // With nothing selected, SelectedIndex is -1, so QY
                                            // stores "-1".
                                            dictionary.Add(tag.Value, (tag.Type == Entitys.VerType.QY ? comboBox.SelectedIndex.ToString() : comboBox.Text));
                                            specialtyConfig.Append($"{tag.Value}$$${comboBox.SelectedIndex}ComboBox###");
                                        }
                                        break;
                                }
                            }
                            catch (ArgumentException e)
                            {
                                GalvaTro.Util.Extensions.LogExtensions.LogError(e, "SaveConfig");
                                ZMessageBox.Show("配置文件可能出现错误，请检查id：'" + tag.Value + "'是否重复", "错误", EnumPromptType.Error);
                                return null;
                            }
                            catch (Exception e)
                            {
                                GalvaTro.Util.Extensions.LogExtensions.LogError(e, "SaveConfig");
                                ZMessageBox.Show("配置文件可能出现错误", "错误", EnumPromptType.Error);
                                return null;
                            }
            }

            return new UIConfig()
            {
                ConfigDictionary = dictionary,
                SpecialtyConfig = specialtyConfig.ToString().TrimEnd("###".ToCharArray())
            };
        }

        /// <summary>
        /// One tab per page, titled titles[i]; callers have already checked that titles and pages
        /// have the same count.
        /// </summary>
        private static TabControl GeneratePage(Entitys.VerType type, List<List<Entitys.ElfPage>> pages, string[] titles, Dictionary<string, object> config)
        {
            var zTabControl = new ZTabControl();
            for (var i = 0; i < pages.Count; i++)
            {
                zTabControl.Items.Add(new TabItem()
                {
                    Header = titles[i],
                    Content = new ZScrollViewer()
                    {
                        Content = GeneratePage(type, pages[i], config),
                        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
                    }
                });
            }

            return zTabControl;
        }

        /// <summary>
        /// Builds one page as a vertical StackPanel in description order. SaveConfig relies on
        /// inputs being direct children of this panel.
        /// </summary>
        private static Panel GeneratePage(Entitys.VerType type, List<Entitys.ElfPage> pages, Dictionary<string, object> config)
        {
            var margin = new Thickness(5);

            var stackPanel = new StackPanel()
            {
                Margin = margin
            };

            foreach (var control in pages)
            {
                // list is null when the control has no list, and RadioGroup, CheckBoxGroup and
                // ComboBox below then throw when they use it.
                var list = control.list?.Split(',');

                var foreground = Brushes.Black;
                if (!string.IsNullOrWhiteSpace(control.color))
                {
                    // The color must be "r,g,b" with each part 0-255. "255,0,0" gives red, while
                    // "256,0,0" or a two-part value keeps black.
                    var colors = control.color.Split(',');
                    if (colors.Length == 3 && byte.TryParse(colors[0], out byte r) && byte.TryParse(colors[1], out byte g) && byte.TryParse(colors[2], out byte b))
                    {
                        foreground = new SolidColorBrush(Color.FromRgb(r, g, b));
                    }
                }

                switch (control.type)
                {
                    case "Label":
                        var lbl = new TextBlock()
                        {
                            Text = control.text,
                            FontWeight = FontWeights.Bold,
                            TextWrapping = TextWrapping.Wrap,
                            Margin = new Thickness(5, 8, 5, 5)
                        };

                        if (control.text.Contains("http"))
                        {
                            //链接处理
                            var regex = new Regex(@"[a-zA-z]+://[^\s]*");
                            var match = regex.Match(control.text);
                            if (match != null && !string.IsNullOrWhiteSpace(match.Value))
                            {
                                var hyperlink = new Hyperlink(new Run(match.Value))
                                {
                                    NavigateUri = new Uri(match.Value)
                                };

                                hyperlink.RequestNavigate += (s, e) =>
                                {
                                    // The link is opened with the system's default handler for
                                    // that URI, and the event is marked handled.
                                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(match.Value) { UseShellExecute = true });
                                    e.Handled = true;
                                };

                                var index = lbl.Text.IndexOf(match.Value);
                                lbl.Inlines.Clear();
                                lbl.Inlines.Add(control.text.Substring(0, index));
                                lbl.Inlines.Add(hyperlink);
                                lbl.Inlines.Add(control.text.Substring(index + match.Value.Length));
                            }
                        }

                        // Any other align value keeps the default alignment.
                        if (control.align == "center") lbl.HorizontalAlignment = HorizontalAlignment.Center;
                        else if (control.align == "right") lbl.HorizontalAlignment = HorizontalAlignment.Right;

                        lbl.Foreground = foreground;
                        // int.Parse throws on a missing or non-numeric size. For line layouts,
                        // size is the third UILabel argument.
                        lbl.FontSize = int.Parse(control.size);
                        stackPanel.Children.Add(lbl);

                        break;
                    case "RadioGroup":
                        var radionPanel = new WrapPanel()
                        {
                            Tag = new ControlTag("RadioGroup", control.id, type),
                            Margin = margin
                        };
                        // Order of precedence: stored config value, then the description's select,
                        // then "0".
                        var select = control.select;
                        if (string.IsNullOrWhiteSpace(control.select)) select = "0";

                        if (config != null && config.ContainsKey(control.id))
                        {
                            select = config[control.id].ToString();
                        }

                        for (var i = 0; i < list.Length; i++)
                        {
                            var str = list[i];
                            // QY matches only by index. ZY matches by option text or by index,
                            // because ZY saving stores the text. With list "x,y", either "y" or
                            // "1" checks the second option.
                            if (type == Entitys.VerType.QY)
                                radionPanel.Children.Add(new FlatRadionButton()
                                {
                                    Margin = new Thickness(0, 0, 12, 8),
                                    Content = str,
                                    Foreground = foreground,
                                    IsChecked = i.ToString() == select
                                });
                            else
                                radionPanel.Children.Add(new FlatRadionButton()
                                {
                                    Margin = new Thickness(0, 0, 12, 8),
                                    Content = str,
                                    Foreground = foreground,
                                    IsChecked = (str == select || i.ToString() == select)
                                });
                        }

                        stackPanel.Children.Add(radionPanel);
                        break;

                    case "Edit":
                        // Starts with the description text; a stored value replaces it below, and
                        // a null stored value becomes "".
                        var textBox = new IconTextBox()
                        {
                            Tag = new ControlTag("Edit", control.id, type),
                            Margin = margin,
                            IsShowIcon = false,
                            Text = control.text,
                            Height = 26,
                            Foreground = foreground,
                            Watermark = control.prompt ?? ""
                        };

                        if (config != null && config.ContainsKey(control.id))
                        {
                            textBox.Text = (config[control.id] ?? "").ToString();
                        }


                        // A row count above 1 makes the box multi-line, 26 units per row, so row
                        // "4" gives height 104. A missing or non-numeric row keeps a single line.
                        if (int.TryParse(control.row, out var line) && line > 1)
                        {
                            textBox.AcceptsReturn = true;
                            textBox.TextWrapping = TextWrapping.Wrap;
                            textBox.Height = 26 * line;
                            textBox.HorizontalContentAlignment = HorizontalAlignment.Left;
                            textBox.VerticalContentAlignment = VerticalAlignment.Top;
                        }

                        stackPanel.Children.Add(textBox);
                        break;

                    case "CheckBoxGroup":
                        var wrapPanel = new WrapPanel()
                        {
                            Margin = margin
                        };

                        var noConfig = true;
                        // ZY: each box is named after its own id, so the id list must have at
                        // least as many entries as list. WPF also requires each Name to be a valid
                        // identifier, or setting it throws. A box is checked when its id has a
                        // non-blank stored value.
                        if (type == Entitys.VerType.ZY)
                        {
                            wrapPanel.Tag = new ControlTag("CheckBoxGroup", control.id, type);
                            var ids = control.id.Split(',');

                            for (var i = 0; i < list.Length; i++)
                            {
                                var str = list[i];
                                wrapPanel.Children.Add(new FlatCheckBox()
                                {
                                    Name = ids[i],
                                    Margin = new Thickness(0, 0, 12, 8),
                                    Content = str,
                                    Foreground = foreground,
                                    IsChecked = config != null && config.ContainsKey(ids[i]) && !string.IsNullOrWhiteSpace(config[ids[i]]?.ToString())
                                });
                            }

                            // With stored values present, ZY boxes come only from them; with none,
                            // the index list below applies.
                            noConfig = config == null;
                        }
                        else
                        {
                            wrapPanel.Tag = new ControlTag("CheckBoxGroup", control.id, type);
                            foreach (var str in list)
                                wrapPanel.Children.Add(new FlatCheckBox()
                                {
                                    Margin = new Thickness(0, 0, 12, 8),
                                    Foreground = foreground,
                                    Content = str
                                });
                        }

                        // select is an "@"-joined list of box indices. A null select means "0", so
                        // the first box is checked, while "" checks none. Non-numeric or
                        // out-of-range entries are skipped, so "0@2@9" on three boxes checks the
                        // first and third.
                        if (noConfig)
                        {
                            var selectStr = control.select ?? "0";
                            // For QY, the stored joined indices take the place of the
                            // description's select.
                            if (config != null && config.ContainsKey(control.id))
                            {
                                selectStr = (config[control.id] ?? "").ToString();
                            }

                            foreach (var index in selectStr.Split('@'))
                            {
                                if (int.TryParse(index, out int intIndex) && intIndex >= 0 &&
                                    intIndex < wrapPanel.Children.Count)
                                {
                                    ((FlatCheckBox)wrapPanel.Children[intIndex]).IsChecked = true;
                                }
                            }
                        }

                        stackPanel.Children.Add(wrapPanel);
                        break;

                    case "ComboBox":
                        var comboBox = new ZComboBox()
                        {
                            Tag = new ControlTag("ComboBox", control.id, type),
                            Height = 26,
                            Foreground = foreground,
                            Margin = margin
                        };

                        foreach (var str in list)
                            comboBox.Items.Add(new ComboBoxItem()
                            {
                                Foreground = foreground,
                                Content = str
                            });

                        // The stored value or the select is used as an index. A ZY stored value
                        // is the shown text, as SaveConfig writes it, and is turned back into its
                        // index. A non-numeric value, or one outside the item range, leaves no
                        // item selected.
                        var selText = control.select;
                        if (config != null && config.ContainsKey(control.id))
                        {
                            selText = (config[control.id] ?? "").ToString();
                            if (type == Entitys.VerType.ZY && list.Contains(selText))
                                selText = Array.IndexOf(list, selText).ToString();
                        }

                        if (int.TryParse(selText, out int sIndex) &&
                            sIndex >= 0 && sIndex < comboBox.Items.Count)
                        {
                            comboBox.SelectedIndex = sIndex;
                        }

                        stackPanel.Children.Add(comboBox);
                        break;
                }
            }

            return stackPanel;
        }

        /// <summary>
        /// Marker on each generated input: Name is the control kind, Value is its id (for ZY check
        /// groups, the whole comma list of ids), and Type is the description format that decides
        /// how SaveConfig reads it.
        /// </summary>
        private class ControlTag
        {
            public ControlTag(string name, string value, Entitys.VerType type = Entitys.VerType.QY)
            {
                Name = name;
                Type = type;
                Value = value;
            }

            public string Name { get; private set; }
            public Entitys.VerType Type { get; private set; }
            public string Value { get; private set; }
        }

        /// <summary>
        /// 转换易语言Config
        /// </summary>
        public static Entitys.ElfConfig ConvertElfConfig(string uiText)
        {
            try
            {
                // Null text gives null, and so does any exception thrown during conversion.
                if (uiText == null)
                    return null;

                Entitys.ElfConfig elfConfigs;
                // Any "UINew(" in the text selects the line layout, even if the rest looks like
                // JSON.
                if (uiText.Contains("UINew("))
                {
                    elfConfigs = ConvertEasyUI(uiText);
                    if (elfConfigs != null)
                        elfConfigs.Type = Entitys.VerType.ZY;
                }
                else
                {
                    try
                    {
                        elfConfigs = Newtonsoft.Json.JsonConvert.DeserializeObject<Entitys.ElfConfig>(uiText);
                        // Deserializing the JSON literal "null" returns null, so Type is only set
                        // on a real object.
                        if (elfConfigs != null)
                            elfConfigs.Type = Entitys.VerType.QY;
                    }
                    catch (Exception)
                    {
                        // When the current JSON shape fails, the text is read as the V1 shape and
                        // converted; Type is left to that conversion.
                        elfConfigs = JsonConvert.DeserializeObject<Entitys.ElfConfigV1>(uiText)?.ToElfConfig();
                    }
                }

                return elfConfigs;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static Entitys.ElfConfig ConvertEasyUI(string uiText)
        {
            if (uiText == null)
                return null;

            var elfConfigs = new Entitys.ElfConfig()
            {
                Params = new Entitys.ElfParams(),
            };
            // Splitting on both '\r' and '\n' with empty entries removed accepts CRLF and LF line
            // endings alike.
            var lines = uiText.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            foreach (var line in lines)
            {
                var values = StringToList(line);
                // A line needs a name and at least four arguments; shorter lines, and lines
                // StringToList rejects, are ignored.
                if (values != null && values.Count > 4)
                {
                    var method = values[0];
                    // The second value is a 1-based page number (for UINew, the page count),
                    // turned into a 0-based index.
                    if (!int.TryParse(values[1], out var pageIndex))
                        continue;
                    pageIndex--;

                    switch (method)
                    {
                        case "UINew":
                            // "UINew(3,...)" creates three empty pages. Controls that appear
                            // before UINew, or that name a page beyond the count, throw, and
                            // ConvertElfConfig then returns null.
                            elfConfigs.Params.titles = values[2];
                            elfConfigs.Params.pages = new List<List<Entitys.ElfPage>>();
                            for (var i = 0; i < pageIndex + 1; i++)
                            {
                                elfConfigs.Params.pages.Add(new List<Entitys.ElfPage>());
                            }

                            break;
                        case "UILabel":
                            // Params.id, width and height are not assigned on this path, so
                            // ShowConfigUI falls back to 520x740 and names the file after the
                            // titles.
                            elfConfigs.Params.pages[pageIndex].Add(new Entitys.ElfPage()
                            {
                                type = "Label",
                                text = values[2],
                                size = values[3],
                                align = values[4],
                            });
                            break;
                        case "UIEdit":
                            // Size and align are optional fifth and sixth arguments for UIEdit.
                            elfConfigs.Params.pages[pageIndex].Add(new Entitys.ElfPage()
                            {
                                type = "Edit",
                                id = values[2],
                                prompt = values[3],
                                text = values[4],
                                size = values.Count > 5 ? values[5] : "",
                                align = values.Count > 6 ? values[6] : ""
                            });
                            break;
                        case "UIRadio":
                            elfConfigs.Params.pages[pageIndex].Add(new Entitys.ElfPage()
                            {
                                type = "RadioGroup",
                                id = values[2],
                                list = values[3],
                                select = values[4]
                            });
                            break;
                        case "UICheck":
                            elfConfigs.Params.pages[pageIndex].Add(new Entitys.ElfPage()
                            {
                                type = "CheckBoxGroup",
                                id = values[2],
                                list = values[3],
                                select = values[4],
                            });
                            break;
                        case "UICombo":
                            elfConfigs.Params.pages[pageIndex].Add(new Entitys.ElfPage()
                            {
                                type = "ComboBox",
                                id = values[2],
                                list = values[3],
                                select = values[4],
                            });
                            break;
                        default:
                            // Unknown UI... calls are skipped.
                            continue;
                    }
                }
            }

            return elfConfigs;
        }

        internal static List<string> StringToList(string line)
        {
            // Lines not starting with "UI" give null and are skipped by ConvertEasyUI.
            line = line.Trim();
            if (!line.StartsWith("UI"))
                return null;

            var list = new List<string>();
            // The name is the text before the first '('. A line without '(' makes Substring throw,
            // which the caller's catch turns into a null config.
            var leftIndex = line.IndexOf('(');
            list.Add(line.Substring(0, leftIndex)); //用于存储UINew

            // Takes the text between '(' and the final character, which is assumed to be ')'.
            var contextStr = line.Substring(leftIndex + 1, line.Length - leftIndex - 2);
            var contextBuilder = new StringBuilder();
            // Inside double quotes, commas are kept as text; the quote characters themselves are
            // dropped.
            var isStr = false;

            for (int i = 0; i < contextStr.Length; i++)
            {
                var c = contextStr[i];

                if (c == '"')
                {
                    isStr = !isStr;
                    // A quoted last argument is added when its closing quote ends the text.
                    // UIRadio(1,"r","a,b","0") gives ["UIRadio","1","r","a,b","0"]; an unquoted
                    // final argument is added after the loop.
                    if (!isStr && i == contextStr.Length - 1)
                    {
                        list.Add(contextBuilder.ToString());
                        contextBuilder.Clear();
                    }

                    continue;
                }
                else if (!isStr && c == ',')
                {
                    list.Add(contextBuilder.ToString());
                    contextBuilder.Clear();
                    continue;
                }

                contextBuilder.Append(c);
            }

            // An unquoted final argument, as the 12 in UIEdit(1,"e","p","t",12), is added here.
            if (contextBuilder.Length > 0)
                list.Add(contextBuilder.ToString());

            return list;
        }
    }
}
