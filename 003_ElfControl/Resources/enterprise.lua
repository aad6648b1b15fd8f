-- 基于企业UI开发（触动精灵）：脚本目录中的 script.json 是脚本界面（JSON），例如：
--[[
{
  "Params": {
    "id": "demo",
    "titles": "基础设置,高级设置",
    "pages": [
      [
        { "type": "Label", "text": "基础设置", "size": "14" },
        { "type": "Edit", "id": "account", "prompt": "请输入账号", "text": "" },
        { "type": "RadioGroup", "id": "mode", "list": "日常,活动", "select": "0" }
      ],
      [
        { "type": "CheckBoxGroup", "id": "tasks", "list": "签到,领奖,分享", "select": "0@1" },
        { "type": "ComboBox", "id": "server", "list": "一区,二区,三区", "select": "0" }
      ]
    ]
  }
}
]]
-- 中控保存的值以控件 id 为键：输入框为文字，单选和下拉为选项序号（从 "0" 起），
-- 多选为勾选的序号用 @ 连接（如 "0@2"）。
package.path = userPath() .. "/lua/?.lua;" .. package.path
local zk = require "zk"

local cfg = zk.config()
local modes = { "日常", "活动" }
local taskNames = { "签到", "领奖", "分享" }
local servers = { "一区", "二区", "三区" }

local mode = modes[(tonumber(cfg.mode) or 0) + 1]
local tasks = {}
for index in string.gmatch(cfg.tasks or "", "%d+") do
    table.insert(tasks, taskNames[tonumber(index) + 1])
end
local server = servers[(tonumber(cfg.server) or 0) + 1]

zk.log("账号：" .. (cfg.account or "") .. "，模式：" .. mode .. "，任务：" .. table.concat(tasks, "、") .. "，区服：" .. tostring(server))
zk.status(mode .. " " .. tostring(server))
