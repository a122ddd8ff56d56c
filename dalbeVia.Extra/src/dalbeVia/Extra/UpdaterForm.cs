/*
 * Runs a program update as a chain of stages driven by the reply text in UpdaterCore: downloading
 * new files into a temp folder, moving them over the program files, setting aside files marked for
 * removal, and finishing. Each stage's completion method starts the next, so control passes from
 * downloading to updating to deleting and then to FinishUpdate. UpdateFiles and DeleteFiles record
 * every change in _FilesToRevert as they go. When a step fails, a ConfirmForm lets the user retry
 * from the failed index or cancel, and cancelling plays that list back through RevertFiles. The
 * single button means Cancel while work runs and OK, which closes the window, once FinishUpdate
 * has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using dalbeVia.Core;
using dalbeVia.Forms;

#pragma warning disable IL2026
#nullable enable annotations
// ReSharper disable JoinDeclarationAndInitializer
namespace dalbeVia.Extra
{
    public sealed class UpdaterForm : Form
    {
        /// <summary>
        /// Colours are packed 32-bit ARGB values; each dark and light pair gives a button its
        /// normal and pressed colour and its hover colour.
        /// </summary>
        public static readonly Color Shadow = Color.FromArgb(2147483648u);
        public static readonly Color DarkGray = Color.FromArgb(4279505940u);
        public static readonly Color Gray = Color.FromArgb(4280295456u);
        public static readonly Color Green = Color.FromArgb(4278222848u);
        public static readonly Color DarkGreen = Color.FromArgb(4278215680u);
        public static readonly Color Red = Color.FromArgb(4294901760u);
        public static readonly Color DarkRed = Color.FromArgb(4287299584u);
        
        /// <summary>
        /// The %1 and %2 markers are filled in by ParseText or by direct Replace calls.
        /// </summary>
        private const string DOWNLOAD_STATUS_TEXT = "Downloading Files [%1 / %2]";
        private const string UPDATE_STATUS_TEXT = "Updating Files [%1 / %2]";
        private const string DELETE_STATUS_TEXT = "Deleting Deprecated Files [%1 / %2]";
        private const string REVERT_STATUS_TEXT = "Reverting Files [%1 / %2]";

        private const string DOWNLOAD_TEXT = "Downloading: %1";
        private const string UPDATE_TEXT = "Updating: %1";
        private const string DELETE_TEXT = "Deleting: %1";
        private const string REVERT_TEXT = "Reverting: %1";

        private const string DOWNLOAD_COMPLETE_TEXT = "Downloading Files Complete!";
        private const string UPDATE_COMPLETE_TEXT = "Updating Files Complete!";
        private const string DELETE_COMPLETE_TEXT = "Deleting Files Complete!";
        private const string REVERT_COMPLETE_TEXT = "Reverting Update Complete!";

        private const string DELETE_TEMP_TEXT = "Deleting Temp Data...";
        private const string DELETE_TEMP_COMPLETE_TEXT = "Deleting Temp Data Complete!";

        private const string DOWNLOAD_FAILED_TEXT = "Failed to download: %1";
        private const string UPDATE_CANCELLED_TEXT = "Update Cancelled!";
        private const string UPDATE_FAILED_TEXT = "Update Failed! (APPLICATION POSSIBLY BROKEN)";
        private const string FINISHED_TEXT = "Update Finished!";
        
        private const string OK_TEXT = "OK";
        private const string RETRY_TEXT = "Retry";
        private const string CANCEL_TEXT = "Cancel";

        /// <summary>
        /// Joined straight onto the program path, with New/ holding downloads and Revert/ holding
        /// backups; DeleteTempData removes the whole folder at start and at finish.
        /// </summary>
        private const string TEMP_PATH = "Temp/";


        #region Members

        private TextBox _LogBox = null!;
        private ProgressBar _UpdateBar = null!;
        private Button _UpdateButton = null!;
        
        /// <summary>
        /// An ordered undo list. UpdateFiles and DeleteFiles append entries, and RevertFiles
        /// replays them from index 0. It stays null if the response could not be parsed.
        /// </summary>
        private List<RevertFile>? _FilesToRevert;
        /// <summary>
        /// Kept only so CancelUpdate can cancel the token of every download started so far.
        /// </summary>
        private List<FileDownload>? _FileDownloads;
        
        /// <summary>
        /// Relative paths taken from the response; UpdateFiles and DeleteFiles join them to
        /// _ProgramPath or the temp folders by plain concatenation.
        /// </summary>
        private string[]? _FilesToDelete;
        private string[]? _FilesToUpdate;

        private HttpClient _HttpClient = null!;
        private string _UpdateURL = string.Empty;
        private string _ProgramPath = string.Empty;
        private string _NewFilesPath = string.Empty;
        private string _RevertFilesPath = string.Empty;

        /// <summary>
        /// Total download size from the first response field, used as the progress bar maximum
        /// while downloading.
        /// </summary>
        private int _UpdateSize;
        /// <summary>
        /// Set only by CancelUpdate. Once set, it stops later download failures from being logged
        /// again, freezes the download progress bar, and keeps DownloadFiles from moving on to
        /// UpdateFiles.
        /// </summary>
        private bool _UpdateFailed;
        
        #endregion
        

        #region Constructor

        public UpdaterForm(Desktop InDesktop) : base(InDesktop)
        {
            Setup();
            SetupUI();

            // Must run before DeleteTempData, which builds its path from the _ProgramPath set
            // here.
            ParseResponse(UpdaterCore.Instance.ProgramPath, UpdaterCore.Instance.Response);
            // Clears any temp folder left from an earlier run before new files are downloaded into
            // it.
            DeleteTempData();
            // An async void call: the constructor returns at its first await, and the remaining
            // stages carry on from later continuations and button events.
            DownloadFiles();
        }

        #endregion


        #region Private Behavior Functions
        
        private void Setup()
        {
            _HttpClient = new HttpClient();
        }

        private void SetupUI()
        {
            BackColor = DarkGray;
            FormBorderStyle = EFormBorderStyle.None;
            // Borderless and maximized; the controls below use fixed pixel positions.
            FormState = EFormState.Maximized;
            
            _LogBox = new TextBox();
            _UpdateBar = new ProgressBar();
            _UpdateButton = new Button();

            // Init LogBox
            _LogBox.BorderStyle = EBorderStyle.None;
            _LogBox.Location = new Point(12, 12);
            _LogBox.Size = new Size(616, 258);
            _LogBox.ScrollBars = EScrollBars.Vertical;
            _LogBox.BackColor = Gray;

            _LogBox.Multiline = true;
            _LogBox.ReadOnly = true;
            _LogBox.TabStop = false;
            
            
            // Init UpdateBar
            _UpdateBar.Location = new Point(12, 276);
            _UpdateBar.Size = new Size(460, 32);
            _UpdateBar.TabStop = false;
            
            
            // Init UpdateButton
            _UpdateButton.BorderStyle = EBorderStyle.None;
            _UpdateButton.Location = new Point(478, 276);
            _UpdateButton.Size = new Size(150, 32);
            // Red with Cancel text marks an update in progress; FinishUpdate later switches the
            // button to green OK, and UpdateButton_Click uses that text to choose between
            // cancelling and closing.
            _UpdateButton.BackColor = _UpdateButton.BackPressColor = DarkRed;
            _UpdateButton.BackHoverColor = Red;
            _UpdateButton.Text = CANCEL_TEXT;
            _UpdateButton.TabIndex = 0;
            _UpdateButton.Click += UpdateButton_Click;


            Controls.Add(_LogBox);
            Controls.Add(_UpdateBar);
            Controls.Add(_UpdateButton);
        }
        
        /// <summary>
        /// Expects "size::url::deletes::updates", where both file lists are separated by single
        /// colons. For example, "5000::U::old.txt::a.dll:lib/b.dll" gives size 5000, deletes
        /// [old.txt] and updates [a.dll, lib/b.dll]. An empty list field gives an empty array.
        /// InProgramPath is joined by concatenation, so it needs a trailing separator.
        /// </summary>
        private void ParseResponse(string InProgramPath, string InResponse)
        {
            string[] ResponseArray = InResponse.Split("::", StringSplitOptions.None);
            // On a wrong field count or a non-numeric size, every list stays null, and each stage
            // then treats its work as empty and goes straight to completion.
            if (ResponseArray.Length != 4 || !int.TryParse(ResponseArray[0], out _UpdateSize))
            {
                //Error parsing response. Return.
                return;
            }

            _FilesToRevert = new List<RevertFile>();
            char[] split = new char[] {':'};
            
            _UpdateURL = ResponseArray[1];
            _FilesToDelete = ResponseArray[2].Split(split, StringSplitOptions.RemoveEmptyEntries);
            _FilesToUpdate = ResponseArray[3].Split(split, StringSplitOptions.RemoveEmptyEntries);

            _ProgramPath = InProgramPath;
            _NewFilesPath = InProgramPath + TEMP_PATH + "New/";
            _RevertFilesPath = InProgramPath + TEMP_PATH + "Revert/";
        }

        private void DeleteTempData()
        {
            string TempPath = _ProgramPath + TEMP_PATH;
            if (!Directory.Exists(TempPath))
            {
                //Path doesn't even exist. Return.
                return;
            }
            
            AddToLog(DELETE_TEMP_TEXT);
            try
            {
                Directory.Delete(TempPath, true);
            }
            catch (IOException e)
            {
                AddToLog(e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                AddToLog(e.Message);
            }
            AddToLog(DELETE_TEMP_COMPLETE_TEXT);
        }
        
        private async void DownloadFiles()
        {
            // With no files to update, the download stage is skipped and control passes directly
            // into UpdateFiles through DownloadingComplete.
            if (_FilesToUpdate == null || _FilesToUpdate.Length == 0)
            {
                DownloadingComplete();
                return;
            }

            _FileDownloads = new List<FileDownload>();
            
            _UpdateBar.Text = ParseText(DOWNLOAD_STATUS_TEXT, 0, _FilesToUpdate.Length);
            // The bar counts bytes against the size the response declares, not files.
            _UpdateBar.Maximum = _UpdateSize;

            //Similar to UpdateFiles, but download all files asynchronously and updates progress with the combined input of all files.
            List<Task> Tasks = new List<Task>();
            
            // Holds the latest report for each download so that the combined byte count can be
            // summed again on every report. Because each FileDownload has its own
            // CancellationTokenSource, every download is a distinct key even though FileDownload
            // is a record.
            var ProgressDict = new Dictionary<FileDownload, FileProgressReport>();
            // Allows at most three downloads at once; DownloadFileAsync releases a slot on both
            // its success and failure paths.
            SemaphoreSlim Semaphore = new SemaphoreSlim(3);

            // Set after all downloads finish so that reports still queued afterwards leave the
            // final bar state alone.
            var Completed = false;

            // Progress<T> runs this handler through the synchronization context captured when it
            // was created, which is why it can touch controls and the shared dictionary without
            // locking.
            void OnProgressChanged(FileProgressReport InProgress)
            {
                if (ProgressDict.TryGetValue(InProgress.Download, out _))
                {
                    ProgressDict[InProgress.Download] = InProgress;
                }
                else
                {
                    ProgressDict.Add(InProgress.Download, InProgress);
                }
                
                // Only the first cancelled report, while the update has not already failed, logs a
                // failure and cancels everything. Downloads cancelled by that call then report
                // while _UpdateFailed is true and are ignored.
                if (InProgress.IsCancelled && !_UpdateFailed)
                {
                    AddToLog(DOWNLOAD_FAILED_TEXT.Replace("%1", InProgress.Download.FileName));
                    CancelUpdate();
                }
                
                if (_UpdateFailed || Completed)
                {
                    //If the update failed, we don't need to update our progress.
                    //If we're completed, the progress is probably already set to 100%.
                    return;
                }
                
                // Sums the latest count of each file. For example, files at 300 and 500 bytes give
                // 800. A file without Content-Length reports nothing until it finishes, and then
                // reports 0.
                long BytesReceived = 0;
                foreach (var KVP in ProgressDict)
                {
                    BytesReceived += KVP.Value.BytesReceived;
                }

                _UpdateBar.Text = DOWNLOAD_STATUS_TEXT.Replace("%1", BytesReceived.ToSizeText()).Replace("%2", _UpdateSize.ToSizeText());
                // Capped at Maximum, so a total above the declared size leaves the bar full and
                // never out of range.
                _UpdateBar.Value = (int)Math.Min(BytesReceived, _UpdateBar.Maximum);
            }
            
            var progress = new Progress<FileProgressReport>(OnProgressChanged);
            
            for (var i = 0; i < _FilesToUpdate.Length; i++)
            {
                // With three downloads running, the fourth pass through the loop waits here until
                // one of them releases its slot.
                await Semaphore.WaitAsync();
                
                string FileURL = _UpdateURL + _FilesToUpdate[i];
                string FilePath = _NewFilesPath + _FilesToUpdate[i];
                // Mirrors the relative path under both the URL and Temp/New/, so UpdateFiles can
                // find each file again by the same relative name.
                FileDownload Download = new FileDownload(FileURL, FilePath, Path.GetFileName(FilePath), new CancellationTokenSource());
                
                _FileDownloads.Add(Download);
                Tasks.Add(DownloadFileAsync(Download, progress, Semaphore));
                AddToLog(DOWNLOAD_TEXT.Replace("%1", Download.FileName));
            }

            // DownloadFileAsync turns every failure into a cancelled report instead of a faulted
            // task, so this wait does not throw when a download fails.
            await Task.WhenAll(Tasks.ToArray()!);
            //The last download's reports are still queued on the window thread; let them run, so a failed download has cancelled the update.
            await Task.Yield();

            Completed = true;
            if (_UpdateFailed)
            {
                //The update was cancelled while downloading. Don't touch the program files.
                return;
            }
            DownloadingComplete();
        }

        /// <summary>
        /// Replaces each program file with its downloaded copy. InStartIndex lets a retry resume at
        /// the file that failed without running the first-pass setup again.
        /// </summary>
        private void UpdateFiles(int InStartIndex = 0)
        {
            if (_FilesToUpdate == null || _FilesToUpdate.Length == 0)
            {
                UpdatingComplete();
                return;
            }
            
            if (InStartIndex == 0)
            {
                //Only do this if we're not trying to retry.
                _UpdateBar.Text = ParseText(UPDATE_STATUS_TEXT, 0, _FilesToUpdate.Length);
                // Disabled so the user cannot cancel halfway through moving files; errors are
                // handled through HandleError instead.
                _UpdateButton.Enabled = false;
            }
            for (var i = InStartIndex; i < _FilesToUpdate.Length; i++)
            {
                string TempFile = _FilesToUpdate[i];
                string UpdateFile = _NewFilesPath + TempFile;
                // A full path so that the equality checks on RevertFile entries and the Find below
                // compare the same form of the path.
                string OriginalFile = Path.GetFullPath(_ProgramPath + TempFile);

                AddToLog(UPDATE_TEXT.Replace("%1", OriginalFile));
                try
                {
                    RevertFile Revert;
                    if (File.Exists(OriginalFile))
                    {
                        //Make a copy of the current file before we overwrite it.
                        string RevertFile = _RevertFilesPath + TempFile;
                        Directory.CreateDirectory(Path.GetDirectoryName(RevertFile)!);
                        
                        // The copy and its undo entry are stored before the original is deleted,
                        // so a failure during the later Move can still be undone by restoring the
                        // backup.
                        File.Copy(OriginalFile, RevertFile, true);
                        Revert = new RevertFile(RevertFile, OriginalFile);
                        if (!_FilesToRevert!.Contains(Revert))
                            _FilesToRevert.Add(Revert);
                        File.Delete(OriginalFile);
                    }
                    else
                    {
                        //Create the directory the file should exist in. The file doesn't exist, so we have no reason to revert it.
                        Directory.CreateDirectory(Path.GetDirectoryName(OriginalFile)!);
                        // On a retry after the original was already deleted, the file no longer
                        // exists, so Find picks up the backup entry from the first try instead of
                        // adding a delete-only entry that would lose the backup.
                        Revert = _FilesToRevert!.Find(r => r.Destination == OriginalFile) ?? new RevertFile(OriginalFile);
                    }
                    
                    // Fails if the downloaded file is missing or the target already exists, and
                    // the catch then offers a retry at this index.
                    File.Move(UpdateFile, OriginalFile);
                    // RevertFile is a record with value equality, so a retried file is not added a
                    // second time.
                    if (!_FilesToRevert!.Contains(Revert))
                        _FilesToRevert.Add(Revert);

                    _UpdateBar.Text = ParseText(UPDATE_STATUS_TEXT, i + 1, _FilesToUpdate.Length);
                }
                catch (Exception e)
                {
                    // The message combines the ConfirmForm template, the file name and the
                    // exception text; HandleError can retry starting at i.
                    string UpdateErrorText = ConfirmForm.UpdateError.Replace("%1", Path.GetFileName(TempFile)) + Environment.NewLine + e.Message;
                    HandleError(UpdateErrorText, UpdateFiles, i);
                    return;
                }
            }
            
            UpdatingComplete();
        }
        
        /// <summary>
        /// Files marked for removal are moved into the revert folder instead of being deleted, so a
        /// revert can move them back.
        /// </summary>
        private void DeleteFiles(int InStartIndex = 0)
        {
            if (_FilesToDelete == null || _FilesToDelete.Length == 0)
            {
                DeletingComplete();
                return;
            }
            
            if (InStartIndex == 0)
            {
                //Only do this if we're not trying to retry.
                _UpdateBar.Text = ParseText(DELETE_STATUS_TEXT, 0, _FilesToDelete.Length);
                _UpdateButton.Enabled = false;
            }
            for (var i = InStartIndex; i < _FilesToDelete.Length; i++)
            {
                string TempFile = _FilesToDelete[i];
                string DeleteFile = Path.GetFullPath(_ProgramPath + TempFile);
                string RevertFile = _RevertFilesPath + TempFile;
                
                AddToLog(DELETE_TEXT.Replace("%1", DeleteFile));
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(RevertFile)!);
                    
                    // Throws if the file does not exist, which raises the retry or cancel dialog
                    // for that entry.
                    File.Move(DeleteFile, RevertFile);
                    // Added without a duplicate check; on a retry the failed index produced no
                    // entry, because Move threw before this line.
                    _FilesToRevert!.Add(new RevertFile(RevertFile, DeleteFile));
                    
                    _UpdateBar.Text = ParseText(DELETE_STATUS_TEXT, i + 1, _FilesToDelete.Length);
                }
                catch (Exception e)
                {
                    string DeleteErrorText = ConfirmForm.DeleteError.Replace("%1", Path.GetFileName(TempFile)) + Environment.NewLine + e.Message;
                    HandleError(DeleteErrorText, DeleteFiles, i);
                    return;
                }
            }
            
            DeletingComplete();
        }

        /// <summary>
        /// Plays the undo list back in insertion order. An entry with a Destination moves its
        /// backup back over that path. An entry without one is a new file, and it is deleted.
        /// </summary>
        private void RevertFiles(int InStartIndex = 0)
        {
            if (_FilesToRevert == null || _FilesToRevert.Count == 0)
            {
                RevertingComplete();
                return;
            }
            
            if (InStartIndex == 0)
            {
                //Only do this if we're not trying to retry.
                _UpdateBar.Text = ParseText(REVERT_STATUS_TEXT, 0, _FilesToRevert.Count);
                _UpdateButton.Enabled = false;
            }
            
            for (var i = InStartIndex; i < _FilesToRevert.Count; i++)
            {
                RevertFile Revert = _FilesToRevert[i];
                AddToLog(REVERT_TEXT.Replace("%1", Revert.Source));
                try
                {
                    if (Revert.Destination != null)
                    {
                        if (File.Exists(Revert.Destination))
                        {
                            // File.Move does not overwrite here, so anything written by the update
                            // is removed before the backup returns.
                            File.Delete(Revert.Destination);
                        }
                        
                        File.Move(Revert.Source, Revert.Destination);
                    }
                    else if (File.Exists(Revert.Source))
                    {
                        File.Delete(Revert.Source);
                    }
                    

                    _UpdateBar.Text = ParseText(REVERT_STATUS_TEXT, i + 1, _FilesToRevert.Count);
                }
                catch (Exception e)
                {
                    string RevertErrorText = ConfirmForm.RevertError.Replace("%1", Path.GetFileName(Revert.Source)) + Environment.NewLine + e.Message;
                    // InNoRevert is true, so cancelling this dialog ends the update as failed
                    // instead of starting another revert that could fail the same way.
                    HandleError(RevertErrorText, RevertFiles, i, true);
                    return;
                }
            }
            
            RevertingComplete();
        }
        
        /// <summary>
        /// Downloads the file specified by <paramref name="InFile"/>.
        /// </summary>
        /// <param name="InFile">The file to download.</param>
        /// <param name="InProgress">Callback for file download progress updates.</param>
        /// <param name="InSemaphore">The semaphore being used for limiting concurrent downloads.</param>
        private async Task DownloadFileAsync(FileDownload InFile, IProgress<FileProgressReport> InProgress, SemaphoreSlim InSemaphore)
        {
            //Setup options for reporting update progress.
            DateTime LastReportTime = DateTime.UnixEpoch;
            // Stays null when the server sends no Content-Length. Intermediate reports are then
            // skipped, and the final report uses 0.
            long? BytesTotal;
            
            try
            {
                //Create the directory for our file.
                Directory.CreateDirectory(Path.GetDirectoryName(InFile.To)!);
                
                //Start an HTTP GET request with HttpCompletionOption.ResponseHeadersRead.
                //This returns as soon as the headers have been read.
                HttpResponseMessage response = await _HttpClient.GetAsync(InFile.From, HttpCompletionOption.ResponseHeadersRead);
                // A non-success status is turned into an exception so that it takes the same
                // cancelled-report path as any other failure.
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException();
                }
                
                //Grab the total size of our response (or null).
                BytesTotal = response.Content.Headers.ContentLength;
                if (BytesTotal != null)
                {
                    //If we have a size for this file, report immediately.
                    InProgress.Report(new FileProgressReport(InFile, 0, (long)BytesTotal, false));
                }

                //We open up the file we're writing to and the network stream.
                using (FileStream FileStream = new FileStream(InFile.To, FileMode.Create))
                {
                    using (Stream NetStream = await response.Content.ReadAsStreamAsync())
                    {
                        // The stream is copied in 4096-byte chunks; progress is reported while the
                        // loop runs instead of once at the end.
                        var ReadBuffer = new byte[4096];
                        var BytesReceived = 0;

                        while (true)
                        {
                            //Read the data directly from our network stream to our buffer.
                            int BytesRead = await NetStream.ReadAsync(ReadBuffer, 0, ReadBuffer.Length);
                            if (BytesRead <= 0)
                            {
                                //Download completed.
                                break;
                            }
                            
                            //Write our buffer to the file.
                            await FileStream.WriteAsync(ReadBuffer, 0, BytesRead);
                            BytesReceived += BytesRead;

                            // LastReportTime starts at the Unix epoch, so the first chunk always
                            // reports. After that, a report is sent only when at least 0.1 seconds
                            // have passed since the previous one.
                            if (BytesTotal != null)
                            {
                                //If we have a size for this file, only report every 100ms.
                                if ((DateTime.UtcNow - LastReportTime).TotalSeconds >= 0.1f)
                                {
                                    InProgress.Report(new FileProgressReport(InFile, BytesReceived, (long)BytesTotal, false));
                                    LastReportTime = DateTime.UtcNow;
                                }
                            }

                            //Check if download was cancelled.
                            InFile.CTS.Token.ThrowIfCancellationRequested();
                        }
                    }
                }
            }
            catch (Exception)
            {
                //Report that the download was cancelled and release the semaphore.
                InProgress.Report(new FileProgressReport(InFile, 0, 0, true));
                // The slot must be released here as well, or the loop in DownloadFiles would wait
                // forever after three failures.
                InSemaphore.Release();
                return;
            }

            //Report that the download completed and release the semaphore.
            long BytesTotalValue = BytesTotal ?? 0;
            // A final report giving the full size, so that the combined sum reaches each file's
            // whole length even if the last throttled report was skipped.
            InProgress.Report(new FileProgressReport(InFile, BytesTotalValue, BytesTotalValue, false));
            InSemaphore.Release();
        }

        private void DownloadingComplete()
        {
            //All downloads have completed. Move to updating the files next.
            AddToLog(DOWNLOAD_COMPLETE_TEXT);
            // The stages run one after another through these completion methods, and each one
            // starts the next stage from index 0.
            UpdateFiles(0);
        }
        
        private void UpdatingComplete()
        {
            //All files have been updated. Delete deprecated files next.
            AddToLog(UPDATE_COMPLETE_TEXT);
            DeleteFiles(0);
        }

        private void DeletingComplete()
        {
            //All deprecated files have been deleted. The entire process is complete!
            AddToLog(DELETE_COMPLETE_TEXT);
            FinishUpdate(FINISHED_TEXT);
        }
        
        private void RevertingComplete()
        {
            //All files have reverted.
            AddToLog(REVERT_COMPLETE_TEXT);
            FinishUpdate(UPDATE_CANCELLED_TEXT);
        }
        
        /// <summary>
        /// Reached from the Cancel button or from the first failed download report. It marks the
        /// update failed, cancels every download started so far, and ends the update without
        /// reverting, because no program file has changed while downloads run.
        /// </summary>
        private void CancelUpdate()
        {
            _UpdateFailed = true;

            if (_FileDownloads != null)
            {
                foreach (FileDownload Download in _FileDownloads)
                {
                    Download.CTS.Cancel();
                }
            }
            
            // Runs at once, even while downloads may still hold files open; DeleteTempData catches
            // the resulting IOException and logs it.
            FinishUpdate(UPDATE_CANCELLED_TEXT);
        }

        private void FinishUpdate(string InText)
        {
            // Removing the temp folder also removes the Revert/ backups, so nothing can be undone
            // after this point.
            DeleteTempData();
            
            _UpdateBar.Text = InText;
            // The bar is filled whatever the outcome; the text is what tells success from
            // cancellation or failure.
            _UpdateBar.Value = _UpdateBar.Maximum;
            
            _UpdateButton.BackColor = _UpdateButton.BackPressColor = DarkGreen;
            _UpdateButton.BackHoverColor = Green;
            _UpdateButton.Text = OK_TEXT;
            _UpdateButton.Enabled = true;
        }
        
        private void UpdateButton_Click(object? InSender, EventArgs InArgs)
        {
            // The button text serves as the state: anything other than OK means work is still
            // running or downloading, and a click cancels.
            if (_UpdateButton.Text != OK_TEXT)
            {
                // Button doesn't have OK text. Update is in progress, and we want to cancel.
                CancelUpdate();
                return;
            }
            
            // Button has OK text. Update finished or failed, and we want to close the window.
            UpdaterCore.Instance.Window.Close();
        }
        
        /// <summary>
        /// Replaces every %1 and %2. For example, "Updating Files [%1 / %2]" with 2 and 5 gives
        /// "Updating Files [2 / 5]".
        /// </summary>
        private string ParseText(string InText, int InValue1, int InValue2)
        {
            InText = InText.Replace("%1", InValue1.ToString());
            InText = InText.Replace("%2", InValue2.ToString());
            return InText;
        }

        /// <summary>
        /// Shows a Retry/Cancel dialog; all outcomes are decided in the Complete handler after the
        /// dialog closes.
        /// </summary>
        private void HandleError(string InMessage, Action<int>? InRetryAction, int InErrorIndex, bool InNoRevert = false)
        {
            ConfirmForm Form = new ConfirmForm(Desktop, InMessage, RETRY_TEXT, CANCEL_TEXT);
            Form.Complete += (object? InSender, CompletedEventArgs InArgs) =>
            {
                // A retry calls the same stage again at the failed index; a null retry action
                // falls through to cancelling.
                if (InArgs.Result && InRetryAction != null)
                {
                    InRetryAction.Invoke(InErrorIndex);
                    return;
                }
                
                // A failure while updating or deleting rolls back everything recorded so far; a
                // failure while reverting ends without a further attempt.
                if (!InNoRevert)
                {
                    RevertFiles(0);
                }
                else
                {
                    FinishUpdate(UPDATE_FAILED_TEXT);
                }
            };
            Form.Show();
        }
        
        /// <summary>
        /// Sends each line to the shared log as well as the on-screen box.
        /// </summary>
        private void AddToLog(string InLine)
        {
            Log.Default.WriteLine(InLine);
            
            _LogBox.Text += InLine + Environment.NewLine;
            // Moves the caret to the end so the box scrolls to the newest line.
            _LogBox.SelectionStart = _LogBox.Text.Length;
            _LogBox.ScrollToCaret();
        }
        
        #endregion
    }


    /// <summary>
    /// Holds information about an individual file download.
    /// </summary>
    /// <param name="From">The url to download from.</param>
    /// <param name="To">The destination to download to.</param>
    /// <param name="FileName">The name of the file that is being downloaded.</param>
    /// <param name="CTS">The <see cref="CancellationTokenSource"/> that holds this download's cancellation state.</param>
    public record FileDownload(string From, string To, string FileName, CancellationTokenSource CTS);
    
    /// <summary>
    /// Holds information about an individual file that can be reverted.
    /// </summary>
    /// <param name="Source">The current file location.</param>
    /// <param name="Destination">The file location it used to be in. If this is null, the file is new and gets deleted on revert.</param>
    public record RevertFile(string Source, string? Destination = null);
}
