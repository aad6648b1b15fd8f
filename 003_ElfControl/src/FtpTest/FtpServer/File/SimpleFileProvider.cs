using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace FtpTest.FtpServer.File
{
    /// <summary>
    /// Serves one local folder as "/": FTP paths are absolute ("/a/b") or relative to the working
    /// directory, and never reach above the root folder.
    /// </summary>
    public class SimpleFileProvider : IFileProvider
    {
        private readonly string root;
        private string workingDirectory = "/";

        public SimpleFileProvider(string root)
        {
            this.root = Path.GetFullPath(root);
        }

        public string GetWorkingDirectory()
        {
            return workingDirectory;
        }

        public bool SetWorkingDirectory(string path)
        {
            var virtualPath = ToVirtualPath(path);
            if (!Directory.Exists(ToLocalPath(virtualPath))) return false;
            workingDirectory = virtualPath;
            return true;
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(ToLocalPath(path));
            return Task.CompletedTask;
        }

        public Task DeleteDirectoryAsync(string path)
        {
            Directory.Delete(ToLocalPath(path));
            return Task.CompletedTask;
        }

        public Task DeleteAsync(string path)
        {
            System.IO.File.Delete(ToLocalPath(path));
            return Task.CompletedTask;
        }

        public Task RenameAsync(string fromPath, string toPath)
        {
            string from = ToLocalPath(fromPath), to = ToLocalPath(toPath);
            if (Directory.Exists(from)) Directory.Move(from, to);
            else System.IO.File.Move(from, to);
            return Task.CompletedTask;
        }

        public Task<Stream> OpenFileForReadAsync(string path)
        {
            return Task.FromResult<Stream>(System.IO.File.OpenRead(ToLocalPath(path)));
        }

        public Task<Stream> OpenFileForWriteAsync(string path)
        {
            return Task.FromResult<Stream>(new FileStream(ToLocalPath(path), FileMode.Append));
        }

        public Task<Stream> CreateFileForWriteAsync(string path)
        {
            return Task.FromResult<Stream>(System.IO.File.Create(ToLocalPath(path)));
        }

        public async Task<IEnumerable<string>> GetNameListingAsync(string path)
        {
            return (await GetListingAsync(path)).Select(x => x.Name);
        }

        public Task<IEnumerable<FileSystemEntry>> GetListingAsync(string path)
        {
            var directory = new DirectoryInfo(ToLocalPath(path));
            return Task.FromResult(directory.EnumerateFileSystemInfos().Select(x => new FileSystemEntry
            {
                Name = x.Name,
                IsDirectory = x is DirectoryInfo,
                Length = x is FileInfo file ? file.Length : 0,
                LastWriteTime = x.LastWriteTime
            }));
        }

        private string ToVirtualPath(string path)
        {
            var segments = new List<string>();
            var full = string.IsNullOrEmpty(path) ? workingDirectory
                : path.StartsWith("/") ? path : workingDirectory + "/" + path;
            foreach (var segment in full.Split('/', '\\'))
            {
                if (segment == "" || segment == ".") continue;
                if (segment == "..")
                {
                    if (segments.Count > 0) segments.RemoveAt(segments.Count - 1);
                }
                else segments.Add(segment);
            }
            return "/" + string.Join("/", segments);
        }

        private string ToLocalPath(string path)
        {
            return Path.Combine(root, ToVirtualPath(path).TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
