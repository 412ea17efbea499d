/*
 * Turns a flattened character record into a rule-set JSON file for one character, and rewrites
 * that file only when some value has changed. ProcessData picks the character's section set from
 * the static Templates store and passes each top-level entry to ProcessElement. ProcessElement
 * recurses into nested JSON objects and compares each leaf with the per-instance stats cache,
 * keyed by dotted path. A change under a roll-related prefix rebuilds the attacks, saves and
 * skills lists from the whole cache, while any other changed leaf is written to its own file in
 * the data folder. When anything changed, ProcessData writes the sections out as a .DnD5e file;
 * Templates is static, so every instance shares it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZenraTec
{
    public class DnD5eLinkData : ILinkData
    {
        /// <summary>
        /// Local stats storage
        /// </summary>
        private Dictionary<string, System.Object> stats = new Dictionary<string, System.Object>();

        /// <summary>
        /// Path of the mod's overall data folder
        /// </summary>
        private string dataFolder = "";

        /// <summary>
        /// Name of the character/mini
        /// </summary>
        private string name = "";

        /// <summary>
        /// DnD5e Templates JSON segments 
        /// </summary>
        private static class Templates
        {            
            /// <summary>
            /// After ProcessData runs, this refers to the same dictionary object stored in
            /// characters for the current name, so clearing and refilling it in ProcessElement also
            /// updates that character's entry.
            /// </summary>
            public static Dictionary<string, List<string>> sections = new Dictionary<string, List<string>>();

            /// <summary>
            /// Sections of each character, by name; sections is the one of the character being processed
            /// </summary>
            public static Dictionary<string, Dictionary<string, List<string>>> characters = new Dictionary<string, Dictionary<string, List<string>>>();

            /// <summary>
            /// MakeSkillRoll fills the {Name}, {Type} and {Roll} placeholders; the tabs and CRLFs
            /// indent the entry two levels so it sits inside an array of the output file.
            /// </summary>
            public static string skillRoll = "\t\t{\r\n" +
            "\t\t\t\"name\": \"{Name}\",\r\n" +
            "\t\t\t\"type\": \"{Type}\",\r\n" +
            "\t\t\t\"roll\": \"{Roll}\"\r\n" +
            "\t\t}\r\n";

            /// <summary>
            /// Same layout as skillRoll plus a range and a nested link object that carries the
            /// damage roll, filled by MakeAttackRoll.
            /// </summary>
            public static string attackRoll = "\t\t{\r\n" +
            "\t\t\t\"name\": \"{Name}\",\r\n" +
            "\t\t\t\"type\": \"{Type}\",\r\n" +
            "\t\t\t\"roll\": \"{Roll}\",\r\n" +
            "\t\t\t\"range\": \"{Range}\",\r\n" +
            "\t\t\t\"link\":\r\n" +
            "\t\t\t{\r\n" +
            "\t\t\t\t\"name\": \"{DmgName}\",\r\n" +
            "\t\t\t\t\"type\": \"{DmgType}\",\r\n" +
            "\t\t\t\t\"roll\": \"{DmgRoll}\"\r\n" +
            "\t\t\t}\r\n" +
            "\t\t}\r\n";

        }

        /// <summary>
        /// Flag to determine file changes
        /// </summary>
        private bool changed = false;

        /// <summary>
        /// Method to handle character file updates
        /// </summary>
        public void ProcessData(Dictionary<string, dynamic> data, string rootDataFolder)
        {
            // DataFile joins this folder and a file name by plain concatenation, so the folder
            // needs a trailing separator for files to land inside it.
            dataFolder = rootDataFolder;
            // Reset on each call so the character file is rewritten only if this call's data
            // differs from what the cache already holds.
            changed = false;
            name = data.ContainsKey("Name") ? (string)data["Name"] : "Unknown";
            // TryAdd leaves an existing entry alone, so sections built on earlier calls for the
            // same name carry over; a first sighting gets three empty lists.
            Templates.characters.TryAdd(name, new Dictionary<string, List<string>>() { { "attacks", new List<string>() }, { "saves", new List<string>() }, { "skills", new List<string>() } });
            Templates.sections = Templates.characters[name];

            Console.WriteLine("[ " + this.name + " -> Dnd5eLinkData ]");
            // Each top-level entry is prefixed with the character name, so with name "Hero" an
            // entry "AC" becomes the path "Hero.AC".
            foreach (KeyValuePair<string, dynamic> kvp in data)
            {
                ProcessElement((string)data["Name"], kvp);
            }

            // Set by ProcessElement whenever a leaf is new or differs from its cached value.
            if(changed)
            {
                Console.WriteLine("Updating Rule Set 5e Character File '" + data["Name"] + ".DnD5e'");

                string characterFile = DataFile((string)data["Name"] + ".DnD5e");

                // Writing an empty string creates or truncates the file; every later piece is
                // appended in order.
                File.WriteAllText(characterFile, "");
                File.AppendAllText(characterFile, "{\r\n");
                File.AppendAllText(characterFile, "\t\"NPC\": false,\r\n");
                File.AppendAllText(characterFile, "\t\"reach\": 5,\r\n");
                // The AC value is written unquoted, using its text form as it comes from data.
                File.AppendAllText(characterFile, "\t\"ac\":" + data["AC"] + ",\r\n");

                File.AppendAllText(characterFile, "\t\"attacks\":\r\n");
                File.AppendAllText(characterFile, "\t[\r\n");
                // Entries are separated by a "\t\t," line with none after the last, so three
                // attacks give two separator lines and an empty list gives just the brackets.
                for (int i = 0; i < Templates.sections["attacks"].Count; i++)
                {
                    File.AppendAllText(characterFile, Templates.sections["attacks"].ElementAt(i));
                    if (i < Templates.sections["attacks"].Count - 1)
                    {
                        File.AppendAllText(characterFile, "\t\t,\r\n");
                    }
                }
                File.AppendAllText(characterFile, "\t],\r\n");

                File.AppendAllText(characterFile, "\t\"saves\":\r\n");
                File.AppendAllText(characterFile, "\t[\r\n");
                for (int i = 0; i < Templates.sections["saves"].Count; i++)
                {
                    File.AppendAllText(characterFile, Templates.sections["saves"].ElementAt(i));
                    if (i < Templates.sections["saves"].Count - 1)
                    {
                        File.AppendAllText(characterFile, "\t\t,\r\n");
                    }
                }
                File.AppendAllText(characterFile, "\t],\r\n");

                File.AppendAllText(characterFile, "\t\"skills\":\r\n");
                File.AppendAllText(characterFile, "\t[\r\n");
                for (int i = 0; i < Templates.sections["skills"].Count; i++)
                {
                    File.AppendAllText(characterFile, Templates.sections["skills"].ElementAt(i));
                    if (i < Templates.sections["skills"].Count - 1)
                    {
                        File.AppendAllText(characterFile, "\t\t,\r\n");
                    }
                }
                // This array ends with a comma because the immunity and resistance arrays follow.
                File.AppendAllText(characterFile, "\t],\r\n");
                File.AppendAllText(characterFile, "\t\"immunity\": [],\r\n");
                File.AppendAllText(characterFile, "\t\"resistance\": []\r\n");

                File.AppendAllText(characterFile, "}\r\n");
            }
        }

        /// <summary>
        /// Path.GetFileName returns only the last segment, so a name with any directory part, such
        /// as "a/b", differs from its result and is rejected, as are "." and "..". Dotted names
        /// like "Hero.HP" pass.
        /// </summary>
        private string DataFile(string fileName)
        {
            if (fileName == "." || fileName == ".." || Path.GetFileName(fileName) != fileName)
            {
                throw new ArgumentException("Invalid data file name '" + fileName + "'");
            }
            return dataFolder + fileName;
        }
        /// <summary>
        /// Walks one entry, recursing into JSON objects and building the dotted path in root; a
        /// leaf is compared with the cache and, if new or different, either triggers a rebuild of
        /// the roll sections or is written to its own file.
        /// </summary>
        public void ProcessElement(string name, KeyValuePair<string, dynamic> element, string root = "")
        {
            // Objects are detected by type name ending in JObject, then serialized back to text
            // and read as a dictionary. Nested objects arrive again as JObject, so recursion
            // reaches every leaf: {"Saves":{"Str":"+2"}} gives the path "Hero.Saves.Str".
            if (element.Value.GetType().ToString().EndsWith("JObject"))
            {
                dynamic keyValuePairs = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, System.Object>>(element.Value.ToString());
                foreach (KeyValuePair<string, dynamic> kvp in keyValuePairs)
                {
                    ProcessElement(name, kvp, root == "" ? element.Key : (root + "." + element.Key));
                }
            }
            else
            {
                bool update = true;
                // Leaves whose text is empty are skipped outright, with no cache entry and no
                // change recorded.
                if (element.Value.ToString() != "")
                {
                    string path = name + "." + (root == "" ? element.Key : (root + "." + element.Key));
                    if (stats.ContainsKey(path))
                    {
                        // Values are compared as text; a differing value is removed so that the
                        // Add below does not hit a duplicate key.
                        if (stats[path].ToString() == element.Value.ToString())
                        {
                            update = false;
                        }
                        else
                        {
                            Console.WriteLine(path + " : Changed To " + element.Value.ToString());
                            stats.Remove(path);
                        }
                    }
                    else
                    {
                        Console.WriteLine(path + " : New With " + element.Value.ToString());
                    }
                    if (update)
                    {
                        changed = true;
                        stats.Add(path, element.Value);
                        // ".Init" and ".Prof" have no trailing dot, so any key starting with those
                        // letters, such as "Initiative", matches. A change under any prefix here
                        // rebuilds all three lists from the whole cache.
                        if (path.StartsWith(name + ".Saves.") || path.StartsWith(name + ".Init") || path.StartsWith(name + ".Attacks.") || path.StartsWith(name + ".Skills.") || path.StartsWith(name + ".Abilities.") || path.StartsWith(name + ".Prof"))
                        {
                            // Clearing and re-adding in place keeps the link to the characters
                            // entry, which a new dictionary would break.
                            Templates.sections.Clear();
                            Templates.sections.Add("attacks", new List<string>());
                            Templates.sections.Add("saves", new List<string>());
                            Templates.sections.Add("skills", new List<string>());

                            foreach (KeyValuePair<string, System.Object> line in stats)
                            {
                                // Initiative is placed in the attacks list, and its roll is "1D20"
                                // followed by the value text, so "+3" gives "1D20+3".
                                if (line.Key.StartsWith(name + ".Init"))
                                {
                                    Templates.sections["attacks"].Add(MakeSkillRoll("Initiative", "Public", "1D20" + line.Value.ToString(), ""));
                                }
                            }
                            foreach (KeyValuePair<string, System.Object> line in stats)
                            {
                                // Each attack is found through its damage.amount leaf; stripping
                                // that suffix from "Hero.Attacks.Sword.damage.amount" leaves
                                // "Hero.Attacks.Sword", whose last segment "Sword" is the attack
                                // name.
                                if (line.Key.StartsWith(name + ".Attacks.") && (line.Key.Contains("damage.amount")))
                                {
                                    string key = line.Key.Replace(".damage.amount", "");
                                    // The indexer reads sibling keys built from that base path,
                                    // and throws if any of them is missing from the cache. The
                                    // damage name reuses the attack type.
                                    Templates.sections["attacks"].Add(MakeAttackRoll(key.Substring(key.LastIndexOf(".") + 1), stats[key + ".type"].ToString(), "1D20" + stats[key]?.ToString(), stats[key + ".range"].ToString(), stats[key + ".type"].ToString(), stats[key + ".damage.type"].ToString(), stats[key + ".damage.amount"].ToString()));
                                }
                            }
                            foreach (KeyValuePair<string, System.Object> line in stats)
                            {
                                if (line.Key.StartsWith(name + ".Saves."))
                                {
                                    // The last path segment becomes the roll name; saves are
                                    // Public, while skills, abilities and proficiencies are
                                    // Private.
                                    Templates.sections["saves"].Add(MakeSkillRoll(line.Key.Substring(line.Key.LastIndexOf(".") + 1), "Public", "1D20" + line.Value.ToString(), ""));
                                }
                            }
                            foreach (KeyValuePair<string, System.Object> line in stats)
                            {
                                if (line.Key.StartsWith(name + ".Skills."))
                                {
                                    Templates.sections["skills"].Add(MakeSkillRoll(line.Key.Substring(line.Key.LastIndexOf(".") + 1), "Private", "1D20" + line.Value.ToString(), ""));
                                }
                            }
                            foreach (KeyValuePair<string, System.Object> line in stats)
                            {
                                if (line.Key.StartsWith(name + ".Abilities."))
                                {
                                    // Abilities share the skills list rather than having a section
                                    // of their own.
                                    Templates.sections["skills"].Add(MakeSkillRoll(line.Key.Substring(line.Key.LastIndexOf(".") + 1), "Private", "1D20" + line.Value.ToString(), ""));
                                }
                            }
                            foreach (KeyValuePair<string, System.Object> line in stats)
                            {
                                if (line.Key.StartsWith(name + ".Prof"))
                                {
                                    // Proficiency entries also go into the skills list, after
                                    // skills and abilities.
                                    Templates.sections["skills"].Add(MakeSkillRoll(line.Key.Substring(line.Key.LastIndexOf(".") + 1), "Private", "1D20" + line.Value.ToString(), ""));
                                }
                            }

                        }
                        else
                        {
                            // Any other changed leaf goes to a file named by its full dotted path,
                            // such as "Hero.HP", holding the value text.
                            File.WriteAllText(DataFile(path), element.Value.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each placeholder is replaced with the argument text exactly as given, and the filled
        /// template is returned.
        /// </summary>
        public static string MakeAttackRoll(string name, string type, string roll, string range, string dmgName, string dmgType, string dmgRoll)
        {
            string json = Templates.attackRoll;
            json = json.Replace("{Name}", name);
            json = json.Replace("{Type}", type);
            json = json.Replace("{Roll}", roll);
            json = json.Replace("{Range}", range);
            json = json.Replace("{DmgName}", dmgName);
            json = json.Replace("{DmgType}", dmgType);
            json = json.Replace("{DmgRoll}", dmgRoll);
            return json;
        }

        /// <summary>
        /// Fills the skill template's name, type and roll placeholders with the argument text and
        /// returns the result.
        /// </summary>
        public static string MakeSkillRoll(string name, string type, string roll, string note = "")
        {
            string json = Templates.skillRoll;
            if (note != "")
            {
                json.Replace("{Roll}\"", "{Roll}\"\r\n\t\t\t\t\"link\":\r\n\t\t\t\t{\r\n\t\t\t\t\t\"name\": \"" + note + "\"\r\n\t\t\t\t}");
            }
            json = json.Replace("{Name}", name);
            json = json.Replace("{Type}", type);
            json = json.Replace("{Roll}", roll);
            return json;
        }
    }
}
