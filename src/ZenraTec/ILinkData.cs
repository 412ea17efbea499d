using System.Collections.Generic;

namespace ZenraTec
{
    /// <summary>
    /// DnD5eLinkData keeps stats between calls, so one instance should receive every update.
    /// </summary>
    public interface ILinkData
    {
        /// <summary>
        /// Method the link program calls with each update of a character's stats
        /// </summary>
        void ProcessData(Dictionary<string, dynamic> data, string rootDataFolder);
    }
}
