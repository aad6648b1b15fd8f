-- 综合例子（触动精灵）：读取中控下发的配置，向中控报告日志、状态和通知。
-- 脚本目录中放入 zk.lua（本页“zk.lua”，可用下载按钮保存）。
package.path = userPath() .. "/lua/?.lua;" .. package.path
local zk = require "zk"

local cfg = zk.config()
zk.log("脚本启动，账号：" .. tostring(cfg._SERVERUSER_))

local group = zk.groupInfo()
if group then
    zk.log("分组：" .. tostring(group.groupName) .. "，脚本：" .. tostring(group.scriptName))
end

-- 界面中 id 为 count 的输入框，没有时跑 3 轮
local count = tonumber(cfg.count) or 3
for i = 1, count do
    if deviceIsLock() == 1 then
        pressHomeKey(0); pressHomeKey(1); unlockDevice()
    end
    zk.status(string.format("第 %d/%d 轮", i, count))
    mSleep(1000)
end

-- 状态 60 秒后由中控清空
zk.statusEx("运行完成", 60)
zk.notify("运行完成", "共 " .. count .. " 轮", 3)
-- 换到“第二组”并运行该分组的脚本：zk.moveGroupRun("第二组")
dialog("运行完成", 3)
