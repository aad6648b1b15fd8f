-- zk.lua（触动精灵）：脚本与中控通讯的助手。
-- 中控运行脚本时把配置写到 config/zk.config（JSON），其中 _SERVERIP_ 和 _SERVERPORT_ 是中控的地址；
-- 消息以 UDP 发到这个地址，中控按发送方 IP 找到本设备。
-- 用法：package.path = userPath() .. "/lua/?.lua;" .. package.path; local zk = require "zk"
local socket = require "socket"

local zk = {}
local root = userPath()

-- 读取平铺的 JSON 对象（zk.config 只有一层键值）
local function decode(text)
    local t, esc = {}, { n = "\n", r = "\r", t = "\t", b = "\b", f = "\f", ["/"] = "/" }
    text = text:gsub("\\\\", "\1"):gsub('\\"', "\2")
    for k, v in text:gmatch('"([^"]*)"%s*:%s*"([^"]*)"') do
        t[k] = v:gsub("\\(.)", esc):gsub("\2", '"'):gsub("\1", "\\")
    end
    for k, v in text:gmatch('"([^"]*)"%s*:%s*([%w%.%-]+)') do
        if v == "true" then t[k] = true elseif v == "false" then t[k] = false else t[k] = tonumber(v) end
    end
    return t
end

local function readJson(path)
    local file = io.open(path, "r")
    if not file then return nil end
    local text = file:read("*a")
    file:close()
    return decode(text)
end

local function quote(s)
    return '"' .. tostring(s):gsub('[%c"\\]', function(c) return string.format("\\u%04x", c:byte()) end) .. '"'
end

-- 中控下发的配置：控件 id 对应的值，以及 _SERVERIP_、_SERVERPORT_、_SERVERUSER_、_ZKRUNTIME_
function zk.config()
    zk.cfg = zk.cfg or readJson(root .. "/config/zk.config") or {}
    return zk.cfg
end

-- 发一条消息：id 为消息名，data 为文字（对象先写成 JSON 文字）
function zk.send(id, data)
    local cfg = zk.config()
    if not cfg._SERVERIP_ then return false end
    local udp = socket.udp()
    local ok = udp:sendto("[[" .. quote(id) .. "," .. quote(data) .. "]]", cfg._SERVERIP_, tonumber(cfg._SERVERPORT_))
    udp:close()
    return ok ~= nil
end

function zk.log(text) return zk.send("log", text) end
function zk.status(text) return zk.send("userStatus", text) end
-- 状态在 expireSec 秒后由中控清空
function zk.statusEx(text, expireSec)
    return zk.send("userStatusEx", string.format('{"msg":%s,"expireSec":%d}', quote(text), expireSec or 0))
end
-- type：0 提示，1 警告，2 错误，3 成功
function zk.notify(title, content, type)
    return zk.send("notifiaction", string.format('{"title":%s,"content":%s,"type":%d}', quote(title), quote(content), type or 0))
end
function zk.battery(charging, level)
    return zk.send("battery", string.format('{"charging":%d,"level":%d}', charging and 1 or 0, level))
end
function zk.osVersion(version) return zk.send("osversion", version) end
function zk.deviceName(name) return zk.send("devicename", name) end
-- 停止本脚本，把设备移到 groupName 分组并运行该分组的脚本
function zk.moveGroupRun(groupName) return zk.send("moveGroupRun", groupName) end

-- 本设备的分组：中控把 {"groupName":..,"scriptName":..} 写到 config/zkgroup.json
function zk.groupInfo()
    local path = root .. "/config/zkgroup.json"
    os.remove(path)
    if not zk.send("groupInfo", "zkgroup.json") then return nil end
    for i = 1, 20 do
        mSleep(250)
        local info = readJson(path)
        if info then return info end
    end
    return nil
end

return zk
