/*
 * Control kinds a setting can be shown with, Default being 0.
 */
namespace Cuby;


public enum ESettingControlType: int {
	Default = 0,
	CheckBox = 1,
	ComboBox = 2,
	NumericUpDown = 3,
	TextBox = 4,
	Slider = 5
}
