using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace UpdateManager
{
    // Runs stubs/update-server.sh on a folder of its own and points Http at it through the two settings.
    public class ServerFixture : IDisposable
    {
        private const int port = 18443;

        private readonly string root;
        private readonly string top;
        private Process server;

        public ServerFixture()
        {
            root = Path.Combine(Path.GetTempPath(), "update-server-" + Guid.NewGuid());
            string documents = Path.Combine(root, "documents", "20142", "0");
            Directory.CreateDirectory(documents);
            File.WriteAllText(Path.Combine(documents, "blacklist.csv"), "GHIJKLMN\nabcdefgh\n");
            File.WriteAllText(Path.Combine(documents, "update.csv"), "PCM,1.0.2\n");
            Environment.SetEnvironmentVariable("UPDATEMANAGER_URL", "localhost");
            Environment.SetEnvironmentVariable("UPDATEMANAGER_PORT", port.ToString());
            top = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(top, "stubs", "update-server.sh")))
            {
                top = Path.GetDirectoryName(top.TrimEnd(Path.DirectorySeparatorChar));
            }
            Start();
        }

        public void Start()
        {
            server = Process.Start(new ProcessStartInfo("bash", "stubs/update-server.sh \"" + root + "\" " + port)
            {
                UseShellExecute = false,
                WorkingDirectory = top
            });

            for (int tries = 0; ; tries++)
            {
                try
                {
                    using (new TcpClient("localhost", port))
                    {
                        return;
                    }
                }
                catch (SocketException) when (tries < 300 && !server.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Stop()
        {
            server.Kill();
            server.WaitForExit();
        }

        public void Dispose()
        {
            Stop();
            Directory.Delete(root, true);
        }
    }

    public class UpdateManagerTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;
        private readonly _UpdateManager updateManager = new UpdateManager();

        public UpdateManagerTests(ServerFixture server)
        {
            this.server = server;
            string saved = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Elnovex");
            File.Delete(Path.Combine(saved, "blacklist.csv"));
            File.Delete(Path.Combine(saved, "update.csv"));
        }

        [Fact]
        public void CheckKeyAnswersFromTheServedBlacklist()
        {
            Assert.Equal(-1, updateManager.CheckKey("GHIJKLMN"));
            Assert.Equal(0, updateManager.CheckKey("ZYXWVUTS"));
        }

        [Fact]
        public void CheckKeyIgnoresLinesThatFailThePattern()
        {
            Assert.Equal(0, updateManager.CheckKey("abcdefgh"));
        }

        [Fact]
        public void CheckUpdateReturnsTheServedNewerVersion()
        {
            string version = "1.0.1";
            Assert.Equal(0, updateManager.CheckUpdate("PCM", ref version));
            Assert.Equal("102", version);
        }

        [Fact]
        public void CheckUpdateWithoutNewerVersionOrWithUnknownNameLeavesVersion()
        {
            string same = "1.0.2";
            Assert.Equal(-1, updateManager.CheckUpdate("PCM", ref same));
            Assert.Equal("1.0.2", same);

            string unknown = "1.0.1";
            Assert.Equal(-1, updateManager.CheckUpdate("XYZ", ref unknown));
            Assert.Equal("1.0.1", unknown);
        }

        [Fact]
        public void ServerDownAnswersFromTheSavedCopy()
        {
            string version = "1.0.1";
            updateManager.CheckKey("GHIJKLMN");
            updateManager.CheckUpdate("PCM", ref version);
            server.Stop();
            try
            {
                version = "1.0.1";
                Assert.Equal(-2, updateManager.CheckKey("GHIJKLMN"));
                Assert.Equal(1, updateManager.CheckUpdate("PCM", ref version));
                Assert.Equal("102", version);
            }
            finally
            {
                server.Start();
            }
        }

        [Fact]
        public void ServerDownWithoutSavedCopyFindsNothing()
        {
            string version = "1.0.1";
            server.Stop();
            try
            {
                Assert.Equal(1, updateManager.CheckKey("GHIJKLMN"));
                Assert.Equal(-2, updateManager.CheckUpdate("PCM", ref version));
                Assert.Equal("1.0.1", version);
            }
            finally
            {
                server.Start();
            }
        }
    }
}
