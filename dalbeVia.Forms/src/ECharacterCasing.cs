/*
 * Three casing values, numbered zero to two: Normal, Upper, Lower.
 */
namespace dalbeVia.Forms
{
	public enum ECharacterCasing
	{
		Normal,
		Upper,
		Lower,
	}
}
