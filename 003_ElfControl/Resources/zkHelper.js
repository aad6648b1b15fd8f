// zkHelper.js：EasyClick 脚本与中控通讯的助手。
// 消息以 UDP 发到中控电脑的本机端口（中控设置中的本机端口，默认 9979），中控按发送方 IP 找到设备。
// 用法：var zk = require("./zkHelper.js"); zk.ip = "中控电脑的 IP"; zk.log("你好");
var zkHelper = {
    ip: "",
    port: 9979,

    // 发一条消息：id 为消息名，data 为文字（对象先写成 JSON 文字）
    send: function (id, data) {
        var bytes = new java.lang.String(JSON.stringify([[id, String(data)]])).getBytes("UTF-8");
        var socket = new java.net.DatagramSocket();
        try {
            socket.send(new java.net.DatagramPacket(bytes, bytes.length, java.net.InetAddress.getByName(this.ip), this.port));
        } finally {
            socket.close();
        }
    },

    log: function (text) { this.send("log", text); },
    status: function (text) { this.send("userStatus", text); },
    // 状态在 expireSec 秒后由中控清空
    statusEx: function (text, expireSec) { this.send("userStatusEx", JSON.stringify({ msg: text, expireSec: expireSec || 0 })); },
    // type：0 提示，1 警告，2 错误，3 成功
    notify: function (title, content, type) { this.send("notifiaction", JSON.stringify({ title: title, content: content, type: type || 0 })); },
    battery: function (charging, level) { this.send("battery", JSON.stringify({ charging: charging ? 1 : 0, level: level })); },
    osVersion: function (version) { this.send("osversion", version); },
    deviceName: function (name) { this.send("devicename", name); },
    // 停止本脚本，把设备移到 groupName 分组并运行该分组的脚本
    moveGroupRun: function (groupName) { this.send("moveGroupRun", groupName); }
};

module.exports = zkHelper;
