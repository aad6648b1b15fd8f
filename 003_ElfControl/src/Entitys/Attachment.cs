namespace ElfControl.Entitys
{
    /// <summary>
    /// A picture attached to feedback: its local file and, once uploaded, its path on the server.
    /// </summary>
    public class Attachment
    {
        public string FilePath { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
        public string ServerPath { get; set; }
    }
}
