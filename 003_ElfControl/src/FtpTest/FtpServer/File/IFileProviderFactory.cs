/*
 * Returns the file provider to use for a given user name.
 */
namespace FtpTest.FtpServer.File
{
    public interface IFileProviderFactory
    {
        IFileProvider GetProvider(string user);
    }
}
