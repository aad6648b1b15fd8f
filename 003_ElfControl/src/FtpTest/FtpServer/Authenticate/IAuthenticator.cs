/*
 * Checks a user name and password pair and returns a bool for the result.
 */
namespace FtpTest.FtpServer.Authenticate
{
    public interface IAuthenticator
    {
        bool Authenticate(string userName, string password);
    }
}
