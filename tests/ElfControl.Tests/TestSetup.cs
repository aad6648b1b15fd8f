using System;
using System.Runtime.CompilerServices;

namespace ElfControl.Tests
{
    internal static class TestSetup
    {
        // RuntimeData reads the server address once, whichever test touches it first; every test
        // points it, and the authorisation host, at the stand-ins on this machine.
        [ModuleInitializer]
        internal static void PointServerAtThisMachine()
        {
            Environment.SetEnvironmentVariable("ELF_SERVER_IP", "127.0.0.1");
            Environment.SetEnvironmentVariable("ELF_AUTH_URL", "http://127.0.0.1:9012/api/openapi");
        }
    }
}
