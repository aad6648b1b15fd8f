namespace FtpTest.FtpServer.File
{
    /// <summary>
    /// Every user gets a new provider (own working directory) rooted at the same folder.
    /// </summary>
    public class SimpleFileProviderFactory : IFileProviderFactory
    {
        private readonly string root;

        public SimpleFileProviderFactory(string root)
        {
            this.root = root;
        }

        public IFileProvider GetProvider(string user)
        {
            return new SimpleFileProvider(root);
        }
    }
}
