using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using dalbeVia.Core;
using dalbeVia.Graphics;

namespace dalbeVia.OpenGL
{
	public class OGLRenderTarget : RenderTarget
	{
		#region Variables
		private EOGLRenderBufferInternalFormat _OGLDepthFormat;
		private UInt32 _FrameBufferID;
		private UInt32 _DepthBufferID;
		private List<DrawBuffer> DrawBuffers;
		#endregion

		#region Methods
		/// <summary>Internal constructor, should only be called from the OGLGraphicsDevice class.</summary>
		/// <param name="InGraphics">GraphicsDevice for this buffer.</param>
		/// <param name="InSurfaceFormat">Format of the surface.</param>
		/// <param name="InDepthFormat">Format of the depth buffer.</param>
		/// <param name="InWidth">Width of the surface.</param>
		/// <param name="InHeight">Height of the surface.</param>
		/// <param name="InMipMap">True if a mip map should be created.</param>
		public OGLRenderTarget(GraphicsDevice InGraphics, ESurfaceFormat InSurfaceFormat, EDepthFormat InDepthFormat, Int32 InWidth, Int32 InHeight, bool InMipMap) : base(InGraphics, InSurfaceFormat, InDepthFormat, InWidth, InHeight, InMipMap)
		{
			// The target bound before construction is restored at the end, so creating a render
			// target does not change the current target.
			RenderTarget oldRenderTarget = Graphics.State.RenderTarget;

			_FrameBufferID = OGL.GenFrameBuffer();
			// The framebuffer must be bound while depth and color attachments are added.
			Bind();

			// With no depth format, _DepthBufferID stays 0, and Resize_Platform and Dispose skip
			// the depth buffer.
			if(InDepthFormat != EDepthFormat.None)
			{
				_OGLDepthFormat = EnumMapper.Get<EOGLRenderBufferInternalFormat>(InDepthFormat);
				_DepthBufferID = OGL.GenRenderBuffer();
				OGL.BindRenderBuffer(EOGLRenderBufferTarget.RenderBuffer, _DepthBufferID);
				OGL.RenderBufferStorage(EOGLRenderBufferTarget.RenderBuffer, _OGLDepthFormat, InWidth, InHeight);
				OGL.FrameBufferRenderBuffer(EOGLFrameBufferTarget.FrameBuffer, EOGLFrameBufferSlot.DepthAttachment, EOGLRenderBufferTarget.RenderBuffer, _DepthBufferID);
			}

			DrawBuffers = new List<DrawBuffer>();
			AttachTexture(InMipMap);

			BindOrReleaseSelf(oldRenderTarget);
		}

		/// <summary>Attaches a new texture and returns the object.</summary>
		/// <param name="InMipMap">True if a mip map should be created.</param>
		/// <returns>Newly created object.</returns>
		public override Texture2D AttachTexture(bool InMipMap)
		{
			ETextureMinFilter minFilter = (InMipMap ? ETextureMinFilter.LinearMipmapLinear : ETextureMinFilter.Linear);
			ETextureMagFilter magFilter = ETextureMagFilter.Linear;
			OGLTexture2D editTexture = new OGLTexture2D(Graphics, ESurfaceFormat.Color, Width, Height, InMipMap);
			// A zero pointer allocates texture storage without uploading any pixels.
			editTexture.SetData(IntPtr.Zero, 0);
			editTexture.SetDefaultParameters(minFilter, magFilter, ETextureWrapMode.Clamp, ETextureWrapMode.Clamp);
			if (InMipMap) { editTexture.GenerateMipMap(); }

			RenderTarget oldRenderTarget = Graphics.State.RenderTarget;
			Bind();
			// The nth attached texture goes to ColorAttachment0 + n. A third texture uses
			// ColorAttachment2, and DrawBuffers then lists attachments 0, 1 and 2.
			int slotIndex = DrawBuffers.Count;
			OGL.FrameBufferTexture2D(EOGLFrameBufferTarget.FrameBuffer, EOGLFrameBufferSlot.ColorAttachment0 + slotIndex, EOGLTextureTarget.Texture2D, editTexture.ID, 0);
			Textures.Add(editTexture);
			DrawBuffers.Add(DrawBuffer.ColorAttachment0 + slotIndex);
			// Every attachment is listed, so each fragment output reaches its own texture.
			OGL.DrawBuffers(Textures.Count, DrawBuffers.ToArray());
			BindOrReleaseSelf(oldRenderTarget);
			return editTexture;
		}

		/// <summary>Saves the back buffer to PNG data.</summary>
		/// <param name="InStream">Stream to save to.</param>
		public override void Save(Stream InStream)
		{
			if (InStream == null) { throw new ArgumentNullException("InStream"); }

			RenderTarget originalRenderTarget = Graphics.State.RenderTarget;
			Bind();
			// The current viewport is read as it stands; it is not reset to this target's size
			// first.
			Rectangle rect = Graphics.State.ViewportRectangle;
			IntPtr memPtr = Marshal.AllocHGlobal((rect.Width * rect.Height) * 4);

			OGL.ReadPixels(rect, EOGLPixelFormat.Rgba, EOGLPixelType.UnsignedByte, memPtr);

			using (Image image = new Png(rect.Width, rect.Height, memPtr))
			{
				Marshal.FreeHGlobal(memPtr);
				image.FlipVertically();
				image.Save(InStream);
			}

			BindOrReleaseSelf(originalRenderTarget);
		}

		/// <summary>Cleans up any resources being used.</summary>
		/// <param name="InDisposing">True if Dispose was called directly, false if the GC has called it.</param>
		protected override void Dispose(bool InDisposing)
		{
			if (InDisposing)
			{
				foreach (Texture2D texture in Textures)
				{
					// Textures are disposed only on an explicit Dispose. The framebuffer and depth
					// buffer below are deleted on either path.
					texture?.Dispose();
				}
				Textures.Clear();
			}
			if (_FrameBufferID != (UInt32)0) { OGL.DeleteFrameBuffers(_FrameBufferID); }
			if (_DepthBufferID != (UInt32)0) { OGL.DeleteRenderBuffers(_DepthBufferID); }
		}

		/// <summary>Binds this resource.</summary>
		protected override void Bind_Platform()
		{
			OGL.BindFrameBuffer(EOGLFrameBufferTarget.FrameBuffer, _FrameBufferID);
		}

		/// <summary>Releases this resource.</summary>
		protected override void Release_Platform()
		{
			OGL.BindFrameBuffer(EOGLFrameBufferTarget.FrameBuffer, 0);
		}

		/// <summary>Resizes the buffer.</summary>
		/// <param name="InWidth">New width.</param>
		/// <param name="InHeight">New height.</param>
		protected override void Resize_Platform(Int32 InWidth, Int32 InHeight)
		{
			RenderTarget oldRenderTarget = Graphics.State.RenderTarget;
			Bind();
			if (_DepthBufferID != (UInt32)0)
			{
				OGL.BindRenderBuffer(EOGLRenderBufferTarget.RenderBuffer, _DepthBufferID);
				// New storage replaces the old, so the depth contents do not survive a resize.
				OGL.RenderBufferStorage(EOGLRenderBufferTarget.RenderBuffer, _OGLDepthFormat, InWidth, InHeight);
			}
			foreach(Texture2D texture in Textures)
			{
				texture.Resize(InWidth, InHeight);
			}
			BindOrReleaseSelf(oldRenderTarget);
		}
		#endregion
	}
}
