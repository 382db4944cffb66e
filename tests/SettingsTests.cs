/*
 * xUnit tests for the static Settings API: reading and writing values as text, saving them,
 * reloading them, and upgrading values saved by an earlier build on first run. They also cover the
 * port list, the lens list and the preset lists, whose entries are a lens name followed by text
 * starting with ';'. Most tests call Properties.Settings.Default.Reload after WriteSettings.
 * Reload drops unsaved in-memory values, so the asserts prove what reached the user file.
 */
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using Xunit;

namespace Prefs.Tests
{
    // All tests share the one settings store of the test host, so each sets what it reads.
    public class SettingsTests
    {
        public SettingsTests()
        {
            // As the program does at start, so a first-run Upgrade cannot reload away a test's values.
            Settings.RetrieveSettings();
        }

        private static string UserConfigPath()
        {
            // Gives the per-user config file of the test host, the file WriteSettings saves to, as
            // the check against its text shows.
            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
        }

        [Fact]
        public void FirstRunUpgradesValuesOfEarlierBuild()
        {
            Settings.SetSettingForKey("DistanceUnits", "inches");
            Settings.SetSettingForKey("ApertureSpeed", "3");
            Assert.True(Settings.WriteSettings());
            string path = UserConfigPath();
            string earlier = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(path)), "1.0.0.0");
            Directory.CreateDirectory(earlier);
            // The copy holds inches and 3, so those become the earlier build's values.
            File.Copy(path, Path.Combine(earlier, "user.config"), true);

            // The current values are changed and saved, so the asserts can only pass if
            // RetrieveSettings replaced them from the earlier file.
            Settings.SetSettingForKey("DistanceUnits", "metres");
            Settings.SetSettingForKey("ApertureSpeed", "9");
            Settings.WriteSettings();
            // Setting FirstRun makes the next RetrieveSettings take the upgrade path.
            Properties.Settings.Default.FirstRun = true;

            var settings = Settings.RetrieveSettings();
            Assert.Equal("inches", settings["DistanceUnits"]);
            Assert.Equal("3", settings["ApertureSpeed"]);
            // Reloading from file shows that FirstRun was cleared and saved, not just cleared in
            // memory.
            Properties.Settings.Default.Reload();
            Assert.False(Properties.Settings.Default.FirstRun);
        }

        [Fact]
        public void ReadsAllSettingsAsText()
        {
            Settings.SetSettingForKey("FocusOutCourseString", "FOC");
            Settings.SetSettingForKey("ExtendedBaudSearch", "true");
            Settings.SetSettingForKey("WindowPositionX", "-12");

            var settings = Settings.RetrieveSettings();
            // The dictionary has one entry per setting, so adding or removing a setting changes
            // this count.
            Assert.Equal(14, settings.Count);
            Assert.Equal("FOC", settings["FocusOutCourseString"]);
            // Booleans are read back in bool.ToString form, so "true" returns as "True".
            Assert.Equal("True", settings["ExtendedBaudSearch"]);
            Assert.Equal("-12", Settings.GetSettingForKey("WindowPositionX"));
        }

        [Fact]
        public void SetSettingsTakesBackRetrievedDictionary()
        {
            var settings = Settings.RetrieveSettings();
            // A fresh Guid is a value no earlier test can have left in the shared store, so
            // matching it proves this call wrote it.
            settings["ApertureCloseString"] = System.Guid.NewGuid().ToString();
            settings["AutoSearchOnStart"] = "True";
            settings["WindowState"] = "2";

            Settings.SetSettings(settings);
            // xUnit compares the two dictionaries by their contents.
            Assert.Equal(settings, Settings.RetrieveSettings());
        }

        [Fact]
        public void WrittenSettingsAreReadBackFromUserFile()
        {
            Settings.SetSettingForKey("FocusInFineString", "FIF saved");
            Assert.True(Settings.WriteSettings());
            // This change stays in memory only; the Reload below must discard it.
            Settings.SetSettingForKey("FocusInFineString", "FIF unsaved");

            Properties.Settings.Default.Reload();
            Assert.Equal("FIF saved", Settings.GetSettingForKey("FocusInFineString"));
            Assert.Contains("FIF saved", File.ReadAllText(UserConfigPath()));
        }

        [Fact]
        public void PortsToIgnoreAreSavedAndRetrieved()
        {
            Settings.SetPortsToIgnore(new StringCollection { "COM3", "/dev/ttyUSB0" });
            Settings.WriteSettings();

            Properties.Settings.Default.Reload();
            // The ports come back in the order they were given.
            Assert.Equal(new[] { "COM3", "/dev/ttyUSB0" }, Settings.RetrievePortsToIgnore().Cast<string>());
        }

        [Fact]
        public void LensParmsAreStoredAndRetrieved()
        {
            Settings.SetDistanceStopsCollection(new StringCollection { "L35;0.3" });
            // The parameter text starts with its own ';' separator, so the stored entry is the
            // name and the text joined directly: "L50" + ";1.2;3.4" gives "L50;1.2;3.4".
            Settings.StoreLensParms("L50", ";1.2;3.4");
            Settings.WriteSettings();

            Properties.Settings.Default.Reload();
            string parms = null;
            Assert.True(Settings.AreLensParmsStored("L50"));
            // RetrieveLensParms hands back only the text after the lens name.
            Assert.True(Settings.RetrieveLensParms("L50", ref parms));
            Assert.Equal(";1.2;3.4", parms);
            // The new lens entry is added after the entry that was already there.
            Assert.Equal(new[] { "L35;0.3", "L50;1.2;3.4" }, Settings.RetrieveDistanceStopsCollection().Cast<string>());
        }

        [Fact]
        public void PresetsAreStoredAndRetrieved()
        {
            // Preset lists build up across tests in the shared store, so a unique name is used and
            // Contains is checked rather than the whole list.
            string lens = System.Guid.NewGuid().ToString();
            Settings.StoreFocusPreset(lens, ";F1");
            Settings.StoreAperturePreset(lens, ";A1");
            Settings.WriteSettings();

            Properties.Settings.Default.Reload();
            Assert.Contains(lens + ";F1", Settings.RetrieveFocusPresetsCollection().Cast<string>());
            Assert.Contains(lens + ";A1", Settings.RetrieveAperturePresetsCollection().Cast<string>());
            // One call fills both preset lists through out parameters.
            Settings.RetrievePresetCollections(out StringCollection focus, out StringCollection aperture);
            Assert.Contains(lens + ";F1", focus.Cast<string>());
            Assert.Contains(lens + ";A1", aperture.Cast<string>());
        }

        [Fact]
        public void LensEntryIsFoundByNameAndReplaced()
        {
            string lens = System.Guid.NewGuid().ToString();
            Settings.StoreLensParms(lens, ";1");
            // Storing the same lens again must replace its entry rather than add a second one, and
            // the same holds for both preset lists.
            Settings.StoreLensParms(lens, ";2");
            Settings.StoreFocusPreset(lens, ";F1");
            Settings.StoreFocusPreset(lens, ";F2");
            Settings.StoreAperturePreset(lens, ";A1");
            Settings.StoreAperturePreset(lens, ";A2");

            // A lens whose name begins the other's has an entry of its own.
            string shorter = lens.Substring(0, 8);
            string parms = null;
            // The longer name begins with this one, yet no entry may be found for it.
            Assert.False(Settings.AreLensParmsStored(shorter));
            Settings.StoreLensParms(shorter, ";9");
            Settings.StoreFocusPreset(shorter, ";F9");
            Settings.StoreAperturePreset(shorter, ";A9");
            Assert.True(Settings.RetrieveLensParms(shorter, ref parms));
            Assert.Equal(";9", parms);

            // The shorter name's entries do not begin with the longer name, so exactly one entry
            // per list is expected, the last one stored.
            Assert.Equal(new[] { lens + ";2" }, EntriesOf(lens, Settings.RetrieveDistanceStopsCollection()));
            Assert.Equal(new[] { lens + ";F2" }, EntriesOf(lens, Settings.RetrieveFocusPresetsCollection()));
            Assert.Equal(new[] { lens + ";A2" }, EntriesOf(lens, Settings.RetrieveAperturePresetsCollection()));
        }

        [Fact]
        public void LensNotStoredGivesEmptyTextAndFalse()
        {
            string lens = System.Guid.NewGuid().ToString();
            // A non-empty start value shows that a miss overwrites the ref argument with "".
            string parms = "old";

            Assert.False(Settings.AreLensParmsStored(lens));
            Assert.False(Settings.RetrieveLensParms(lens, ref parms));
            Assert.Equal("", parms);
        }

        [Fact]
        public void BadTextKeepsOldValueAndUnknownKeyIsIgnored()
        {
            Settings.SetSettingForKey("RememberWindowPosition", "True");
            // "yes" does not parse as a boolean and "fast" does not parse as a number, so each
            // setting keeps the value set just before.
            Settings.SetSettingForKey("RememberWindowPosition", "yes");
            Settings.SetSettingForKey("ApertureSpeed", "5");
            Settings.SetSettingForKey("ApertureSpeed", "fast");
            Settings.SetSettingForKey("NoSuchKey", "1");

            Assert.Equal("True", Settings.GetSettingForKey("RememberWindowPosition"));
            Assert.Equal("5", Settings.GetSettingForKey("ApertureSpeed"));
            // An unknown key reads as empty text.
            Assert.Equal("", Settings.GetSettingForKey("NoSuchKey"));
        }

        [Fact]
        public void NullArgumentsAreIgnored()
        {
            Settings.SetSettingForKey("DistanceUnits", "mm");
            Settings.SetPortsToIgnore(new StringCollection { "COM1" });
            Settings.SetDistanceStopsCollection(new StringCollection { "L24;0.2" });

            // Each null call below must leave the values set above unchanged.
            Settings.SetSettingForKey("DistanceUnits", null);
            Settings.SetSettingForKey(null, "cm");
            Settings.SetSettings(null);
            Settings.SetPortsToIgnore(null);
            Settings.SetDistanceStopsCollection(null);

            Assert.Equal("mm", Settings.GetSettingForKey("DistanceUnits"));
            Assert.Equal("", Settings.GetSettingForKey(null));
            Assert.Equal(new[] { "COM1" }, Settings.RetrievePortsToIgnore().Cast<string>());
            Assert.Equal(new[] { "L24;0.2" }, Settings.RetrieveDistanceStopsCollection().Cast<string>());
        }

        private static string[] EntriesOf(string lens, StringCollection collection)
        {
            // Keeps the entries whose text begins with the lens name. Callers pass a Guid name, so
            // entries of other lenses do not match.
            return collection.Cast<string>().Where(e => e.StartsWith(lens)).ToArray();
        }
    }
}
