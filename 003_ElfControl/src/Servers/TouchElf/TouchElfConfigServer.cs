/*
 * Turns UI configuration text, parsed by ElfConfigServer.ConvertElfConfig, either into Lua script
 * text or into a serialized TouchElfUI JSON string. GenerateUICode walks every page entry in order
 * and emits one table row per control. It also records checkbox groups and radio/combo lists so
 * the emitted _init_touchElf_ui_converter function can convert selected values afterwards.
 * CreateUiShowConfig walks the same entries against saved values to build TouchElfUI elements.
 * Both methods hold a pending label: a Label followed by a non-Label becomes the caption of the
 * next control instead of its own row.
 */
using ElfControl.Entitys;
using ElfControl.Entitys.TouchElf;
using ElfControl.Servers.TouchSprite;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ElfControl.Servers.TouchElf {
    /// <summary>
    /// 触动精灵专用的UI界面设定服务器
    /// </summary>
    internal class TouchElfConfigServer {
        /// <summary>
        /// 获取界面代码
        /// </summary>
        /// <param name="uiText">界面设置代码</param>
        /// <returns></returns>
        public static string GenerateUICode(string uiText) {
            // Blank or whitespace input returns null without parsing.
            if(string.IsNullOrWhiteSpace(uiText)) {
                return null;
            }
            //解析界面配置
            var config = ElfConfigServer.ConvertElfConfig(uiText);
            // A null from ConvertElfConfig means the text could not be parsed, so no code is
            // produced.
            if(config == null) {//代码错误
                return null;
            }
            //处理代码生产
            ElfPage last = null;
            List<CheckBoxGroupInfo> checkBoxGroups = new List<CheckBoxGroupInfo>();

            List<RadioInfo> radios = new List<RadioInfo>();

            StringBuilder sb = new StringBuilder();
            // The header carries the current time, so two calls on the same input give different
            // text.
            sb.AppendLine($"--以下是代码自动生成-{DateTime.Now:yyyy-MM-dd HH:mm:ss}--");
            // The doubled brace in the interpolated string emits a single '{' that opens the Lua
            // table.
            sb.AppendLine($"UI = {{");
            // The label lookahead only sees the same inner list, so a Label ending an inner list
            // is always emitted as its own TextView.
            foreach(var pages in config.Params.pages) {
                for(int i = 0; i < pages.Count; i++) {
                    var page = pages[i];
                    switch(page.type) {
                        case "Label":
                            // Example: [Label "Name", Edit "n"] stores the label and the Edit row
                            // gets caption "Name:"; [Label "A", Label "B"] emits "A" as a
                            // TextView.
                            if(i + 1 < pages.Count && pages[i + 1].type != "Label") {
                                last = page;
                            } else {
                                last = null;
                                sb.AppendLine(CreateTextView(page.text));
                            }
                            break;
                        case "Edit":
                            // The entry's text becomes the input box's initial value.
                            sb.AppendLine(CreateInputBox(page.id, page.text, last?.text ?? ""));
                            last = null;
                            break;
                        case "RadioGroup":
                        case "ComboBox":
                            // Both types become a drop list of the comma-separated options and are
                            // recorded so the converter can later replace the chosen text with its
                            // index.
                            sb.AppendLine(CreateDropList(page.id, page.list.Split(','), last?.text ?? ""));
                            last = null;

                            radios.Add(new RadioInfo() {
                                id = page.id,
                                list = page.list
                            });
                            break;
                        case "CheckBoxGroup":
                            // A checkbox group takes no single caption, so a pending label is
                            // emitted first as its own TextView.
                            if(last != null) {
                                sb.AppendLine(CreateTextView(last.text));
                            }
                            var sList = page.list.Split(',');
                            // Each option becomes a 是/否 drop list whose id is the group id plus
                            // its index, e.g. id "opt" with list "A,B" gives "opt0" and "opt1".
                            for(int j = 0; j < sList.Length; j++) {
                                var str = sList[j];
                                var id = page.id + j;
                                sb.AppendLine(CreateDropList(id, new[] { "是", "否" }, str));
                            }
                            // The count lets _checkbox_converter scan exactly the ids id0 to
                            // id(count-1).
                            checkBoxGroups.Add(new CheckBoxGroupInfo() {
                                id = page.id,
                                count = sList.Length
                            });
                            last = null;
                            break;
                    }
                }
            }
            sb.AppendLine("};");
            sb.AppendLine("function _init_touchElf_ui_converter()");
            // These helpers are emitted inside the body of _init_touchElf_ui_converter, ahead of
            // the calls to them. _checkbox_converter gathers the indices set to '是', clears those
            // globals and, if any were found, stores them joined by '@', e.g. "0@2".
            // _radio_converter stores the zero-based position of the chosen text in the list, e.g.
            // "B" in "A,B,C" gives "1".
            sb.AppendLine(@"
function _checkbox_converter(id, count)
    local select = {}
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
            foreach(var info in checkBoxGroups) {
                sb.AppendLine($"_checkbox_converter(\"{info.id}\",{info.count})");
            }
            foreach(RadioInfo info in radios) {
                // The third argument passes the current global value, which holds the selected
                // option text.
                sb.AppendLine($"_radio_converter(\"{info.id}\",\"{info.list}\",_G[\"{info.id}\"])");
            }
            sb.AppendLine($"end");

            sb.AppendLine("");
            // The generated script expects the caller to run the init function inside main().
            sb.AppendLine("--以下代码放置在main()中执行--");
            sb.AppendLine("_init_touchElf_ui_converter()");
            sb.AppendLine("--以上是代码自动生成--");

            return sb.ToString();
        }
        /// <summary>
        /// Returns null when the text cannot be parsed, has no id, or building fails. A null config
        /// yields an empty UI.
        /// </summary>
        public static ShowUICfg CreateUiShowConfig(string uiContent, Dictionary<string, object> config) {
            ElfConfig elfConfig = ElfConfigServer.ConvertElfConfig(uiContent);
            if(elfConfig == null) return null;
            if(elfConfig.Params.id == null) return null;
            try {
                TouchElfUI uI = new TouchElfUI();
                string label = null;

                if(config != null) {
                    foreach(var pages in elfConfig.Params.pages) {
                        for(int i = 0; i < pages.Count; i++) {
                            var page = pages[i];
                            // Only entries whose id is a key in config are shown, so this also
                            // applies to Labels.
                            if(page == null || page.id == null || !config.ContainsKey(page.id)) {
                                continue;
                            }
                            switch(page.type) {
                                case "Label":
                                    if(i + 1 < pages.Count && pages[i + 1].type != "Label") {
                                        label = page.text;
                                    } else {
                                        uI.ui.Add(new TouchElfUILabel(page.text));
                                        label = null;
                                    }

                                    break;
                                case "Edit":
                                    // A null saved value shows as an empty text box.
                                    uI.ui.Add(new TouchElfUIText(page.id, (config[page.id] != null ? config[page.id].ToString() : ""), label ?? ""));
                                    label = null;
                                    break;
                                case "RadioGroup":
                                case "ComboBox":
                                    var sList = page.list.Split(',');
                                    // The saved value is the index string written by
                                    // _radio_converter, e.g. "1" with "A,B,C" selects "B". A null,
                                    // non-numeric or out-of-range value throws, and the catch
                                    // below returns null for the whole config.
                                    uI.ui.Add(new TouchElfUISelect(page.id, sList, sList[int.Parse((config[page.id] != null ? config[page.id].ToString() : ""))], label ?? ""));
                                    label = null;
                                    break;
                                case "CheckBoxGroup":
                                    if(label != null) {
                                        uI.ui.Add(new TouchElfUILabel(label));
                                        label = null;
                                    }
                                    var options = page.list.Split(',');
                                    // The saved value is the '@'-joined index list, e.g. "0@2"
                                    // marks options 0 and 2 as '是'. A null becomes "", which
                                    // matches no index, so every option shows '否'.
                                    var values = (config[page.id] != null ? config[page.id].ToString() : "").Split('@');
                                    for(int j = 0; j < options.Length; j++) {
                                        var str = options[j];
                                        var id = page.id + j;
                                        // The caption gets ':' appended here directly.
                                        uI.ui.Add(new TouchElfUISelect(id, new[] { "是", "否" }, values.Contains(j.ToString()) ? "是" : "否", str + ":"));
                                    }
                                    break;
                            }
                        }
                    }
                }

                // The result has an empty name, and its content is the JSON of the built UI.
                return new ShowUICfg() {
                    name = "",
                    content = JsonConvert.SerializeObject(uI)
                };
            } catch(Exception) {
                return null;
            }
        }
        private static string CreateTextView(string label) {
            return "{'TextView{" + label + "}'},";
        }
        private static string CreateInputBox(string id, string value = "", string label = "") {
            // The caption gets a trailing ':' only when it is not blank, e.g. "Name" becomes
            // "Name:".
            return "{'InputBox{" + value + "}','" + id + "','" + (string.IsNullOrWhiteSpace(label) ? "" : label + ":") + "' },";
        }
        private static string CreateDropList(string id, string[] selects, string label = "") {
            // Options are joined with '|' inside the DropList marker, e.g. ["是","否"] gives
            // DropList{是|否}.
            return "{'DropList{" + string.Join("|", selects) + "}','" + id + "','" + (string.IsNullOrWhiteSpace(label) ? "" : label + ":") + "' },";
        }

        /// <summary>
        /// Records a checkbox group's base id and option count for the emitted converter call.
        /// </summary>
        private class CheckBoxGroupInfo {
            public string id {
                get;
                set;
            }
            public int count {
                get;
                set;
            }
        }
        /// <summary>
        /// Records a drop list's id and its raw comma-separated option list for the emitted radio
        /// converter call.
        /// </summary>
        private class RadioInfo {
            public string id {
                get;
                set;
            }
            public string list {
                get;
                set;
            }
        }
    }
}
