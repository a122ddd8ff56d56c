/*
 * Settings tabs a setting can be placed on, numbered 0 to 6.
 */
namespace Cuby;


public enum ESettingTab: int {
	General = 0,
	Graphics = 1,
	Sound = 2,
	Input = 3,
	Game = 4,
	Files = 5,
	Server = 6
}
