/*
 * Shapes that Newtonsoft.Json fills from a .dnd5e file, with one list per entry kind in Dnd5E.
 * Each shape has a ToCommon that maps it onto the shared Common record. Each mapping sets a fixed
 * category string, copies futureUse_icon into icon, and derives range and special in its own way.
 */
using System;
using System.Collections.Generic;

namespace Ruleset5ePlugin_IconTool
{
    class Link
    {
        public string name { get; set; }
        public string type { get; set; }
    }

    class Attacks
    {
        public string name { get; set; }
        public string futureUse_icon { get; set; }
        public string type { get; set; }
        public string roll { get; set; }
        public string range { get; set; }
        public Link link { get; set; }

        public Common ToCommon()
        {
            // A range of exactly "5/5" maps to Melee; any other value, including null, maps to
            // Ranged. A missing link leaves subname and subtype null.
            return new Common()
            {
                name = this.name,
                icon = this.futureUse_icon,
                category = "Attack",
                type = this.type,
                range = (this.range == "5/5") ? "Melee" : "Ranged",
                special = "",
                subname = this.link?.name,
                subtype = this.link?.type
            };
        }
    }

    class AttacksDC
    {
        public string name { get; set; }
        public string futureUse_icon { get; set; }
        public string type { get; set; }
        public string roll { get; set; }
        public string range { get; set; }
        public Link link { get; set; }
        public Common ToCommon()
        {
            // special is the text between the first and second slash of roll: "1d20/13/DEX" gives
            // "13". roll must not be null, and once it has one slash it needs a second, or the
            // Substring call throws. With no slash, special is empty.
            string special = roll;
            if (special.IndexOf("/") > -1)
            {
                special = special.Substring(special.IndexOf("/") + 1);
                special = special.Substring(0, special.IndexOf("/"));
            }
            else
            {
                special = "";
            }

            // Unlike Attacks, link is dereferenced directly, so every DC attack needs a link
            // object in its JSON.
            return new Common()
            {
                name = this.name,
                icon = this.futureUse_icon,
                category = "AttackDC",
                type = this.type,
                range = (this.range == "5/5") ? "Melee" : "Ranged",
                special = special,
                subname = this.link.name,
                subtype = this.link.type
            };
        }
    }

    class Saves
    {
        public string name { get; set; }
        public string futureUse_icon { get; set; }
        public string type { get; set; }
        public Common ToCommon()
        {
            // Saves and skills map their name into special and always get an empty range, whatever
            // their own range property holds.
            return new Common()
            {
                name = this.name,
                icon = this.futureUse_icon,
                category = "Save",
                type = this.type,
                range = "",
                special = this.name,
                subname = "",
                subtype = ""
            };
        }
        public string range { get; set; } = "";

    }

    class Skills
    {
        public string name { get; set; }
        public string futureUse_icon { get; set; }
        public string type { get; set; }
        public Common ToCommon()
        {
            return new Common()
            {
                name = this.name,
                icon = this.futureUse_icon,
                category = "Skill",
                type = this.type,
                range = "",
                special = this.name,
                subname = "",
                subtype = ""
            };
        }
        public string range { get; set; } = "";
    }

    class Healing
    {
        public string name { get; set; }
        public string futureUse_icon { get; set; }
        public string type { get; set; }
        public Common ToCommon()
        {
            // range defaults to an empty string, so a healing entry without one in its JSON is
            // classed as Ranged.
            return new Common()
            {
                name = this.name,
                icon = this.futureUse_icon,
                category = "Healing",
                type = this.type,
                range = (this.range == "5/5") ? "Melee" : "Ranged",
                special = "",
                subname = "",
                subtype = ""
            };
        }
        public string range { get; set; } = "";

    }

    class Dnd5E
    {
        /// <summary>
        /// The lists are initialised so a file lacking one of these keys leaves that list empty and
        /// Program's loops simply skip it.
        /// </summary>
        public List<Attacks> attacks = new List<Attacks>();
        public List<AttacksDC> attacksDC = new List<AttacksDC>();
        public List<Saves> saves = new List<Saves>();
        public List<Skills> skills = new List<Skills>();
        public List<Healing> healing = new List<Healing>();
    }
}
