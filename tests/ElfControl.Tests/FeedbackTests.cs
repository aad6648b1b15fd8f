using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AccountServer;
using ElfControl.Servers;
using ElfControl.ViewModels;
using Xunit;

namespace ElfControl.Tests
{
    [Collection("web server")]
    public class FeedbackTests
    {
        [Fact]
        public async Task AnImageIsUploadedAndTheFeedbackNamesIt()
        {
            var image = Path.Combine(Path.GetTempPath(), "feedback.png");
            File.WriteAllBytes(image, new byte[] { 0x89, 0x50, 0x4E, 0x47, 13, 10 });
            using var server = new WebServerStandIn();

            var upload = await ApiServer.UploadFile(image);
            Assert.Equal(File.ReadAllBytes(image), server.Uploads[upload.path]);

            var res = await ApiServer.Feedback("crash on start", "qq[elf]", new List<string> { upload.path });
            Assert.True(res.Data);
            Assert.Equal("qq[elf]: crash on start (/upload/feedback.png)", server.Feedback.Single());
        }

        [Fact]
        public void OnlyImagesAmongTheFirstThreeDroppedFilesAreAttached()
        {
            var vm = new UCFeedbackIssueViewModel();

            vm.FileUploadCommand.Execute(new[] { "/tmp/a.png", "/tmp/b.txt", "/tmp/c.jpg", "/tmp/d.png" });
            Assert.Equal(new[] { "a.png", "c.jpg" }, vm.UploadFileList.Select(x => x.Name));

            vm.DelCommand.Execute(vm.UploadFileList[0]);
            Assert.Equal("c.jpg", vm.UploadFileList.Single().Name);
        }

        [Fact]
        public void AnImageWhoseExtensionIsUpperCaseIsAttached()
        {
            var vm = new UCFeedbackIssueViewModel();

            vm.FileUploadCommand.Execute(new[] { "/tmp/SHOT.PNG", "/tmp/photo.Jpg" });
            Assert.Equal(new[] { "SHOT.PNG", "photo.Jpg" }, vm.UploadFileList.Select(x => x.Name));
        }
    }
}
