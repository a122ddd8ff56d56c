/*
 * Scoreboard for time trials: the live player list gains Course and Time columns, and a second
 * list shows the best records for the local player's course. On setup, a client whose player has a
 * course asks the server for that course's records through a transfer helper. When the download
 * completes, the reply is parsed and the records list is rebuilt with ranked, colour-prefixed
 * rows. Column insertion in AddColumns and label insertion in CreateSubItems use the same indices,
 * so headers and cells stay aligned.
 */
using dalbeVia;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Forms;
using dalbeVia.Net;
using dalbeVia.Net.Transfer;
using System;
using System.Collections.Generic;
using System.Linq;
using ListView = dalbeVia.Forms.ListView;

namespace Cuby
{
    public class TimeTrialsScoreBoard : TeamScoreBoard
    {
        /// <summary>
        /// Height of the course title strip drawn directly above the records list.
        /// </summary>
        private const int COURSE_LABEL_HEIGHT = 24;

        [LocalizationVariable]
        protected string NameText;
        [LocalizationVariable]
        protected string CourseText;
        [LocalizationVariable]
        protected string TimeText;
        [LocalizationVariable]
        protected string RankText;
        [LocalizationVariable]
        protected string DateText;

        private Label CourseNameLabel;
        private ListView MapRecordsView;

        private TransferHelper MapRecordsTransferHelper;

        protected override float UpdateTime
        {
            get { return 0f; }
        }

        protected override int MaxPlayerViewWidth
        {
            get { return 380; }
        }

        protected override int BorderSpace => 24;

        public TimeTrialsScoreBoard(Desktop InDesktop)
            : base(InDesktop)
        {
        }

        public override void SetLanguageDefaults()
        {
            base.SetLanguageDefaults();
            // Header texts start empty; SetupUI uses whatever values they hold when it creates the
            // columns.
            NameText = CourseText = TimeText = RankText = DateText = string.Empty;
        }

        protected override void Setup()
        {
            base.Setup();

            MapRecordsTransferHelper = new TransferHelper();
            // The handler is attached before the download starts, so a completion cannot be
            // missed.
            MapRecordsTransferHelper.Completed += MapRecordsTransferHelper_Completed;

            // The records request is only sent for a networked client whose player is in time
            // trials with a course set; otherwise the records list stays empty.
            if (SharedCore.RepManager.NetController is NetClient Client &&
                GameCore.Player?.PlayerState is TimeTrialsPlayerState PS &&
                !string.IsNullOrEmpty(PS.CourseName))
            {
                // The request carries the transfer name, the course name and the course version,
                // so records come back for that exact course version.
                NetBuffer Buffer = new NetBuffer();
                Buffer.AppendString(TimeTrialsGame.MapRecordsTransferName);
                Buffer.AppendString(PS.CourseName);
                Buffer.AppendUInt32(PS.CourseVersion);
                MapRecordsTransferHelper.DownloadDataAsync(Buffer, Client.ServerConnection.RemoteEP);
            }
        }

        protected override void SetupUI()
        {
            base.SetupUI();

            TimeTrialsPlayerState PS = GameCore.Player?.PlayerState as TimeTrialsPlayerState;

            CourseNameLabel = new Label
            {
                TextAlign = EContentAlignment.MiddleCenter,
                BackColor = CubyColor.BlackTrans,
                Text = PS?.CourseName
            };

            // The records view gets four columns: rank, name, time and date. Each row built in the
            // completion handler supplies four labels in that order.
            MapRecordsView = CreateTeamView();
            MapRecordsView.Columns.Add(new AutoSizeColumn(RankText, 40));
            MapRecordsView.Columns.Add(new AutoSizeColumn(NameText, 0));
            MapRecordsView.Columns.Add(new AutoSizeColumn(TimeText, 96, EContentAlignment.MiddleCenter));
            MapRecordsView.Columns.Add(new AutoSizeColumn(DateText, 96, EContentAlignment.MiddleCenter));

            Controls.Add(CourseNameLabel);
            AddPlayerView(MapRecordsView);
        }

        protected override void UpdateContent()
        {
            base.UpdateContent();
            // The label sits exactly above the records view and matches its width, so it moves
            // with the view whenever content is laid out again.
            CourseNameLabel.Bounds = new Rectangle(MapRecordsView.Left, MapRecordsView.Top - COURSE_LABEL_HEIGHT, MapRecordsView.Width, COURSE_LABEL_HEIGHT);
        }

        protected override List<Control> CreateSubItems(PlayerState InPS)
        {
            List<Control> Output = base.CreateSubItems(InPS);
            // Inserted at 1 and 2 to match the Course and Time columns inserted at the same
            // indices in AddColumns.
            Output.Insert(1, new Label
            {
                Padding = TeamScoreBoard.SubItemPadding,
                TextAlign = EContentAlignment.MiddleCenter,
                TextWordBreak = false
            });
            Output.Insert(2, new Label
            {
                Padding = TeamScoreBoard.SubItemPadding,
                TextAlign = EContentAlignment.MiddleCenter,
                TextWordBreak = false
            });

            return Output;
        }

        protected override void UpdateSubItems(ListView.Item InItem, int InIndex, PlayerState InPS)
        {
            // Non-time-trial states are skipped, which leaves their cells unchanged.
            TimeTrialsPlayerState PS = InPS as TimeTrialsPlayerState;

            if (PS == null)
            {
                return;
            }

            InItem.SubItems[0].Text = PS.PlayerName;
            // Shows the course with the current checkpoint, for example "Canyon [3]"; without a
            // course the cell is blank.
            InItem.SubItems[1].Text = string.IsNullOrEmpty(PS?.CourseName) ? string.Empty : $"{PS.CourseName} [{PS.CheckpointIndex}]";
            InItem.SubItems[2].Text = string.Format(TimeTrialsGame.TimeFormat, PS.GetTrialTime());
            // Ping is truncated, not rounded: 42.7 displays as "42 ms".
            InItem.SubItems[3].Text = $"{(int)PS.Ping} ms";
        }

        protected override void AddColumns(ListView InView, string InNameText)
        {
            base.AddColumns(InView, InNameText);

            // Inserting at 1 and 2 moves the base columns after the name to the right of the new
            // ones.
            InView.Columns.Insert(1, new AutoSizeColumn(CourseText, 96, EContentAlignment.MiddleCenter));
            InView.Columns.Insert(2, new AutoSizeColumn(TimeText, 96, EContentAlignment.MiddleCenter));
        }

        private void MapRecordsTransferHelper_Completed(object InSender, TransferCompletedEventArgs InArgs)
        {
            // Cancelled or empty downloads leave the existing records list untouched.
            if (InArgs.Cancelled || InArgs.Data == null)
            {
                return;
            }

            NetBuffer Buffer = new NetBuffer(InArgs.Data);

            // The reply starts with a 32-bit record count, followed by that many serialized
            // records.
            int RecordCount = Buffer.ReadInt32();

            // The count must not be negative or larger than the payload's byte length; this bounds
            // the array allocated below.
            if (RecordCount < 0 || RecordCount > InArgs.Data.Length)
            {
                return;
            }

            var Records = new TimeTrialsMapRecord[RecordCount];

            // Clearing first makes a repeated completion replace the list instead of appending to
            // it.
            MapRecordsView.Items.Clear();

            for (int w = 0; w < Records.Length; w++)
            {
                // Records arrive in rank order, so index 0 becomes rank 1.
                int Rank = w + 1;

                // Each record is read straight from the shared buffer, so records must be read in
                // order.
                var Record = Records[w] = TimeTrialsMapRecord.FromBuffer(Buffer);
                var Date = Record.Date.ToLocalTime();

                // The colour string is prefixed to every label text in the row, so the whole row
                // takes the rank's colour.
                string Color = TimeTrialsGame.GetRankColor(Rank);

                var Controls = new List<Control>
                {
                    new Label { Text = Color + Rank, TextWordBreak = false },
                    new Label { Text = Color + Record.PlayerName, TextWordBreak = false },
                    new Label { Text = Color + string.Format(TimeTrialsGame.TimeFormat, TimeSpan.FromTicks(Record.Time)), TextAlign = EContentAlignment.MiddleCenter, TextWordBreak = false },
                    new Label { Text = Color + string.Format(TimeTrialsGame.DateFormat, Date), TextAlign = EContentAlignment.MiddleCenter, TextWordBreak = false }
                };

                MapRecordsView.Items.Add(new ListView.Item(Controls.ToArray()));
            }
        }
    }
}
