/*
 * Holds localized menu and server message strings as public fields tagged with
 * LocalizationVariable, each assigned a group by a constant name. SetConfigDefaults acts only when
 * the shared language manager calls it. It then uses reflection to blank every public instance
 * string field, so a newly added string field is reset without changing that method.
 */
using System.Reflection;
using dalbeVia.Config;

namespace Cuby
{
    public class Language : IConfigClass
    {
        public void SetConfigDefaults<T>(ConfigManager<T> InManager)
            where T : ConfigVariableBase
        {
            // The `as` cast yields null for any manager that is not an
            // XmlConfigManager<LocalizationVariable>. Only the manager held in
            // SharedCore.LanguageManager passes this identity check.
            if (InManager as XmlConfigManager<LocalizationVariable> != SharedCore.LanguageManager)
            {
                return;
            }

            // Only public instance fields are listed. The const group names are static and are
            // never touched, and properties are not fields, so they are not listed either.
            var fields = GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);

            foreach (var field in fields)
            {
                // Fields of any other type are skipped and keep their value; every field declared
                // here is a string, so each one is reset.
                if (field.FieldType != typeof(string))
                {
                    continue;
                }

                // SetValue writes on this instance through reflection, which replaces whatever
                // text the field held with an empty string.
                field.SetValue(this, string.Empty);
            }
        }

        /// <summary>
        /// The group names are constants because attribute arguments must be compile-time
        /// constants.
        /// </summary>
        public const string MenuGroup = "Menu";

        [LocalizationVariable(Group = MenuGroup)]
        public string NoWebServer;

        [LocalizationVariable(Group = MenuGroup)]
        public string TempCopyFailed;

        [LocalizationVariable(Group = MenuGroup)]
        public string GatherGameData;

        [LocalizationVariable(Group = MenuGroup)]
        public string UpdatesChecking;

        [LocalizationVariable(Group = MenuGroup)]
        public string UpdatesAvailable;

        [LocalizationVariable(Group = MenuGroup)]
        public string NoUpdates;

        [LocalizationVariable(Group = MenuGroup)]
        public string NoUpdateAssembly;

        [LocalizationVariable(Group = MenuGroup)]
        public string ClientLostMaster;

        [LocalizationVariable(Group = MenuGroup)]
        public string InvalidAddress;

        [LocalizationVariable(Group = MenuGroup)]
        public string Connecting;

        [LocalizationVariable(Group = MenuGroup)]
        public string WaitReplication;

        [LocalizationVariable(Group = MenuGroup)]
        public string RequestingWorld;

        [LocalizationVariable(Group = MenuGroup)]
        public string UnknownCommand;

        [LocalizationVariable(Group = MenuGroup)]
        public string ScreenShotFailed;

        [LocalizationVariable(Group = MenuGroup)]
        public string ScreenShotSaved;

        [LocalizationVariable(Group = MenuGroup)]
        public string ClientLoading;

        [LocalizationVariable(Group = MenuGroup)]
        public string ClientTextures;

        [LocalizationVariable(Group = MenuGroup)]
        public string ClientDecompress;

        [LocalizationVariable(Group = MenuGroup)]
        public string ClientBorder;

        [LocalizationVariable(Group = MenuGroup)]
        public string ClientWorld;

        [LocalizationVariable(Group = MenuGroup)]
        public string ClientNodes;

        [LocalizationVariable(Group = MenuGroup)]
        public string MapVote;

        [LocalizationVariable(Group = MenuGroup)]
        public string KickVote;

        public const string GameGroup = "Game";

        /// <summary>
        /// Fields from here on belong to the Server group; those above it use Menu.
        /// </summary>
        public const string ServerGroup = "Server";

        [LocalizationVariable(Group = ServerGroup)]
        public string Starting;

        [LocalizationVariable(Group = ServerGroup)]
        public string Started;

        [LocalizationVariable(Group = ServerGroup)]
        public string Stopping;

        [LocalizationVariable(Group = ServerGroup)]
        public string Stopped;

        [LocalizationVariable(Group = ServerGroup)]
        public string GameTypeNotFound;

        [LocalizationVariable(Group = ServerGroup)]
        public string ServerNewMap;

        [LocalizationVariable(Group = ServerGroup)]
        public string ServerLoading;

        [LocalizationVariable(Group = ServerGroup)]
        public string ConnectingMaster;

        [LocalizationVariable(Group = ServerGroup)]
        public string ConnectedMaster;

        [LocalizationVariable(Group = ServerGroup)]
        public string ServerLostMaster;

        [LocalizationVariable(Group = ServerGroup)]
        public string PlayerConnecting;

        [LocalizationVariable(Group = ServerGroup)]
        public string PlayerConnected;

        [LocalizationVariable(Group = ServerGroup)]
        public string PlayerDisconnected;

        [LocalizationVariable(Group = ServerGroup)]
        public string Player;
    }
}
