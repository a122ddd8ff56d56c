namespace Cuby;


/// <summary>
/// Face indexes in the order of Block.Normals and the Block face bits (1 << index).
/// </summary>
public enum ENeighborFaceIndex: int {
	Left = 0,
	Right = 1,
	Down = 2,
	Up = 3,
	Front = 4,
	Back = 5
}
