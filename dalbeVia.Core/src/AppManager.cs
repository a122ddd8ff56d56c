/*
 * Sets up process-wide crash handling, working directory, culture and TLS settings, and turns an
 * unhandled exception into a written crash report followed by process exit. Setup runs first: it
 * registers the domain handler, binds OnCrash, records the calling thread as "Main" and caches the
 * process for the report header. Threads started through CreateSecureThread keep a ThreadInfo in
 * thread-static storage, so an exception from their entry delegate is caught in SetupThread and
 * routed through OnException to OnCrash. OnCrash either hands the crash to the synchronization
 * context captured when the thread was created or, with none, raises AppCrashing, appends the
 * report to the crash log, raises AppCrashed and exits.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace dalbeVia.Core
{
    public class AppManager
    {
        private const string MAIN_THREAD_NAME = "Main";
        private const string UNKNOWN_TEXT = "Unknown";

        /// <summary>
        /// Creates the shared instance on the first read and returns that same object on later
        /// reads.
        /// </summary>
        public static AppManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new AppManager();
                }
                return _Instance;
            }
        }

        /// <summary>
        /// Joined directly to CrashLogFileName in LogCrash, so it needs a trailing separator; null
        /// means the current directory.
        /// </summary>
        public string LogDirectory { get; set; }
        public string CrashLogFileName { get; set; }
        public string ProductName { get; set; }

        /// <summary>
        /// Raised in OnCrash before the crash log is written; AppCrashed follows once it is
        /// written, just before the process exits.
        /// </summary>
        public event EventHandler<AppCrashEventArgs> AppCrashing;
        public event EventHandler<AppCrashEventArgs> AppCrashed;

        private static AppManager _Instance;

        /// <summary>
        /// Each thread has its own copy; it stays null on threads not passed through Setup or
        /// SetupThread, which makes OnCrash take the direct exit path there.
        /// </summary>
        [ThreadStatic]
        private static ThreadInfo _ThreadInfo;

        /// <summary>
        /// Holds OnCrash as an Action&lt;object&gt; so its Invoke can be passed as the callback to
        /// SynchronizationContext.Send; assigned in Setup.
        /// </summary>
        private Action<object> _InvokedCrash;
        private Process _CurrentProcess;

        /// <summary>
        /// Builds a runtime identifier from OS family and bitness, e.g. Windows on a 64-bit OS
        /// gives "win-x64"; a platform other than Win32NT or Unix gets no prefix, giving "-x64" or
        /// "-x86".
        /// </summary>
        public static string GetRID()
        {
            string InName = string.Empty;

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                InName += "win";
            }
            else if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                InName += "linux";
            }

            if (!Environment.Is64BitOperatingSystem)
            {
                return InName + "-x86";
            }

            return InName + "-x64";
        }
        /// <summary>
        /// Call on the thread that should count as Main; that thread's ThreadInfo has no sync
        /// context, so a crash there exits directly.
        /// </summary>
        public void Setup(EAppFlags InAppFlags)
        {
            Log.Default.WriteLine($"Running {RuntimeInformation.FrameworkDescription} ({RuntimeInformation.OSArchitecture})");

            //Path
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // With HasBinaryFolder the working directory becomes the parent of the executable's
            // folder, so later relative paths such as GameFile's "./" resolve there.
            if (InAppFlags.HasFlag(EAppFlags.HasBinaryFolder))
            {
                Directory.SetCurrentDirectory("../");
            }

            //Delegates
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            //Vars
            CrashLogFileName = "Crash.log";

            //Culture
            if (InAppFlags.HasFlag(EAppFlags.SetCulture))
            {
                SetCultureInfo();
            }

            //Crash
            _InvokedCrash = OnCrash;

            //Init Thread
            _ThreadInfo = new ThreadInfo()
            {
                Sync = null,
                Entry = null,
                Name = MAIN_THREAD_NAME
            };

            //Init Process
            _CurrentProcess = Process.GetCurrentProcess();

            //Init Thread
            SetupThread(_ThreadInfo);

            //Security
            ServicePointManager.ServerCertificateValidationCallback += ValidateSSLCertificate;
            // The assignment replaces any previously enabled protocols with TLS 1.2 alone; the
            // callback added above accepts only certificates without policy errors.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }
        /// <summary>
        /// Captures the caller's SynchronizationContext so a crash on the new thread can be handed
        /// back to it; the thread runs SetupThread, which names it and runs InThreadEntry under the
        /// crash handler.
        /// </summary>
        public void CreateSecureThread(Action InThreadEntry, string InThreadName)
        {
            ThreadInfo Info = new ThreadInfo()
            {
                Sync = SynchronizationContext.Current,
                Entry = InThreadEntry,
                Name = InThreadName
            };
            new Thread(SetupThread).Start(Info);
        }
        /// <summary>
        /// Applies the invariant culture to the calling thread and as the default for threads
        /// created later, so culture-dependent parsing such as ToNumber's TryParse reads '.' as the
        /// decimal separator.
        /// </summary>
        public void SetCultureInfo()
        {
            Thread.CurrentThread.CurrentCulture = CI;
            Thread.CurrentThread.CurrentUICulture = CI;

            CultureInfo.DefaultThreadCurrentCulture = CI;
            CultureInfo.DefaultThreadCurrentUICulture = CI;
        }

        private void Application_ThreadException(object InSender, ThreadExceptionEventArgs InArgs)
        {
            OnException(InArgs.Exception);
        }
        private void CurrentDomain_UnhandledException(object InSender, UnhandledExceptionEventArgs InArgs)
        {
            OnException(InArgs.ExceptionObject as Exception);
        }
        /// <summary>
        /// The report is built on the failing thread, so its Thread line names that thread even
        /// when OnCrash later forwards the crash through a context.
        /// </summary>
        private void OnException(Exception InException)
        {
            string Log = GetCrashLog(InException);
            OnCrash(new AppCrashEventArgs() { Ex = InException, Log = Log });
        }
        private void OnCrash(object InState)
        {
            AppCrashEventArgs Args = InState as AppCrashEventArgs;
            // On a thread created with a captured context, Send passes the same arguments to
            // OnCrash through that context; which branch then runs depends on the ThreadInfo of
            // the thread the context runs it on.
            if (_ThreadInfo != null && _ThreadInfo.Sync != null)
            {
                _ThreadInfo.Sync.Send(_InvokedCrash.Invoke, Args);
            }
            else
            {
                // Unsubscribed before the handlers run, so an unhandled exception raised from here
                // on no longer reaches OnException.
                AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
                AppCrashing?.Invoke(this, Args);

                LogCrash(Args.Log);
                AppCrashed?.Invoke(this, Args);

                Log.Default.WriteLine($"Application crashed! Check the '{CrashLogFileName}' file for details.", ELogType.Critical);
                // Keeps an exit code the application already set, otherwise uses 1, so a crash
                // never ends with code 0.
                Environment.Exit(Environment.ExitCode != 0 ? Environment.ExitCode : 1);
            }
        }

        /// <summary>
        /// Layout: a separator line, date, OS with bitness, main module with version, thread name
        /// and id, then one block per exception from the outermost through each InnerException,
        /// separated by blank lines.
        /// </summary>
        private string GetCrashLog(Exception InException)
        {
            StringBuilder Builder = new StringBuilder();
            Builder.AppendLine(_LineSeperator);

            Builder.AppendLine("Date: " + string.Format("{0:dd.MM.yyyy - HH:mm:ss}", DateTime.Now));
            Builder.AppendLine("OS: " + Environment.OSVersion?.ToString() + " (" + (Environment.Is64BitOperatingSystem ? "x64" : "x86") + ")");
            Builder.AppendLine("Assembly: " + GetModuleInfo(_CurrentProcess?.MainModule));
            // Unnamed threads show as "Unknown"; SetupThread names a thread from its ThreadInfo
            // unless it already has a name.
            Builder.AppendLine("Thread: " + (Thread.CurrentThread.Name ?? UNKNOWN_TEXT) + "[" + Thread.CurrentThread.ManagedThreadId + "]");

            AppendExceptionText(InException, Builder);
            while (InException.InnerException != null)
            {
                InException = InException.InnerException;
                Builder.AppendLine();
                AppendExceptionText(InException, Builder);
            }

            return Builder.ToString();
        }
        private string GetModuleInfo(ProcessModule InModule)
        {
            if (InModule == null)
            {
                return UNKNOWN_TEXT;
            }
            return InModule.ModuleName + " (Version: " + InModule.FileVersionInfo.FileVersion + ")";
        }
        /// <summary>
        /// Accepts a server certificate only when the platform reported no SSL policy errors;
        /// certificate and chain are not inspected further.
        /// </summary>
        private bool ValidateSSLCertificate(object InSender, X509Certificate InCertificate, System.Security.Cryptography.X509Certificates.X509Chain InChain, System.Net.Security.SslPolicyErrors InError)
        {
            return InError == System.Net.Security.SslPolicyErrors.None;
        }
        private void AppendExceptionText(Exception InException, StringBuilder InBuilder)
        {
            InBuilder.AppendLine(_LineSeperator);
            InBuilder.AppendLine($"{InException.GetType().Name}: {InException.Message}");
            InBuilder.AppendLine(_LineSeperator);

            // Removes every three-space run, then everything up to the first space: a trace
            // starting "   at A.B()" becomes "at A.B()" and then "A.B()". A null trace becomes
            // empty. No newline follows the trace; GetCrashLog's AppendLine or LogCrash supplies
            // it.
            string Trace = (InException.StackTrace ?? string.Empty).Replace("   ", "");
            int InIndex = Trace.IndexOf(' ');
            if (InIndex != -1)
            {
                Trace = Trace.Substring(InIndex + 1);
            }
            InBuilder.Append("StackTrace: ");
            InBuilder.Append(Trace);
        }
        /// <summary>
        /// Thread start routine: stores the ThreadInfo in this thread's static slot that OnCrash
        /// reads, names the thread if unnamed, and runs the entry delegate so an exception it
        /// throws becomes a crash report.
        /// </summary>
        private void SetupThread(object InState)
        {
            _ThreadInfo = InState as ThreadInfo;
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = _ThreadInfo.Name;
            }

            try
            {
                _ThreadInfo.Entry?.Invoke();
            }
            catch (Exception Ex)
            {
                OnException(Ex);
            }
        }
        private void LogCrash(string InCrashMessage)
        {
            using (Log crashLog = Log.Open("Crash"))
            {
                // Plain concatenation: LogDirectory "logs/" gives "logs/Crash.log", while "logs"
                // would give "logsCrash.log".
                string logFile = (LogDirectory ?? string.Empty) + CrashLogFileName;
                crashLog.LogLineFormat = "{0:%te%}";
                crashLog.LinkToFile(logFile, FileMode.Append);
                crashLog.WriteLine(InCrashMessage + Environment.NewLine, ELogFlags.None);
            }
        }

        public static readonly CultureInfo CI = CultureInfo.InvariantCulture;
        /// <summary>
        /// Computed once, when the type is initialized, from GetRID.
        /// </summary>
        public static readonly string RID = GetRID();
        /// <summary>
        /// Ninety '=' characters framing the report header and each exception heading.
        /// </summary>
        private static readonly string _LineSeperator = new string('=', 90);
    }

    /// <summary>
    /// Payload for AppCrashing and AppCrashed: the exception behind the crash and the report text
    /// built by GetCrashLog.
    /// </summary>
    public class AppCrashEventArgs
    {
        public Exception Ex;
        public string Log;
    }
}
