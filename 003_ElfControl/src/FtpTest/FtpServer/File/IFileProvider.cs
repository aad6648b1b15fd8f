/*
 * Describes file access for one working directory: creating, deleting and renaming entries, read
 * and write streams, and listings either as bare names or as FileSystemEntry objects.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace FtpTest.FtpServer.File
{
    public interface IFileProvider
    {
        // 当前工作目录
        string GetWorkingDirectory();

        /// <summary>
        /// Returns a bool and, like the getter, is synchronous, unlike the other members.
        /// </summary>
        bool SetWorkingDirectory(string path);

        //创建文件夹
        Task CreateDirectoryAsync(string path);

        //删除文件夹
        Task DeleteDirectoryAsync(string path);

        //删除文件
        Task DeleteAsync(string path);

        Task RenameAsync(string fromPath, string toPath);

        Task<Stream> OpenFileForReadAsync(string path);

        Task<Stream> OpenFileForWriteAsync(string path);

        Task<Stream> CreateFileForWriteAsync(string path);

        Task<IEnumerable<string>> GetNameListingAsync(string path);

        Task<IEnumerable<FileSystemEntry>> GetListingAsync(string path);
    }
}
