/*
 * Runs the built updater as a child process in a fresh temporary folder, then checks its console
 * output and the files left there. One test supplies an old program and an executable shell-script
 * update. It expects the update to replace the program, to be removed, and then to be started. The
 * other test expects error messages when the update is missing, and expects an existing program to
 * stay unchanged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
    public class UpdaterTests
    {
        // Runs the built updater with the folder as its working directory, as from the main program's folder.
        private static String RunUpdater(String folder)
        {
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BraleNia.exe"))
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // MONO_IOMAP=all lets Mono resolve paths that differ in case or use backslashes on a
            // case-sensitive file system.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";

            using (Process updater = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps a full pipe from blocking the child;
                // the 30 s limit fails the test on a hang.
                String output = updater.StandardOutput.ReadToEnd();
                Assert.True(updater.WaitForExit(30000));
                return output;
            }
        }

        private static String NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        [Fact]
        public void ReplacesTheProgramByTheUpdateAndStartsIt()
        {
            String folder = NewFolder();
            String program = Path.Combine(folder, "VeldaVo Directory Lock.exe");
            String update = Path.Combine(folder, "VeldaVo Directory Lockx.exe");
            String marker = Path.Combine(folder, "started");
            File.WriteAllText(program, "old");
            File.WriteAllText(update, "#!/bin/sh\ntouch '" + marker + "'\n");
            // chmod +x lets the script run once it has replaced the program; running it only
            // touches the marker.
            Process.Start("chmod", "+x '" + update + "'").WaitForExit();

            String output = RunUpdater(folder);

            Assert.Contains("application..95%", output);
            Assert.Contains("application..100%", output);
            Assert.DoesNotContain("Error", output);
            Assert.Equal("#!/bin/sh\ntouch '" + marker + "'\n", File.ReadAllText(program));
            Assert.False(File.Exists(update));
            // The started program runs on its own, so the marker is polled up to 100 times at 100
            // ms, about ten seconds.
            for (Int32 wait = 0; wait < 100 && !File.Exists(marker); wait++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(marker));
        }

        [Fact]
        public void ReportsAMissingUpdateAndEnds()
        {
            String output = RunUpdater(NewFolder());

            // With neither file present, both error messages are expected.
            Assert.Contains("Error(s) occured. Please try again.", output);
            Assert.Contains("Error(s) occured. Could not open updated application file.", output);

            // The program already there is kept.
            String folder = NewFolder();
            String program = Path.Combine(folder, "VeldaVo Directory Lock.exe");
            File.WriteAllText(program, "#!/bin/sh\n");
            Process.Start("chmod", "+x '" + program + "'").WaitForExit();

            Assert.Contains("Error(s) occured. Please try again.", RunUpdater(folder));
            Assert.Equal("#!/bin/sh\n", File.ReadAllText(program));
        }
    }
}
