-- 基于便捷UI开发（触动精灵）：脚本界面写成一行一个控件（填在新建脚本窗口的界面框中，
-- 或写进脚本目录的 script.json），第一个数是页号，例如：
--[[
UINew(2,"基础设置,高级设置","","")
UILabel(1,"基础设置","14","left")
UIEdit(1,"account","请输入账号","")
UIRadio(1,"mode","日常,活动","0")
UICheck(2,"sign,award,share","签到,领奖,分享","0@1")
UICombo(2,"server","一区,二区,三区","0")
]]
-- 中控保存的值以控件 id 为键：输入框为文字，单选和下拉为选中的选项文字（没在中控保存过时
-- 为界面里写的默认值，如 "0"），多选的每个 id 各一个键，勾选时为选项文字，否则为空。
package.path = userPath() .. "/lua/?.lua;" .. package.path
local zk = require "zk"

local cfg = zk.config()
local tasks = {}
for _, id in ipairs({ "sign", "award", "share" }) do
    if cfg[id] and cfg[id] ~= "" then
        table.insert(tasks, cfg[id])
    end
end

zk.log("账号：" .. (cfg.account or "") .. "，模式：" .. (cfg.mode or "") .. "，任务：" .. table.concat(tasks, "、") .. "，区服：" .. (cfg.server or ""))
zk.status((cfg.mode or "") .. " " .. (cfg.server or ""))
