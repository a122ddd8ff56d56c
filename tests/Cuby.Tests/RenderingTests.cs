/*
 * Tests the engine's renderers end to end by drawing into the fixture window and reading the
 * result back as pixels. Render runs on the window thread: it clears to ClearColor, hands a
 * ContentManager registered for the device to the draw action, then saves a PNG screen shot, which
 * it decodes into a Shot of RGBA bytes. Tests then compare single pixels with expected colours, or
 * with ClearColor to tell drawn pixels from untouched ones. Texture and model files go into a
 * temporary folder that the constructor creates and Dispose deletes. RenderCube lets the PBR and
 * Phong tests share one cube file, one camera setup and one coverage check.
 */
using System;
using System.IO;
using System.Numerics;
using System.Runtime.InteropServices;
using dalbeVia.Core;
using dalbeVia.Graphics;
using Xunit;

namespace Cuby.Tests
{
    /// <summary>
    /// Draws through the engine's renderers with content loaded by the loaders a ContentManager
    /// registers for the device, and reads the back buffer back through SaveScreenShot.
    /// </summary>
    [Collection("Graphics")]
    public class RenderingTests : IDisposable
    {
        /// <summary>
        /// A non-black, non-white colour, so pixels drawn black, white or in the texture's colours
        /// never count as background in IsCovered.
        /// </summary>
        private static readonly Color ClearColor = Color.FromArgb(255, 30, 60, 90);

        private readonly GraphicsWindow _Fixture;
        private readonly string _Directory;

        public RenderingTests(GraphicsWindow InFixture)
        {
            _Fixture = InFixture;
            // The "N" format gives 32 hex digits without hyphens, so each test object gets its own
            // folder and written files never collide.
            _Directory = Path.Combine(Path.GetTempPath(), "CubyRendering" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_Directory);
        }

        /// <summary>
        /// The recursive delete also removes Texture.png and Cube.hWm written inside the folder.
        /// </summary>
        public void Dispose() => Directory.Delete(_Directory, true);

        /// <summary>
        /// Screen shot pixels, top row first, four bytes (RGBA) each.
        /// </summary>
        private sealed class Shot
        {
            public int Width, Height;
            public byte[] Pixels;

            public Color this[int InX, int InY]
            {
                get
                {
                    // Rows are Width pixels of 4 bytes each; with Width 100, pixel (30, 20) starts
                    // at byte (20 * 100 + 30) * 4 = 8120.
                    int Index = (InY * Width + InX) * 4;
                    // Alpha is forced to 255, so comparisons with opaque Color values ignore the
                    // screen shot's alpha byte.
                    return Color.FromArgb(255, Pixels[Index], Pixels[Index + 1], Pixels[Index + 2]);
                }
            }

            /// <summary>
            /// A pixel whose red, green and blue equal the clear colour counts as uncovered even if
            /// something was drawn there.
            /// </summary>
            public bool IsCovered(int InX, int InY) => this[InX, InY] != ClearColor;
        }

        /// <summary>
        /// On the window thread: clears, lets the action draw with a content manager registered
        /// for the device, and takes a screen shot.
        /// </summary>
        private Shot Render(Action<ContentManager> InDraw)
        {
            // The ContentManager is disposed when this lambda ends, so loaded textures, fonts and
            // models are only valid inside the draw action.
            byte[] File = _Fixture.InRender(() =>
            {
                using ContentManager Content = new ContentManager();
                Content.RegisterDevice(_Fixture.Graphics);
                // Depth is cleared as well as colour, so the cube draws start from an empty depth
                // buffer.
                _Fixture.Graphics.Clear(ClearColor, EClearFlags.Color | EClearFlags.Depth);
                InDraw(Content);
                using MemoryStream Stream = new MemoryStream();
                // The capture comes after the draw action and before the lambda returns, while the
                // drawn frame is still in the back buffer.
                _Fixture.Graphics.SaveScreenShot(Stream);
                return Stream.ToArray();
            });

            using Png Image = PngImporterFactory.Create().Load(new MemoryStream(File));
            // The buffer holds exactly Width * Height * 4 bytes, and Marshal.Copy reads that many
            // from the locked image, so the decoded image must be 4 bytes per pixel with rows
            // packed top first.
            Shot Result = new Shot { Width = Image.Width, Height = Image.Height, Pixels = new byte[Image.Width * Image.Height * 4] };
            IntPtr Pixels = Image.LockBits();
            Marshal.Copy(Pixels, Result.Pixels, 0, Result.Pixels.Length);
            // The Shot keeps its own managed copy, so it stays usable after the Png is disposed.
            Image.UnlockBits(Pixels);
            return Result;
        }

        /// <summary>
        /// Always writes Texture.png in the test folder, so a second call in the same test
        /// overwrites the first file.
        /// </summary>
        private string WritePng(int InWidth, int InHeight, byte[] InRgba)
        {
            string FileName = Path.Combine(_Directory, "Texture.png");
            // The array is pinned so its address stays valid while Png reads from it; the finally
            // block unpins it even if Save throws.
            GCHandle Handle = GCHandle.Alloc(InRgba, GCHandleType.Pinned);
            try
            {
                using Png Image = new Png(InWidth, InHeight, Handle.AddrOfPinnedObject());
                using FileStream Stream = File.Create(FileName);
                Image.Save(Stream);
            }
            finally
            {
                Handle.Free();
            }
            return FileName;
        }

        [Fact]
        public void PngTextureDrawnBySpriteRendererShowsItsPixelsWhereItWasDrawn()
        {
            // Red, green / blue, white; drawn 40 pixels wide at (20, 10), unfiltered as the
            // desktop texture is loaded.
            string FileName = WritePng(2, 2, new byte[] { 255, 0, 0, 255, 0, 255, 0, 255, 0, 0, 255, 255, 255, 255, 255, 255 });

            Shot Shot = Render(InContent =>
            {
                Texture2D Texture = InContent.Load<Texture2D>(FileName, new TextureOptions(ETextureFlags.None));
                using SpriteRenderer Sprites = new SpriteInstancer(_Fixture.Graphics);
                Sprites.Begin();
                Sprites.Draw(Texture, new Vector2(20, 10), new Vector2(40, 40), Vector4.One);
                // The colour multiplies the texture: white becomes the given colour.
                Sprites.Draw(Texture, new Vector2(80, 10), new Vector2(40, 40), new Vector4(1, 1, 0, 1));
                Sprites.End();
            });

            // Each probe sits in the middle of a block, away from texel edges: (30, 20) is red,
            // (50, 20) green, (30, 40) blue and (50, 40) white.
            Assert.Equal(Color.FromArgb(255, 255, 0, 0), Shot[30, 20]);
            Assert.Equal(Color.FromArgb(255, 0, 255, 0), Shot[50, 20]);
            Assert.Equal(Color.FromArgb(255, 0, 0, 255), Shot[30, 40]);
            Assert.Equal(Color.FromArgb(255, 255, 255, 255), Shot[50, 40]);
            // The second sprite spans x 80 to 119; tinted by (1, 1, 0), white at (110, 40) becomes
            // yellow and blue at (90, 40) becomes black.
            Assert.Equal(Color.FromArgb(255, 255, 255, 0), Shot[110, 40]);
            Assert.Equal(Color.FromArgb(255, 0, 0, 0), Shot[90, 40]);
            // Just left of the first sprite, just below its last row, and in the gap from x 60 to
            // 79 between the sprites.
            Assert.Equal(ClearColor, Shot[19, 30]);
            Assert.Equal(ClearColor, Shot[40, 50]);
            Assert.Equal(ClearColor, Shot[70, 30]);
        }

        [Fact]
        public void TextDrawnWithHwfFontCoversPixelsInsideItsMeasuredRectangle()
        {
            const string Text = "Cuby 123";
            // Both values are assigned on the window thread inside Render and read here only after
            // Render has returned.
            Rectangle Bounds = Rectangle.Empty;
            int ColoredWidth = 0;

            Shot Shot = Render(InContent =>
            {
                SpriteFont Font = InContent.Load<SpriteFont>(Path.Combine(AppContext.BaseDirectory, "Content", "Fonts", "Desktop.hWf"));
                // The rectangle starts at the same point DrawText uses, so its size from
                // MeasureText should enclose every drawn pixel.
                Bounds = new Rectangle(new Point(30, 20), TextRenderer.MeasureText(Text, Font));
                // A colour code (the code byte and three colour characters) takes no width in word-broken layout.
                ColoredWidth = TextRenderer.MeasureText((char)TextRenderer.COLOR_CODE_BYTE + "AAA" + Text, Font, new Size(1000, 100), ETextFormatFlags.WordBreak).Width;
                using SpriteRenderer Sprites = new SpriteInstancer(_Fixture.Graphics);
                Sprites.Begin();
                Sprites.DrawText(Text, Font, new Vector2(Bounds.X, Bounds.Y), Vector4.One);
                Sprites.End();
            });

            Assert.True(Bounds.Width > 0 && Bounds.Height > 0, Bounds.ToString());
            Assert.Equal(Bounds.Width, ColoredWidth);
            int Inside = 0, Outside = 0;
            // The scan runs from the origin to 20 pixels past the right and bottom of the bounds,
            // so any pixel drawn just outside them counts as Outside.
            for (int Y = 0; Y < Bounds.Bottom + 20; Y++)
                for (int X = 0; X < Bounds.Right + 20; X++)
                    if (Shot.IsCovered(X, Y))
                    {
                        if (Bounds.Contains(new Point(X, Y)))
                            Inside++;
                        else
                            Outside++;
                    }
            // Requiring more than 20 covered pixels shows the text was actually drawn and not just
            // a stray pixel.
            Assert.True(Inside > 20, $"{Inside} pixels covered inside {Bounds}");
            Assert.Equal(0, Outside);
        }

        /// <summary>
        /// Eight corners of a cube from -1 to 1, four texture coordinates and six quads of 1-based
        /// vertex/texcoord pairs, with no normals.
        /// </summary>
        private const string CubeObj =
            "v -1 -1 -1\nv 1 -1 -1\nv 1 1 -1\nv -1 1 -1\nv -1 -1 1\nv 1 -1 1\nv 1 1 1\nv -1 1 1\n" +
            "vt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\n" +
            "f 5/1 6/2 7/3 8/4\nf 2/1 1/2 4/3 3/4\nf 6/1 2/2 3/3 7/4\nf 1/1 5/2 8/3 4/4\nf 8/1 7/2 3/3 4/4\nf 1/1 2/2 6/3 5/4\n";

        /// <summary>
        /// A cube written as the game's binary model (.hWm) through ObjModel, loaded as the world
        /// loads its meshes, and drawn from a camera in front of it.
        /// </summary>
        private Shot RenderCube<TModel, TEffect>(Func<GraphicsDevice, ModelRenderer<VertexPos3Nor3Tan3Tex2, TEffect>> InRenderer, Func<TEffect, Material> InMaterial)
            where TModel : Model<VertexPos3Nor3Tan3Tex2>
            where TEffect : Effect
        {
            string FileName = Path.Combine(_Directory, "Cube.hWm");
            // The OBJ text is imported and written out as a binary model, which is then loaded
            // back with ModelOptions.Binary.
            using (FileStream Stream = File.Create(FileName))
                ObjImporterFactory.Create().Import(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(CubeObj))).WriteBinary(Stream);

            return Render(InContent =>
            {
                TModel Model = InContent.Load<TModel>(FileName, ModelOptions.Binary);
                using ModelRenderer<VertexPos3Nor3Tan3Tex2, TEffect> Renderer = InRenderer(_Fixture.Graphics);
                // The camera sits 6 units in front of the cube on +Z and looks at its centre,
                // which AssertCoversMiddleNotCorners depends on.
                Renderer.Camera.Position = new Vector3(0, 0, 6);
                Renderer.Camera.LookAt(Vector3.Zero);
                // Ticked once after the position and look-at are set, before the material and the
                // draw read the camera.
                Renderer.Camera.Tick(0);
                using Material Material = InMaterial(Renderer.Effect);
                Renderer.Begin();
                // A 0.5 radian turn about Y shows the front face at an angle.
                Renderer.Draw(Model, Material, Matrix4x4.CreateRotationY(0.5f));
                Renderer.End();
            });
        }

        /// <summary>
        /// The probes sit 2 pixels in from each corner (Width - 3 is 2 pixels from the right edge);
        /// these must keep the clear colour while the centre must not.
        /// </summary>
        private static void AssertCoversMiddleNotCorners(Shot InShot)
        {
            Assert.True(InShot.IsCovered(InShot.Width / 2, InShot.Height / 2), InShot[InShot.Width / 2, InShot.Height / 2].ToString());
            Assert.False(InShot.IsCovered(2, 2));
            Assert.False(InShot.IsCovered(InShot.Width - 3, 2));
            Assert.False(InShot.IsCovered(2, InShot.Height - 3));
            Assert.False(InShot.IsCovered(InShot.Width - 3, InShot.Height - 3));
        }

        [Fact]
        public void CubeModelFileDrawnByPbrRendererCoversTheMiddleOfTheViewLitOnTheFrontFace()
        {
            // Captured by both lambdas; RenderCube builds the renderer before the material, so
            // Renderer is already set when PBR_Material is made.
            PBR_ModelRenderer Renderer = null;
            Shot Shot = RenderCube<PBR_Model, PBR_Effect>(InGraphics => Renderer = new PBR_ModelRenderer(InGraphics), InEffect =>
            {
                // The default world light, as CubyMaterial sets it.
                InEffect.LightDirection.SetValue(Vector3.Normalize(-Vector3.One));
                InEffect.LightColor.SetValue(Vector3.One);
                return new PBR_Material(Renderer, ETextureFlags.None, ETransparencyType.None, false);
            });

            AssertCoversMiddleNotCorners(Shot);
            // The file has no normals; those the loader makes must face out of the cube, towards
            // the light on the front face (ambient alone would give 77).
            Color Middle = Shot[Shot.Width / 2, Shot.Height / 2];
            // Every channel above 200 means the front face is lit well beyond ambient.
            Assert.True(Middle.R > 200 && Middle.G > 200 && Middle.B > 200, Middle.ToString());
        }

        /// <summary>
        /// The Phong renderer has no material of its own in the engine; this one sets what the
        /// effect's shaders read from the camera, as PBR_Material does.
        /// </summary>
        private sealed class PhongCameraMaterial : Material
        {
            private readonly PhongEffect _Effect;

            public PhongCameraMaterial(PhongEffect InEffect) => _Effect = InEffect;

            /// <summary>
            /// Sets only view, projection and camera position from the camera; the model matrix
            /// argument is not used here.
            /// </summary>
            public override void Apply(Matrix4x4 InModelMatrix, Camera InCamera)
            {
                _Effect.ViewMatrix.SetValue(InCamera.View);
                _Effect.ProjectionMatrix.SetValue(InCamera.Projection);
                _Effect.CameraPosition.SetValue(InCamera.Position);
            }
        }

        [Fact]
        public void CubeModelFileDrawnByPhongRendererCoversTheMiddleOfTheView()
        {
            // Only coverage is checked; no colour is expected from the Phong shaders.
            Shot Shot = RenderCube<PhongModel, PhongEffect>(InGraphics => new PhongModelRenderer(InGraphics), InEffect => new PhongCameraMaterial(InEffect));

            AssertCoversMiddleNotCorners(Shot);
        }
    }
}
