-- 发送大文件：从中控的 FTP 服务（端口 21，账号 a，密码 a）下载文件到所选目录，
-- 以 UDP 日志告诉中控结果，下载成功后执行完成代码。
local socket = require "socket"
local ftp = require "socket.ftp"
local ltn12 = require "ltn12"

local dir = (userPath and userPath() or "/var/touchelf") .. "/_ROOT_"
if dir:sub(-1) ~= "/" then dir = dir .. "/" end
os.execute("mkdir -p '" .. dir .. "'")
local ok = ftp.get{
    host = "_SERVERIP_", port = 21, user = "a", password = "a", type = "i",
    path = "/_FILENAME_",
    sink = ltn12.sink.file(io.open(dir .. "_FILENAME_", "wb"))
}
local udp = socket.udp()
udp:sendto('[["log","_FILENAME_ ' .. (ok and "下载完成" or "下载失败") .. '"]]', "_SERVERIP_", _SERVERPORT_)
udp:close()
if ok then
_CODE_
end
