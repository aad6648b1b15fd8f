// 综合例子（EasyClick）：经 zkHelper.js 向中控报告日志、状态和通知。
var zk = require("./zkHelper.js");
zk.ip = "192.168.1.100"; // 中控电脑的局域网 IP

zk.log("脚本启动");
var count = 3;
for (var i = 1; i <= count; i++) {
    zk.status("第 " + i + "/" + count + " 轮");
    java.lang.Thread.sleep(1000);
}

// 状态 60 秒后由中控清空
zk.statusEx("运行完成", 60);
zk.notify("运行完成", "共 " + count + " 轮", 3);
