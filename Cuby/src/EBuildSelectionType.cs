/*
 * Two build selection kinds, List and RangeList, numbered 0 and 1.
 */
namespace Cuby;


public enum EBuildSelectionType: int {
	List,
	RangeList
}
