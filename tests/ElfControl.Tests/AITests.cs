using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ElfControl.Entitys;
using ElfControl.Servers;
using Xunit;

namespace ElfControl.Tests
{
    [Collection("db")]
    public class AITests
    {
        [Fact]
        public void AForcedReloadThatFailsLeavesTheModelUnloaded()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var model = Path.Combine(dir, "pets.onnx");
            var classes = Path.Combine(dir, "pets.txt");
            File.WriteAllText(model, "");
            File.WriteAllText(classes, "cat\ndog");
            var ai = new AIYOLO { Name = "pets", ModelPath = model, ClassPath = classes, IsLoaded = true };

            Assert.False(ai.LoadModel(true));
            Assert.False(ai.IsLoaded);
        }

        [Fact]
        public async Task AnOcrRequestWhoseBodyIsNoImageIsAnsweredWithAnError()
        {
            RuntimeData.AIYOLOs = new ObservableCollection<AIYOLO> { new AIYOLO { Type = AIType.OCR, Name = "ocr", IsLoaded = true } };
            var port = DeviceTests.FreePort();
            var listener = new HttpListener();
            new AIHttpListenerServer().Start(listener, port);
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

            var response = await http.PostAsync($"http://127.0.0.1:{port}/api/ocr", new StringContent("not an image"));

            Assert.Contains("\"code\":500", await response.Content.ReadAsStringAsync());
            listener.Stop();
        }
    }
}
