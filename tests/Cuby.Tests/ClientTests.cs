using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using dalbeVia.Core;
using dalbeVia.Net;
using Xunit;

namespace Cuby.Tests
{
    /// <summary>
    /// The client side of a join: a dedicated server runs as its own process (the built game,
    /// `Cuby ServerConsole`, in a temporary copy of its folder on a free port), an in-test master
    /// registers it and approves the one session; the game client is made as Program.Main makes
    /// it (GameCore on its own thread with its window), and JoinForm is opened on it as the server
    /// browser opens it. Needs an X display (xvfb-run) and the master port free.
    /// </summary>
    public class ClientTests
    {
        private const string PLAYER_NAME = "ClientTestPlayer";

        private static void Wait(Func<bool> InDone, int InTimeoutMs)
        {
            Stopwatch Watch = Stopwatch.StartNew();
            while (!InDone())
            {
                Assert.True(Watch.ElapsedMilliseconds < InTimeoutMs, "timed out");
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void JoinFormReceivesTheWorldAndThePlayersPawn()
        {
            byte[] Hash = Enumerable.Range(7, SharedCore.HASH_SIZE).Select(InI => (byte)InI).ToArray();
            string GameDir = Path.GetDirectoryName(typeof(GameCore).Assembly.Location);
            string Folder = Path.Combine(Path.GetTempPath(), "CubyClientTest" + Guid.NewGuid().ToString("N"));
            string OldDirectory = Directory.GetCurrentDirectory();
            ushort Port = NetTests.FreePort();

            // The server's folder: the game's files, Content linked, a config naming the port.
            Directory.CreateDirectory(Path.Combine(Folder, "Configs"));
            foreach (string File_ in Directory.GetFiles(GameDir).Where(InF => !Path.GetFileName(InF).StartsWith("Cuby.Tests") && !Path.GetFileName(InF).StartsWith("testhost")))
                File.Copy(File_, Path.Combine(Folder, Path.GetFileName(File_)));
            Directory.CreateSymbolicLink(Path.Combine(Folder, "Content"), Path.Combine(GameDir, "Content"));
            File.WriteAllText(Path.Combine(Folder, "Configs", "Cuby.xml"),
                $"<Cuby><GameConfig><ServerPort Type=\"System.UInt16\">{Port}</ServerPort><StartMap Type=\"System.String\">ClientTest</StartMap><Windowed Type=\"System.Boolean\">true</Windowed></GameConfig></Cuby>");

            var Master = new FakeMaster(Hash, PLAYER_NAME);

            Process Server = null;
            Thread ClientThread = null;
            Exception ClientError = null;
            try
            {
                Server = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(Folder, "Cuby.dll")}\" ServerConsole")
                    { WorkingDirectory = Folder, RedirectStandardOutput = true, RedirectStandardError = true });
                bool ServerUp = false;
                Server.OutputDataReceived += (InSender, InArgs) => { if (InArgs.Data != null && InArgs.Data.Contains("Connected to the master server")) Volatile.Write(ref ServerUp, true); };
                Server.ErrorDataReceived += (InSender, InArgs) => { };
                Server.BeginOutputReadLine();
                Server.BeginErrorReadLine();
                Wait(() => Volatile.Read(ref ServerUp), 30000);

                // The client, as Program.Main makes it, in the same folder (its config gives a window).
                Directory.SetCurrentDirectory(Folder);
                GameCore.SessionName = PLAYER_NAME;
                GameCore.SessionHash = Hash;
                ClientThread = new Thread(() => { try { new GameCore(); } catch (Exception InError) { ClientError = InError; } }) { IsBackground = true };
                ClientThread.Start();
                Wait(() => ClientError != null || (GameCore.Instance != null && GameCore.Desktop != null && LoginForm.Instance != null), 20000);
                Assert.Null(ClientError);

                // As the server browser's Join button, on the window's thread.
                bool Opened = false;
                Action<float> Open = null;
                Open = InDeltaTime =>
                {
                    GameCore.Instance.Window.Tick -= Open;
                    if (Opened)
                        return;
                    Opened = true;
                    ObjectManager.CreateInstance<JoinForm>(GameCore.Desktop, "127.0.0.1:" + Port, false).Show();
                };
                GameCore.Instance.Window.Tick += Open;

                Wait(() => SharedCore.World != null && SharedCore.World.IsLoaded && GameCore.Player != null && GameCore.Player.Pawn != null, 30000);
                Assert.Equal("ClientTest", SharedCore.World.Name);
                Assert.IsAssignableFrom<HumanPawn>(GameCore.Player.Pawn);
                Assert.Null(JoinForm.Instance);
            }
            finally
            {
                if (GameCore.Instance?.Window != null && ClientThread != null)
                {
                    // As MidGameForm's Disconnect (back to the login window), then the login window's Exit.
                    int Step = 0;
                    Action<float> Close = null;
                    Close = InDeltaTime =>
                    {
                        if (Step++ == 0)
                            GameCore.DisconnectClient(ref GameCore.Client, EDisconnectReason.User);
                        else
                        {
                            GameCore.Instance.Window.Tick -= Close;
                            GameCore.Instance.Exit();
                        }
                    };
                    GameCore.Instance.Window.Tick += Close;
                    ClientThread.Join(10000);
                }
                if (Server != null && !Server.HasExited)
                {
                    Server.Kill(true);
                    Server.WaitForExit(10000);
                }
                Master.Dispose();
                Directory.SetCurrentDirectory(OldDirectory);
                try { Directory.Delete(Folder, true); } catch (IOException) { }
            }
            Assert.Null(ClientError);
        }
    }
}
