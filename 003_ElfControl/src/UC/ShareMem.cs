using System;
using System.IO.MemoryMappedFiles;

namespace ElfControl.UC
{
    /// <summary>
    /// Named shared memory that a helper process writes and this program reads.
    /// </summary>
    public class ShareMem
    {
        private MemoryMappedFile _file;

        public void Init(string name, long size)
        {
            _file = MemoryMappedFile.CreateOrOpen(name, size);
        }

        /// <summary>
        /// Copies len bytes from the start of the mapping into buf at offset; 0 on success, 1 when
        /// the mapping is missing or can't be read.
        /// </summary>
        public int Read(ref byte[] buf, int offset, int len)
        {
            try
            {
                using var view = _file.CreateViewAccessor(0, len, MemoryMappedFileAccess.Read);
                view.ReadArray(0, buf, offset, len);
                return 0;
            }
            catch (Exception)
            {
                return 1;
            }
        }
    }
}
