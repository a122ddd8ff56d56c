using System;
using System.Runtime.InteropServices;
using dalbeVia.Core;
using dalbeVia.Graphics;

namespace dalbeVia.OpenGL
{
	/// <summary>Holds data about vertices.</summary>
	internal sealed class OGLVertexBuffer : VertexBuffer
	{
		#region Variables
		private EOGLBufferUsage _OGLUsage;
		private EOGLBufferTarget _OGLTarget;
		private UInt32 _ID;
		#endregion

		#region Methods
		/// <summary>Internal constructor, should only be called from the OGLGraphicsDevice class.</summary>
		/// <param name="InGraphics">GraphicsDevice for this buffer.</param>
		/// <param name="InVertexDeclaration">New vertex declaration for this vertex buffer.</param>
		/// <param name="InUsage">How the buffer should be used.</param>
		/// <param name="InCount">Total number of vertices stored.</param>
		/// <param name="InVertexPointerStore">The resulting buffer will use VertexPointerStore.Add instead of device.</param>
		/// <param name="InPointerOffset">Where the buffer data exists in the pointer store buffer.</param>
		/// <param name="InInstanceFrequency">How often the buffer data refreshes.</param>
		public OGLVertexBuffer(GraphicsDevice InGraphics, VertexDeclaration InVertexDeclaration, EBufferUsage InUsage, Int32 InCount, VertexPointerStore InVertexPointerStore, Int32 InPointerOffset, Int32 InInstanceFrequency)
			: base(InGraphics, InVertexDeclaration, InUsage, InCount, InVertexPointerStore, InPointerOffset, InInstanceFrequency)
		{
		}

		/// <summary>Cleans up any resources being used.</summary>
		/// <param name="InDisposing">True if Dispose was called directly, false if the GC has called it.</param>
		protected override void Dispose(Boolean InDisposing)
		{
			// Disposing the vertex buffer also disposes its VertexPointerStore, including one the
			// caller passed in.
			if (_ID != (UInt32)0) { OGL.DeleteBuffers(_ID); }
			// The IsDisposed check keeps a store shared by several buffers from being disposed
			// twice.
			if (!VertexPointerStore.IsDisposed) { VertexPointerStore.Dispose(); }
		}

		/// <summary>Binds this resource.</summary>
		protected override void Bind_Platform()
		{
			OGL.BindBuffer(_OGLTarget, _ID);
		}

		/// <summary>Releases this resource.</summary>
		protected override void Release_Platform()
		{
			OGL.BindBuffer(_OGLTarget, 0);
		}

		/// <summary>Sends data to the buffer.</summary>
		/// <typeparam name="T">Type of data to set, must contain no references and be a value type.</typeparam>
		/// <param name="InData">Array to set, or null.</param>
		/// <param name="InStart">Start index within the data array.</param>
		/// <param name="InCount">Number of elements within the data array.</param>
		/// <param name="InOffset">Offset within the buffer.</param>
		protected override void SetData_Platform<T>(T[] InData, Int32 InStart, Int32 InCount, Int32 InOffset)
		{
			// Pinned for the length of the copy; all offsets and sizes are in bytes, as element
			// counts times ElementSize.
			GCHandle gcHandle = GCHandle.Alloc(InData, GCHandleType.Pinned);
			IntPtr ptr = new IntPtr(gcHandle.AddrOfPinnedObject().ToInt64() + (InStart * ElementSize));
			OGL.BufferSubData(_OGLTarget, new IntPtr(InOffset * ElementSize), new IntPtr(InCount * ElementSize), ptr);
			gcHandle.Free();
		}

		/// <summary>Resizes the buffer.</summary>
		/// <param name="InCount">New number of elements for this buffer.</param>
		protected override void Resize_Platform(Int32 InCount)
		{
			// Contents are undefined after this call, so data must be set again after a resize.
			OGL.BufferData(_OGLTarget, new IntPtr(InCount * ElementSize), IntPtr.Zero, _OGLUsage);
			Count = InCount;
		}

		/// <summary>Creates the buffer.</summary>
		protected override void SetupBuffer(EBufferUsage InUsage, Int32 InCount)
		{
			// These fields are set here, not in the constructor, because the constructor body is
			// empty and setup runs from the base constructor.
			_OGLUsage = EnumMapper.Get<EOGLBufferUsage>(InUsage);
			_OGLTarget = EOGLBufferTarget.ArrayBuffer;
			_ID = OGL.GenBuffer();
			Bind_Platform();
			Resize_Platform(InCount);
		}
		#endregion
	}
}
