using System;
using System.Collections.Generic;
using dalbeVia;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Forms;
using Point = dalbeVia.Core.Point;
using Size = dalbeVia.Core.Size;

namespace Cuby
{
    /// <summary>
    /// Score board base that draws lists of players on their respective teams ( or spectators ).
    /// </summary>
    public abstract class ListScoreBoard : ScoreBoard
    {
        #region Constants
        /// <summary>
        /// Keeps auto-sized columns clear of the scroll bar area.
        /// </summary>
        const int COLUMN_SCROLL_MARGIN = 20;         // width to subtract from column width because of scroll margin
        /// <summary>
        /// Only the first 8 characters of the world checksum are shown in the header.
        /// </summary>
        const int SHORT_CHECKSUM_LENGTH = 8;
        #endregion

        #region Localization
        [LocalizationVariable]
        protected string GameText;

        [LocalizationVariable]
        protected string MapText;

        [LocalizationVariable]
        protected string AuthorText;
        #endregion

        #region Variables

        /// <summary>
        /// List of the different views that hold the players.
        /// </summary>
        /// <remarks>
        /// If there are no teams the order goes Players -> Spectators. Otherwise
        /// Teams -> Spectators.
        /// </remarks>
        protected List<ListView> PlayerViewList;

        /// <summary>
        /// The label that displays the current gamemode and map vital info.
        /// </summary>
        protected Label GameNameLabel;
        #endregion

        #region Properties

        /// <summary>
        /// The maximum width that the player views can take.
        /// </summary>
        protected virtual int MaxPlayerViewWidth => 340;

        protected virtual int BorderSpace => 48;
        
        protected virtual int HeaderWidth => MaxPlayerViewWidth;
        
        protected virtual int HeaderHeight => 48;

        /// <summary>
        /// The width of the actual view.
        /// </summary>
        protected virtual int ViewWidth => Math.Min((Width - (BorderSpace * (PlayerViewList.Count + 1))) / (PlayerViewList.Count), MaxPlayerViewWidth);
        
        /// <summary>
        /// The height of the main section.
        /// </summary>
        protected virtual int ViewHeight => Height - HeaderHeight - (BorderSpace * 3);
        
        /// <summary>
        /// The X start location of the main section.
        /// </summary>
        protected virtual int ViewStartX => Width / 2 - (PlayerViewList.Count * ViewWidth + ((PlayerViewList.Count - 1) * BorderSpace)) / 2;

        /// <summary>
        /// The Y start location of the main section.
        /// </summary>
        protected virtual int ViewStartY => HeaderHeight + BorderSpace * 2;
        #endregion

        #region Methods
		/// <summary>
		/// Restores the language defaults.
		/// </summary>
        public override void SetLanguageDefaults()
        {
		    base.SetLanguageDefaults();

            GameText = MapText = string.Empty;
	    }
        #endregion

        #region Initialization

        protected ListScoreBoard(Desktop InDesktop) : base(InDesktop)
        {
        }
        
        protected override void SetupUI()
        {
            base.SetupUI();

            PlayerViewList = new List<ListView>();

		    GameNameLabel = new Label();
            GameNameLabel.Anchor = EAnchorStyles.Top;
		    GameNameLabel.TextAlign = EContentAlignment.MiddleCenter;
            GameNameLabel.Location = new Point(((Width / 2) - (HeaderWidth / 2)), BorderSpace);
		    GameNameLabel.Size = new Size(HeaderWidth, HeaderHeight);
		    GameNameLabel.BackColor = CubyColor.BlackTrans;
            // Long checksums are shortened so the header line stays within HeaderWidth.
            string checksum = SharedCore.World.GetChecksumText();
            if (checksum.Length > SHORT_CHECKSUM_LENGTH)
                checksum = checksum.Substring(0, SHORT_CHECKSUM_LENGTH);

            GameNameLabel.Text = $"{GameText}: {SharedCore.GameState.GameName}{'\n'}" +
                $"{MapText}: {SharedCore.World.Name} V{SharedCore.World.Version} ({checksum})";
		    if (!string.IsNullOrEmpty(SharedCore.World.Author))
		    {
                GameNameLabel.Text += $"{'\n'}{AuthorText}: {SharedCore.World.Author}";
		    }

		    Controls.Add(GameNameLabel);
        }
        
        protected override void UpdateContent()
        {
            base.UpdateContent();

		    // UpdateContent can run before SetupUI has created any views. This guard also keeps
		    // the ViewWidth division by Count away from zero.
		    if (PlayerViewList != null && PlayerViewList.Count > 0)
		    {
			    // Reads each virtual property once so all views in this pass share one layout.
			    int ViewWidth = this.ViewWidth;
			    int ViewHeight = this.ViewHeight;
			    int ViewStartX = this.ViewStartX;
			    int ViewStartY = this.ViewStartY;

                for(int i = 0; i < PlayerViewList.Count; i++)
                {
                    ListView CurView = PlayerViewList[i];

                    CurView.Location = new Point((ViewStartX + (ViewWidth + BorderSpace) * i), ViewStartY);
				    CurView.Size = new Size(ViewWidth, ViewHeight);

				    UpdatePlayerViewColumns(CurView);
                }
		    }
        }

        /// <summary>
        /// Creates a new, prepared view to put these players in.
        /// </summary>
        /// <remarks>
        /// The subclass needs to place the columns and call it's AddPlayerView method.
        /// </remarks>
        protected virtual ListView CreateTeamView()
        {
            return new ListView()
            {
                BackColor = CubyColor.BlackTrans,
                MultiSelect = false,
                CanSelectItems = false,
                CanFocus = false,
                Scrollable = false
            };
        }

        /// <summary>
        /// Actually adds a new view to be filled.
        /// </summary>
        protected virtual void AddPlayerView(ListView InPlayerView)
        {
            if(InPlayerView == null)
                throw new ArgumentNullException(nameof(InPlayerView));

            PlayerViewList.Add(InPlayerView);
            Controls.Add(InPlayerView);
        }

        /// <summary>
        /// Auto-sizes all the columns to fill the width of the given view.
        /// </summary>
        protected virtual void UpdatePlayerViewColumns(ListView InView)
        {
            // Collects auto columns in order and sums the widths of the fixed ones.
            List<AutoSizeColumn> cols = new List<AutoSizeColumn>();
            int fixedWidth = 0;

            for (int i = 0; i < InView.Columns.Count; i++)
            {
                AutoSizeColumn asc = InView.Columns[i] as AutoSizeColumn;

                if (asc != null && asc.AutoSize)
                {
                    cols.Add(asc);
                }
                else
                {
                    fixedWidth += InView.Columns[i].Header.Width;
                }
            }

            // When no column is auto-sized, widths are left as they are.
            if (cols.Count <= 0)
            {
                return;
            }

            // A view 340 wide with one 48-wide fixed column leaves 340 - 20 - 48 = 272 to split.
            // This value can go negative on narrow views.
            int totalRemainingWidth = InView.ClientSize.Width - COLUMN_SCROLL_MARGIN - fixedWidth;
            int widthPerColumn = totalRemainingWidth / cols.Count;

            while (cols.Count > 0)
            {
                // The last auto column takes whatever remains, so integer-division leftovers go to
                // it. For example, 100 split among 3 columns gives 33, 33, 34.
                cols[0].Header.Width = (cols.Count > 1) ? widthPerColumn : totalRemainingWidth;
                totalRemainingWidth -= widthPerColumn;

                cols.RemoveAt(0);
            }
        }
        #endregion
    }
}
