/*
 * Holds block grid coordinates as three unsigned 16-bit axes, with value equality, arithmetic, and
 * conversion to and from world-space vectors through the world's BlockSize. BlockRange takes two
 * corners, given as vectors, positions or block indices, and stores a minimum and maximum for each
 * axis.
 */
using System;
using System.Numerics;

namespace Cuby
{
	[Serializable]
	public struct BlockPosition : IEquatable<BlockPosition>
	{
		#region Variables

		public ushort X;
		public ushort Y;
		public ushort Z;

		#endregion
		#region Methods

		public static BlockPosition operator+(BlockPosition InPos1, BlockPosition InPos2)
		{
			return new BlockPosition((ushort)(InPos1.X + InPos2.X), (ushort)(InPos1.Y + InPos2.Y), (ushort)(InPos1.Z + InPos2.Z));
		}

		/// <summary>
		/// Each axis wraps modulo 65536, in both directions; e.g. 0 - 1 gives 65535 and 65535 + 1
		/// gives 0.
		/// </summary>
		public static BlockPosition operator-(BlockPosition InPos1, BlockPosition InPos2)
		{
			return new BlockPosition((ushort)(InPos1.X - InPos2.X), (ushort)(InPos1.Y - InPos2.Y), (ushort)(InPos1.Z - InPos2.Z));
		}

		public static bool operator==(BlockPosition InPos1, BlockPosition InPos2)
		{
			// Both sides are boxed, so the comparison goes through Equals(object) to the
			// field-by-field Equals(BlockPosition).
			return object.Equals(InPos1, InPos2);
		}

		public static bool operator!=(BlockPosition InPos1, BlockPosition InPos2)
		{
			return !object.Equals(InPos1, InPos2);
		}

		/// <summary>
		/// Divides world units by BlockSize and truncates; e.g. with BlockSize 57, X = 120 becomes
		/// 2.
		/// </summary>
		public BlockPosition(Vector3 InPosition)
		{
			X = (ushort)(InPosition.X / SharedCore.World.BlockSize);
			Y = (ushort)(InPosition.Y / SharedCore.World.BlockSize);
			Z = (ushort)(InPosition.Z / SharedCore.World.BlockSize);
		}

		public BlockPosition(ushort InX, ushort InY, ushort InZ)
		{
			X = InX;
			Y = InY;
			Z = InZ;
		}

		#endregion
		#region Declarations

		public override int GetHashCode()
		{
			// XOR of the three axes, so positions that hold the same values in a different order,
			// such as [1,2,3] and [3,2,1], share a hash.
			return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
		}

		public override bool Equals(object InObject)
		{
			return (InObject is BlockPosition) && Equals((BlockPosition)InObject);
		}

		public override string ToString()
		{
			return $"[{X},{Y},{Z}]";
		}

		#endregion

		public Vector3 ToVector3()
		{
			return new Vector3(X, Y, Z);
		}

		/// <summary>
		/// World-space corner, each axis times BlockSize; it reverses the Vector3 constructor
		/// except for the truncation there.
		/// </summary>
		public Vector3 ToSizedVector3()
		{
			return new Vector3(X * SharedCore.World.BlockSize, Y * SharedCore.World.BlockSize, Z * SharedCore.World.BlockSize);
		}

		public bool Equals(BlockPosition InPos)
		{
			return X == InPos.X && Y == InPos.Y && Z == InPos.Z;
		}
	}

	/// <summary>
	/// Box of grid coordinates given by a per-axis minimum (From) and maximum (To).
	/// </summary>
	public class BlockRange
	{
		public ushort FromX;
		public ushort FromY;
		public ushort FromZ;
		public ushort ToX;
		public ushort ToY;
		public ushort ToZ;

		public BlockRange(Vector3 InPos1, Vector3 InPos2)
		{
			// Components are cast to ushort directly, not divided by BlockSize, so these vectors
			// are read as grid coordinates.
			FromX = Math.Min((ushort)InPos1.X, (ushort)InPos2.X);
			FromY = Math.Min((ushort)InPos1.Y, (ushort)InPos2.Y);
			FromZ = Math.Min((ushort)InPos1.Z, (ushort)InPos2.Z);
			ToX = Math.Max((ushort)InPos1.X, (ushort)InPos2.X);
			ToY = Math.Max((ushort)InPos1.Y, (ushort)InPos2.Y);
			ToZ = Math.Max((ushort)InPos1.Z, (ushort)InPos2.Z);
		}

		public BlockRange(BlockPosition InPos1, BlockPosition InPos2)
		{
			SetPositions(InPos1, InPos2);
		}

		/// <summary>
		/// Throws ArgumentNullException for a null world; otherwise both indices go through
		/// GetBlockPos before being sorted.
		/// </summary>
		public BlockRange(CubyWorld InWorld, uint InPosIndex1, uint InPosIndex2)
		{
			if(InWorld == null)
			{
				throw new ArgumentNullException("InWorld");
			}

			var pos1 = InWorld.GetBlockPos(InPosIndex1);
			var pos2 = InWorld.GetBlockPos(InPosIndex2);

			SetPositions(pos1, pos2);
		}

		/// <summary>
		/// Sorts each axis so From is never greater than To, whatever order the corners arrive in.
		/// </summary>
		void SetPositions(BlockPosition InPos1, BlockPosition InPos2)
		{
			FromX = Math.Min(InPos1.X, InPos2.X);
			FromY = Math.Min(InPos1.Y, InPos2.Y);
			FromZ = Math.Min(InPos1.Z, InPos2.Z);
			ToX = Math.Max(InPos1.X, InPos2.X);
			ToY = Math.Max(InPos1.Y, InPos2.Y);
			ToZ = Math.Max(InPos1.Z, InPos2.Z);
		}
	}
}
