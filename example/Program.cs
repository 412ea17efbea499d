using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace ZenraTec
{
    /// <summary>
    /// Does the link program's part: hands each character file on to the plug-in, in order
    /// </summary>
    class Program
    {
        /// <summary>
        /// Reads the data folder from the first argument and each character file from the rest.
        /// </summary>
        static void Main(string[] args)
        {
            // Ends the folder with exactly one separator, because DataFile joins folder and file
            // name by plain concatenation.
            string dataFolder = Path.TrimEndingDirectorySeparator(args[0]) + Path.DirectorySeparatorChar;
            // One instance serves every file, so its stats persist and unchanged values are not
            // rewritten.
            ILinkData linkData = new DnD5eLinkData();

            foreach (string file in args.Skip(1))
            {
                Dictionary<string, dynamic> data = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(File.ReadAllText(file));
                linkData.ProcessData(data, dataFolder);
            }
        }
    }
}
