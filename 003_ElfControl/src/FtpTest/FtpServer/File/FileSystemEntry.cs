using System;

namespace FtpTest.FtpServer.File
{
    /// <summary>
    /// One line of a directory listing.
    /// </summary>
    public class FileSystemEntry
    {
        public string Name { get; set; }

        public bool IsDirectory { get; set; }

        public long Length { get; set; }

        public DateTime LastWriteTime { get; set; }
    }
}
