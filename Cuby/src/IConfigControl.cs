/*
 * Lets a control report the value to store for a config entry.
 */
namespace Cuby;

using dalbeVia.Config;

public interface IConfigControl {
	object GetConfigValue(ConfigEntry InEntry);
}
