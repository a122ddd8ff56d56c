using System;
using System.Collections.Generic;
using System.Numerics;
using dalbeVia;
using dalbeVia.Graphics;
using System.IO;

namespace Cuby
{
	/// <summary>
	/// Material that also holds land and step sounds and ground friction.
	/// </summary>
	public class CubyMaterial : PBR_Material
	{
		#region CONSTANTS

		// Keys for .mat file.
		private const string BASECOLOR_KEY = "BASECOLOR", NORMALS_KEY = "NORMALS", ORM_KEY = "ORM", TEXTURE_FLAGS_KEY = "TEXTUREFLAGS",
			TRANSPARENCY_KEY = "TRANSPARENCY", UNLIT_KEY = "UNLIT";
		private const string LAND_SOUND_KEY = "LAND", STEP_SOUND_KEY = "STEP", FRICTION_KEY = "FRICTION";
		#endregion

		#region INTERNAL VARIABLES

		/// <summary>
		/// Defaults if materials are missing.
		/// </summary>
		private const string DEFAULT_LAND_SOUND = "DefaultLand";
		private const string DEFAULT_STEP_SOUND = "DefaultStep";
		private const float DEFAULT_FRICTION = 8.0f;

		/// <summary>
		/// The default material when none are found.
		/// </summary>
		public static CubyMaterial DefaultMaterial;
		#endregion

		#region PROPERTIES

		/// <summary>
		/// Filenames for land sound. Defaults to "DefaultLand" if none has been loaded.
		/// </summary>
		public List<string> LandSoundNames { get; private set; }

		/// <summary>
		/// Footstep sound names to play.
		/// </summary>
		public List<string> StepSoundNames { get; private set; }

		/// <summary>
		/// Ground friction amount.
		/// </summary>
		public float Friction { get; private set; }
		#endregion

		#region METHODS

		/// <summary>
		/// Gets the material from a *.mat file. If none exists, returns the default material.
		/// </summary>
		/// <param name="InFileName">Should include extension.</param>
		/// <param name="InSubPath">Subpath for Texture and Sound files.</param>
		public static CubyMaterial FromMaterialFile(string InFileName, string InSubPath)
		{
			if (InFileName == null)
				throw new ArgumentNullException(nameof(InFileName));
			else if (InSubPath == null)
				throw new ArgumentNullException(nameof(InSubPath));

			// A null result means the file could not be read. In that case one lazily created
			// default material is shared for all such files.
			KeyValuesFile parsedData = KeyValuesFile.Parse(InFileName);

			// Use default material.
			if (parsedData == null)
			{
				if (DefaultMaterial == null)
					DefaultMaterial = GameCore.ModelRenderer != null ? new CubyMaterial(GameCore.ModelRenderer, ETextureFlags.None, ETransparencyType.None, false) : new CubyMaterial();

				return DefaultMaterial;
			}

			// Initialize with data.
			ETextureFlags textureFlags = ETextureFlags.None;
			// Only the first value of each single-value key is used. A value that fails to parse
			// leaves the default set above.
			if (parsedData.Pairs.TryGetValue(TEXTURE_FLAGS_KEY, out var textureFlagsStrings))
				Enum.TryParse(textureFlagsStrings[0], out textureFlags);

			ETransparencyType transparencyType = ETransparencyType.None;
			if (parsedData.Pairs.TryGetValue(TRANSPARENCY_KEY, out var transparencyTypeStrings))
				Enum.TryParse(transparencyTypeStrings[0], out transparencyType);

			bool isUnlit = false;
			if (parsedData.Pairs.TryGetValue(UNLIT_KEY, out var isUnlitStrings))
				bool.TryParse(isUnlitStrings[0], out isUnlit);

			CubyMaterial mat = GameCore.ModelRenderer != null ? new CubyMaterial(GameCore.ModelRenderer, textureFlags, transparencyType, isUnlit) : new CubyMaterial();
			TextureOptions textureOptions = new TextureOptions(textureFlags);

			// Set textures.
			if (parsedData.Pairs.TryGetValue(BASECOLOR_KEY, out var baseColorStrings))
				mat.SetBaseColorFile("Content/Textures/" + InSubPath + baseColorStrings[0], textureOptions);

			if (parsedData.Pairs.TryGetValue(NORMALS_KEY, out var normalStrings))
				mat.SetNormalMapFile("Content/Textures/" + InSubPath + normalStrings[0], textureOptions);

			if (parsedData.Pairs.TryGetValue(ORM_KEY, out var ormStrings))
				mat.SetORMFile("Content/Textures/" + InSubPath + ormStrings[0], textureOptions);

			// Set friction.
			if (parsedData.Pairs.TryGetValue(FRICTION_KEY, out var frictionString) && float.TryParse(frictionString[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float frictionFloat))
				mat.Friction = frictionFloat;

			// Set sounds.
			// Load land sound files.
			bool hasSounds = false;
			if (parsedData.Pairs.TryGetValue(LAND_SOUND_KEY, out var landSoundStrings))
				foreach (string landSoundString in landSoundStrings)
					mat.AddSoundFile(mat.LandSoundNames, "Content/Sounds/" + InSubPath + landSoundString, ref hasSounds);

			// Load step sound files.
			hasSounds = false;
			if (parsedData.Pairs.TryGetValue(STEP_SOUND_KEY, out var stepSoundStrings))
				foreach (string stepSoundString in stepSoundStrings)
					mat.AddSoundFile(mat.StepSoundNames, "Content/Sounds/" + InSubPath + stepSoundString, ref hasSounds);

			return mat;
		}

		public CubyMaterial()
		{
			SetDefaults();
		}

		public CubyMaterial(PBR_ModelRenderer InRenderer, ETextureFlags InTextureFlags, ETransparencyType InTransparencyType, bool InIsUnlit) :
			base(InRenderer, InTextureFlags, InTransparencyType, InIsUnlit)
		{
			SetDefaults();
		}

		public override void Apply(Matrix4x4 InModelMatrix, Camera InCamera)
		{
			base.Apply(InModelMatrix, InCamera);

			PBR_Effect effect = Renderer.Effect;
			// This is set for every material on every apply. World lighting and fog are applied
			// only when a world exists.
			effect.LineLength.SetValue(10.0f);

			// Set world settings.
			CubyWorld world = SharedCore.World;
			if (world != null)
			{
				effect.LightDirection.SetValue(world.LightDirection);
				effect.LightColor.SetValue(world.LightColor.ToVector3());
				effect.FogStart.SetValue(world.FogStart);
				effect.FogColor.SetValue(world.FogColor.ToVector3());
			}
		}

		/// <summary>
		/// Try to load and add sound file to given sound names list.
		/// </summary>
		public void AddSoundFile(List<string> InSoundNames, string InSoundFile, ref bool InOutHasSounds)
		{
			// Files that are missing are skipped silently.
			if (!File.Exists(InSoundFile))
				return;

			if (!InOutHasSounds)
			{
				InSoundNames.Clear();
				InOutHasSounds = true;
			}

			// Add it to list.
			InSoundNames.Add(InSoundFile);
		}

		private void SetDefaults()
		{
			LandSoundNames = new List<string> { "Content/Sounds/" + DEFAULT_LAND_SOUND + ".ogg" };
			StepSoundNames = new List<string> { "Content/Sounds/" + DEFAULT_STEP_SOUND + ".ogg" };
			Friction = DEFAULT_FRICTION;
		} // SetDefaults()

		#endregion
	}
}
