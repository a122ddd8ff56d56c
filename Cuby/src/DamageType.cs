/*
 * Base for damage kinds. Each is a config class whose config defaults are set through SharedCore,
 * and its death sound passes through the overridable ModifyDeathSound unchanged unless overridden.
 * Its killed and suicide texts are localization variables reset to empty.
 */
using dalbeVia;
using dalbeVia.Config;

namespace Cuby
{
    public abstract class DamageType : ICubyConfigClass
    {
        public void SetConfigDefaults<T>(ConfigManager<T> InManager)
            where T : ConfigVariableBase
        {
            SharedCore.SetConfigDefaults(this, InManager);
        }

        public virtual string ModifyDeathSound(string InDeathSound)
        {
            return InDeathSound;
        }

        public virtual void SetConfigDefaults()
        {
        }

        [LocalizationVariable]
        public string KilledText { get; set; }

        [LocalizationVariable]
        public string SuicideText { get; set; }

        public virtual void SetLanguageDefaults()
        {
            KilledText = string.Empty;
            SuicideText = string.Empty;
        }
    }
}
