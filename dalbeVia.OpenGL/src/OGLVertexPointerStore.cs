/*
 * Wraps an OpenGL vertex array object that records attribute pointers for vertex buffers. Setup
 * binds the array, configures one attribute per declaration element and unbinds it again.
 */
using System;

using dalbeVia.Core;
using dalbeVia.Graphics;

namespace dalbeVia.OpenGL
{
	internal sealed class OGLVertexPointerStore : VertexPointerStore
	{
		private UInt32 _VAO;


		public OGLVertexPointerStore( GraphicsDevice InGraphics )
			: base( InGraphics )
		{
			_VAO = OGL.GenVertexArray();
		}
		

		protected override void Dispose( Boolean InDisposing )
		{
			if( _VAO != 0u )
				OGL.DeleteVertexArrays( new UInt32[] { _VAO } );
		}


		protected override void Bind_Platform()
		{
			OGL.BindVertexArray( _VAO );
		}

		protected override void Release_Platform()
		{
			OGL.BindVertexArray( 0u );
		}


		protected override void Setup( VertexBuffer InVertexBuffer )
		{
			OGL.BindVertexArray( _VAO );

			VertexDeclaration declaration = InVertexBuffer.VertexDeclaration;
			for( Int32 i = 0; i < declaration.Elements.Length; ++i )
			{
				// Attribute indices start at the buffer's PointerOffset, so an offset of 2 with
				// three elements uses attributes 2, 3 and 4.
				Int32 index = InVertexBuffer.PointerOffset + i;
				VertexElement element = declaration.Elements[ i ];

				OGL.EnableVertexAttribArray( index );
				OGL.VertexAttribPointer(
					index,
					element.Format.NumElements,
					EnumMapper.Get<EOGLVertexElementType>( element.Format.Type ),
					element.Format.Normalized,
					declaration.VertexStride,
					element.Offset );

				// A frequency of 0 or less sets no divisor, so those attributes advance per
				// vertex.
				if( InVertexBuffer.InstanceFrequency > 0 )
				{
					OGL.VertexAttribDivisor( index, InVertexBuffer.InstanceFrequency );
				}
			}

			// Unbinding keeps later attribute calls from changing this array.
			OGL.BindVertexArray( 0u );
		}
	}
}
