/*
 * Stores one admin account as a name and password pair, each marked as a config variable; the
 * parameterless constructor leaves both null.
 */
using dalbeVia.Config;

using System;

namespace Cuby
{
    public class AdminUser
    {
        #region Properties
        [ConfigVariable]
        public string Name
        {
            get;
            set;
        }
        [ConfigVariable]
        public string Password
        {
            get;
            set;
        }
        #endregion

        #region Fields
        #endregion

        #region ConstructorsAndDestructors
        public AdminUser()
        {
        }
        /// <summary>
        /// Rejects null for either argument with ArgumentNullException, but empty strings pass
        /// through unchanged.
        /// </summary>
        public AdminUser(string InName, string InPassword)
        {
            if (InName == null)
                throw new ArgumentNullException("InName");
            if (InPassword == null)
                throw new ArgumentNullException("InPassword");

            this.Name = InName;
            this.Password = InPassword;
        }
        #endregion
    }
}
