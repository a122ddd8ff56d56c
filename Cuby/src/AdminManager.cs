/*
 * Holds the configured admin accounts. The generic SetConfigDefaults hands this object to
 * SharedCore, while the parameterless one resets AdminUsers to a one-element array holding a
 * single default account.
 */
using dalbeVia.Config;


namespace Cuby
{
    public class AdminManager : ICubyConfigClass
    {
        #region Properties
        [ConfigVariable]
        public AdminUser[] AdminUsers
        {
            get;
            private set;
        }
        #endregion

        #region ConfigClass (ICubyConfigClass)
        public virtual void SetConfigDefaults<T>(ConfigManager<T> InManager) where T : ConfigVariableBase
        {
            SharedCore.SetConfigDefaults<T>(this, InManager);
        }
        public virtual void SetConfigDefaults()
        {
            AdminUsers = new AdminUser[]
            {
                new AdminUser("Admin", "Admin"),
            };
        }
        public virtual void SetLanguageDefaults()
        {
        }
        #endregion
    }
}
