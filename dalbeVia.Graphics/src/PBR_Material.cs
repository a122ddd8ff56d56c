using System.IO;
using System.Numerics;
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Base colour, normal map and ORM textures for the PBR effect. Without a renderer (a headless
	/// server) the texture files are not loaded.
	/// </summary>
	public class PBR_Material : Material
	{
		private ContentManager _Content;

		public PBR_ModelRenderer Renderer { get; }

		public ETextureFlags TextureFlags { get; }

		public bool IsUnlit { get; }

		public Texture2D BaseColorTex { get; private set; }

		public Texture2D NormalMapTex { get; private set; }

		public Texture2D ORMTex { get; private set; }

		public PBR_Material()
		{
		}

		public PBR_Material(PBR_ModelRenderer InRenderer, ETextureFlags InTextureFlags, ETransparencyType InTransparencyType, bool InIsUnlit)
		{
			Renderer = InRenderer;
			TextureFlags = InTextureFlags;
			TransparencyType = InTransparencyType;
			IsUnlit = InIsUnlit;
		}

		public void SetBaseColorFile(string InFileName, TextureOptions InOptions) => BaseColorTex = LoadTexture(InFileName, InOptions, BaseColorTex);

		public void SetNormalMapFile(string InFileName, TextureOptions InOptions) => NormalMapTex = LoadTexture(InFileName, InOptions, NormalMapTex);

		public void SetORMFile(string InFileName, TextureOptions InOptions) => ORMTex = LoadTexture(InFileName, InOptions, ORMTex);

		/// <summary>
		/// Texture units follow the effect's sampler order: base colour, normal map, ORM.
		/// </summary>
		public override void Apply(Matrix4x4 InModelMatrix, Camera InCamera)
		{
			PBR_Effect effect = Renderer.Effect;
			effect.BaseColorTex.SetValue(0, BaseColorTex);
			effect.NormalMapTex.SetValue(1, NormalMapTex);
			effect.ORMTex.SetValue(2, ORMTex);
			effect.HasBaseColor.SetValue(BaseColorTex != null ? 1 : 0);
			effect.HasNormalMap.SetValue(NormalMapTex != null ? 1 : 0);
			effect.HasORM.SetValue(ORMTex != null ? 1 : 0);
			effect.AlphaTestEnabled.SetValue(TransparencyType == ETransparencyType.AlphaTest ? 1 : 0);
			effect.Unlit.SetValue(IsUnlit ? 1 : 0);
			effect.ViewMatrix.SetValue(InCamera.View);
			effect.ProjectionMatrix.SetValue(InCamera.Projection);
			effect.CameraPosition.SetValue(InCamera.Position);
		}

		protected override void Dispose(bool InDisposing)
		{
			if (InDisposing)
				_Content?.Dispose();
		}

		/// <summary>
		/// Replaces the previous texture of the slot; a missing file keeps it.
		/// </summary>
		private Texture2D LoadTexture(string InFileName, TextureOptions InOptions, Texture2D InPrevious)
		{
			if (Renderer == null || !File.Exists(InFileName))
				return InPrevious;

			if (_Content == null)
			{
				_Content = new ContentManager();
				_Content.RegisterDevice(Renderer.Graphics);
			}
			if (InPrevious != null)
				_Content.Unload(InPrevious);

			return _Content.Load<Texture2D>(InFileName, InOptions);
		}
	}
}
