namespace dalbeVia.Graphics
{
	/// <summary>
	/// A vertex element.
	/// </summary>
	public class VertexElement
	{
		/* ----- Members ----- */
		// Public //
		public VertexElementFormat Format { get; protected set; }
		/// <summary>
		/// Byte offset of this element within a vertex.
		/// </summary>
		public int Offset { get; protected set; }
        /* ----- END Members ----- */

        /* ----- Methods ----- */
        // Public //
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="InFormat"></param>
        /// <param name="InOffset"></param>
        public VertexElement( VertexElementFormat InFormat, int InOffset )
		{
			// Format and offset are stored as given, without checks.
			Format = InFormat;
			Offset = InOffset;
		}
        /* ----- END Methods ----- */
    }
}
