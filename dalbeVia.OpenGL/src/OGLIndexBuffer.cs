using System;
using System.Runtime.InteropServices;
using dalbeVia.Core;
using dalbeVia.Graphics;

namespace dalbeVia.OpenGL
{
	/// <summary>Holds buffer data for indices.</summary>
	internal sealed class OGLIndexBuffer : IndexBuffer
	{
		#region Variables
		private EOGLBufferUsage _OGLUsage;
		private EOGLBufferTarget _OGLTarget;
		private UInt32 _ID;
		#endregion

		#region Methods
		/// <summary>Internal constructor, should only be called from the OGLGraphicsDevice class.</summary>
		/// <param name="InGraphics">GraphicsDevice for this buffer.</param>
		/// <param name="InType">Data type to use for each index.</param>
		/// <param name="InUsage">How the buffer should be used.</param>
		/// <param name="InCount">Total number of indices stored.</param>
		public OGLIndexBuffer(GraphicsDevice InGraphics, EIndexElementType InType, EBufferUsage InUsage, Int32 InCount) : base(InGraphics, InType, InUsage, InCount)
		{
			_OGLUsage = EnumMapper.Get<EOGLBufferUsage>(InUsage);
			// Usage and target are set before SetupBuffer, because Resize_Platform uses both.
			_OGLTarget = EOGLBufferTarget.ElementArrayBuffer;
			SetupBuffer(InCount);
		}

		/// <summary>Cleans up any resources being used.</summary>
		/// <param name="InDisposing">True if Dispose was called directly, false if the GC has called it.</param>
		protected override void Dispose(Boolean InDisposing)
		{
			// An ID of 0 means no buffer was generated, so there is nothing to delete.
			if (_ID != (UInt32)0) { OGL.DeleteBuffers(_ID); }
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
			// The array is pinned so the GC cannot move it while OpenGL copies from the pointer.
			GCHandle gcHandle = GCHandle.Alloc(InData, GCHandleType.Pinned);
			// Start, count and offset are element counts turned into bytes. With 4-byte elements,
			// start 3 and count 6 read 24 bytes from 12 bytes into the array.
			IntPtr ptr = new IntPtr(gcHandle.AddrOfPinnedObject().ToInt64() + (InStart * ElementSize));
			OGL.BufferSubData(_OGLTarget, new IntPtr(InOffset * ElementSize), new IntPtr(InCount * ElementSize), ptr);
			gcHandle.Free();
		}

		/// <summary>Resizes the buffer.</summary>
		/// <param name="InCount">New number of elements for this buffer.</param>
		protected override void Resize_Platform(Int32 InCount)
		{
			// A null data pointer reallocates the storage without contents, so earlier data is
			// lost on every resize.
			OGL.BufferData(_OGLTarget, new IntPtr(InCount * ElementSize), IntPtr.Zero, _OGLUsage);
			Count = InCount;
		}

		/// <summary>Begins the use of this buffer.</summary>
		private void SetupBuffer(Int32 InCount)
		{
			_ID = OGL.GenBuffer();
			// The buffer is bound first, because BufferData acts on whatever is bound to the
			// target.
			Bind_Platform();
			Resize_Platform(InCount);
		}
		#endregion
	}
}
