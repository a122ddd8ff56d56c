using System;
using System.Collections.Generic;
using dalbeVia.Core;
using dalbeVia.Graphics;
using Xunit;

namespace Cuby.Tests
{
	/// <summary>
	/// Every file the game names for its block types and meshes loads through the game's own
	/// loaders, with textures on the test window's device (the client's PBR renderer is set where
	/// GameCore keeps it).
	/// </summary>
	[Collection("Graphics")]
	public class ContentTests
	{
		private readonly GraphicsWindow _Fixture;

		public ContentTests(GraphicsWindow InFixture)
		{
			_Fixture = InFixture;
		}

		/// <summary>
		/// The .mat file was found, each texture it names was loaded and each value it sets took.
		/// </summary>
		private static void AssertLoaded(CubyMaterial InMaterial, string InFileName)
		{
			Dictionary<string, List<string>> Pairs = KeyValuesFile.Parse(InFileName)?.Pairs;
			Assert.True(Pairs != null, InFileName + " is missing");
			foreach (var (Key, Texture) in new[] { ("BASECOLOR", InMaterial.BaseColorTex), ("NORMALS", InMaterial.NormalMapTex), ("ORM", InMaterial.ORMTex) })
				if (Pairs.TryGetValue(Key, out List<string> Names))
					Assert.True(Texture != null && Texture.Width > 0, $"{InFileName}: {Key} {Names[0]}");
			if (Pairs.TryGetValue("TEXTUREFLAGS", out List<string> Flags))
				Assert.Equal(Flags[0], InMaterial.TextureFlags.ToString());
			if (Pairs.TryGetValue("TRANSPARENCY", out List<string> Transparency))
				Assert.Equal(Transparency[0], InMaterial.TransparencyType.ToString());
			foreach (var (Key, Sounds) in new[] { ("LAND", InMaterial.LandSoundNames), ("STEP", InMaterial.StepSoundNames) })
				if (Pairs.TryGetValue(Key, out List<string> Names))
					Assert.True(Names.Count == Sounds.Count, $"{InFileName}: {Key} sounds missing");
		}

		private void WithModelRenderer(Action<ContentManager> InAction)
		{
			var Property = typeof(GameCore).GetProperty(nameof(GameCore.ModelRenderer));
			_Fixture.InRender(() =>
			{
				using var Renderer = new PBR_ModelRenderer(_Fixture.Graphics);
				using var Content = new ContentManager();
				Content.RegisterDevice(_Fixture.Graphics);
				Property.SetValue(null, Renderer);
				try
				{
					InAction(Content);
				}
				finally
				{
					Property.SetValue(null, null);
				}
				return 0;
			});
		}

		[Fact]
		public void EveryBlockTypeOfAWorldHasItsMaterialAndTextures()
		{
			WithModelRenderer(InContent =>
			{
				CubyWorld World = GameServer.LoadWorld(GameServer.EmptyMap());
				Assert.True(World.BlockTypeList.Count > 60);
				foreach (BlockType Type in World.BlockTypeList)
					AssertLoaded(Type.Material, "Content/Materials/Blocks/" + Type.DisplayName + ".mat");
				World.Dispose();
			});
		}

		/// <summary>
		/// The steps of World.GetMesh (which only a client world with its config takes): the .mesh
		/// names its MODEL and MATERIALs, the model is a binary .hWm, the materials are .mat files.
		/// </summary>
		[Fact]
		public void EveryMeshThePawnsAndFlagsNameHasItsModelAndMaterials()
		{
			WithModelRenderer(InContent =>
			{
				foreach (string Name in new[] { "Gorge", "Runner", "Catcher", "CTF_Pawn_Red", "CTF_Pawn_Blue", "FlagRed", "FlagBlue" })
				{
					string FileName = GameCore.MESHES_PATH + Name + GameCore.MESH_EXTENSION;
					Dictionary<string, List<string>> Pairs = KeyValuesFile.Parse(FileName)?.Pairs;
					Assert.True(Pairs != null, FileName + " is missing");
					PBR_Model Model = InContent.Load<PBR_Model>(GameCore.MODELS_PATH + Pairs[World.MODEL_KEY][0], ModelOptions.Binary);
					Assert.True(Model.Parts.Count > 0 && Model.Vertices.Length > 0, FileName);
					foreach (string Material in Pairs[World.MATERIAL_KEY])
						AssertLoaded(CubyMaterial.FromMaterialFile("Content/Materials/Meshes/" + Material, GameCore.SUB_MESHES), "Content/Materials/Meshes/" + Material);
				}
				AssertLoaded(CubyMaterial.FromMaterialFile("Content/Materials/Meshes/Beam.mat", GameCore.SUB_MESHES), "Content/Materials/Meshes/Beam.mat");
			});
		}
	}
}
