/*
 * Tests the update manager's key and update checks against a local server started by a shared
 * fixture. The fixture writes the served blacklist and update list into a temporary folder and
 * passes the host and port through environment variables. Each test starts with no saved copies in
 * the application data folder, so its results depend only on whether the server is running and
 * what earlier calls in the same test saved. Tests that stop the server or rewrite a served file
 * restore it in a finally block, because xUnit shares one fixture across the class and runs its
 * tests one after another.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace UpdateManager
{
    // Runs stubs/update-server.sh on a folder of its own and points Http at it through the two settings.
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// One fixed port is used by the script, the environment variable and the readiness probe
        /// in Start.
        /// </summary>
        private const int port = 48443;

        private readonly string root;
        private readonly string documents;
        private readonly string top;
        private Process server;

        public ServerFixture()
        {
            // Each fixture gets a new GUID-named folder, which Dispose deletes with everything in
            // it.
            root = Path.Combine(Path.GetTempPath(), "update-server-" + Guid.NewGuid());
            // The served files are written into this nested folder under root, and root is what
            // the script receives.
            documents = Path.Combine(root, "documents", "20142", "0");
            Directory.CreateDirectory(documents);
            Serve("blacklist.csv", "GHIJKLMN\nabcdefgh\n");
            Serve("update.csv", "PCM,1.0.2\n");
            Environment.SetEnvironmentVariable("UPDATEMANAGER_URL", "localhost");
            Environment.SetEnvironmentVariable("UPDATEMANAGER_PORT", port.ToString());
            top = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries' folder until it finds the one holding
            // stubs/update-server.sh, because the script is started by a path relative to that
            // folder.
            while (!File.Exists(Path.Combine(top, "stubs", "update-server.sh")))
            {
                top = Path.GetDirectoryName(top.TrimEnd(Path.DirectorySeparatorChar));
            }
            Start();
        }

        public void Serve(string filename, string text)
        {
            File.WriteAllText(Path.Combine(documents, filename), text);
        }

        public void Start()
        {
            // Runs with that folder as working directory, since the script path is relative; root
            // is quoted so a temp path with spaces stays one argument.
            server = Process.Start(new ProcessStartInfo("bash", "stubs/update-server.sh \"" + root + "\" " + port)
            {
                UseShellExecute = false,
                WorkingDirectory = top
            });

            // Polls until the port accepts a connection. Once 300 retries (about 30 seconds of
            // sleeping) are used, or the script has exited, the filter lets the SocketException
            // through. A server that never comes up then fails the caller instead of looping
            // forever.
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
            // Tests call Stop and Start to make the server unreachable partway through a test;
            // waiting for exit makes sure the process is gone before the next step runs.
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
        private readonly string saved = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Elnovex");

        /// <summary>
        /// xUnit builds a new instance for each test, so deleting both saved copies here gives
        /// every test a clean start while the fixture stays shared.
        /// </summary>
        public UpdateManagerTests(ServerFixture server)
        {
            this.server = server;
            Directory.CreateDirectory(saved);
            File.Delete(Path.Combine(saved, "blacklist.csv"));
            File.Delete(Path.Combine(saved, "update.csv"));
        }

        // Fails, instead of hanging the run, when a check does not return.
        private static int Answer(Func<int> check)
        {
            // If the wait times out, the assertion fails, but the task keeps running in the
            // background.
            Task<int> task = Task.Run(check);
            Assert.True(task.Wait(30000), "the check did not return");
            return task.Result;
        }

        [Fact]
        public void CheckKeyAnswersFromTheServedBlacklist()
        {
            // The served blacklist lists GHIJKLMN, which is expected to give -1; a key absent from
            // the list gives 0.
            Assert.Equal(-1, updateManager.CheckKey("GHIJKLMN"));
            Assert.Equal(0, updateManager.CheckKey("ZYXWVUTS"));
        }

        [Fact]
        public void CheckKeyIgnoresLinesThatFailThePattern()
        {
            // abcdefgh is in the served blacklist, yet the expected answer is 0, the same as for
            // an unlisted key.
            Assert.Equal(0, updateManager.CheckKey("abcdefgh"));
        }

        [Fact]
        public void CheckUpdateReturnsTheServedNewerVersion()
        {
            string version = "1.0.1";
            Assert.Equal(0, updateManager.CheckUpdate("PCM", ref version));
            Assert.Equal("1.0.2", version);
        }

        [Fact]
        public void CheckUpdateSkipsLinesWhoseVersionIsNotANumber()
        {
            // The first line's version has a suffix, so the check runs through Answer and fails
            // within 30 seconds if it stalls on that line.
            server.Serve("update.csv", "ACM,1.0.2-beta\nPCM,1.0.2\n");
            try
            {
                string version = "1.0.1";
                Assert.Equal(0, Answer(() => updateManager.CheckUpdate("PCM", ref version)));
                Assert.Equal("1.0.2", version);
            }
            finally
            {
                // Puts back the default list so that later tests sharing the fixture see it.
                server.Serve("update.csv", "PCM,1.0.2\n");
            }
        }

        [Fact]
        public void CheckUpdateWithoutNewerVersionOrWithUnknownNameLeavesVersion()
        {
            string same = "1.0.2";
            // An equal version, an installed 1.1 that is past the served 1.0.2, and a name missing
            // from the list all expect -1, with the version left unchanged.
            Assert.Equal(-1, updateManager.CheckUpdate("PCM", ref same));
            Assert.Equal("1.0.2", same);

            string newer = "1.1";
            Assert.Equal(-1, updateManager.CheckUpdate("PCM", ref newer));

            string unknown = "1.0.1";
            Assert.Equal(-1, updateManager.CheckUpdate("XYZ", ref unknown));
            Assert.Equal("1.0.1", unknown);
        }

        [Fact]
        public void ServerDownAnswersFromTheSavedCopy()
        {
            string version = "1.0.1";
            // These calls, made while the server is up, leave the saved copies that the offline
            // checks below read.
            updateManager.CheckKey("GHIJKLMN");
            updateManager.CheckUpdate("PCM", ref version);
            server.Stop();
            try
            {
                version = "1.0.1";
                // Offline, a blacklisted key found in the saved copy is expected as -2, and an
                // update found there as 1, with the version still set.
                Assert.Equal(-2, updateManager.CheckKey("GHIJKLMN"));
                Assert.Equal(1, updateManager.CheckUpdate("PCM", ref version));
                Assert.Equal("1.0.2", version);
            }
            finally
            {
                server.Start();
            }
        }

        [Fact]
        public void LockedSavedCopyIsNeitherWrittenNorRead()
        {
            // Creates the saved blacklist empty and holds it with FileShare.None, so the manager
            // can neither write it while online nor read it once offline.
            using (File.Open(Path.Combine(saved, "blacklist.csv"), FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.Equal(-1, Answer(() => updateManager.CheckKey("GHIJKLMN")));
                server.Stop();
                try
                {
                    // With the copy unreadable, the offline answer is 1, the same as having no
                    // saved copy at all.
                    Assert.Equal(1, Answer(() => updateManager.CheckKey("GHIJKLMN")));
                }
                finally
                {
                    server.Start();
                }
            }
        }

        [Fact]
        public void ServerDownWithoutSavedCopyFindsNothing()
        {
            string version = "1.0.1";
            server.Stop();
            try
            {
                // With no saved copies, CheckKey expects 1 and CheckUpdate expects -2, and the
                // version is left as passed.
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
