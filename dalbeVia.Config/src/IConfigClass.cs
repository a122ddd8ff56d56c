/*
 * Config classes implement this to fill in defaults before a manager reads them.
 */
namespace dalbeVia.Config;

public interface IConfigClass
{
    void SetConfigDefaults<T>(ConfigManager<T> InManager) where T : ConfigVariableBase;
}
