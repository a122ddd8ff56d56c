/*
 * Keeps a block world: a registry of block types, a spatial tree (Root) of placed blocks addressed
 * by a flat index, and lists of player starts and teleporters kept in step with that tree.
 * LoadData registers the types, sizes the grid, builds Root, lays a Border floor and inserts the
 * imported blocks; PostLoad then runs queued build tasks, notifies actors and, on a server, adds a
 * player start if none exists. Runtime edits go through InsertBlock, RemoveBlock and ReplaceBlock
 * by index. Saving writes the whole map or the selection to a .map file, and clients autosave on a
 * timer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using dalbeVia;
using dalbeVia.Audio;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Extra;
using dalbeVia.Graphics;
using dalbeVia.Net;
using dalbeVia.Net.Replication;
using dalbeVia.OpenGL;
using Boolean = System.Boolean;
using Console = System.Console;
using Environment = System.Environment;
using Exception = System.Exception;

namespace Cuby
{
    public abstract class CubyWorld : World
    {
        public const    string DEFAULT_NAME         = "Default";
        public const    string FILE_EXTENSION       = ".map";
        public const    float  TO_METER             = 1f / 64f;
        public const    int    REVISION             = 1;
        public const    uint   DEFAULT_BLOCK_SIZE   = 57;
        public const    ushort DEFAULT_SIZE         = 1024;
        public const    ushort MIN_SIZE             = 0x1;
        /// <summary>
        /// The limits used by SetSizes for each axis, so a grid holds at most 1024 × 1024 × 1024 =
        /// 1,073,741,824 positions.
        /// </summary>
        public const    ushort MAX_SIZE             = 0x400;
        private const   string ENV_GROUP            = "Environment";
        private const   string WINDOW_GROUP         = "Windows";
        private const   string TILE_GROUP           = "Tiles";
        private const   string WOOL_GROUP           = "Wool";
        private const   string SPECIAL_GROUP        = "Special";
        /// <summary>
        /// GetChecksumText returns this many leading characters of HashText.
        /// </summary>
        private const   int    CHECKSUM_LENGTH      = 30;
        private const   short  TEXTURE_SIZE         = 128;
        // Types
        private Dictionary<String, BlockType> _BlockTypeDict;
        /// <summary>
        /// Indexed by BlockType.Id: RegisterBlockType gives each type the list count at the time it
        /// is added, so BlockTypeList[block.TypeId] finds a block's type directly.
        /// </summary>
        private List<BlockType> _BlockTypeList;
        // Special blocks
        private List<PlayerStart> _PlayerStartList;
        /// <summary>
        /// Filled and emptied only by InsertBlock(Block) and RemoveBlock(Block), so it matches the
        /// teleporters currently in Root.
        /// </summary>
        private List<Teleporter> _TeleporterList;
        // Build Task Queue
        private List<BuildTask> _PendingTasks;
        // Selection
        private BlockPosition _SelectionMin;
        /// <summary>
        /// Inclusive block-coordinate corners set by SelectRange; GetStreamAsync reads them only
        /// when _HasSelection is true.
        /// </summary>
        private BlockPosition _SelectionMax;
        /// <summary>
        /// Cleared by ClearSelection without resetting the corners; the stale corners are ignored
        /// while this is false.
        /// </summary>
        private bool _HasSelection;

        /// <summary>
        /// Sent once when replication starts and not resent afterwards, so renaming on the server
        /// does not reach clients that already joined.
        /// </summary>
        [NetVariable(SendType = ENetSendType.ReliableSequenced, OnlyInitial = true)]
        public String Name { get; private set; }
        [NetVariable(SendType = ENetSendType.ReliableSequenced, OnlyInitial = true)]
        public String HashText { get; private set; }
        public String Author => Settings?.Author;
        public Single FogStart => Settings == null ? 0f : Settings.FogStart;
        /// <summary>
        /// Falls back to REVISION when no MapSettings block is present.
        /// </summary>
        public UInt32 Version => Settings == null ? (UInt32)REVISION : Settings.Version;

        public ReadOnlyDictionary<String, BlockType> BlockTypeDict { get; private set; }
        public ReadOnlyCollection<BlockType> BlockTypeList { get; private set; }
        public VertexPos3Nor3Tan3Tex2[] BuildVertices { get; private set; }
        /// <summary>
        /// Grid extent per axis in blocks, ordered X, Y, Z; set only by SetSizes and null until a
        /// map has loaded.
        /// </summary>
        public UInt16[] Size { get; private set; }
        public UInt32 BlockSize { get; private set; }
        public MapSettings Settings { get; private set; }
        public TreeNode Root { get; private set; }
        public System.Timers.Timer AutoSaveTimer { get; private set; }
        public Single NodeSortTime { get; private set; }
        /// <summary>
        /// Index strides for the flat block index set in SetSizes: X steps by 1, Z by SizeX, Y by
        /// SizeX*SizeZ, so Y is the outermost axis.
        /// </summary>
        public UInt32 StepX { get; private set; }
        public UInt32 StepY { get; private set; }
        public UInt32 StepZ { get; private set; }
        public Int32 NumNodeTriangles { get; private set; }
        public Int32 NumNodesRendered { get; private set; }
        /// <summary>
        /// When true, GetIntersectingBlocks returns blocks flagged Hidden even if the caller asks
        /// for visible blocks only.
        /// </summary>
        public Boolean ShowHiddenBlocks { get; protected set; }
        public Boolean ShouldAutoSave { get; protected set; }
        public Vector3 LightDirection { get; private set; }
        public Color LightColor { get; private set; }
        public Color SkyColor { get; private set; }
        public Color FogColor { get; private set; }

        protected ReadOnlyCollection<PlayerStart> PlayerStarts { get; private set; }
        protected ReadOnlyCollection<Teleporter> Teleporters { get; private set; }

        protected CubyWorld()
        {
        }

        protected CubyWorld(String InName, String InHashText)
        {
            Name = InName;
            HashText = InHashText;
        }

        /// <summary>
        /// Picks the valid player start whose nearest pawn is farthest away, comparing squared
        /// distances; with no pawns every valid start scores Single.MaxValue and, because of the
        /// &gt;= test, the last valid one wins. Throws if InPS is null or no game is running; with
        /// no starts at all it uses the map centre.
        /// </summary>
        public override void GetSpawnView(PlayerState InPS, out Vector3 OutPosition, out Quaternion OutRotation)
        {
            if (InPS == null)
            {
                throw new ArgumentNullException(nameof(InPS));
            }
            else if (ServerCore.Game == null)
            {
                throw new InvalidOperationException(nameof(ServerCore.Game));
            }
            else if (_PlayerStartList.Count <= 0)
            {
                GetDefaultSpawnView(InPS, out OutPosition, out OutRotation);
            }
            else
            {
                PlayerStart spawn = null;
                Single spawnDistance = 0f;
                foreach (PlayerStart playerStart in _PlayerStartList)
                {
                    // Starts that fail the team test are skipped, so with team spawns on and no
                    // start for this team spawn stays null and spawnDistance stays 0.
                    if (IsValidSpawn(playerStart, InPS))
                    {
                        Vector3 position = playerStart.GetStartPosition(this);
                        Single nearPlayerDistance = Single.MaxValue;
                        foreach (Player player in SharedCore.Players)
                        {
                            Pawn pawn = player.Pawn;
                            if (pawn != null)
                            {
                                Single distanceSq = (position - pawn.Position).LengthSquared();
                                // Tracks the smallest squared distance from this start to any
                                // pawn; for example pawns at 3 and 5 units give 9, not 25.
                                if (distanceSq <= nearPlayerDistance)
                                {
                                    nearPlayerDistance = distanceSq;
                                }
                            }
                        }
                        if (nearPlayerDistance >= spawnDistance)
                        {
                            spawnDistance = nearPlayerDistance;
                            spawn = playerStart;
                        }
                    }
                }
                // Zero means either no valid start was found or the best start has a pawn exactly
                // on it; both cases fall back to a random valid start, which itself falls back to
                // the map centre when there is none.
                if (spawnDistance == 0f)
                {
                    GetRandomSpawnView(InPS, out OutPosition, out OutRotation);
                }
                else
                {
                    OutPosition = spawn.GetStartPosition(this);
                    OutRotation = spawn.GetStartRotation();
                }
            }
        }

        /// <summary>
        /// Returns a random teleporter whose Address equals the source's Target, excluding the
        /// source itself; null when Target is null or empty or nothing matches. Several teleporters
        /// sharing one Address are picked evenly by SharedCore.Random.
        /// </summary>
        public virtual Teleporter GetTargetTeleporter(Teleporter InSourceTeleporter)
        {
            if (String.IsNullOrEmpty(InSourceTeleporter.Target))
            {
                return null;
            }
            List<Teleporter> candidates = _TeleporterList.Where(X => X != InSourceTeleporter && X.Address == InSourceTeleporter.Target).ToList();
            if (candidates.Count <= 0)
            {
                return null;
            }
            var index = SharedCore.Random.Next(candidates.Count);
            return candidates[index];
        }

        /// <summary>
        /// Stores the settings block and derives the light and colour properties from it; null
        /// restores the defaults, which InsertBlock and RemoveBlock rely on when a MapSettings
        /// block arrives or leaves.
        /// </summary>
        public virtual void UpdateSettings(MapSettings InSettingsBlock)
        {
            Settings = InSettingsBlock;
            if (Settings == null)
            {
                // The default light points down the negative diagonal, roughly (-0.577, -0.577,
                // -0.577) once normalised.
                LightDirection = Vector3.Normalize(-Vector3.One);
                LightColor = Color.White;
                SkyColor = FogColor = Color.CornflowerBlue;
            }
            else
            {
                var rawDirection = new Vector3(InSettingsBlock.LightDirectionX, InSettingsBlock.LightDirectionY, InSettingsBlock.LightDirectionZ);
                // A zero vector cannot be normalised (Vector3.Normalize would yield NaN
                // components), so an unset direction becomes straight down.
                LightDirection = rawDirection == Vector3.Zero ? -Vector3.UnitY : Vector3.Normalize(rawDirection);
                // Alpha is forced to 255, so the settings block only controls the red, green and
                // blue channels.
                LightColor = Color.FromArgb(0xff, InSettingsBlock.LightColorRed, InSettingsBlock.LightColorGreen, InSettingsBlock.LightColorBlue);
                SkyColor = Color.FromArgb(0xff, InSettingsBlock.SkyColorRed, InSettingsBlock.SkyColorGreen, InSettingsBlock.SkyColorBlue);
                FogColor = Color.FromArgb(0xff, InSettingsBlock.FogColorRed, InSettingsBlock.FogColorGreen, InSettingsBlock.FogColorBlue);
            }
        }

        public void SelectRange(BlockPosition InMin, BlockPosition InMax)
        {
            _SelectionMin = InMin;
            _SelectionMax = InMax;
            _HasSelection = true;
        }

        public void ClearSelection() => _HasSelection = false;

        public void AddPendingBuildTask(BuildTask InTask) => _PendingTasks.Add(InTask);

        /// <summary>
        /// Collects the blocks inside a world-space box. InBlockingOnly keeps only Blocking types;
        /// InVisibleOnly drops Hidden types unless ShowHiddenBlocks is on. Throws before a map is
        /// loaded.
        /// </summary>
        public List<NearBlockInfo> GetIntersectingBlocks(BoundingBox InCollisionBox, Boolean InBlockingOnly = false, Boolean InVisibleOnly = false)
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException(nameof(IsLoaded));
            }
            if (InCollisionBox == null)
            {
                throw new ArgumentNullException(nameof(InCollisionBox));
            }
            var result = new List<NearBlockInfo>();
            Vector3 mapSize = new Vector3(Size[0], Size[1], Size[2]) * BlockSize;
            // A box lying wholly outside the map on any axis cannot touch a block, so an empty
            // list is returned without scanning.
            if (InCollisionBox.Max.X < 0f || InCollisionBox.Max.Y < 0f || InCollisionBox.Max.Z < 0f || InCollisionBox.Min.X > mapSize.X || InCollisionBox.Min.Y > mapSize.Y || InCollisionBox.Min.Z > mapSize.Z)
            {
                return result;
            }
            // Clamping to the last block's corner keeps the scanned block coordinates between 0
            // and Size-1 on each axis, so GetPositionIndex never produces an index outside the
            // grid.
            InCollisionBox.Clamp(Vector3.Zero, mapSize - Vector3.One * BlockSize);
            BlockPosition a = new BlockPosition(InCollisionBox.Min), b = new BlockPosition(InCollisionBox.Max);
            // Bounds are inclusive on both ends, so a box inside a single block still scans that
            // one position.
            for (UInt16 i = a.X; i <= b.X; ++i)
            {
                for (UInt16 j = a.Y; j <= b.Y; ++j)
                {
                    for (UInt16 k = a.Z; k <= b.Z; ++k)
                    {
                        Block block;
                        if (FindBlock(GetPositionIndex(i, j, k), out block))
                        {
                            BlockType blockType = BlockTypeList[block.TypeId];
                            if ((!InBlockingOnly || blockType.Flags.HasFlag(EBlockFlags.Blocking)) &&
                                (ShowHiddenBlocks || !InVisibleOnly || !blockType.Flags.HasFlag(EBlockFlags.Hidden)))
                            {
                                result.Add(block.GetNearBlockInfo(this));
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the six face neighbours in the order -X, +X, -Y, +Y, -Z, +Z; an entry stays null
        /// when the position is empty or the block lies on that edge of the grid.
        /// </summary>
        public Block[] GetSurroundingBlocks(UInt32 InBlockIndex)
        {
            var nearBlocks = new Block[6];
            BlockPosition blockPos = GetBlockPos(InBlockIndex);
            // The edge tests stop the index arithmetic wrapping: at X = 0, InBlockIndex - 1 would
            // be the last X of the previous Z row, not a neighbour.
            if (blockPos.X > 0)
            {
                FindBlock(InBlockIndex - 1, out nearBlocks[0]);
            }
            if (blockPos.X < Size[0] - 1)
            {
                FindBlock(InBlockIndex + 1, out nearBlocks[1]);
            }
            if (blockPos.Y > 0)
            {
                FindBlock(InBlockIndex - StepY, out nearBlocks[2]);
            }
            if (blockPos.Y < Size[1] - 1)
            {
                FindBlock(InBlockIndex + StepY, out nearBlocks[3]);
            }
            if (blockPos.Z > 0)
            {
                FindBlock(InBlockIndex - StepZ, out nearBlocks[4]);
            }
            if (blockPos.Z < Size[2] - 1)
            {
                FindBlock(InBlockIndex + StepZ, out nearBlocks[5]);
            }
            return nearBlocks;
        }

        /// <summary>
        /// Builds a block from an imported map record, returning null when the type identifier was
        /// never registered. Data blocks read their payload using the revision stored with the map
        /// type, and Setup runs on every block created here before it is returned.
        /// </summary>
        public Block CreateBlock(MapBlock InMapBlock, MapBlockType InMapBlockType, MapBlockData InMapBlockData)
        {
            if (InMapBlock == null)
            {
                throw new ArgumentNullException(nameof(InMapBlock));
            }
            else if (InMapBlockType == null)
            {
                throw new ArgumentNullException(nameof(InMapBlockType));
            }
            else if (!BlockTypeDict.ContainsKey(InMapBlockType.Identifier))
            {
                return null;
            }
            else
            {
                BlockType blockType = BlockTypeDict[InMapBlockType.Identifier];
                var block = ObjectManager.CreateInstance(blockType.ClassType, InMapBlock.Position, blockType.Id) as Block;
                // Data is read only when the record has a payload and the instance is a DataBlock;
                // other block classes ignore any payload.
                if (InMapBlockData != null && block is DataBlock dataBlock)
                {
                    using (var mem = new MemoryStream(InMapBlockData.Data))
                    using (var bin = new BinaryReader(mem))
                    {
                        try
                        {
                            dataBlock.ReadData(bin, InMapBlockType.Revision);
                        }
                        catch (EndOfStreamException ex)
                        {
                            Log.Default.WriteLine($"ReadData({dataBlock}) -> {ex.Message}", ELogType.Error);
                        }
                    }
                }
                block.Setup();
                return block;
            }
        }

        /// <summary>
        /// Creates a block of a registered type at a flat index without calling Setup; returns null
        /// for an unknown identifier and throws on null.
        /// </summary>
        public Block CreateBlock(String InIdentifier, UInt32 InPosition)
        {
            if (InIdentifier == null)
            {
                throw new ArgumentNullException(nameof(InIdentifier));
            }
            else if (!BlockTypeDict.ContainsKey(InIdentifier))
            {
                return null;
            }
            else
            {
                BlockType blockType = BlockTypeDict[InIdentifier];
                return ObjectManager.CreateInstance(blockType.ClassType, InPosition, blockType.Id) as Block;
            }
        }
        /// <summary>
        /// When the options are not marked encrypted the input stream itself is returned, so the
        /// caller's using block disposes InStream. Otherwise the content goes through
        /// Zip.Decompress into a new stream.
        /// </summary>
        private System.IO.MemoryStream GetDecompressedStream(System.IO.MemoryStream InStream, CubyWorldLoadOptions InOptions)
        {
            if (!InOptions.IsEncrypted)
            {
                return InStream;
            }

            var decompressedStream = new System.IO.MemoryStream();
            try
            {
                Zip.Decompress(InStream, decompressedStream, true);
            }
            catch(Exception ex)
            {
                System.Console.WriteLine("ERROR: " + ex);
            }
            decompressedStream.Position = 0;
            return decompressedStream;
        }
        /// <summary>
        /// Inverts GetPositionIndex. With Size = {4, 3, 5}, StepY = 20 and StepZ = 4, index 53
        /// gives Y = 53 / 20 = 2 (remainder 13), Z = 13 / 4 = 3 (remainder 1) and X = 1.
        /// </summary>
        public BlockPosition GetBlockPos(UInt32 InBlockIndex)
        {
            var blockPos = new BlockPosition();
            blockPos.Y = (UInt16)(InBlockIndex / StepY);
            InBlockIndex -= blockPos.Y * StepY;
            blockPos.Z = (UInt16)(InBlockIndex / StepZ);
            InBlockIndex -= blockPos.Z * StepZ;
            blockPos.X = (UInt16)InBlockIndex;
            return blockPos;
        }

        /// <summary>
        /// Returns the first CHECKSUM_LENGTH characters of HashText, or an empty string when no
        /// hash is set.
        /// </summary>
        public String GetChecksumText()
        {
            if (!String.IsNullOrEmpty(HashText))
                return HashText.Substring(0, CHECKSUM_LENGTH);
            else
                return String.Empty;
        }

        /// <summary>
        /// Flattens block coordinates; with Size = {4, 3, 5}, position (1, 2, 3) maps to 2*20 + 3*4
        /// + 1 = 53.
        /// </summary>
        public UInt32 GetPositionIndex(UInt16 InX, UInt16 InY, UInt16 InZ) => (UInt32)(InY * StepY + InZ * StepZ + InX);

        /// <summary>
        /// The insert runs only when the removal succeeded, so an empty or Permanent position
        /// returns false unchanged. If the removal succeeds and the insert is then refused, the
        /// position is left empty.
        /// </summary>
        public Boolean ReplaceBlock(UInt32 InIndex, UInt16 InTypeId)
        {
            return RemoveBlock(InIndex) && InsertBlock(InIndex, InTypeId);
        }

        /// <summary>
        /// Creates a block of the type at BlockTypeList[InTypeId] and inserts it. Throws while
        /// loading or busy; on a server the insert is refused when an actor overlaps the target
        /// block.
        /// </summary>
        public Boolean InsertBlock(UInt32 InIndex, UInt16 InTypeId)
        {
            if (IsLoading)
            {
                throw new InvalidOperationException(nameof(IsLoading));
            }
            else if (IsBusy)
            {
                throw new InvalidOperationException(nameof(IsBusy));
            }
            // Block coordinates, not world units: IsBlockedByActors scales by BlockSize itself.
            Vector3 position = GetBlockPos(InIndex).ToVector3();
            if (IsServer && IsBlockedByActors(ref position))
            {
                return false;
            }
            var block = ObjectManager.CreateInstance(BlockTypeList[InTypeId].ClassType, InIndex, InTypeId) as Block;
            return InsertBlock(block);
        }

        /// <summary>
        /// Removes the block at a flat index, returning false when the position is empty or its
        /// type is Permanent, so Border blocks survive. Throws while loading or busy.
        /// </summary>
        public Boolean RemoveBlock(UInt32 InIndex)
        {
            if (IsLoading)
            {
                throw new InvalidOperationException(nameof(IsLoading));
            }
            else if (IsBusy)
            {
                throw new InvalidOperationException(nameof(IsBusy));
            }
            if (!FindBlock(InIndex, out Block block) || !IsDestroyable(block))
            {
                return false;
            }
            return RemoveBlock(block);
        }

        /// <summary>
        /// Looks a block up in Root by index; the lookup point is offset by half of BlockSize on
        /// each axis from the result of ToSizedVector3. OutResult is null when the tree reports no
        /// match.
        /// </summary>
        public Boolean FindBlock(UInt32 InBlockIndex, out Block OutResult)
        {
            Vector3 position = GetBlockPos(InBlockIndex).ToSizedVector3() + new Vector3(BlockSize * 0.5f);
            OutResult = null;
            return Root.FindBlock(InBlockIndex, ref position, ref OutResult);
        }

        public Boolean FindNode(UInt32 InBlockIndex, out TreeNode OutResult)
        {
            Vector3 position = GetBlockPos(InBlockIndex).ToSizedVector3() + new Vector3(BlockSize * 0.5f);
            OutResult = null;
            return Root.FindNode(InBlockIndex, ref position, ref OutResult);
        }

        /// <summary>
        /// Returns true as soon as any Blocking block lies inside the box; uses the same outside
        /// test and clamping as GetIntersectingBlocks but stops at the first hit and skips the
        /// IsLoaded check.
        /// </summary>
        public Boolean IsIntersectingBlocks(BoundingBox InCollisionBox)
        {
            if (InCollisionBox == null)
            {
                throw new ArgumentNullException(nameof(InCollisionBox));
            }
            var mapSize = new Vector3(Size[0], Size[1], Size[2]) * BlockSize;
            if (InCollisionBox.Max.X < 0f || InCollisionBox.Max.Y < 0f || InCollisionBox.Max.Z < 0f)
            {
                return false;
            }
            else if (InCollisionBox.Min.X > mapSize.X || InCollisionBox.Min.Y > mapSize.Y || InCollisionBox.Min.Z > mapSize.Z)
            {
                return false;
            }
            else
            {
                InCollisionBox.Clamp(Vector3.Zero, mapSize - Vector3.One * BlockSize);
                var posA = new BlockPosition(InCollisionBox.Min);
                var posB = new BlockPosition(InCollisionBox.Max);
                for (UInt16 i = posA.X; i <= posB.X; ++i)
                {
                    for (UInt16 j = posA.Y; j <= posB.Y; ++j)
                    {
                        for (UInt16 k = posA.Z; k <= posB.Z; ++k)
                        {
                            if (FindBlock(GetPositionIndex(i, j, k), out Block block) && BlockTypeList[block.TypeId].Flags.HasFlag(EBlockFlags.Blocking))
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Null counts as not destroyable, so RemoveBlock(UInt32) returns false for empty positions
        /// through either test.
        /// </summary>
        public Boolean IsDestroyable(Block InBlock) => InBlock != null && !BlockTypeList[InBlock.TypeId].Flags.HasFlag(EBlockFlags.Permanent);

        /// <summary>
        /// Expects block coordinates. Positions outside the grid are reported as not blocked;
        /// InsertBlock(Block) then rejects them through its own bounds test.
        /// </summary>
        public Boolean IsBlockedByActors(ref Vector3 InPosition)
        {
            if (!IsInBounds(ref InPosition))
            {
                return false;
            }
            else
            {
                // Builds the box of the block at InPosition in world units before asking every
                // actor.
                var blockBox = new BoundingBox(InPosition * BlockSize, Vector3.One * BlockSize);
                return IsBlockedByActors(blockBox);
            }
        }

        public Boolean IsBlockedByActors(BoundingBox InBox)
        {
            foreach (Actor actor in SharedCore.Actors)
            {
                if (actor.IsBlockedBy(InBox))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Like IsBlockedByActors but only checks the pawns of connected players, skipping players
        /// without a pawn.
        /// </summary>
        public Boolean IsBlockedByPlayers(BoundingBox InBox)
        {
            foreach (Player player in SharedCore.Players)
            {
                if (player.Pawn != null && player.Pawn.IsBlockedBy(InBox))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Block coordinates are valid when 0 &lt;= value &lt; Size on each axis; a value of
        /// exactly Size[n] is outside.
        /// </summary>
        public Boolean IsInBounds(ref Vector3 InPosition)
        {
            if (InPosition.X < 0f || InPosition.Y < 0f || InPosition.Z < 0f || InPosition.X >= Size[0] || InPosition.Y >= Size[1] || InPosition.Z >= Size[2])
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Computed in 64-bit so the product of the three sizes cannot overflow before the
        /// comparison.
        /// </summary>
        public Boolean IsInBounds(UInt32 InIndex) => (Int64)InIndex < (Int64)Size[0] * (Int64)Size[1] * (Int64)Size[2];

        /// <summary>
        /// True whenever Root holds any block at the index, whatever its type.
        /// </summary>
        public Boolean IsPositionUsed(UInt32 InBlockIndex) => FindBlock(InBlockIndex, out Block block);

        public Boolean IsPositionBlocked(UInt32 InBlockIndex)
        {
            return FindBlock(InBlockIndex, out Block block) && BlockTypeList[block.TypeId].Flags.HasFlag(EBlockFlags.Blocking);
        }

        /// <summary>
        /// Allocates the type registry and block lists and wraps them in read-only views that
        /// follow later changes, since the views wrap the live lists. Clients also register as
        /// SharedCore.World and prepare the autosave timer, which PostLoad starts.
        /// </summary>
        protected override void Created()
        {
            base.Created();
            UpdateSettings(null);
            _BlockTypeDict = new Dictionary<String, BlockType>();
            _BlockTypeList = new List<BlockType>();
            _PlayerStartList = new List<PlayerStart>();
            _TeleporterList = new List<Teleporter>();
            _PendingTasks = new List<BuildTask>();
            BlockTypeDict = new ReadOnlyDictionary<String, BlockType>(_BlockTypeDict);
            BlockTypeList = new ReadOnlyCollection<BlockType>(_BlockTypeList);
            PlayerStarts = new ReadOnlyCollection<PlayerStart>(_PlayerStartList);
            Teleporters = new ReadOnlyCollection<Teleporter>(_TeleporterList);
            if (IsClient)
            {
                SharedCore.World = this;
                AutoSaveTimer = new System.Timers.Timer
                {
                    Interval = SharedCore.Config.AutoSaveWorldInterval * 1000
                };
                AutoSaveTimer.Elapsed += delegate
                {
                    // Elapsed runs off the world's context, so the save is posted to Context;
                    // without a context the tick is skipped.
                    Context?.Post(_ => SaveAsync(null), null);
                };
            }
        }

        protected override void Destroyed()
        {
            base.Destroyed();
            // Cleared on both server and client, although only clients set it in Created.
            SharedCore.World = null;
            if (IsClient)
            {
                AutoSaveTimer?.Stop();
                Root?.Dispose();
            }
        }

        /// <summary>
        /// With team spawns off every start is valid; otherwise the start's TeamIndex must match
        /// the player's.
        /// </summary>
        protected virtual Boolean IsValidSpawn(PlayerStart InStart, PlayerState InPS) => !ServerCore.Game.TeamBasedSpawns || InStart.TeamIndex == InPS.TeamIndex;

        protected virtual void GetDefaultSpawnView(PlayerState InPS, out Vector3 OutPosition, out Quaternion OutRotation)
        {
            // The centre of the map in world units; for a 64 × 32 × 64 grid with a BlockSize of 57
            // it is (1824, 912, 1824).
            OutPosition = new Vector3(Size[0] * BlockSize * 0.5f, Size[1] * BlockSize * 0.5f, Size[2] * BlockSize * 0.5f);
            OutRotation = Quaternion.Identity;
        }

        protected virtual void GetRandomSpawnView(PlayerState InPS, out Vector3 OutPosition, out Quaternion OutRotation)
        {
            if (ServerCore.Game == null)
            {
                throw new InvalidOperationException(nameof(ServerCore.Game));
            }
            // Chooses uniformly among the starts that pass IsValidSpawn, ignoring where players
            // are.
            List<PlayerStart> candidates = _PlayerStartList.Where(X => IsValidSpawn(X, InPS)).ToList();
            if (candidates.Count <= 0)
            {
                GetDefaultSpawnView(InPS, out OutPosition, out OutRotation);
            }
            else
            {
                var index = SharedCore.Random.Next(0, candidates.Count);
                PlayerStart start = candidates[index];
                OutPosition = start.GetStartPosition(this);
                OutRotation = start.GetStartRotation();
            }
        }

        /// <summary>
        /// Runs tasks in queue order; a task added while another executes is appended and runs in
        /// the same pass.
        /// </summary>
        protected override void ProcessPendingTasks()
        {
            while (_PendingTasks.Count > 0)
            {
                _PendingTasks[0].Execute();
                // The task is removed only after Execute returns, so an exception leaves it at the
                // head of the queue.
                _PendingTasks.RemoveAt(0);
            }
        }

        protected override void PostLoad()
        {
            // Root is null when LoadData stopped early, for example after a client disconnected on
            // an invalid map, so nothing else runs.
            if (Root == null)
            {
                return;
            }

            base.PostLoad();

            ProcessPendingTasks();

            if (IsClient)
            {
                foreach (Actor actor in SharedCore.Actors)
                {
                    actor.OnWorldLoaded(this);
                }

                if (ShouldAutoSave && SharedCore.Config.AutoSaveWorldEnabled)
                {
                    AutoSaveTimer.Start();
                }
            }

            // A server map without player starts gets one at (SizeX / 2, 2, SizeZ / 2). Removing
            // through the protected RemoveBlock(Block) skips the Permanent check, so whatever
            // occupies that spot is replaced.
            if (IsServer && _PlayerStartList.Count <= 0)
            {
                UInt32 blockIndex = GetPositionIndex((UInt16)(Size[0] / 2), 2, (UInt16)(Size[2] / 2));
                if (FindBlock(blockIndex, out Block block))
                {
                    RemoveBlock(block);
                }
                InsertBlock(CreateBlock(BlockIds.PlayerStart, blockIndex));
            }
        }

        protected override void PreRenderMeshes(Single InDeltaTime)
        {
            base.PreRenderMeshes(InDeltaTime);
            RenderNodes(InDeltaTime);
        }

        /// <summary>
        /// Draws the tree through the shared model renderer and records the triangle count, node
        /// count and sort time reported for this frame.
        /// </summary>
        private void RenderNodes(Single InDeltaTime)
        {
            PBR_ModelRenderer renderer = GameCore.ModelRenderer;
            renderer.Begin();
            Int32 triangles = 0, rendered = 0;
            Root.Render(ref triangles, ref rendered);
            renderer.End();
            NodeSortTime = renderer.SortTime;
            NumNodeTriangles = triangles;
            NumNodesRendered = rendered;
        }

        /// <summary>
        /// Draws a centred two-line load screen and presents it immediately, so progress shows
        /// while LoadData blocks the thread. With a 1920 × 1080 window, a 200 × 30 title and a
        /// 20-pixel info line, the title lands at (860, 515) and the info line at y = 545.
        /// </summary>
        private void RenderLoadScreen(String InInfoText)
        {
            Size sizeA = TextRenderer.MeasureText(SharedCore.Language.ClientLoading, GameCore.Instance.ChatFont);
            Size sizeB = TextRenderer.MeasureText(InInfoText, GameCore.Instance.DesktopFont);
            var screenSize = new Size(GameCore.Instance.Graphics.Width / 2, GameCore.Instance.Graphics.Height / 2);
            var posA = new Vector2(screenSize.Width - sizeA.Width / 2, screenSize.Height - (sizeA.Height + sizeB.Height) / 2);
            var posB = new Vector2(screenSize.Width - sizeB.Width / 2, posA.Y + sizeA.Height);
            GameCore.Instance.Graphics.Clear(Color.Black, EClearFlags.Color | EClearFlags.Depth);
            GameCore.SpriteRenderer.Begin();
            TextRenderer.DrawText(GameCore.SpriteRenderer, SharedCore.Language.ClientLoading, GameCore.Instance.ChatFont, posA, Vector4.One);
            TextRenderer.DrawText(GameCore.SpriteRenderer, InInfoText, GameCore.Instance.DesktopFont, posB, Vector4.One);
            GameCore.SpriteRenderer.End();
            GameCore.Instance.Graphics.Present();
        }

        /// <summary>
        /// Builds the save stream on a worker task; the map is packed by Map.CreateStreamFrom from
        /// the collected blocks and their bounds.
        /// </summary>
        protected override Task<MemoryStream> GetStreamAsync(WorldSaveOptions InOptions)
        {
            return Task.Factory.StartNew(() =>
            {
                var options = InOptions as CubyWorldSaveOptions;
                options = options == null ? new CubyWorldSaveOptions() : options;
                // The selection is used only when the options ask for it and one exists; otherwise
                // the whole map is written.
                Boolean wholeMap = !options.OnlySelection || !_HasSelection;
                BlockPosition min = _SelectionMin, max = _SelectionMax;
                if (wholeMap)
                {
                    // Starts at Y = 1 because layer 0 holds the Border blocks that
                    // CreateWorldBorder rebuilds on every load.
                    min = new BlockPosition(0, 1, 0);
                    max = new BlockPosition((UInt16)(Size[0] - 1), (UInt16)(Size[1] - 1), (UInt16)(Size[2] - 1));
                }
                if (options.Crop && wholeMap)
                {
                    // Cropping starts from an inverted range so GetCroppedMinMax can shrink min
                    // and grow max to the occupied blocks; it applies only to whole-map saves.
                    min = new BlockPosition(UInt16.MaxValue, UInt16.MaxValue, UInt16.MaxValue);
                    max = new BlockPosition(0, 0, 0);
                    Root.GetCroppedMinMax(ref min, ref max);
                }
                var blocks = new List<Block>();
                Root.AddBlocks(blocks, options.Crop, ref min, ref max);
                return Map.CreateStreamFrom(this, options, blocks, min, max);
            });
        }

        /// <summary>
        /// Loads a map stream: registers block types, imports and validates the chunks, sizes the
        /// grid, creates Root, lays the border and inserts each block through InsertBlock(Block),
        /// which skips the IsLoading and IsBusy checks. Clients show progress and build node
        /// geometry at the end.
        /// </summary>
        protected override void LoadData(MemoryStream InStream, WorldLoadOptions InOptions)
        {
            var options = InOptions as CubyWorldLoadOptions;
            options = options == null ? new CubyWorldLoadOptions() : options;
            if (IsClient)
            {
                // One shared vertex buffer of 65535 entries handed to Root.Build later in this
                // method.
                BuildVertices = new VertexPos3Nor3Tan3Tex2[UInt16.MaxValue];
                RenderLoadScreen(SharedCore.Language.ClientTextures);
            }
            // Registration order fixes each BlockType.Id, and RegisterBlockType adds to a
            // dictionary that throws on a duplicate identifier, so this runs once per world
            // instance.
            RegisterDefaultBlocks();
            if (IsClient)
            {
                RenderLoadScreen(SharedCore.Language.ClientDecompress);
            }
            using(var ms = GetDecompressedStream(InStream, options))
            {
                Map map = MapImporterFactory.Create().Load(ms);
                MapHeaderChunk header = map.HeaderChunk;
                List<MapBlockType> blockTypes = map.TypesChunk?.TypeList;
                List<MapBlockData> blockData = map.DataChunk?.DataList;
                List<MapBlock> blocks = map.BlocksChunk?.BlockList;
                // Any missing chunk makes the map unusable: a client disconnects and returns with
                // Root still null, while a server throws.
                if (header == null || blockTypes == null || blockData == null || blocks == null)
                {
                    if (IsClient)
                    {
                        GameCore.DisconnectClient(ref GameCore.Client, EDisconnectReason.InvalidWorld);
                        return;
                    }
                    else
                    {
                        throw new FormatException("NewMap");
                    }
                }
                else
                {
                    SetSizes(header.BlockSize, header.SizeX, header.SizeY, header.SizeZ);
                    // The tree root spans the next power of two per axis; a 100 × 64 × 33 grid
                    // gets a 128 × 64 × 64 block root, scaled to world units by BlockSize.
                    Vector3 rootSize = new Vector3(GetNextPower2(header.SizeX), GetNextPower2(header.SizeY), GetNextPower2(header.SizeZ));
                    Root = new TreeNode(this, null, new BoundingBox(Vector3.Zero, rootSize * BlockSize));
                    if (IsClient)
                    {
                        RenderLoadScreen(SharedCore.Language.ClientBorder);
                    }
                    // Runs before the imported blocks so the Y = 0 layer is always Border;
                    // imported blocks at those indices are rejected because the positions are
                    // taken.
                    CreateWorldBorder();
                    if (IsClient)
                    {
                        RenderLoadScreen(SharedCore.Language.ClientWorld);
                    }
                    foreach (MapBlock block in blocks)
                    {
                        // Records whose type index has no matching type entry are skipped.
                        if (block.TypeIndex < blockTypes.Count)
                        {
                            MapBlockType type = blockTypes[(Int32)block.TypeIndex];
                            MapDataBlock dataBlock = block as MapDataBlock;
                            // A data index past the end of the data list loads the block without a
                            // payload.
                            MapBlockData data = dataBlock != null && dataBlock.DataIndex < blockData.Count ? blockData[(Int32)dataBlock.DataIndex] : null;
                            Block mapBlock = CreateBlock(block, type, data);
                            // CreateBlock returns null for unregistered identifiers, and
                            // InsertBlock ignores null, so unknown types are dropped.
                            InsertBlock(mapBlock);
                        }
                    }
                }
            }
            if (IsClient)
            {
                RenderLoadScreen(SharedCore.Language.ClientNodes);
                // Geometry is built once after every block is inserted.
                Root.Build(BuildVertices);
            }
        }
        /// <summary>
        /// Writes the map to MapDirectory + name + ".map", using the world's Name when the options
        /// give none. An empty name, or a path that resolves outside the map directory, makes it
        /// return without writing or messaging.
        /// </summary>
        protected override async Task SaveDataAsync(WorldSaveOptions InOptions)
        {
            var options = InOptions as CubyWorldSaveOptions;
            options = options == null ? new CubyWorldSaveOptions() : options;
            if (options.Name == null)
            {
                options.Name = Name;
            }
            if (String.IsNullOrEmpty(options.Name))
            {
                return;
            }
            // Plain concatenation, so MapDirectory needs its own trailing separator for the file
            // to land inside it.
            String fileName = SharedCore.Config.MapDirectory + options.Name + FILE_EXTENSION;
            if (!IsInMapDirectory(fileName))
            {
                return;
            }
            options.IsSaveData = true;
            var nameBuffer = new NetBuffer(Array.Empty<Byte>());
            nameBuffer.AppendString(options.Name);
            GameCore.Player?.ClientLocalizedMessage(typeof(GameMessage), (Int32)GameMessage.ID.SavingWorld, null, null, null, nameBuffer);
            Directory.CreateDirectory(SharedCore.Config.MapDirectory);
            using (var mem = await GetStreamAsync(options))
            {
                // Rewound before copying so the full stream is written; FileMode.Create replaces
                // any existing file.
                mem.Position = 0;
                using (var fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    await mem.CopyToAsync(fileStream);
                }
            }
            GameCore.Player?.ClientLocalizedMessage(typeof(GameMessage), (Int32)GameMessage.ID.SavedWorld, null, null, null, null);
        }
        /// <summary>
        /// Adds a block to Root and to the matching special list. Returns false for null,
        /// out-of-range or occupied positions, and on a server for a second MapSettings block while
        /// one is active.
        /// </summary>
        protected virtual Boolean InsertBlock(Block InBlock)
        {
            if (InBlock == null || !IsInBounds(InBlock.Position) || IsPositionUsed(InBlock.Position))
            {
                return false;
            }
            if (IsServer && Settings != null && InBlock is MapSettings)
            {
                return false;
            }
            if (IsClient)
            {
                // Neighbour visibility is updated before the tree insert, and also when the insert
                // fails.
                Block.UpdateVisibility(InBlock, GetSurroundingBlocks(InBlock.Position));
            }
            var success = Root.Insert(InBlock);
            if (success)
            {
                if (InBlock is PlayerStart)
                {
                    _PlayerStartList.Add((PlayerStart)InBlock);
                }
                else if (InBlock is Teleporter)
                {
                    _TeleporterList.Add((Teleporter)InBlock);
                }
                else if (InBlock is MapSettings)
                {
                    // Inserting a MapSettings block applies its lighting and colours at once.
                    UpdateSettings((MapSettings)InBlock);
                }
            }
            return success;
        }

        /// <summary>
        /// Removes a block from Root and its special list without the Permanent check that
        /// RemoveBlock(UInt32) applies.
        /// </summary>
        protected virtual Boolean RemoveBlock(Block InBlock)
        {
            if (InBlock == null || !IsPositionUsed(InBlock.Position))
            {
                return false;
            }
            if (IsClient)
            {
                // Passing null tells the neighbours the position is becoming empty.
                Block.UpdateVisibility(null, GetSurroundingBlocks(InBlock.Position));
            }
            var success = Root.Remove(InBlock);
            if (success)
            {
                if (InBlock is PlayerStart)
                {
                    _PlayerStartList.Remove((PlayerStart)InBlock);
                }
                else if (InBlock is Teleporter)
                {
                    _TeleporterList.Remove((Teleporter)InBlock);
                }
                else if (InBlock is MapSettings)
                {
                    // Removing the settings block restores the default lighting and colours.
                    UpdateSettings(null);
                }
            }
            return success;
        }

        /// <summary>
        /// Each call appends one type, so reordering these lines changes every BlockType.Id and the
        /// indices BlockTypeList is read by.
        /// </summary>
        protected virtual void RegisterDefaultBlocks()
        {
            RegisterBlockType<EnvBlock>(BlockIds.Border, "Border", ENV_GROUP, EBlockFlags.Permanent | EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.Selection, "Selection", ENV_GROUP, EBlockFlags.Permanent, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.SelectionAdd, "SelectionAdd", ENV_GROUP, EBlockFlags.Permanent, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.SelectionReplace, "SelectionReplace", ENV_GROUP, EBlockFlags.Permanent, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.Stone, "Stone", ENV_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.Wood, "Wood", ENV_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.Brick, "Brick", ENV_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.Dirt, "Dirt", ENV_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.Sand, "Sand", ENV_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.Grass, "Grass", ENV_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.Bark, "Bark", ENV_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.Books, "Books", ENV_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.Ice, "Ice", ENV_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.Glass, "Glass", WINDOW_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.WindowPatternBlack, "WindowPatternBlack", WINDOW_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.WindowPatternWhite, "WindowPatternWhite", WINDOW_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.WindowSimpleBlack, "WindowSimpleBlack", WINDOW_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.WindowSimpleWhite, "WindowSimpleWhite", WINDOW_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.WindowThinBlack, "WindowThinBlack", WINDOW_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.WindowThinWhite, "WindowThinWhite", WINDOW_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.TileBlack, "TileBlack", TILE_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.TileCyan, "TileCyan", TILE_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.TileDarkBlue, "TileDarkBlue", TILE_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.TileDarkGreen, "TileDarkGreen", TILE_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.TileDarkOrange, "TileDarkOrange", TILE_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.TileGray, "TileGray", TILE_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.TileLightBlue, "TileLightBlue", TILE_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.TileLightGreen, "TileLightGreen", TILE_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.TileLightOrange, "TileLightOrange", TILE_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.TilePeach, "TilePeach", TILE_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.TilePink, "TilePink", TILE_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.TilePurple, "TilePurple", TILE_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.TileRed, "TileRed", TILE_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.TileWhite, "TileWhite", TILE_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.TileYellow, "TileYellow", TILE_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.WoolBlack, "WoolBlack", WOOL_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.WoolCyan, "WoolCyan", WOOL_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.WoolDarkBlue, "WoolDarkBlue", WOOL_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.WoolDarkGreen, "WoolDarkGreen", WOOL_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.WoolDarkOrange, "WoolDarkOrange", WOOL_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.WoolGray, "WoolGray", WOOL_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.WoolLightBlue, "WoolLightBlue", WOOL_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.WoolLightGreen, "WoolLightGreen", WOOL_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.WoolLightOrange, "WoolLightOrange", WOOL_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.WoolPeach, "WoolPeach", WOOL_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.WoolPink, "WoolPink", WOOL_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.WoolPurple, "WoolPurple", WOOL_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.WoolRed, "WoolRed", WOOL_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.WoolWhite, "WoolWhite", WOOL_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.WoolYellow, "WoolYellow", WOOL_GROUP, EBlockFlags.Blocking, REVISION);
            RegisterBlockType<MapSettings>(BlockIds.MapSettings, "MapSettings", SPECIAL_GROUP, EBlockFlags.Hidden, REVISION);
            RegisterBlockType<EnvBlock>(BlockIds.Blocker, "Blocker", SPECIAL_GROUP, EBlockFlags.Blocking | EBlockFlags.Hidden, REVISION);
            RegisterBlockType<Lava>(BlockIds.Lava, "Lava", SPECIAL_GROUP, EBlockFlags.None, REVISION);
            RegisterBlockType<Energizer>(BlockIds.Energizer, "Energizer", SPECIAL_GROUP, EBlockFlags.None, REVISION);
            RegisterBlockType<PlayerStart>(BlockIds.PlayerStart, "PlayerStart", SPECIAL_GROUP, EBlockFlags.Hidden, REVISION);
            RegisterBlockType<Teleporter>(BlockIds.Teleporter, "Teleporter", SPECIAL_GROUP, EBlockFlags.None, REVISION);
            RegisterBlockType<JumpPad>(BlockIds.JumpPad, "JumpPad", SPECIAL_GROUP, EBlockFlags.None, REVISION);
            RegisterBlockType<Flag>(BlockIds.Flag, "Flag", SPECIAL_GROUP, EBlockFlags.Hidden, REVISION);
            RegisterBlockType<CoursePlayerStart>(BlockIds.CoursePlayerStart, "CoursePlayerStart", SPECIAL_GROUP, EBlockFlags.Hidden, REVISION);
            RegisterBlockType<CourseTimerStart>(BlockIds.CourseTimerStart, "CourseTimerStart", SPECIAL_GROUP, EBlockFlags.Hidden, REVISION);
            RegisterBlockType<CourseTimerStop>(BlockIds.CourseTimerStop, "CourseTimerStop", SPECIAL_GROUP, EBlockFlags.Hidden, REVISION);
            RegisterBlockType<CourseCheckpoint>(BlockIds.CourseCheckpoint, "CourseCheckpoint", SPECIAL_GROUP, EBlockFlags.Hidden, REVISION);

        }

        /// <summary>
        /// Creates a type whose Id equals the current list count and adds it to both the dictionary
        /// and the list; Dictionary.Add throws on a duplicate identifier.
        /// </summary>
        protected virtual void RegisterBlockType<T>(String InIdentifier, String InTextureName, String InGroup, EBlockFlags InFlags, UInt32 InRevision) where T : Block
        {
            var blockType = new BlockType(typeof(T), InIdentifier, InTextureName, InGroup, InFlags, InRevision, (UInt16)_BlockTypeList.Count);
            _BlockTypeDict.Add(InIdentifier, blockType);
            _BlockTypeList.Add(blockType);
        }

        /// <summary>
        /// Validates each axis against MIN_SIZE..MAX_SIZE, then stores the sizes and strides used
        /// for indexing. For 4 × 3 × 5: StepX = 1, StepZ = 4 and StepY = 4 × 5 = 20.
        /// </summary>
        protected void SetSizes(UInt32 InBlockSize, UInt16 InX, UInt16 InY, UInt16 InZ)
        {
            if (InX < MIN_SIZE || InX > MAX_SIZE)
            {
                throw new ArgumentOutOfRangeException(nameof(InX));
            }
            else if (InY < MIN_SIZE || InY > MAX_SIZE)
            {
                throw new ArgumentOutOfRangeException(nameof(InY));
            }
            else if (InZ < MIN_SIZE || InZ > MAX_SIZE)
            {
                throw new ArgumentOutOfRangeException(nameof(InZ));
            }
            else
            {
                BlockSize = InBlockSize;
                Size = new UInt16[3] { InX, InY, InZ };
                StepX = 1;
                StepY = (UInt32)Size[0] * Size[2];
                StepZ = Size[0];
            }
        }
        /// <summary>
        /// Resolves both paths and checks that the file path starts with the map directory, so a
        /// name such as "../x" resolving elsewhere is rejected. The comparison ignores case.
        /// </summary>
        private static Boolean IsInMapDirectory(String InFileName)
        {
            // Appending the extension makes GetDirectoryName return MapDirectory itself when it
            // ends with a separator: "maps/" becomes "maps/.map", whose directory is "maps".
            String baseDir = Path.GetDirectoryName(Path.GetFullPath(SharedCore.Config.MapDirectory + FILE_EXTENSION));
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // The trailing separator stops a sibling such as "maps2" matching the prefix
                // "maps".
                baseDir += Path.DirectorySeparatorChar;
            }
            String fullPath = Path.GetFullPath(InFileName);
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Doubles from 1 until reaching InNum: 100 gives 128, 64 gives 64, and 1 or any smaller
        /// value gives 1.
        /// </summary>
        private Int32 GetNextPower2(Int32 InNum)
        {
            var num = 1;
            while (num < InNum)
            {
                num = num << 1;
            }
            return num;
        }

        /// <summary>
        /// Fills the whole Y = 0 layer, whose indices run from 0 to SizeX*SizeZ - 1 because Y is
        /// the outermost axis; a 4 × 3 × 5 grid gets 20 Border blocks.
        /// </summary>
        private void CreateWorldBorder()
        {
            Int32 numBlocks = Size[0] * Size[2];
            for (UInt32 i = 0; i < numBlocks; ++i)
            {
                InsertBlock(CreateBlock(BlockIds.Border, i));
            }
        }
    }
}
