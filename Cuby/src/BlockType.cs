/*
 * Gives each block kind a four-character string code and describes a registered kind: the class
 * that implements it, its names, group, behaviour flags, data revision, numeric id and rendering
 * material. The material is loaded when the BlockType is constructed, from a file named after the
 * display name, so building a BlockType reads from disk.
 */
using System;
using dalbeVia.Graphics;

namespace Cuby
{
	/// <summary>
	/// Four-character codes, one static readonly field per block kind.
	/// </summary>
	public static class BlockIds
	{
		public static readonly string Border          = "BORD";
		public static readonly string Selection       = "SELE";
		public static readonly string SelectionAdd    = "SEAD";
		public static readonly string SelectionReplace = "SERE";

		public static readonly string Stone           = "ST01";
		public static readonly string Wood            = "WO01";
		public static readonly string Brick           = "BR01";
		public static readonly string Dirt            = "DR01";
		public static readonly string Sand            = "SA01";

		public static readonly string Grass           = "GR01";
		public static readonly string Bark            = "BA01";
		public static readonly string Books           = "BO01";

		public static readonly string Ice             = "IC01";
		public static readonly string Glass           = "GL01";
		public static readonly string WindowPatternBlack = "WIPB";
		public static readonly string WindowPatternWhite = "WIPW";
		public static readonly string WindowSimpleBlack = "WISB";
		public static readonly string WindowSimpleWhite = "WISW";
		public static readonly string WindowThinBlack = "WITB";
		public static readonly string WindowThinWhite = "WITW";

		public static readonly string TileBlack       = "TLBL";
		public static readonly string TileCyan        = "TLCY";
		public static readonly string TileDarkBlue    = "TLDB";
		public static readonly string TileDarkGreen   = "TLDG";
		public static readonly string TileDarkOrange  = "TLDO";
		public static readonly string TileGray        = "TLGR";
		public static readonly string TileLightBlue   = "TLLB";
		public static readonly string TileLightGreen  = "TLLG";
		public static readonly string TileLightOrange = "TLLO";
		public static readonly string TilePeach       = "TLPE";
		public static readonly string TilePink        = "TLPI";
		public static readonly string TilePurple      = "TLPU";
		public static readonly string TileRed         = "TLRE";
		public static readonly string TileWhite       = "TLWH";
		public static readonly string TileYellow      = "TLYE";

		public static readonly string WoolBlack       = "WLBL";
		public static readonly string WoolCyan        = "WLCY";
		public static readonly string WoolDarkBlue    = "WLDB";
		public static readonly string WoolDarkGreen   = "WLDG";
		public static readonly string WoolDarkOrange  = "WLDO";
		public static readonly string WoolGray        = "WLGR";
		public static readonly string WoolLightBlue   = "WLLB";
		public static readonly string WoolLightGreen  = "WLLG";
		public static readonly string WoolLightOrange = "WLLO";
		public static readonly string WoolPeach       = "WLPE";
		public static readonly string WoolPink        = "WLPI";
		public static readonly string WoolPurple      = "WLPU";
		public static readonly string WoolRed         = "WLRE";
		public static readonly string WoolWhite       = "WLWH";
		public static readonly string WoolYellow      = "WLYE";

		public static readonly string MapSettings     = "MSET";
		public static readonly string PlayerStart     = "PLST";
		public static readonly string Blocker         = "BLCK";
		public static readonly string Lava            = "LA01";
		public static readonly string Energizer       = "ENER";
		public static readonly string Teleporter      = "TELE";
		public static readonly string JumpPad         = "JUPA";
		public static readonly string Flag            = "FLAG";
		public static readonly string CoursePlayerStart = "TPST";
		public static readonly string CourseTimerStart = "TSTA";
		public static readonly string CourseTimerStop = "TSTO";
		public static readonly string CourseCheckpoint = "CHKP";
	}

	/// <summary>
	/// Fixed once constructed: every property has a private setter and is assigned only in the
	/// constructor.
	/// </summary>
	public class BlockType
	{
		#region Properties

		public Type ClassType
		{
			get;
			private set;
		}

		public string Identifier
		{
			get;
			private set;
		}

		public string DisplayName
		{
			get;
			private set;
		}

		public string Group
		{
			get;
			private set;
		}

		/// <summary>
		/// UpdateFaceVisibility reads EBlockFlags.Blocking from here, together with the material's
		/// transparency, to decide whether a block of this type hides the face of a neighbour.
		/// </summary>
		public EBlockFlags Flags
		{
			get;
			private set;
		}

		public uint Revision
		{
			get;
			private set;
		}

		/// <summary>
		/// Blocks keep this kind as Block.TypeId, which is used to index
		/// SharedCore.World.BlockTypeList to get back to this BlockType.
		/// </summary>
		public ushort Id
		{
			get;
			private set;
		}

		/// <summary>
		/// A TransparencyType of None marks this type as fully opaque when faces are culled.
		/// </summary>
		public CubyMaterial Material
		{
			get;
			private set;
		}

		#endregion
		#region Methods

		public BlockType(Type InClassType, string InIdentifier, string InDisplayName, string InGroup, EBlockFlags InFlags, uint InRevision, ushort InId)
		{
			ClassType = InClassType;
			Identifier = InIdentifier;
			DisplayName = InDisplayName;
			Group = InGroup;
			Flags = InFlags;
			Revision = InRevision;
			Id = InId;

			// The path is Content/Materials/Blocks/ plus the display name plus .mat, with
			// "Blocks/" as the second argument. Renaming DisplayName therefore changes which
			// material file is read, while Identifier plays no part.
			Material = CubyMaterial.FromMaterialFile("Content/Materials/Blocks/" + InDisplayName + ".mat", "Blocks/");
		}

		#endregion
	}
}
