/*
 * Feeds character JSON to DnD5eLinkData through ILinkData and checks the files it leaves in a
 * temporary folder: one file per stat that holds the stat's value, and a Name.DnD5e JSON sheet
 * with attacks, saves and skills. One instance is reused across calls, so the test can show that
 * unchanged data writes nothing and that a changed stat rewrites both its file and the sheet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ZenraTec.Tests
{
    /// <summary>
    /// Hands character updates to the plug-in through ILinkData, as the link program does
    /// </summary>
    public class DnD5eLinkDataTests : IDisposable
    {
        /// <summary>
        /// The folder ends in a separator so the tests can build paths by appending names such as
        /// "Bob.AC". xUnit makes a new instance, and so a new folder, for each test.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName + Path.DirectorySeparatorChar;

        public void Dispose()
        {
            // The recursive delete removes the stat files and sheets the plug-in wrote.
            Directory.Delete(folder, true);
        }

        private static Dictionary<string, dynamic> Character(string json)
        {
            return JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(json);
        }

        [Fact]
        public void WritesStatFilesAndCharacterFileOnlyWhenStatsChange()
        {
            ILinkData linkData = new DnD5eLinkData();
            // Newtonsoft reads this single-quoted JSON. The value '+5' occurs only in the
            // Longsword attack, which the later Replace relies on.
            string bob = "{ 'Name': 'Bob', 'AC': 16, 'HP': { 'Current': 20, 'Max': 25 }, 'Init': '+2', 'Prof': '+2'," +
                "'Abilities': { 'Strength': '+3' }, 'Saves': { 'Dexterity': '+4' }, 'Skills': { 'Stealth': '+6' }," +
                "'Attacks': { 'Longsword': '+5', 'Longsword.type': 'Slashing', 'Longsword.range': '5/5'," +
                "'Longsword.damage.type': 'Slashing', 'Longsword.damage.amount': '1D8+3' } }";

            linkData.ProcessData(Character(bob), folder);
            Assert.Equal("20", File.ReadAllText(folder + "Bob.HP.Current"));
            Assert.Equal("16", File.ReadAllText(folder + "Bob.AC"));
            JObject sheet = JObject.Parse(File.ReadAllText(folder + "Bob.DnD5e"));
            Assert.Equal(16, (int)sheet["ac"]);
            Assert.Equal("Initiative", (string)sheet["attacks"][0]["name"]);
            // Init "+2" is expected as a leading Initiative attack rolled as 1D20+2, ahead of
            // Longsword.
            Assert.Equal("1D20+2", (string)sheet["attacks"][0]["roll"]);
            JToken longsword = sheet["attacks"][1];
            Assert.Equal("Longsword", (string)longsword["name"]);
            Assert.Equal("1D20+5", (string)longsword["roll"]);
            Assert.Equal("5/5", (string)longsword["range"]);
            Assert.Equal("Slashing", (string)longsword["link"]["type"]);
            Assert.Equal("1D8+3", (string)longsword["link"]["roll"]);
            Assert.Equal("1D20+4", (string)sheet["saves"].Single(save => (string)save["name"] == "Dexterity")["roll"]);
            Assert.Equal(new[] { "Stealth", "Strength", "Prof" }, sheet["skills"].Select(skill => (string)skill["name"]));

            // Deleting the files and sending identical data shows that the plug-in remembers the
            // last values and skips writes when nothing changed.
            File.Delete(folder + "Bob.HP.Current");
            File.Delete(folder + "Bob.DnD5e");
            linkData.ProcessData(Character(bob), folder);
            Assert.False(File.Exists(folder + "Bob.HP.Current"));
            Assert.False(File.Exists(folder + "Bob.DnD5e"));

            linkData.ProcessData(Character("{ 'Name': 'Carl', 'AC': 12 }"), folder);
            Assert.Empty(JObject.Parse(File.ReadAllText(folder + "Carl.DnD5e"))["attacks"]);
            // Only HP changes, yet the deleted sheet is expected again with the old attack roll.
            // Processing Carl in between must not disturb Bob's remembered state.
            linkData.ProcessData(Character(bob.Replace("'Current': 20", "'Current': 14")), folder);
            Assert.Equal("1D20+5", (string)JObject.Parse(File.ReadAllText(folder + "Bob.DnD5e"))["attacks"][1]["roll"]);

            linkData.ProcessData(Character(bob.Replace("'Current': 20", "'Current': 14").Replace("'+5'", "'+7'")), folder);
            Assert.Equal("14", File.ReadAllText(folder + "Bob.HP.Current"));
            Assert.Equal("1D20+7", (string)JObject.Parse(File.ReadAllText(folder + "Bob.DnD5e"))["attacks"][1]["roll"]);
        }

        [Fact]
        public void RefusesANameThatIsNotAPlainFileName()
        {
            ILinkData linkData = new DnD5eLinkData();
            // A name with a parent-folder segment must raise ArgumentException.
            Assert.Throws<ArgumentException>(() => linkData.ProcessData(Character("{ 'Name': '../Bob', 'AC': 12 }"), folder));
        }
    }
}
