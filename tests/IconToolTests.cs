/*
 * Runs the icon tool's entry point in a temporary folder that holds dnd5e sheets, an icons_src
 * folder of source images and an empty icons folder, then reads its console lines and the copied
 * images. Each line has the form "roll -> Using method -> icon", one per roll name across all
 * sheets, and the chosen source icon is copied into icons under the roll's name. The optional
 * argument is a comma-separated list of methods tried in order. When no method matches, the tool
 * uses _Fallback_ and the line names the last method tried.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

// The icon tool works in the current folder and the link plug-in keeps its roll sections in a static field
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ruleset5ePlugin_IconTool.Tests
{
    /// <summary>
    /// Runs the icon tool's Main in a temporary folder, as a user runs it from the tool's folder
    /// </summary>
    public class IconToolTests : IDisposable
    {
        /// <summary>
        /// Kept so that Dispose can leave the temporary folder before deleting it.
        /// </summary>
        private readonly string previousFolder = Directory.GetCurrentDirectory();

        public IconToolTests()
        {
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
            Directory.CreateDirectory("dnd5e");
            Directory.CreateDirectory("icons_src");
            Directory.CreateDirectory("icons");
            File.WriteAllText("dnd5e/a.dnd5e", "{ 'attacks': [" +
                "{ 'name': 'Longsword', 'type': 'Slashing', 'range': '5/5', 'link': { 'name': 'Longsword', 'type': 'Slashing' } }," +
                "{ 'name': 'Longbow (+1)', 'type': 'Piercing', 'range': '150/600', 'link': { 'name': 'Longbow', 'type': 'Piercing' } } ]," +
                "'attacksDC': [ { 'name': 'Poison Spray', 'type': 'Poison', 'roll': 'DC/CON/12', 'range': '10/10', 'link': { 'name': 'Poison', 'type': 'Poison' } } ]," +
                "'saves': [ { 'name': 'Dexterity', 'type': 'Public' } ]," +
                "'skills': [ { 'name': 'Stealth', 'futureUse_icon': 'Sneak', 'type': 'Private' } ]," +
                "'healing': [ { 'name': 'Cure Wounds', 'type': 'Public' } ] }");
            // This second sheet has an upper-case extension, repeats Longsword and adds
            // Initiative. The expected output lists Longsword once and includes Initiative, so
            // both files are read and roll names are merged.
            File.WriteAllText("dnd5e/b.DnD5e", "{ 'attacks': [ { 'name': 'Initiative', 'type': 'Public', 'roll': '1D20+2' }, { 'name': 'Longsword', 'type': 'Slashing', 'range': '5/5', 'link': { 'name': 'Longsword', 'type': 'Slashing' } } ] }");
        }

        public void Dispose()
        {
            string folder = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(previousFolder);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Writes source icons whose content is their own name
        /// </summary>
        private static void Icons(params string[] names)
        {
            // Every call also provides _Fallback_, the icon used when no method matches.
            foreach (string name in names.Append("_Fallback_"))
            {
                // Writing the name as the file's content lets CopyOf tell which source icon was
                // copied.
                File.WriteAllText("icons_src/" + name + ".png", name);
            }
        }

        private static string[] Run(params string[] args)
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                // The tool is loaded by assembly name, and its static entry point is invoked with
                // a null target, with args passed as its single string[] parameter.
                Assembly.Load("IconTool").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // Restored in finally, so later output reaches the real console even when the tool
                // throws.
                Console.SetOut(console);
            }
            return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string CopyOf(string icon)
        {
            return File.ReadAllText("icons/" + icon + ".png");
        }

        [Fact]
        public void PicksAndCopiesOneIconPerRollByPriority()
        {
            Icons("Longsword", "Attack", "Skill", "Sneak");

            // The default order, traced with these icons: Stealth's futureUse_icon "Sneak" wins as
            // Icon, and Longsword matches a same-named icon. Longbow and Initiative fall to their
            // category, Attack. The rest find nothing and report Range with _Fallback_.
            Assert.Equal(new[] {
                "Cure Wounds -> Using Range -> _Fallback_",
                "Dexterity -> Using Range -> _Fallback_",
                "Initiative -> Using Category -> Attack",
                "Longbow (+1) -> Using Category -> Attack",
                "Longsword -> Using Name -> Longsword",
                "Poison Spray -> Using Range -> _Fallback_",
                "Stealth -> Using Icon -> Sneak" }, Run().OrderBy(line => line));
            // "Longbow (+1)" is expected to be copied as Longbow.png.
            Assert.Equal(new[] { "Cure Wounds.png", "Dexterity.png", "Initiative.png", "Longbow.png", "Longsword.png", "Poison Spray.png", "Stealth.png" },
                Directory.GetFiles("icons").Select(Path.GetFileName).OrderBy(file => file));
            Assert.Equal("Longsword", CopyOf("Longsword"));
            Assert.Equal("Attack", CopyOf("Longbow"));
            Assert.Equal("Sneak", CopyOf("Stealth"));
            Assert.Equal("_Fallback_", CopyOf("Poison Spray"));

            // Putting Category first overrides the Name and Icon matches of the first run, and the
            // new copies overwrite the earlier ones.
            string[] lines = Run("Category,Type");
            Assert.Contains("Longsword -> Using Category -> Attack", lines);
            Assert.Contains("Stealth -> Using Category -> Skill", lines);
            Assert.Contains("Poison Spray -> Using Type -> _Fallback_", lines);
            Assert.Equal("Attack", CopyOf("Longsword"));
            Assert.Equal("Skill", CopyOf("Stealth"));
        }

        [Fact]
        public void ReadsRangeAndDifficultyClassSavingThrowAndFallsBack()
        {
            Icons("Melee", "Ranged", "CON");

            // Special takes the ability from the DC roll "DC/CON/12". Range maps 5/5 to Melee and
            // 150/600 to Ranged, while Dexterity, which has no range, falls back.
            string[] lines = Run("Special,Range");
            Assert.Contains("Longsword -> Using Range -> Melee", lines);
            Assert.Contains("Longbow (+1) -> Using Range -> Ranged", lines);
            Assert.Contains("Poison Spray -> Using Special -> CON", lines);
            Assert.Contains("Dexterity -> Using Range -> _Fallback_", lines);
            Assert.Equal("CON", CopyOf("Poison Spray"));
            Assert.Equal("_Fallback_", CopyOf("Dexterity"));
        }
    }
}
