using System;
using System.Collections.Generic;
using System.IO;
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
    /// <summary>
    /// Represents the graphics device's render target, which is used to render into textures.
    /// </summary>
    public abstract class RenderTarget : GraphicsResource
    {
        /* ----- Members ----- */
        // Public //
        /// <summary>
        /// The list of textures compiled from various render types.
        /// </summary>
        public List<Texture2D> Textures { get; private set; }
        /* ----- END Members ----- */

        /* ----- Properties ----- */
        /// <summary>
        /// The render target width.
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// The render target height.
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// The render target texture or render buffer.
        /// </summary>
        public Texture2D Texture { get { return Textures[ 0 ]; } }

        /// <summary>
        /// The render target size.
        /// </summary>
        public Size Size { get { return new Size( Width, Height ); } }
        /* ----- END Properties ----- */

        /* ----- Methods ----- */
        /// <summary>
        /// Attach a texture for rendering.
        /// </summary>
        /// <param name="InMipMap">Specify whether to mip map or smooth and overwrite.</param>
        /// <returns>The newly-created texture.</returns>
        public abstract Texture2D AttachTexture( bool InMipMap );

        /// <summary>
        /// Resize the render target.
        /// </summary>
        /// <param name="InWidth">The new width.</param>
        /// <param name="InHeight">The new height.</param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="ObjectDisposedException"></exception>
        /// <exception cref="PlatformNotSupportedException"></exception>
        public void Resize( int InWidth, int InHeight )
        {
            // Same size does nothing, so no platform call is made.
            if ( InWidth == Width && InHeight == Height )
            {
                return;
            }

            // Width and Height are updated only after the platform resize succeeds, so a failed
            // resize leaves the old size.
            Resize_Platform( InWidth, InHeight );
            Width = InWidth;
            Height = InHeight;
        }

        /// <summary>
        /// Saves the render target.
        /// </summary>
        /// <param name="InFileName">The file name.</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="FileLoadException"></exception>
        /// <exception cref="FileNotFoundException"></exception>
        /// <exception cref="DirectoryNotFoundException"></exception>
        /// <exception cref="InvalidDataException"></exception>
        /// <exception cref="IOException"></exception>
        /// <exception cref="UnauthorizedAccessException"></exception>
        /// <exception cref="SecurityException"></exception>
        public void Save( string InFileName )
        {
            // Mirrors GraphicsDevice.SaveScreenShot: null and empty names are rejected before a
            // file is created.
            if ( InFileName == null )
            {
                throw new ArgumentNullException( "InFileName" );
            }

            if ( InFileName.Length <= 0 )
            {
                throw new ArgumentException( "InFileName" );
            }

            // FileMode.Create overwrites an existing file; the stream is closed even if
            // Save(Stream) throws.
            using ( FileStream stream = new FileStream( InFileName, FileMode.Create ) )
            {
                Save( stream );
            }
        }

        /// <summary>
        /// Saves the render target.
        /// </summary>
        /// <param name="InStream"></param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="PlatformNotSupportedException"></exception>
        public abstract void Save( Stream InStream );

        // Protected //

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="InGraphics">The graphics device.</param>
        /// <param name="InSurfaceFormat">The surface format.</param>
        /// <param name="InDepthFormat">The depth format.</param>
        /// <param name="InWidth">The width.</param>
        /// <param name="InHeight">The height.</param>
        /// <param name="InMipMap">True to attach a texture with mip maps.</param>
        protected RenderTarget( GraphicsDevice InGraphics, ESurfaceFormat InSurfaceFormat, EDepthFormat InDepthFormat, int InWidth, int InHeight, bool InMipMap ) : base( InGraphics )
        {
            // The list starts empty and the base constructor does not fill it, so Texture throws
            // until a texture is attached.
            Textures = new List<Texture2D>();
            Width = InWidth;
            Height = InHeight;
        }

        /// <summary>
        /// Get bound.
        /// </summary>
        protected override void Bind()
        {
            // Skips the work when this target is already current.
            if ( Graphics.State.RenderTarget == this )
            {
                return;
            }

            base.Bind();

            // State is set after the platform bind, with the viewport set to this target's size.
            Graphics.State.RenderTarget = this;
            Graphics.State.ViewportRectangle = new Rectangle( 0, 0, Width, Height );
        }

        /// <summary>
        /// Unbind.
        /// </summary>
        protected override void Release()
        {
            // Checks only that some target is bound, not that it is this one, so releasing a
            // target that is not current still restores the back buffer.
            if ( Graphics.State.RenderTarget == null )
            {
                return;
            }

            base.Release();

            // Restores the viewport to the window's client size.
            Graphics.State.RenderTarget = null;
            Graphics.State.ViewportRectangle = new Rectangle( 0, 0, Graphics.Width, Graphics.Height );
        }

        /// <summary>
        /// Bind or release <paramref name="InTarget"/> depending if it was null.
        /// </summary>
        /// <param name="InTarget">The main render target.</param>
        protected void BindOrReleaseSelf( RenderTarget InTarget )
        {
            // A null argument releases this target; otherwise the given target is bound.
            if ( InTarget == null )
            {
                Release();
                return;
            }

            InTarget.Bind();
        }

        /// <summary>
        /// Resize the target.
        /// </summary>
        /// <param name="InWidth">The new width.</param>
        /// <param name="InHeight">The new height.</param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="PlatformNotSupportedException"></exception>
		protected abstract void Resize_Platform( int InWidth, int InHeight );
        /* ----- END Methods ----- */
    }
}
