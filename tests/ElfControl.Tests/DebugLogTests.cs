using System;
using ElfControl.Extensions;
using ElfControl.ViewModels;
using Xunit;

namespace ElfControl.Tests
{
    public class DebugLogTests
    {
        [Fact]
        public void ConsoleLinesReachTheDebugLogScreenExceptWebSocketNoise()
        {
            var viewModel = new UCDebugLogViewModel();
            var console = Console.Out;
            Console.SetOut(new ConsoleLogTextWriter());
            try
            {
                Console.WriteLine("设备IP:1.2.3.4 超时");
                Console.WriteLine("WebSocketSharp.WebSocketException: closed");
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.EndsWith(" 设备IP:1.2.3.4 超时\r\n", viewModel.Logs);
            Assert.DoesNotContain("WebSocketSharp", viewModel.Logs);
        }
    }
}
