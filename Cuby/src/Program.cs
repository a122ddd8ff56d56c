/*
 * Sets up crash reporting and updates, picks a start type from the first argument, then either
 * creates a console server or starts the game client window.
 */
using System;
using System.Threading;
using dalbeVia;
using dalbeVia.Core;
using dalbeVia.Extra;

namespace Cuby
{
    public static class Program
    {
        public const string PRODUCT_NAME = "Cuby";

        static GameCore _GameCore;
        static ServerCore _ServerCore;
        static AutoResetEvent _ConsoleResetEvent;

        public static void Main(string[] InArgs)
        {
            AppManager.Instance.UseAppCrash(InArgs);
            AppManager.Instance.UseAppUpdater(InArgs);

            EStartType startType = EStartType.Game;

            if (InArgs != null && InArgs.Length > 0)
            {
                // Matching is case-insensitive, and a missing or unknown argument keeps the Game
                // start type. Below, only ServerConsole changes what is created. ServerWin still
                // starts GameCore, but skips crash handling and uses a Server crash log name.
                if (String.Compare(InArgs[0], "ServerWin", true) == 0)
                {
                    startType = EStartType.ServerWin;
                }
                else if (String.Compare(InArgs[0], "ServerConsole", true) == 0)
                {
                    startType = EStartType.ServerConsole;
                }
            }

            bool isServer = startType != EStartType.Game;

            EAppFlags appOptions = EAppFlags.AllowDuplicate;

            if (!isServer)
                AppManager.Instance.HandleAppCrash();

            AppManager.Instance.Setup(appOptions);
            AppManager.Instance.CrashLogFileName = (isServer ? "Server" : "Client") + AppManager.Instance.CrashLogFileName;
            AppManager.Instance.ProductName = PRODUCT_NAME;

            if (startType == EStartType.ServerConsole)
            {
                _ServerCore = ObjectManager.CreateInstance<ServerCore>();
                _ConsoleResetEvent = new AutoResetEvent(false);
                // Blocks the main thread until the event is signalled, so Main does not return.
                _ConsoleResetEvent.WaitOne();
            }
            else
            {
                _GameCore = new GameCore();
            }
        }
    }
}
