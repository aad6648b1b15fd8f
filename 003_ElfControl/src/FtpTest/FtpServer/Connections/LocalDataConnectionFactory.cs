/*
 * Makes a new LocalDataConnection bound to the given local address on every call, and keeps no
 * state between calls.
 */
using FtpTest.FtpServer.Connections;
using System.Net;

namespace FtpTest.FtpServer.Connections
{
  public  class LocalDataConnectionFactory:IDataConnectionFactory
    {
        public IDataConnection GetDataConnection(IPAddress localIP)
        {
            return   new LocalDataConnection(localIP );
        }
    }
}
