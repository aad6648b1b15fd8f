using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FtpTest.FtpServer.Authenticate;
using FtpTest.FtpServer.Connections;
using FtpTest.FtpServer.File;
using FtpTest.FtpServer.Trace;

namespace FtpTest.FtpServer
{
    /// <summary>
    /// One FTP control connection (RFC 959 commands, with EPRT/EPSV from RFC 2428): reads a command
    /// line, answers with a reply code, and moves files over a data connection.
    /// </summary>
    public class FtpControlConnection
    {
        private readonly TcpClient client;
        private readonly IFileProviderFactory fileProviderFactory;
        private readonly IDataConnection dataConnection;
        private readonly IAuthenticator authenticator;
        private readonly FtpTracer tracer;
        private readonly IPEndPoint remoteEndPoint;
        private StreamReader reader;
        private StreamWriter writer;
        private string userName;
        private IFileProvider fileProvider;
        private string renameFrom;

        public FtpControlConnection(TcpClient client, IFileProviderFactory fileProviderFactory,
            IDataConnectionFactory dataConnectionFactory, IAuthenticator authenticator, FtpTracer tracer)
        {
            this.client = client;
            this.fileProviderFactory = fileProviderFactory;
            this.authenticator = authenticator;
            this.tracer = tracer;
            remoteEndPoint = (IPEndPoint)client.Client.RemoteEndPoint;
            dataConnection = dataConnectionFactory.GetDataConnection(((IPEndPoint)client.Client.LocalEndPoint).Address);
        }

        public async Task RunAsync(CancellationToken cancellationToken)
        {
            tracer.TraceUserConnection(remoteEndPoint);
            try
            {
                var stream = client.GetStream();
                reader = new StreamReader(stream, new UTF8Encoding(false));
                writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
                await ReplyAsync(220, "Service ready");
                string line;
                while (!cancellationToken.IsCancellationRequested &&
                       (line = await reader.ReadLineAsync(cancellationToken)) != null)
                {
                    var space = line.IndexOf(' ');
                    var command = (space < 0 ? line : line.Substring(0, space)).ToUpperInvariant();
                    var argument = space < 0 ? "" : line.Substring(space + 1);
                    if (command == "QUIT")
                    {
                        await ReplyAsync(221, "Goodbye");
                        break;
                    }
                    try
                    {
                        await ExecuteAsync(command, argument);
                    }
                    catch (SocketException e)
                    {
                        await ReplyAsync(425, e.Message);
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        await ReplyAsync(550, e.Message);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is OperationCanceledException || e is ObjectDisposedException)
            {
                // The client went away or the server stopped.
            }
            finally
            {
                dataConnection.Close();
                client.Close();
                tracer.TraceUserDisconnection(remoteEndPoint);
            }
        }

        private async Task ExecuteAsync(string command, string argument)
        {
            if (fileProvider == null && command != "USER" && command != "PASS")
            {
                await ReplyAsync(530, "Not logged in");
                return;
            }
            switch (command)
            {
                case "USER":
                    userName = argument;
                    await ReplyAsync(331, "User name okay, need password");
                    break;
                case "PASS":
                    if (userName != null && authenticator.Authenticate(userName, argument))
                    {
                        fileProvider = fileProviderFactory.GetProvider(userName);
                        await ReplyAsync(230, "User logged in");
                    }
                    else await ReplyAsync(530, "Not logged in");
                    break;
                case "SYST":
                    await ReplyAsync(215, "UNIX Type: L8");
                    break;
                case "NOOP":
                case "TYPE":
                case "MODE":
                case "STRU":
                    await ReplyAsync(200, "Command okay");
                    break;
                case "PWD":
                    await ReplyAsync(257, "\"" + fileProvider.GetWorkingDirectory() + "\"");
                    break;
                case "CWD":
                case "CDUP":
                    if (fileProvider.SetWorkingDirectory(command == "CDUP" ? ".." : argument))
                        await ReplyAsync(250, "Directory changed");
                    else await ReplyAsync(550, "No such directory");
                    break;
                case "PASV":
                    var endPoint = dataConnection.Listen();
                    var address = endPoint.Address.MapToIPv4().GetAddressBytes();
                    await ReplyAsync(227, $"Entering Passive Mode ({string.Join(",", address)},{endPoint.Port >> 8},{endPoint.Port & 255})");
                    break;
                case "EPSV":
                    await ReplyAsync(229, $"Entering Extended Passive Mode (|||{dataConnection.ExtendedListen(1)}|)");
                    break;
                case "PORT":
                    var numbers = argument.Split(',').Select(int.Parse).ToArray();
                    await dataConnection.ConnectActiveAsync(IPAddress.Parse(string.Join(".", numbers.Take(4))),
                        numbers[4] * 256 + numbers[5], 1);
                    await ReplyAsync(200, "Command okay");
                    break;
                case "EPRT":
                    var parts = argument.Split(argument[0]);
                    await dataConnection.ConnectActiveAsync(IPAddress.Parse(parts[2]), int.Parse(parts[3]), int.Parse(parts[1]));
                    await ReplyAsync(200, "Command okay");
                    break;
                case "LIST":
                    var entries = await fileProvider.GetListingAsync(argument.StartsWith("-") ? "" : argument);
                    await SendTextAsync(string.Concat(entries.Select(x =>
                        $"{(x.IsDirectory ? "d" : "-")}rw-r--r-- 1 owner group {x.Length} {x.LastWriteTime:MMM dd HH:mm} {x.Name}\r\n")));
                    break;
                case "NLST":
                    var names = await fileProvider.GetNameListingAsync(argument);
                    await SendTextAsync(string.Concat(names.Select(x => x + "\r\n")));
                    break;
                case "RETR":
                    using (var file = await fileProvider.OpenFileForReadAsync(argument))
                        await TransferAsync(() => dataConnection.SendAsync(file));
                    break;
                case "STOR":
                case "APPE":
                    using (var file = command == "STOR"
                               ? await fileProvider.CreateFileForWriteAsync(argument)
                               : await fileProvider.OpenFileForWriteAsync(argument))
                        await TransferAsync(() => dataConnection.RecieveAsync(file));
                    break;
                case "DELE":
                    await fileProvider.DeleteAsync(argument);
                    await ReplyAsync(250, "File deleted");
                    break;
                case "MKD":
                    await fileProvider.CreateDirectoryAsync(argument);
                    await ReplyAsync(257, "\"" + argument + "\" created");
                    break;
                case "RMD":
                    await fileProvider.DeleteDirectoryAsync(argument);
                    await ReplyAsync(250, "Directory deleted");
                    break;
                case "RNFR":
                    renameFrom = argument;
                    await ReplyAsync(350, "Ready for RNTO");
                    break;
                case "RNTO":
                    if (renameFrom == null)
                    {
                        await ReplyAsync(503, "Bad sequence of commands");
                        break;
                    }
                    await fileProvider.RenameAsync(renameFrom, argument);
                    renameFrom = null;
                    await ReplyAsync(250, "Renamed");
                    break;
                default:
                    await ReplyAsync(502, "Command not implemented");
                    break;
            }
        }

        private Task SendTextAsync(string text)
        {
            return TransferAsync(() => dataConnection.SendAsync(new MemoryStream(Encoding.UTF8.GetBytes(text))));
        }

        private async Task TransferAsync(Func<Task> transfer)
        {
            await ReplyAsync(150, "Opening data connection");
            if (!dataConnection.IsOpen) await dataConnection.AcceptAsync();
            await transfer();
            await dataConnection.DisconnectAsync();
            await ReplyAsync(226, "Transfer complete");
        }

        private Task ReplyAsync(int code, string message)
        {
            return writer.WriteLineAsync(code + " " + message);
        }
    }
}
