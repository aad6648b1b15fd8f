using ElfControl.Entitys;
using ElfControl.Entitys.TouchElf;
using ElfControl.Servers.TouchSprite;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace ElfControl.Servers.TouchElf
{
    class TouchElfConfigServer
    {
        #region ToucyElf辅助UI代码生成
        /// <summary>
        /// Returns null for blank text or a definition that cannot be parsed. Otherwise returns
        /// script text with a UI table, a converter function and the call to place in main().
        /// </summary>
        public static string GenerateUICode(string uiText)
        {
            if (string.IsNullOrWhiteSpace(uiText))
            {
                return null;
            }
            var uiConfig = ElfConfigServer.ConvertElfConfig(uiText);
            if (uiConfig == null)
            {
                return null;
            }
            ElfPage ready = null;
            var checkBoxGroups = new List<CheckBoxGroupInfo>();
            var radios = new List<RadioInfo>();
            var sb = new StringBuilder();
            sb.AppendLine($"--以下是代码自动生成-{DateTime.Now:yyyy-MM-dd HH:mm:ss}--");
            sb.AppendLine("UI = {");
            foreach (var uis in uiConfig.Params.pages)
            {
                for (int i = 0; i < uis.Count; i++)
                {
                    var item = uis[i];
                    switch (item.type)
                    {
                        case "Label":
                            {
                                // A Label directly followed by a non-Label control is kept as that
                                // control's caption. A Label that is last in its page, or is
                                // followed by another Label, becomes a standalone TextView.
                                if (i + 1 < uis.Count && uis[i + 1].type != "Label")
                                {
                                    ready = item;
                                }
                                else
                                {
                                    ready = null;
                                    sb.AppendLine(CreateTextView(item.text));
                                }
                                break;
                            }
                        case "Edit":
                            {
                                sb.AppendLine(CreateInputBox(item.id, item.text, ready?.text ?? ""));
                                ready = null;
                                break;
                            }
                        case "ComboBox":
                        case "RadioGroup":
                            {
                                // Options come from splitting list on commas, so one option text
                                // cannot contain a comma.
                                sb.AppendLine(CreateDropList(item.id, item.list.Split(','), ready?.text ?? ""));
                                ready = null;
                                // Recorded so the generated converter can turn the chosen text
                                // back into a zero-based index.
                                radios.Add(new RadioInfo { id = item.id, list = item.list });
                                break;
                            }
                        case "CheckBoxGroup":
                            {
                                // Each checkbox becomes its own 是/否 drop list captioned by its
                                // option text, so a pending caption is written as a separate
                                // TextView.
                                if (ready != null)
                                {
                                    sb.AppendLine(CreateTextView(ready.text));
                                }
                                var arr = item.list.Split(',');
                                for (int j = 0; j < arr.Length; j++)
                                {
                                    var t = arr[j];
                                    // Per-option ids append the index. For example, "opt" with
                                    // three options gives opt0, opt1 and opt2, the names the
                                    // converter reads back.
                                    var id = item.id + j;
                                    sb.AppendLine(CreateDropList(id, new string[] { "是", "否" }, t));
                                }
                                checkBoxGroups.Add(new CheckBoxGroupInfo { id = item.id, count = arr.Length });
                                ready = null;
                                break;
                            }
                    }
                }
            }
            sb.AppendLine("};");
            sb.AppendLine($@"function _init_touchElf_ui_converter()");
            // _checkbox_converter clears each chosen per-option global and stores the chosen
            // indexes joined by '@' under the group id. For example, options 0 and 2 give "0@2".
            // Nothing is set when no option is chosen. _radio_converter stores, as a string, the
            // index of the first option whose text matches.
            sb.AppendLine($@"
function _checkbox_converter(id, count)
    local select = {{}}
    for i = 0, count - 1 do
        if _G[tostring(id .. i)] == '是' then
            _G[tostring(id..i)] = nil
            table.insert(select, i)
        end
    end
    if #select > 0 then
        _G[id] = table.concat(select, '@')
    end
end
function _radio_converter(id, list, value)
    local texts = strSplit(list, ',')
    for i = 1, #texts do
        if texts[i] == value then
            _G[id] = tostring(i - 1)
            break
        end
    end
end");
            foreach (var item in checkBoxGroups)
            {
                sb.AppendLine($@"_checkbox_converter(""{item.id}"",{item.count})");
            }
            foreach (var kv in radios)
            {
                sb.AppendLine($@"_radio_converter(""{kv.id}"",""{kv.list}"",_G[""{kv.id}""])");
            }
            sb.AppendLine($@"end");
            sb.AppendLine($@"");
            sb.AppendLine($@"--以下代码放置在main()中执行--");
            sb.AppendLine($@"_init_touchElf_ui_converter()");
            sb.AppendLine($@"--以上是代码自动生成--");
            return sb.ToString();
        }
        #endregion

        class CheckBoxGroupInfo
        {
            public string id { get; set; }
            public int count { get; set; }
        }
        class RadioInfo
        {
            public string id { get; set; }
            public string list { get; set; }
        }
        private static string CreateTextView(string label)
        {
            return "{'TextView{" + label + "}'},";
        }
        private static string CreateInputBox(string id, string value = "", string label = "")
        {
            // The label gets a trailing colon only when it is not blank. The value sits inside the
            // braces as the box's initial text.
            return "{'InputBox{" + value + "}','" + id + "','" + (string.IsNullOrWhiteSpace(label) ? "" : label + ":") + "' },";
        }
        private static string CreateDropList(string id, string[] selects, string label = "")
        {
            return "{'DropList{" + string.Join("|", selects) + "}','" + id + "','" + (string.IsNullOrWhiteSpace(label) ? "" : label + ":") + "' },";
        }

        #region 触摸精灵辅助的配置UI生成逻辑
        /// <summary>
        /// 生成showui的命令。
        /// </summary>
        /// <param name="config">配置项</param>
        /// <returns></returns>
        public static ShowUICfg CreateUiShowConfig(string uiContent, Dictionary<string, object> config)
        {
            // Returns null when the definition cannot be parsed, has no id, or anything fails
            // while building. A null config gives an empty UI.
            var uiConfig = ElfConfigServer.ConvertElfConfig(uiContent);
            if (uiConfig == null)
                return null;
            if (uiConfig.Params.id == null)
                return null;
            try
            {
                //获取UI。
                var elfUI = new TouchElfUI();
                // Pending caption, carried from a Label to the control right after it.
                string ready = null;
                if (config != null)
                {
                    foreach (var uis in uiConfig.Params.pages)
                    {
                        for (int i = 0; i < uis.Count; i++)
                        {
                            var item = uis[i];
                            if (item == null) continue;
                            if (item.id == null) continue;
                            // Items without a saved value are skipped entirely, Labels included.
                            if (!config.ContainsKey(item.id)) continue;
                            switch (item.type)
                            {
                                case "Label":
                                    {
                                        if (i + 1 < uis.Count && uis[i + 1].type != "Label")
                                        {
                                            ready = item.text;
                                        }
                                        else
                                        {
                                            elfUI.ui.Add(new TouchElfUILabel(item.text));
                                            ready = null;
                                        }
                                        break;
                                    }
                                case "Edit":
                                    {
                                        elfUI.ui.Add(new TouchElfUIText(item.id, GetConfigValue(item.id), ready ?? ""));
                                        ready = null;
                                        break;
                                    }
                                case "RadioGroup":
                                case "ComboBox":
                                    {
                                        var arr = item.list.Split(',');
                                        // The saved value is a zero-based option index. A
                                        // non-numeric or out-of-range value throws, and the catch
                                        // below then returns null.
                                        elfUI.ui.Add(new TouchElfUISelect(item.id, arr, arr[int.Parse(GetConfigValue(item.id))], ready ?? ""));
                                        ready = null;
                                        break;
                                    }
                                case "CheckBoxGroup":
                                    {
                                        if (ready != null)
                                        {
                                            elfUI.ui.Add(new TouchElfUILabel(ready));
                                            ready = null;
                                        }
                                        var arr = item.list.Split(',');
                                        // The saved value holds indexes joined by '@', the same
                                        // format the generated converter writes. "0@2" marks
                                        // options 0 and 2 as 是, and an empty value selects none.
                                        var selects = GetConfigValue(item.id).Split(new char[] { '@' });
                                        for (int j = 0; j < arr.Length; j++)
                                        {
                                            var t = arr[j];
                                            var id = item.id + j;
                                            elfUI.ui.Add(new TouchElfUISelect(id, new string[] { "是", "否" }, selects.Contains(j.ToString()) ? "是" : "否", t + ":"));
                                        }
                                        break;
                                    }
                            }

                        }
                    }
                }
                //生成命令。
                return new ShowUICfg()
                {
                    name = "",
                    content = JsonConvert.SerializeObject(elfUI),

                };
            }
            catch (Exception)
            {
                return null;
            }

            string GetConfigValue(string id)
            {
                // A null saved value is read as an empty string.
                if (config[id] == null)
                    return "";
                return config[id].ToString();
            }
        }
        #endregion
    }
}
