using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace dalbeVia.Core
{
    public static class UpdateHelper
    {
        /// <summary>
        /// The form that an update server is asked with: the product, one "path|hash" line for each
        /// game file, and the endings of files the user makes, which an update never touches.
        /// </summary>
        public static FormUrlEncodedContent GetCheckData(string InProductName, List<GameFile> InGameFiles, string[] InUserFiles)
        {
            StringBuilder Files = new StringBuilder();
            foreach (GameFile File in InGameFiles)
                Files.Append(File.FileName).Append('|').Append(File.Hash).Append('\n');

            return new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "Product", InProductName },
                { "Files", Files.ToString() },
                { "UserFiles", string.Join("|", InUserFiles) },
            });
        }
    }
}
