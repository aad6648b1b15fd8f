-- 综合例子（触摸精灵）：入口为 main()，配置、日志、状态和通知经 zk.lua 与中控往来。
-- 脚本目录中放入 zk.lua（本页“zk.lua”，可用下载按钮保存）。
package.path = "/var/touchelf/scripts/?.lua;" .. package.path
local zk = require "zk"

function main()
    local cfg = zk.config()
    zk.log("脚本启动，账号：" .. tostring(cfg._SERVERUSER_))

    local group = zk.groupInfo()
    if group then
        zk.log("分组：" .. tostring(group.groupName) .. "，脚本：" .. tostring(group.scriptName))
    end

    -- 界面中 id 为 count 的输入框，没有时跑 3 轮
    local count = tonumber(cfg.count) or 3
    for i = 1, count do
        zk.status(string.format("第 %d/%d 轮", i, count))
        touchDown(0, 100, 200); mSleep(50); touchUp(0)
        mSleep(1000)
    end

    keyDown("HOME"); mSleep(100); keyUp("HOME")
    -- 状态 60 秒后由中控清空
    zk.statusEx("运行完成", 60)
    zk.notify("运行完成", "共 " .. count .. " 轮", 3)
end
