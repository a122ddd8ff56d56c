/*
 * Config class contract that adds calls filling config and language defaults.
 */
namespace Cuby;

using dalbeVia.Config;

public interface ICubyConfigClass: IConfigClass {
	void SetConfigDefaults();
	void SetLanguageDefaults();
}
