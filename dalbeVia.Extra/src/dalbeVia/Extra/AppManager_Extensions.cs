/*
 * Lets one executable double as its own crash reporter or updater. UseAppCrash and UseAppUpdater
 * look for a mode keyword as the first command-line argument; if it is there, they run CrashCore
 * or UpdaterCore with the next three arguments and then exit, so both belong early in startup.
 * HandleAppCrash subscribes to the app's crash event. When that event fires, the current
 * executable is relaunched with the crash keyword, its own path, the product name and the escaped
 * crash log, which is the argument layout UseAppCrash expects in the new process.
 */
using System;
using System.Diagnostics;

using dalbeVia.Core;

namespace dalbeVia.Extra;

// ********************************************************************************
public static class AppManager_Extensions
{
    // ********************************************************************************
    public static void UseAppCrash(this AppManager InAppManager, string[] InArgs)
    {
        // Needs the keyword plus three values, and matches the keyword case-insensitively, so
        // "CRASH" also enters crash mode.
        if (InArgs.Length >= 4 && string.Compare(InArgs[0], CrashCore.CRASH_ARG, true) == 0)
        {
            new CrashCore(InArgs[1], InArgs[2], InArgs[3]);

            // Ending the process here stops the normal application startup from running once the
            // crash window's constructor returns.
            Environment.Exit(0);
        }
    }

    public static void UseAppUpdater(this AppManager InAppManager, string[] InArgs)
    {
        if (InArgs.Length >= 4 && string.Compare(InArgs[0], UpdaterCore.UPDATER_ARG, true) == 0)
        {
            new UpdaterCore(InArgs[1], InArgs[2], InArgs[3]);

            Environment.Exit(0);
        }
    }

    // ********************************************************************************
    public static void HandleAppCrash(this AppManager InAppManager)
    {
        // Goes through the singleton rather than the parameter; subscribing twice would launch two
        // reporter processes per crash.
        AppManager.Instance.AppCrashed += ShowAppCrash;
    }

    // ********************************************************************************
    private static void ShowAppCrash(object InSender, AppCrashEventArgs InArgs)
    {
        Process CurrentProcess = Process.GetCurrentProcess();

        System.Text.StringBuilder SB = new System.Text.StringBuilder();
        // The argument order must match UseAppCrash: keyword, executable path, product name, log.
        SB.Append($"{'"'}{CrashCore.CRASH_ARG}{'"'}{' '}");
        SB.Append($"{'"'}{CurrentProcess.MainModule.FileName}{'"'}{' '}");
        SB.Append($"{'"'}{AppManager.Instance.ProductName}{'"'}{' '}");
        // The log can contain quotes and backslashes, so it is escaped rather than just wrapped in
        // quotes.
        SB.Append(QuoteArgument(InArgs.Log));

        Process.Start(CurrentProcess.MainModule.FileName, SB.ToString());
    }

    // ********************************************************************************
    private static string QuoteArgument(string InValue)
    {
        // Follows the Windows command-line parsing rules: backslashes stay literal unless they
        // come before a quote. Before a quote they are doubled and one more is added. Example:
        // a\"b becomes "a\\\"b".
        System.Text.StringBuilder SB = new System.Text.StringBuilder();
        SB.Append('"');

        int Backslashes = 0;
        // A null value produces an empty quoted argument.
        foreach (char Character in InValue ?? string.Empty)
        {
            if (Character == '\\')
            {
                Backslashes++;
                continue;
            }

            if (Character == '"')
            {
                SB.Append('\\', Backslashes * 2 + 1);
            }
            else
            {
                SB.Append('\\', Backslashes);
            }

            SB.Append(Character);
            Backslashes = 0;
        }

        // Trailing backslashes are doubled so they can't escape the closing quote: c:\dir\ becomes
        // "c:\dir\\".
        SB.Append('\\', Backslashes * 2);
        SB.Append('"');

        return SB.ToString();
    }
}
