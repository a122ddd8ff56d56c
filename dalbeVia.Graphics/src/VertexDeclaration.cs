namespace dalbeVia.Graphics
{
	/// <summary>
	/// Used to pass to the graphics device to describe the vertex layout of vertex buffers.  
	/// </summary>
	public class VertexDeclaration
	{
		/* ----- Properties ----- */
		// Public //
		public VertexElement[] Elements { get; protected set; }

		/// <summary>
		/// Left at 0 by the one-argument constructor; it becomes VertexBuffer.ElementSize.
		/// </summary>
		public int VertexStride { get; protected set; }
        /* ----- END Properties ----- */

        /* ----- Methods ----- */
        // Public //
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="InElements">The elements.</param>
        public VertexDeclaration( VertexElement[] InElements )
		{
			// The array is stored as given, so later edits by the caller show through.
			Elements = InElements;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="InVertexStride">The stride.</param>
		/// <param name="InElements">The elements.</param>
		public VertexDeclaration( VertexElement[] InElements, int InVertexStride )
		{
			// The stride is taken as given and is not checked against the element offsets.
			Elements = InElements;
			VertexStride = InVertexStride;
        }
        /* ----- END Methods ----- */
    }
}
