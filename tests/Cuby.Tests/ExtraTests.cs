using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using dalbeVia.Extra;
using dalbeVia.Graphics.Platform.X11;
using Xunit;

namespace Cuby.Tests
{
    /// <summary>
    /// The crash reporter and the updater (dalbeVia.Extra), against a loopback HTTP server. The built
    /// Cuby runs in child processes (AppManager ends a crashed process with Environment.Exit); the
    /// revert runs UpdaterCore in-process on its own window thread, to press Cancel in it, once per
    /// test process (UpdaterCore links Log.Default to a file, which a log allows only once).
    /// </summary>
    public class ExtraTests
    {
        private const int Timeout = 20000;

        /// <summary>
        /// Serves the given files under http://localhost:port/ until disposed; unknown paths get 404.
        /// </summary>
        private sealed class FileServer : IDisposable
        {
            public readonly string BaseUrl;
            private readonly HttpListener _Listener = new HttpListener();

            public FileServer(Dictionary<string, string> InFiles)
            {
                TcpListener Probe = new TcpListener(IPAddress.Loopback, 0);
                Probe.Start();
                int Port = ((IPEndPoint)Probe.LocalEndpoint).Port;
                Probe.Stop();

                BaseUrl = "http://localhost:" + Port + "/";
                _Listener.Prefixes.Add(BaseUrl);
                _Listener.Start();
                new Thread(() =>
                {
                    while (_Listener.IsListening)
                    {
                        HttpListenerContext Context;
                        try { Context = _Listener.GetContext(); }
                        catch (Exception) { return; }
                        ThreadPool.QueueUserWorkItem(_ =>
                        {
                            if (InFiles.TryGetValue(Context.Request.Url.AbsolutePath.TrimStart('/'), out string Text))
                            {
                                byte[] Bytes = Encoding.UTF8.GetBytes(Text);
                                Context.Response.ContentLength64 = Bytes.Length;
                                Context.Response.OutputStream.Write(Bytes, 0, Bytes.Length);
                            }
                            else
                            {
                                // Late, so a failed download is the last one to end.
                                Thread.Sleep(500);
                                Context.Response.StatusCode = 404;
                            }
                            Context.Response.Close();
                        });
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() => _Listener.Close();
        }

        private static string MakeProgramFolder(Dictionary<string, string> InFiles)
        {
            string Folder = Path.Combine(Path.GetTempPath(), "CubyExtraTests-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(Folder);
            foreach (KeyValuePair<string, string> File in InFiles)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Folder + File.Key));
                System.IO.File.WriteAllText(Folder + File.Key, File.Value);
            }
            return Folder;
        }

        /// <summary>
        /// The built program (apphost and its assemblies) copied to a folder of its own.
        /// </summary>
        private static string CopyProgram()
        {
            string Folder = MakeProgramFolder(new Dictionary<string, string>());
            foreach (string File in Directory.GetFiles(AppContext.BaseDirectory))
            {
                string Name = Path.GetFileName(File);
                if (Name == "Cuby" || Name.StartsWith("Cuby.") && !Name.StartsWith("Cuby.Tests") || Name.StartsWith("dalbeVia.") || Name == "LiteDB.dll")
                    System.IO.File.Copy(File, Folder + Name);
            }
            return Folder;
        }

        private static string ReadOrNull(string InPath) => File.Exists(InPath) ? File.ReadAllText(InPath) : null;

        /// <summary>
        /// Starts `Cuby updater <exe> <program folder/> <reply>` as UpdateForm does, here from a copy of
        /// the program, until InDone holds; the window stays open on its last text until OK, so it is
        /// ended here.
        /// </summary>
        private static bool RunUpdaterProcess(string InProgram, string InProgramPath, string InReply, Func<bool> InDone)
        {
            ProcessStartInfo Start = new ProcessStartInfo(InProgram + "Cuby") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string Argument in new[] { "updater", InProgram + "Cuby", InProgramPath, InReply })
                Start.ArgumentList.Add(Argument);
            using Process Updater = Process.Start(Start);
            Updater.StandardOutput.ReadToEndAsync();
            Updater.StandardError.ReadToEndAsync();
            Stopwatch Watch = Stopwatch.StartNew();
            while (!InDone() && !Updater.HasExited && Watch.ElapsedMilliseconds < Timeout)
                Thread.Sleep(100);
            bool Done = InDone();
            Assert.False(Updater.HasExited, "the updater exited");
            Updater.Kill(true);
            Assert.True(Updater.WaitForExit(Timeout));
            return Done;
        }

        /// <summary>
        /// Runs the updater as `Cuby updater` runs it (UpdaterCore, its window and UpdaterForm) until
        /// InDone holds, calling InWhileWaiting with the window between checks, then closes the window.
        /// </summary>
        private static bool RunUpdater(string InProgramPath, string InReply, Func<bool> InDone, Action<dalbeVia.Graphics.Window> InWhileWaiting = null)
        {
            UpdaterCore Previous = UpdaterCore.Instance;
            Exception Error = null;
            Thread WindowThread = new Thread(() =>
            {
                try { new UpdaterCore("Cuby", InProgramPath, InReply); }
                catch (Exception InException) { Error = InException; }
            }) { IsBackground = true };
            WindowThread.Start();

            Stopwatch Watch = Stopwatch.StartNew();
            while ((UpdaterCore.Instance == Previous || UpdaterCore.Instance.Window == null) && Watch.ElapsedMilliseconds < Timeout && WindowThread.IsAlive)
                Thread.Sleep(10);
            Assert.Null(Error);
            dalbeVia.Graphics.Window Window = UpdaterCore.Instance.Window;

            while (!InDone() && Watch.ElapsedMilliseconds < Timeout && WindowThread.IsAlive)
            {
                InWhileWaiting?.Invoke(Window);
                Thread.Sleep(100);
            }
            bool Done = InDone();

            int Closing = 0;
            Window.Tick += InDelta =>
            {
                if (Interlocked.Exchange(ref Closing, 1) == 0)
                    Window.Close();
            };
            Assert.True(WindowThread.Join(Timeout), "the updater window did not close");
            Assert.Null(Error);
            return Done;
        }

        /// <summary>
        /// Presses Escape in the window (X key code 9), which the updater's ConfirmForm takes as Cancel.
        /// </summary>
        private static void PressEscape(dalbeVia.Graphics.Window InWindow)
        {
            XDisplay Display = X11.OpenDisplay(IntPtr.Zero);
            Assert.NotEqual(IntPtr.Zero, (IntPtr)Display);
            try
            {
                foreach ((EXEventType Type, EXEventMask Mask) in new[] { (EXEventType.KeyPress, EXEventMask.KeyPress), (EXEventType.KeyRelease, EXEventMask.KeyRelease) })
                {
                    XEvent Event = new XEvent();
                    Event.XKeyButton.Type = Type;
                    Event.XKeyButton.Display = Display;
                    Event.XKeyButton.Window = InWindow.Handle;
                    Event.XKeyButton.KeyButton = 9;
                    Event.XKeyButton.SameScreen = 1;
                    X11.SendEvent(Display, new XWindow(InWindow.Handle), 0, (IntPtr)(int)Mask, ref Event);
                }
                X11.Flush(Display);
            }
            finally
            {
                X11.CloseDisplay(Display);
            }
        }

        [Fact]
        public void UpdaterDownloadsReplacesAndDeletesTheFilesTheReplyNames()
        {
            string Folder = MakeProgramFolder(new Dictionary<string, string>
            {
                { "Content/Changed.txt", "old" },
                { "Content/Gone.txt", "deprecated" },
                { "Content/Kept.txt", "kept" },
            });
            using FileServer Server = new FileServer(new Dictionary<string, string>
            {
                { "Content/Changed.txt", "new" },
                { "Content/Sub/Added.txt", "added" },
            });
            // size::baseURL::deletes::updates, lists joined with ':'.
            string Reply = "8::" + Server.BaseUrl + "::Content/Gone.txt::Content/Changed.txt:Content/Sub/Added.txt";

            // As UpdateForm starts it: `Cuby updater <exe> <program folder/> <reply>`, here from a copy of
            // the program; the window stays open on "Update Finished!" until OK, so it is ended here.
            string Program = CopyProgram();
            bool Done = RunUpdaterProcess(Program, Folder, Reply, () =>
                ReadOrNull(Folder + "Content/Changed.txt") == "new" && !File.Exists(Folder + "Content/Gone.txt") && !Directory.Exists(Folder + "Temp"));

            Assert.True(Done, "the update did not finish");
            Assert.Equal("added", ReadOrNull(Folder + "Content/Sub/Added.txt"));
            Assert.Equal("kept", ReadOrNull(Folder + "Content/Kept.txt"));
            Directory.Delete(Folder, true);
            Directory.Delete(Program, true);
        }

        [Fact]
        public void UpdaterCancelsAFailedDownloadWithoutTouchingTheProgramFiles()
        {
            string Folder = MakeProgramFolder(new Dictionary<string, string>
            {
                { "Content/Changed.txt", "old" },
            });
            using FileServer Server = new FileServer(new Dictionary<string, string>
            {
                { "Content/Changed.txt", "new" },
            });
            string Reply = "8::" + Server.BaseUrl + "::::Content/Changed.txt:Content/Missing.txt";

            // UpdaterCore's log, Updater.log, is written in the updater's own folder.
            string Program = CopyProgram();
            bool Done = RunUpdaterProcess(Program, Folder, Reply, () =>
                (ReadOrNull(Program + "Updater.log") ?? "").Contains("Deleting Temp Data Complete!") && !Directory.Exists(Folder + "Temp"));

            string Log = ReadOrNull(Program + "Updater.log");
            Assert.True(Done, "the update did not end: " + Log);
            Assert.Contains("Failed to download: Missing.txt", Log);
            Assert.DoesNotContain("Updating: ", Log);
            Assert.Equal("old", ReadOrNull(Folder + "Content/Changed.txt"));
            Directory.Delete(Folder, true);
            Directory.Delete(Program, true);
        }

        [Fact]
        public void UpdaterRevertsReplacedFilesWhenAFailedDeleteIsCancelled()
        {
            string Folder = MakeProgramFolder(new Dictionary<string, string>
            {
                { "Content/Changed.txt", "old" },
            });
            using FileServer Server = new FileServer(new Dictionary<string, string>
            {
                { "Content/Changed.txt", "new" },
                { "Content/Added.txt", "added" },
            });
            // Content/Missing.txt does not exist, so moving it aside fails and ConfirmForm offers Retry / Cancel.
            string Reply = "8::" + Server.BaseUrl + "::Content/Missing.txt::Content/Changed.txt:Content/Added.txt";

            bool Replaced = false;
            bool Done = RunUpdater(Folder, Reply, () =>
            {
                Replaced |= ReadOrNull(Folder + "Content/Added.txt") == "added";
                return Replaced && ReadOrNull(Folder + "Content/Changed.txt") == "old" && !File.Exists(Folder + "Content/Added.txt") && !Directory.Exists(Folder + "Temp");
            }, InWindow =>
            {
                if (Replaced)
                    PressEscape(InWindow);
            });

            Assert.True(Replaced, "the files were not replaced before the failed delete");
            Assert.True(Done, "Cancel did not revert the replaced files");
            Directory.Delete(Folder, true);
        }

        [Fact]
        public void UnhandledExceptionInTheClientWritesTheCrashLogAndRestartsTheExecutableInCrashMode()
        {
            string Folder = CopyProgram();

            // Without an X display the client's window cannot be made: an unhandled exception on the main thread.
            ProcessStartInfo Start = new ProcessStartInfo(Folder + "Cuby") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            Start.Environment["DISPLAY"] = ":cuby-no-display";
            using (Process Client = Process.Start(Start))
            {
                Client.StandardOutput.ReadToEndAsync();
                Client.StandardError.ReadToEndAsync();
                Assert.True(Client.WaitForExit(Timeout), "the client did not exit");
            }

            string CrashLog = ReadOrNull(Folder + "Logs/ClientCrash.log");
            Assert.NotNull(CrashLog);
            Assert.Contains("Date: ", CrashLog);
            Assert.Contains("Thread: Main", CrashLog);
            Assert.Contains("StackTrace: ", CrashLog);
            Assert.Contains("Cuby.Program.Main", CrashLog);

            // The restarted `Cuby crash <exe> Cuby <log>` (UseAppCrash, product "Crash") has no display
            // either, and writes its own crash log, Crash.log, beside the program.
            Stopwatch Watch = Stopwatch.StartNew();
            while (!(ReadOrNull(Folder + "Crash.log") ?? "").Contains("dalbeVia.Extra.CrashCore..ctor") && Watch.ElapsedMilliseconds < Timeout)
                Thread.Sleep(100);
            Assert.Contains("dalbeVia.Extra.CrashCore..ctor", ReadOrNull(Folder + "Crash.log") ?? "(no Crash.log)");
            Directory.Delete(Folder, true);
        }
    }
}
