using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace uploader.Tests
{
    public class StartTests
    {
        internal static Process StartUnderMono(string exe, string arguments, string workingDirectory)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + arguments)
            {
                WorkingDirectory = workingDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
            };
            return Process.Start(info);
        }

        internal static string NewFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "uploader-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        [Fact]
        public void MissingFolderIsLoggedAndExitsWithOne()
        {
            var workDir = NewFolder();
            var missing = Path.Combine(workDir, "missing");

            using (var uploader = StartUnderMono("uploader.exe", "http://127.0.0.1:1/upload \"" + missing + "\" 1", workDir))
            {
                Assert.True(uploader.WaitForExit(60000));
                Assert.Equal(1, uploader.ExitCode);
            }

            Assert.Contains(missing + " Folder path does not exists.", File.ReadAllText(Path.Combine(workDir, "Uploadinfo.log")));
        }
    }
}
