using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace dalbeVia.Core
{
	/// <summary>
	/// Log class to write log messages.
	/// </summary>
	public sealed class Log : CoreDisposable
	{
		/// <summary>
		/// List of active log instances.
		/// </summary>
		private static Dictionary<string, Log> ActiveLogs;

		/// <summary>
		/// Sync object for static initialization.
		/// </summary>
		private static object StaticSync = new object();

		/// <summary>
		/// Default log instance.
		/// </summary>
		private static Log MyDefault;

		/// <summary>
		/// Gets default log instance.
		/// </summary>
		public static Log Default
		{
			get
			{
				lock (StaticSync)
				{
					// Created lazily on first access; the lock makes concurrent first reads share
					// one instance.
					if(MyDefault == null)
					{
						// The default log is not added to ActiveLogs, so Open("Default") returns a
						// different instance.
						MyDefault = new Log("Default");
					}

					return MyDefault;
				}
			}
		}

		/// <summary>
		/// Gets or sets default log flags.
		/// </summary>
		public ELogFlags DefaultFlags { get; set; }

		/// <summary>
		/// Gets name of this log channel.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Format of a log line. (%lo% = log name, %ts% = timestamp, %th% = thread info, %ty% = log type, %as% = assembly, %te% = log text).
		/// </summary>
		private string _LogLineFormat;
		public string LogLineFormat
		{
			get
			{
				lock (_Sync)
				{
					return _LogLineFormat;
				}
			}

			set
			{
				lock (_Sync)
				{
					_LogLineFormat = value;
				}
			}
		}

		/// <summary>
		/// Format of the timestamp using Format(DateTime) method.
		/// </summary>
		private string _TimeStampFormat;
		public string TimeStampFormat
		{
			get
			{
				lock (_Sync)
				{
					return _TimeStampFormat;
				}
			}

			set
			{
				lock (_Sync)
				{
					_TimeStampFormat = value;
				}
			}
		}

		/// <summary>
		/// Format of the thread information string. ({0} = thread id, {1} = thread name).
		/// </summary>
		private string _ThreadInfoFormat;
		public string ThreadInfoFormat
		{
			get
			{
				lock (_Sync)
				{
					return _ThreadInfoFormat;
				}
			}

			set
			{
				lock (_Sync)
				{
					_ThreadInfoFormat = value;
				}
			}
		}

		/// <summary>
		/// Format of the log type. ({0} = log type).
		/// </summary>
		private string _TypeFormat;
		public string TypeFormat
		{
			get
			{
				lock (_Sync)
				{
					return _TypeFormat;
				}
			}

			set
			{
				lock (_Sync)
				{
					_TypeFormat = value;
				}
			}
		}

		/// <summary>
		/// Format of the log assembly. ({0} = assembly).
		/// </summary>
		private string _AssemblyFormat;
		public string AssemblyFormat
		{
			get
			{
				lock (_Sync)
				{
					return _AssemblyFormat;
				}
			}

			set
			{
				lock (_Sync)
				{
					_AssemblyFormat = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets whether log type should be CAPITALIZED or Pascal Cased.
		/// </summary>
		public bool CapsLogType { get; set; }

		/// <summary>
		/// Number of history entries to keep.
		/// </summary>
		private int _HistoryCount;

		/// <summary>
		/// Temporary log buffer to allow late attaching of output.
		/// </summary>
		private StringBuilder _TempLog;

		/// <summary>
		/// History of log messages.
		/// </summary>
		public List<string> History { get; private set; }
		public int HistoryCount
		{
			get
			{
				lock (_Sync)
				{
					return _HistoryCount;
				}
			}

			set
			{
				lock (_Sync)
				{
					if(value < 0)
					{
						throw new ArgumentOutOfRangeException();
					}

					_HistoryCount = value;

					// Shrinking the history cap trims the newest entries past the new count,
					// keeping the oldest ones.
					if(_HistoryCount < History.Count)
					{
						// Example: cap lowered from 10 to 4 with 10 entries removes indices 4
						// through 9.
						History.RemoveRange(_HistoryCount, History.Count - _HistoryCount);
					}
				}
			}
		}

		/// <summary>
		/// The log file that is linked to this log, if any.
		/// </summary>
		private FileStream _LinkedFile;

		/// <summary>
		/// Stream writer to write to log file.
		/// </summary>
		private StreamWriter _LinkedWriter;

		/// <summary>
		/// Event to trigger to log notification.
		/// </summary>
		public event EventHandler<LogEventArgs> LogNotify;

		/// <summary>
		/// Sync object.
		/// </summary>
		private object _Sync;

		/// <summary>
		/// Gets whether the logging output is currently in a new line.
		/// </summary>
		private bool _IsNewLine;

		/// <summary>
		/// Represents a line in the log output.
		/// </summary>
		private sealed class Line : IFormattable
		{
			private string _LogName;
			private string _TimeStampText;
			private string _ThreadText;
			private string _TypeText;
			private string _AssemblyText;
			private string _Text;

			public Line(string InLogName, string InTimeStampText, string InThreadText, string InTypeText, string InAssemblyText, string InText)
			{
				_LogName = InLogName;
				_TimeStampText = InTimeStampText;
				_ThreadText = InThreadText;
				_TypeText = InTypeText;
				_AssemblyText = InAssemblyText;
				_Text = InText;
			}

			public string ToString(string InFormat, IFormatProvider InFormatProvider)
			{
				// Placeholders are replaced in order, so a value containing a later token such as
				// "%te%" would be replaced again.
				StringBuilder NewString = new StringBuilder(InFormat);
				NewString.Replace("%lo%", _LogName);
				NewString.Replace("%ts%", _TimeStampText);
				NewString.Replace("%th%", _ThreadText);
				NewString.Replace("%ty%", _TypeText);
				NewString.Replace("%as%", _AssemblyText);
				NewString.Replace("%te%", _Text);

				return NewString.ToString();
			}
		}

		/// <summary>
		/// Opens an unnamed log channel.
		/// </summary>
		/// <returns>The instance of the new unnamed log.</returns>
		public static Log Open()
		{
			// Unnamed logs are never registered, so every call returns a fresh instance with an
			// empty Name.
			return new Log(null);
		}

		/// <summary>
		/// Opens a named log channel.
		/// </summary>
		/// <param name="InName">Name of the log channel to open.</param>
		/// <returns>The instance of the new named log or an existing one with the same channel name.</returns>
		public static Log Open(string InName)
		{
			lock (StaticSync)
			{
				// An empty name is rejected because empty names belong to unnamed logs from
				// Open().
				if (string.IsNullOrEmpty(InName))
				{
					throw new ArgumentException();
				}

				if (ActiveLogs == null)
				{
					ActiveLogs = new Dictionary<string, Log>();
				}

				Log NewLog;
				// Logs with the same channel name are shared, so settings and file links apply to
				// every user of that name.
				if (ActiveLogs.TryGetValue(InName, out NewLog))
				{
					return NewLog;
				}

				NewLog = new Log(InName);
				ActiveLogs.Add(InName, NewLog);

				return NewLog;
			}
		}

		/// <summary>
		/// Initializes a new instance of the Log class.
		/// </summary>
		/// <param name="InName">Optional name of the log channel.</param>
		private Log(string InName)
		{
			// Set default flags.
			DefaultFlags = ELogFlags.OutputConsole;

			// Set name of the channel.
			Name = InName ?? string.Empty;

			// Default initialize caps log.
			CapsLogType = true;

			// Create empty history.
			History = new List<string>();

			// Initialize formatting.
			_LogLineFormat = "{0:[%ts%] [%ty%] %as%: %te%}";
			// Format strings use composite formatting, so literal braces in them must be doubled.
			_TimeStampFormat = "{0:HH:mm:ss}";
			_ThreadInfoFormat = "Thread({0}): {1}";
			_TypeFormat = "{0}";
			_AssemblyFormat = "{0}";

			_TempLog = new StringBuilder();

			_Sync = new object();

			_IsNewLine = true;
		}

		/// <summary>
		/// Gets text representing the timestamp.
		/// </summary>
		/// <param name="InNow">Time to get text of.</param>
		/// <returns>Text formatted with TimeStampFormat or empty string if not available.</returns>
		private string GetTimeStampText(DateTime InNow)
		{
			if(string.IsNullOrEmpty(_TimeStampFormat))
			{
				return string.Empty;
			}

			return string.Format(_TimeStampFormat, InNow);
		}

		/// <summary>
		/// Gets text representing thread info.
		/// </summary>
		/// <param name="InThread">Thread to get info of.</param>
		/// <returns>Text formatted with ThreadInfoFormat or empty string if not available.</returns>
		private string GetThreadText(Thread InThread)
		{
			if (string.IsNullOrEmpty(_ThreadInfoFormat) || InThread == null)
			{
				return string.Empty;
			}

			// Unnamed threads show as "Unknown" instead of an empty name.
			string ThreadName = string.IsNullOrEmpty(InThread.Name) ? "Unknown" : InThread.Name;

			return string.Format(_ThreadInfoFormat, InThread.ManagedThreadId, ThreadName);
		}

		/// <summary>
		/// Gets text representing log type.
		/// </summary>
		/// <param name="InType">Type of log.</param>
		/// <returns>Text formatted with TypeFormat or empty string if not available.</returns>
		private string GetTypeText(ELogType InType)
		{
			if (string.IsNullOrEmpty(_TypeFormat))
			{
				return string.Empty;
			}

			return string.Format(_TypeFormat, CapsLogType ? InType.ToString().ToUpper() : InType.ToString());
		}

		/// <summary>
		/// Gets text representing assembly.
		/// </summary>
		/// <param name="InAssembly">Assembly of the object that logging.</param>
		/// <returns>Text formatted with AssemblyFormat or empty string if not available.</returns>
		private string GetAssemblyText(Assembly InAssembly)
		{
			if (string.IsNullOrEmpty(_AssemblyFormat) || InAssembly == null)
			{
				return string.Empty;
			}

			return string.Format(_AssemblyFormat, InAssembly.GetName().Name);
		}

		/// <summary>
		/// Gets text representing given parameters.
		/// </summary>
		/// <param name="InText">Text of the log.</param>
		/// <param name="InType">Type of the text.</param>
		/// <param name="InFlags">Log flags.</param>
		/// <param name="InAssembly">Assembly of the object that logging.</param>
		/// <returns>Text formatted with LogLineFormat or empty string if not available.</returns>
		private string FormatText(string InText, ELogType InType, ELogFlags InFlags, Assembly InAssembly)
		{
			// Apply formatting if needed.
			if (_IsNewLine && !string.IsNullOrEmpty(_LogLineFormat))
			{
				// Prefix fields are only added at the start of a line; text written after a
				// partial write is appended unchanged.
				string TimeStampText = GetTimeStampText(DateTime.Now);
				string ThreadInfoText = GetThreadText(Thread.CurrentThread);
				string TypeText = GetTypeText(InType);
				string AssemblyText = GetAssemblyText(InAssembly);
				// The Line object is passed as the format argument, so the text inside "{0:...}"
				// in LogLineFormat reaches Line.ToString as its format string.
				InText = string.Format(_LogLineFormat, new Line(Name, TimeStampText, ThreadInfoText, TypeText, AssemblyText, InText));
			}

			// Strip color codes if needed.
			if (InFlags.HasFlag(ELogFlags.StripColors))
			{
				// Color codes are stripped after the prefix is added, so codes in the prefix are
				// removed as well.
				InText = InText.StripColorCodes();
			}

			return InText;
		}

		/// <summary>
		/// Writes to the log without any added information.
		/// </summary>
		/// <param name="InText">Text to write to log.</param>
		/// <param name="InType">Type of log.</param>
		/// <param name="InFlags">Log flags.</param>
		/// <param name="InAssembly">Assembly of the object that logging.</param>
		private void WriteToLog(string InText, ELogType InType, ELogFlags InFlags, Assembly InAssembly)
		{
			lock (_Sync)
			{
				InText = FormatText(InText, InType, InFlags, InAssembly);

				// Send event if needed.
				LogEventArgs EventArgs = new LogEventArgs(InText, InType, InFlags);
				// Handlers run while the lock is held; a handler that writes to the same log from
				// another thread would block.
				LogNotify?.Invoke(this, EventArgs);

				// Log notification wants to completely cancel log output.
				if(EventArgs.Cancel)
				{
					// A cancelled message skips the buffer, history and every output, and
					// _IsNewLine stays unchanged.
					return;
				}

				// Append to the temporary log buffer until a file is linked.
				if (_LinkedWriter == null)
				{
					_TempLog.Append(InText);
				}
				_IsNewLine = false;
				if(HistoryCount > 0)
				{
					// Write to history.
					lock (_Sync)
					{
						History.Add(InText);
						// Save some memory if History is larger than needed.
						if (History.Count > HistoryCount)
						{
							// Drops the oldest entries so the history holds at most HistoryCount
							// lines.
							History.RemoveRange(0, History.Count - HistoryCount);
						}
					}
				}

				// Debugger output.
				if(InFlags.HasFlag(ELogFlags.OutputDebug))
				{
					System.Diagnostics.Debug.Write(InText);
				}

				// Console output.
				if (InFlags.HasFlag(ELogFlags.OutputConsole))
				{
					Console.Write(InText);
				}

				// Feed to a log file if needed.
				try
				{
					// File write errors are ignored so logging never throws for a failing file.
					_LinkedWriter?.Write(InText);
				}
				catch (IOException)
				{
				}
			}
		}

		/// <summary>
		/// Writes a line to the log.
		/// </summary>
		/// <param name="InText">Text to write to log.</param>
		public void WriteLine(string InText)
		{
			// GetCallingAssembly is taken here, so the assembly shown is the caller of WriteLine
			// and not this library.
			WriteLineToLog(InText, ELogType.Info, DefaultFlags, Assembly.GetCallingAssembly());
		}

		/// <summary>
		/// Writes a line to the log.
		/// </summary>
		/// <param name="InText">Text to write to log.</param>
		/// <param name="InType">Type of log.</param>
		public void WriteLine(string InText, ELogType InType)
		{
			WriteLineToLog(InText, InType, DefaultFlags, Assembly.GetCallingAssembly());
		}

		/// <summary>
		/// Writes a line to the log.
		/// </summary>
		/// <param name="InText">Text to write to log.</param>
		/// <param name="InFlags">Log flags.</param>
		public void WriteLine(string InText, ELogFlags InFlags)
		{
			WriteLineToLog(InText, ELogType.Info, InFlags, Assembly.GetCallingAssembly());
		}

		/// <summary>
		/// Writes a line to the log.
		/// </summary>
		/// <param name="InText">Text to write to log.</param>
		/// <param name="InType">Type of log.</param>
		/// <param name="InFlags">Log flags.</param>
		public void WriteLine(string InText, ELogType InType, ELogFlags InFlags)
		{
			WriteLineToLog(InText, InType, InFlags, Assembly.GetCallingAssembly());
		}

		/// <summary>
		/// Writes to the log with adding line feeds.
		/// </summary>
		/// <param name="InText">Text to write to log.</param>
		/// <param name="InType">Type of log.</param>
		/// <param name="InFlags">Log flags.</param>
		/// <param name="InAssembly">Assembly of the object that logging.</param>
		private void WriteLineToLog(string InText, ELogType InType, ELogFlags InFlags, Assembly InAssembly)
		{
			WriteToLog(InText + Environment.NewLine, InType, InFlags, InAssembly);
			// Set after the write so the next message starts with a new prefix.
			_IsNewLine = true;
		}

		/// <summary>
		/// Links this log output to a file.
		/// </summary>
		/// <param name="InFileName">Name of the file to link to.</param>
		/// <param name="InFileMode">Mode of how to open the file.</param>
		public void LinkToFile(string InFileName, FileMode InFileMode)
		{
			lock (_Sync)
			{
				// Cannot have two links to files in the same log.
				if (_LinkedFile != null || _LinkedWriter != null)
				{
					// Only one file link is allowed per log; a second call throws even if the
					// first file failed to open.
					throw new InvalidOperationException();
				}

				// Make sure directories exist.
				string FileDirectory = Path.GetDirectoryName(InFileName);
				if (!string.IsNullOrEmpty(FileDirectory))
				{
					Directory.CreateDirectory(FileDirectory);
				}

				// Create file stream and writer.
				try
				{
					_LinkedFile = new FileStream(InFileName, InFileMode);
				}
				catch (IOException)
				{
					// If the file cannot be opened the log stays unlinked and no error reaches the
					// caller.
					return;
				}
				// AutoFlush keeps the file current after each write at the cost of one flush per
				// message.
				_LinkedWriter = new StreamWriter(_LinkedFile) { AutoFlush = true };

				// Write through line buffer to file.
				try
				{
					// Replays everything logged so far, so the file also holds output written
					// before linking.
					_LinkedWriter.Write(_TempLog);
				}
				catch (IOException)
				{
				}
				_TempLog.Clear();
			}
		}

		/// <summary>
		/// Disposes the object.
		/// </summary>
		protected override void Dispose(bool InDisposing)
		{
			// Dispose managed properties if we are being disposed of and not finalized.
			if(InDisposing)
			{
				// Unregister from the active logs (and as the default) so the name can be opened again.
				lock (StaticSync)
				{
					Log Registered;
					if (ActiveLogs != null && ActiveLogs.TryGetValue(Name, out Registered) && Registered == this)
					{
						ActiveLogs.Remove(Name);
					}
					if (MyDefault == this)
					{
						MyDefault = null;
					}
				}

				// Close resources.
				_LinkedWriter?.Close();
				_LinkedFile?.Close();
			}
		}
	}
}
