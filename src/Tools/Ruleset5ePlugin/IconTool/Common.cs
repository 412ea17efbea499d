/*
 * Flat record that every kind of dnd5e entry is converted into, so Program can read any candidate
 * icon field by its property name; UsedBy appends a source file path and returns the same instance
 * for chaining.
 */
using System.Collections.Generic;

namespace Ruleset5ePlugin_IconTool
{
   class Common
    {
        public string name { get; set; }
        public string icon { get; set; }
        public string category  { get; set; }

        public List<string> used { get; set; } = new List<string>();

        public string subname { get; set; }
        public string type { get; set; }
        public string subtype  { get; set; }
        public string range  { get; set; }
        public string special { get; set; }

        public Common UsedBy(string name)
        {
            used.Add(name);
            return this;
        }
    }
}
