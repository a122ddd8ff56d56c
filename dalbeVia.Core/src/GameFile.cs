/*
 * Builds a list of files with content hashes: the working directory's top level first, then each
 * given path recursively, skipping files whose path ends with any exclusion. Each GameFile hashes
 * its file as it is constructed.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace dalbeVia.Core
{
    public class GameFile
    {
        public string FileName { get; private set; }
        public string Hash { get; private set; }

        public static List<GameFile> GetGameFiles(string[] InPaths, string[] InExclusions)
        {
            if (InPaths == null)
            {
                throw new ArgumentNullException(nameof(InPaths));
            }
            if (InExclusions == null)
            {
                throw new ArgumentNullException(nameof(InExclusions));
            }

            List<GameFile> Files = new List<GameFile>();
            // "./" is the working directory that AppManager.Setup sets; only its top level is
            // scanned, while the extra paths are walked fully. A file reached through two paths is
            // listed twice, and missing directories are skipped.
            AddGameFiles(Files, "./", InExclusions, true);
            for (int i = 0; i < InPaths.Length; i++)
            {
                AddGameFiles(Files, InPaths[i], InExclusions, false);
            }
            return Files;
        }
        private static void AddGameFiles(List<GameFile> InGameFiles, string InPath, string[] InExclusions, bool InTopOnly)
        {
            if (!Directory.Exists(InPath))
            {
                return;
            }

            string[] InStrings = Directory.GetFiles(InPath, "*.*", InTopOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories);
            foreach (string InString in InStrings)
            {
                // Backslashes become slashes before the ordinal, case-sensitive suffix match, so
                // "./logs\a.txt" becomes "./logs/a.txt" and matches the exclusion "a.txt" or
                // "logs/a.txt".
                string FileName = InString.Replace(@"\", "/");
                bool AddFile = true;
                for (int i = 0; i < InExclusions.Length; i++)
                {
                    if (FileName.EndsWith(InExclusions[i], StringComparison.Ordinal))
                    {
                        AddFile = false;
                        break;
                    }
                }
                if (AddFile)
                {
                    InGameFiles.Add(new GameFile(FileName));
                }
            }
        }

        public GameFile(string InFileName)
        {
            FileName = InFileName;
            // Lowercase hex of the bytes Hashing.SHA512_File returns; the file is read here,
            // during construction.
            Hash = Hashing.SHA512_File(InFileName).ToHexText();
        }
    }
}
