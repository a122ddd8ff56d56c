namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// Indexes for SetClassLongPtr (GCL_*, GCLP_*); no caller passes one yet.
	/// </summary>
	public enum EClassLong : int
	{
	}
}
