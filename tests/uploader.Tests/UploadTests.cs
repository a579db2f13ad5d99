using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace uploader.Tests
{
    public class UploadTests : IClassFixture<UploadTests.Runs>
    {
        private readonly Runs runs;

        public UploadTests(Runs runs)
        {
            this.runs = runs;
        }

        // Both uploaders start together in the fixture, so the class waits for one timer interval.
        public class Runs : IDisposable
        {
            public readonly string Tree = StartTests.NewFolder();
            public readonly string Store = StartTests.NewFolder();
            public readonly string UnreachableTree = StartTests.NewFolder();
            public readonly string UnreachableWorkDir = StartTests.NewFolder();
            public readonly byte[] Image = Guid.NewGuid().ToByteArray();
            public readonly byte[] Sound = Guid.NewGuid().ToByteArray();
            private readonly List<Process> processes = new List<Process>();

            public Runs()
            {
                Directory.CreateDirectory(Path.Combine(Tree, "A_OES", "sub"));
                Directory.CreateDirectory(Path.Combine(Tree, "Other"));
                File.WriteAllBytes(Path.Combine(Tree, "A_OES", "a.jpg"), Image);
                File.WriteAllBytes(Path.Combine(Tree, "A_OES", "sub", "b.mp3"), Sound);
                File.WriteAllText(Path.Combine(Tree, "A_OES", "notes.txt"), "notes");
                File.WriteAllBytes(Path.Combine(Tree, "Other", "c.jpg"), Image);
                Directory.CreateDirectory(Path.Combine(UnreachableTree, "A_OES"));
                File.WriteAllBytes(Path.Combine(UnreachableTree, "A_OES", "a.jpg"), Image);

                string server = "http://127.0.0.1:" + FreePort() + "/upload";
                processes.Add(StartTests.StartUnderMono("UploadServer.exe", server + "/ \"" + Store + "\"", Store));
                processes.Add(StartTests.StartUnderMono("uploader.exe", server + " \"" + Tree + "\" 1", StartTests.NewFolder()));
                processes.Add(StartTests.StartUnderMono("uploader.exe", "http://127.0.0.1:" + FreePort() + "/upload \"" + UnreachableTree + "\" 1", UnreachableWorkDir));
            }

            private static int FreePort()
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                return port;
            }

            public void Dispose()
            {
                foreach (var process in processes)
                {
                    process.StandardInput.WriteLine();
                    if (!process.WaitForExit(10000))
                    {
                        process.Kill();
                    }

                    process.Dispose();
                }
            }
        }

        private static bool WaitFor(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed > TimeSpan.FromSeconds(150))
                {
                    return false;
                }

                Thread.Sleep(500);
            }

            return true;
        }

        [Fact]
        public void MediaOfOesFoldersMoveToTheServer()
        {
            Assert.True(WaitFor(() => !File.Exists(Path.Combine(runs.Tree, "A_OES", "a.jpg")) && !File.Exists(Path.Combine(runs.Tree, "A_OES", "sub", "b.mp3"))));

            Assert.Equal(runs.Image, File.ReadAllBytes(Path.Combine(runs.Store, "A_OES", "a.jpg")));
            Assert.Equal(runs.Sound, File.ReadAllBytes(Path.Combine(runs.Store, "A_OES", "sub", "b.mp3")));
            Assert.True(File.Exists(Path.Combine(runs.Tree, "A_OES", "notes.txt")));
            Assert.True(File.Exists(Path.Combine(runs.Tree, "Other", "c.jpg")));
        }

        [Fact]
        public void UnreachableServerKeepsTheFileAndLogsTheFailure()
        {
            string log = Path.Combine(runs.UnreachableWorkDir, "UploadError.log");

            Assert.True(WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("WebClient.UploadFile")));

            Assert.True(File.Exists(Path.Combine(runs.UnreachableTree, "A_OES", "a.jpg")));
        }
    }
}
