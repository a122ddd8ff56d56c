/*
 * A base for controls that draw a region of a texture inside their content area, placed by
 * alignment or by a size mode. The property setters store values, queue a redraw only when an
 * image is set, and call UpdateVectors. UpdateVectors turns ImageSource, ImageLocation and the
 * size mode into the position and size vectors that RenderContent draws with. UpdateRectangles
 * supplies ImageLocation from the alignment, and GetZoomSize gives the aspect-keeping size for
 * Zoom mode.
 */
using System;
using System.Numerics;
using dalbeVia.Graphics;
using dalbeVia.Core;

namespace dalbeVia.Forms
{
  public abstract class ImageControl : Control
  {
    #region Fields

    /// <summary>
    /// These are cached draw values read by RenderContent, recomputed in UpdateVectors and in the
    /// ImageColor setter.
    /// </summary>
    protected Vector4 _ImageColorVector;
    protected Vector2 _ImageLocationVector;
    protected Vector2 _ImageSizeVector;
    /// <summary>
    /// An extra offset added into the draw position in Normal size mode; this class never sets it.
    /// </summary>
    protected Vector2 _ImageOrigin;

    private EContentAlignment _ImageAlign;
    private EImageSizeMode _ImageSizeMode;
    private Texture2D _Image;
    private Color _ImageColor;
    private Rectangle _ImageSource;

    #endregion

    #region Properties

    public EContentAlignment ImageAlign
    {
      get
      {
        return _ImageAlign;
      }
      set
      {
        if (_ImageAlign == value)
        {
          return;
        }
        _ImageAlign = value;
        if (_Image != null)
        {
          Invalidate();
        }
        UpdateVectors();
      }
    }

    public virtual EImageSizeMode ImageSizeMode
    {
      get
      {
        return _ImageSizeMode;
      }
      set
      {
        if (_ImageSizeMode == value)
        {
          return;
        }
        _ImageSizeMode = value;
        if (_Image != null)
        {
          Invalidate();
        }
        UpdateVectors();
      }
    }

    public Texture2D Image
    {
      get
      {
        return _Image;
      }
      set
      {
        if (_Image == value)
        {
          return;
        }
        _Image = value;
        Invalidate();
        if (_Image != null)
        {
          // A new image shows the whole texture by default. This goes through ImageSource so the
          // vectors are recomputed. Setting null keeps the old source rectangle.
          ImageSource = new Rectangle(0, 0, (int)_Image.Size.X, (int)_Image.Size.Y);
        }
      }
    }

    public Color ImageColor
    {
      get
      {
        return _ImageColor;
      }
      set
      {
        if (_ImageColor == value)
        {
          return;
        }
        _ImageColor = value;
        if (_Image != null)
        {
          Invalidate();
        }
        _ImageColorVector = _ImageColor.ToVector4();
      }
    }

    public Rectangle ImageSource
    {
      get
      {
        return _ImageSource;
      }
      set
      {
        if (_ImageSource == value)
        {
          return;
        }
        _ImageSource = value;
        if (_Image != null)
        {
          Invalidate();
        }
        UpdateVectors();
      }
    }

    public Point ImageLocation { get; private set; }

    public float ImageRotation { get; set; }

    #endregion

    #region Methods

    protected override void SetupControl()
    {
      base.SetupControl();

      ImageAlign = EContentAlignment.TopLeft;
      ImageColor = Color.White;
    }

    protected override void UpdateRectangles()
    {
      base.UpdateRectangles();

      // This aligns a box the size of the source rectangle, not of the whole texture.
      ImageLocation = AlignContent(_ImageAlign, _ImageSource.Size);
    }

    protected override void UpdateVectors()
    {
      base.UpdateVectors();

      // Normal mode draws the source region at its own pixel size at the aligned spot; the other
      // modes below replace these values.
      _ImageLocationVector = OffsetVector + _ImageOrigin + ImageLocation.ToVector2();
      _ImageSizeVector = new Vector2(_ImageSource.Width, _ImageSource.Height);

      // Without an image, the Normal values are kept whatever the mode.
      if (ImageSizeMode == EImageSizeMode.Normal || Image == null)
      {
        return;
      }

      Rectangle ClientRect = this.ClippedContentRectangle;

      if (ImageSizeMode == EImageSizeMode.CenterImage)
      {
        // This centres using the texture's full size and integer division. Content 100 wide and a
        // texture 40 wide give X = ClientRect.X + 30.
        _ImageLocationVector = new Vector2(ClientRect.X + (ContentRectangle.Width - Image.Width) / 2, ClientRect.Y + (ContentRectangle.Height - Image.Height) / 2);
      }
      else
      {
        _ImageLocationVector = new Vector2(ClientRect.X, ClientRect.Y);
      }

      if (ImageSizeMode == EImageSizeMode.AutoSize)
      {
        // AutoSize draws at the top-left and resizes the content area to the texture.
        ContentSize = new Size(Image.Width, Image.Height);
      }
      else if (ImageSizeMode == EImageSizeMode.StretchImage)
      {
        _ImageSizeVector = new Vector2(ContentRectangle.Width, ContentRectangle.Height);
      }
      else if (ImageSizeMode == EImageSizeMode.Zoom)
      {
        _ImageSizeVector = GetZoomSize();
        // The zoomed size is truncated to ints, so the centring offset lands on whole pixels.
        _ImageLocationVector = new Vector2(ClientRect.Location.X + (ContentRectangle.Width - (int)_ImageSizeVector.X) / 2, ClientRect.Location.Y + (ContentRectangle.Height - (int)_ImageSizeVector.Y) / 2);
      }
    }

    protected override void RenderContent(SpriteRenderer InRenderer)
    {
      if (_Image != null)
      {
        // Drawing at the image centre with the origin at half the size makes the image turn about
        // its middle.
        if (ImageRotation != 0)
        {
          InRenderer.Draw(_Image,
                          new Vector2((int)(_ImageLocationVector.X + _ImageSizeVector.X * 0.5f), (int)(_ImageLocationVector.Y + _ImageSizeVector.Y * 0.5f)),
                          _ImageSizeVector,
                          _ImageSource,
                          GetFinalColor(_ImageColorVector),
                          _ImageSizeVector * 0.5f,
                          ESpriteEffectFlags.None,
                          ImageRotation, 0.0f);
        }
        else
        {
          InRenderer.Draw(_Image, _ImageLocationVector, _ImageSizeVector, _ImageSource, GetFinalColor(_ImageColorVector));
        }
      }

      // Base content is drawn after the image, so it appears on top.
      base.RenderContent(InRenderer);
    }

    /// <summary>
    /// Fits the source rectangle in the content area while keeping its aspect ratio. For content
    /// 200x100 (ratio 2) and a 100x100 source (ratio 1), 2 &lt; 1 is false, so height fills and the
    /// size is 100x100. For content 100x200 (ratio 0.5), width fills, again giving 100x100.
    /// </summary>
    protected virtual Vector2 GetZoomSize()
    {
      float AspectRatio = (float)ContentRectangle.Width / ContentRectangle.Height;
      float RatioR = (float)_ImageSource.Width / _ImageSource.Height;

      if (AspectRatio < RatioR)
      {
        return new Vector2(ContentRectangle.Width, (int)Math.Round(ContentRectangle.Width / RatioR));
      }
      else
      {
        return new Vector2((int)Math.Round(ContentRectangle.Height * RatioR), ContentRectangle.Height);
      }
    }

    #endregion
  }
}
