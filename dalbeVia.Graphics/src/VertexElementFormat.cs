namespace dalbeVia.Graphics
{
	/// <summary>
	/// Represents the data format of vertex data.
	/// </summary>
	public class VertexElementFormat
	{
		/* ----- Properties ----- */
		// Public //
		/// <summary>
		/// Represents a single dimension [x].
		/// </summary>
		public static readonly VertexElementFormat Single = new VertexElementFormat( EVertexElementType.Float, 1, false );

		/// <summary>
		/// Represents two dimensions [x, y].
		/// </summary>
		public static readonly VertexElementFormat Vector2 = new VertexElementFormat( EVertexElementType.Float, 2, false );

		/// <summary>
		/// Represents three dimensions [x, y, z].
		/// </summary>
		public static readonly VertexElementFormat Vector3 = new VertexElementFormat( EVertexElementType.Float, 3, false );

		/// <summary>
		/// Represents four dimensions [x, y, z, w].
		/// </summary>
		public static readonly VertexElementFormat Vector4 = new VertexElementFormat( EVertexElementType.Float, 4, false );

		/// <summary>
		/// Four unsigned bytes that are mapped to the range [0, 1]. Can be used as data for the color register.
		/// </summary>
		public static readonly VertexElementFormat Color = new VertexElementFormat( EVertexElementType.UnsignedByte, 4, true );

		/// <summary>
		/// Four unsigned bytes that are mapped to the range [0, 1].
		/// </summary>
		public static readonly VertexElementFormat Byte4 = new VertexElementFormat( EVertexElementType.UnsignedByte, 4, false );

		/// <summary>
		/// Two 16-bit signed integers.
		/// </summary>
		public static readonly VertexElementFormat Short2 = new VertexElementFormat( EVertexElementType.Short, 2, false );

		/// <summary>
		/// Four 16-bit signed integers.
		/// </summary>
		public static readonly VertexElementFormat Short4 = new VertexElementFormat( EVertexElementType.Short, 4, false );

		/// <summary>
		/// Two 16-bit signed integers that are mapped to the range [-1, 1].
		/// </summary>
		public static readonly VertexElementFormat NormalizedShort2 = new VertexElementFormat( EVertexElementType.Short, 2, true );

		/// <summary>
		/// Four 16-bit signed integers that are mapped to the range [-1, 1].
		/// </summary>
		public static readonly VertexElementFormat NormalizedShort4 = new VertexElementFormat( EVertexElementType.Short, 4, true );
		
		/// <summary>
		/// Component type; NumElements is the number of components, e.g. 3 for Vector3.
		/// </summary>
		public EVertexElementType Type { get; protected set; }

		/// <summary>
		/// Component count, from 1 to 4 for the predefined formats.
		/// </summary>
		public int NumElements { get; protected set; }

		/// <summary>
		/// When true, integer data is mapped to [-1, 1] per the formats above, not read as raw
		/// integers.
		/// </summary>
		public bool Normalized { get; protected set; }
        /* ----- END Properties ----- */

        /* ----- Methods ----- */
        // Public //
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="InType"></param>
        /// <param name="InNumElements"></param>
        /// <param name="InNormalized"></param>
        public VertexElementFormat( EVertexElementType InType, int InNumElements, bool InNormalized )
		{
			// Values are stored without checks, so custom formats can use any component count.
			Type = InType;
			NumElements = InNumElements;
			Normalized = InNormalized;
        }
        /* ----- END Methods ----- */
    }
}
