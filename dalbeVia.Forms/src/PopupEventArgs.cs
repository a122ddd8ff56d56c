using System.ComponentModel;

using dalbeVia.Core;

namespace dalbeVia.Forms
{
	/// <summary>
	/// Event data raised before a tooltip is shown; setting Cancel stops it, and handlers may edit
	/// the size, text and duration.
	/// </summary>
	public class PopupEventArgs : CancelEventArgs
	{
		/// <summary>
		/// Retrieves the designated associated control.
		/// </summary>
		public Control AssociatedControl { get; set; }
		/// <summary>
		/// Retrieves the proposed size of the popup.
		/// </summary>
		public Size ProposedSize { get; set; }
		/// <summary>
		/// Retrieves the designated text of the popup.
		/// </summary>
		public string Text { get; set; }
		/// <summary>
		/// Retrieves or sets the duration of the popup in milliseconds.
		/// </summary>
		public int Duration { get; set; }

		/// <summary>
		/// Every field is stored as given, with no validation; a duration of zero means the popup
		/// never expires on its own.
		/// </summary>
		public PopupEventArgs(Control InAssociatedControl, Size InProposedSize, string InText, int InDuration)
		{
			AssociatedControl = InAssociatedControl;
			ProposedSize = InProposedSize;
			Text = InText;
			Duration = InDuration;
		}
	}
}
