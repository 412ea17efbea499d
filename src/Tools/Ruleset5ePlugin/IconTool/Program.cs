/*
 * Reads each .dnd5e JSON file found directly in ./dnd5e and turns every attack, DC attack, save,
 * skill and healing entry into a Common via ToCommon. It merges these in a dictionary keyed by
 * name. For each merged entry it then walks a comma-separated list of Common property names and
 * takes the first whose value names an existing PNG in icons_src, or _Fallback_ otherwise. It
 * copies that image into icons under the entry's name. Both folders are resolved against the
 * working directory, and icons must already exist for File.Copy to succeed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Ruleset5ePlugin_IconTool
{
    class Program
    {
        static void Main(string[] args)
        {
            string priorityString = "Icon,Name,Category,Type,Range";          

            if (args.Count() > 0)
            {
                priorityString = args[0];
            }
            // Lowercasing makes entries like "Icon" match the lowercase property names of Common.
            // Entries must carry no spaces, and one that matches no property makes ElementAt(0)
            // throw.
            priorityString = priorityString.ToLower();

            Dictionary<string,Common> collection = new Dictionary<string, Common>();

            foreach(string file in Directory.EnumerateFiles("./dnd5e/","*.dnd5e", new EnumerationOptions() { MatchCasing = MatchCasing.CaseInsensitive }))
            {
                Dnd5E dnd5e = JsonConvert.DeserializeObject<Dnd5E>(File.ReadAllText(file));

                foreach(Attacks attack in dnd5e.attacks)
                {
                    // The first entry seen with a given name fixes all fields of its Common; later
                    // entries of any kind with the same name only add their file to used.
                    if (!collection.ContainsKey(attack.name))
                    {
                        collection.Add(attack.name, attack.ToCommon().UsedBy(file));
                    }
                    else
                    {
                        collection[attack.name].UsedBy(file);
                    }
                }

                foreach (AttacksDC attack in dnd5e.attacksDC)
                {
                    if (!collection.ContainsKey(attack.name))
                    {
                        collection.Add(attack.name, attack.ToCommon().UsedBy(file));
                    }
                    else
                    {
                        collection[attack.name].UsedBy(file);
                    }
                }

                foreach (Saves save in dnd5e.saves)
                {
                    if (!collection.ContainsKey(save.name))
                    {
                        collection.Add(save.name, save.ToCommon().UsedBy(file));
                    }
                    else
                    {
                        collection[save.name].UsedBy(file);
                    }
                }

                foreach (Skills skill in dnd5e.skills)
                {
                    if (!collection.ContainsKey(skill.name))
                    {
                        collection.Add(skill.name, skill.ToCommon().UsedBy(file));
                    }
                    else
                    {
                        collection[skill.name].UsedBy(file);
                    }
                }

                foreach (Healing heal in dnd5e.healing)
                {
                    if (!collection.ContainsKey(heal.name))
                    {
                        collection.Add(heal.name, heal.ToCommon().UsedBy(file));
                    }
                    else
                    {
                        collection[heal.name].UsedBy(file);
                    }
                }
            }

            foreach (var common in collection.Values)
            {
                bool found_icon = false;
                string foundedIcon = "";
                string foundedName = "";

                foreach (string part in priorityString.Split(','))
                {
                    foundedName = part;
                    // Convert.ToString turns a null property into an empty string, so an unset
                    // field is passed over by the empty check below.
                    foundedIcon = Convert.ToString(typeof(Common).GetProperties().Where(p => p.Name == part).ElementAt(0).GetValue(common));
               
                    // Text from the first opening parenthesis on is dropped, so an icon value
                    // "Longsword (Two-Handed)" looks for icons_src/Longsword.png.
                    if(foundedIcon.IndexOf("(") > -1)
                    {
                        foundedIcon = foundedIcon.Substring(0, foundedIcon.IndexOf("(")).Trim();
                    }

                    if(foundedIcon != "" && File.Exists("icons_src/" + foundedIcon + ".png"))
                    {
                        found_icon = true;
                        break;
                    }
                }

                // When nothing matched, foundedName still holds the last priority entry tried, so
                // the log line reports that entry.
                if(!found_icon)
                {
                    foundedIcon = "_Fallback_";
                }

                Console.WriteLine(common.name + " -> Using " + 
                    foundedName.Substring(0,1).ToUpper() + foundedName.Substring(1) + " -> " + foundedIcon);

                string destinyName = common.name;
                // Names differing only in a parenthetical part share one destination file, and
                // because the copy overwrites, the entry processed last decides its image.
                if(destinyName.IndexOf("(") > -1)
                {
                    destinyName = destinyName.Substring(0, destinyName.IndexOf("(")).Trim();
                }

                File.Copy("./icons_src/" + foundedIcon + ".png" , "./icons/" + destinyName +".png", true);
            }
        }
    }
}
