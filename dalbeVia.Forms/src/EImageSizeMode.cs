namespace dalbeVia.Forms
{
	/// <summary>
	/// How an image is fitted into the frame of the control that draws it.
	/// </summary>
	public enum EImageSizeMode
	{
		/// <summary>
		/// Image will be drawn with no scaling but will be cut off if it's larger.
		/// </summary>
		Normal,
		/// <summary>
		/// Image size will not change but it will be stretched or shrunk to fit the frame.
		/// </summary>
		StretchImage,
		/// <summary>
		/// Image size will be adjusted to fit the frame.
		/// </summary>
		AutoSize,
		/// <summary>
		/// Image will be drawn in the center.
		/// </summary>
		CenterImage,
		/// <summary>
		/// Image will be adjusted to fit the picture while keeping its aspect ratio.
		/// </summary>
		Zoom
	}
}
