/*
 * These tests drive the plug-in only through its interface, parsing JSON with Newtonsoft as the
 * host does, and then inspect the files it leaves in a temporary data folder. Each test gets its
 * own root folder, made in the constructor and removed in Dispose.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace ZenraTec
{
    /// <summary>
    /// xUnit builds a new instance for each fact and disposes it afterwards, so tests never share
    /// files.
    /// </summary>
    public class DiceSelectionLinkDataTests : IDisposable
    {
        // A fresh data folder inside a fresh root, its path ending with a separator, as the server hands it
        private readonly String root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        private readonly String folder;

        private readonly ILinkData linkData = new DiceSelectionLinkData();

        public DiceSelectionLinkDataTests()
        {
            // The trailing separator matters because expected paths are built by plain
            // concatenation, such as folder + "Bob.AC".
            folder = Path.Combine(root, "data") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The recursive delete of the root also clears anything written beside the data
            // folder.
            Directory.Delete(root, true);
        }

        // Parse the message as the server does and hand it on
        private void Send(String json)
        {
            linkData.ProcessData(JsonConvert.DeserializeObject<Dictionary<String, dynamic>>(json), folder);
        }

        [Fact]
        public void PlainStatsAreWrittenAsFiles()
        {
            // A null Speed and an empty Race are expected to leave no file, while nested HP
            // becomes the dotted name Bob.HP.Current.
            Send("{\"Name\":\"Bob\",\"Speed\":null,\"AC\":16,\"HP\":{\"Current\":20,\"Max\":24},\"Race\":\"\"}");

            Assert.Equal("16", File.ReadAllText(folder + "Bob.AC"));
            Assert.Equal("20", File.ReadAllText(folder + "Bob.HP.Current"));
            Assert.False(File.Exists(folder + "Bob.Race"));
            Assert.False(File.Exists(folder + "Bob.Speed"));
        }

        [Fact]
        public void RollStatsBuildTheMacroFile()
        {
            // Dotted keys for Longsword and nested objects for Dagger should give the same
            // bracketed form; Dagger has no bonus, so it rolls plain 1D20.
            Send("{\"Name\":\"Bob\",\"Init\":\"+2\",\"Prof\":\"+2\"," +
                "\"Abilities\":{\"STR\":\"+3\",\"DEX\":\"+2\"}," +
                "\"Saves\":{\"STR\":\"+5\",\"DEX\":\"+2\"}," +
                "\"Skills\":{\"Athletics\":\"+5\",\"Stealth\":\"+2\"}," +
                "\"Attacks\":{\"Longsword\":\"+5\",\"Longsword.damage.type\":\"Slashing\",\"Longsword.damage.amount\":\"1d8+3\"," +
                "\"Dagger\":{\"damage\":{\"amount\":\"1d4\",\"type\":\"Piercing\"}}}}");

            Assert.Equal("Initiative [1D20+2]\r\n" +
                "Longsword [1D20+5/Slashing:1d8+3]\r\nDagger [1D20/Piercing:1d4]\r\n" +
                "STR Save [1D20+5]\r\nDEX Save [1D20+2]\r\n" +
                "Athletics [1D20+5]\r\nStealth [1D20+2]\r\n" +
                "STR [1D20+3]\r\nDEX [1D20+2]\r\n" +
                "Proficiency [1D20+2]\r\nCustom [?]\r\n", File.ReadAllText(folder + "Bob.dsm"));
            Assert.False(File.Exists(folder + "Bob.Init"));
        }

        [Fact]
        public void UpdateRewritesOnlyWhatChanged()
        {
            Send("{\"Name\":\"Bob\",\"AC\":16,\"Level\":3,\"Init\":\"+2\"}");
            // Level is resent unchanged after its file is deleted; the test expects it not to come
            // back, so only changed values are written.
            File.Delete(folder + "Bob.Level");
            Send("{\"Name\":\"Bob\",\"AC\":17,\"Level\":3,\"Init\":\"+4\"}");

            Assert.Equal("17", File.ReadAllText(folder + "Bob.AC"));
            Assert.Equal("Initiative [1D20+4]\r\nCustom [?]\r\n", File.ReadAllText(folder + "Bob.dsm"));
            Assert.False(File.Exists(folder + "Bob.Level"));
        }

        [Fact]
        public void NameOutsideTheDataFolderWritesNothing()
        {
            Send("{\"Name\":\"../Eve\",\"AC\":16,\"Init\":\"+2\"}");

            // This path resolves to the root folder, outside the data folder.
            Assert.False(File.Exists(folder + "../Eve.AC"));
            Assert.False(File.Exists(folder + "../Eve.dsm"));
        }
    }
}
