/*
 * Checks the settings store's round trip through the real settings file: each test starts and ends
 * with no file, since the constructor and Dispose delete it. Test parallelization is turned off
 * for the assembly because every test class uses that same path. TenSets gives each index its own
 * values, so a set read or written at the wrong index shows up in the asserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GDS.Web;
using Xunit;

// All tests share the one settings file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GartisDNS.Tests
{
    public class SettingsTests : IDisposable
    {
        public SettingsTests()
        {
            File.Delete(cGratisDNSFunctions.SettingsFile);
        }

        public void Dispose()
        {
            File.Delete(cGratisDNSFunctions.SettingsFile);
        }

        /// <summary>
        /// Set i gets userI, pwI, host hI.example.dk, Interval 15 + i, LastResponse "answer i",
        /// Enabled for even i, LastUpdated at second i past 12:00 and ServiceImmediateUpdate only
        /// for i = 3; the URL is loopback port 1. UpdateTests and WindowTests reuse it.
        /// </summary>
        internal static List<GDSDDNSValues> TenSets()
        {
            List<GDSDDNSValues> sets = new List<GDSDDNSValues>();
            for (int i = 0; i <= 9; i++)
            {
                sets.Add(new GDSDDNSValues("http://127.0.0.1:1/ddns.phtml", "user" + i, "pw" + i, "example.dk",
                                           "h" + i + ".example.dk", "", 15 + i, "answer " + i, i % 2 == 0,
                                           new DateTime(2026, 1, 1, 12, 0, i), i == 3));
            }
            return sets;
        }

        [Fact]
        public void SavedSetsLoadBack()
        {
            string error = "";
            Assert.True(cGratisDNSFunctions.SaveSettings(TenSets(), ref error));
            List<GDSDDNSValues> loaded = new List<GDSDDNSValues>();
            Assert.True(cGratisDNSFunctions.LoadSettings(ref loaded, false, ref error));

            Assert.Equal(10, loaded.Count);
            GDSDDNSValues set = loaded[3];
            // Set 3: Interval 15 + 3 = 18, 3 is odd so Enabled is false, and it is the one set
            // with ServiceImmediateUpdate.
            Assert.Equal(new object[] { "user3", "pw3", "example.dk", "h3.example.dk", 18, "answer 3", false, true },
                         new object[] { set.Username, set.Password, set.Domain, set.Host, set.Interval,
                                        set.LastResponse, set.Enabled, set.ServiceImmediateUpdate });
            Assert.Equal(new DateTime(2026, 1, 1, 12, 0, 3), set.LastUpdated);
        }

        [Fact]
        public void NoFileGivesTenDefaults()
        {
            string error = "";
            // null is allowed here because LoadSettings with JustDynamic false replaces the list.
            List<GDSDDNSValues> loaded = null;
            Assert.True(cGratisDNSFunctions.LoadSettings(ref loaded, false, ref error));
            Assert.Equal(10, loaded.Count);
            Assert.All(loaded, set => Assert.False(set.Enabled || set.IsValid));
            Assert.Equal(576, loaded[9].Interval);
        }

        [Fact]
        public void JustDynamicRefreshesOnlyTimeAndResponse()
        {
            string error = "";
            cGratisDNSFunctions.SaveSettings(TenSets(), ref error);
            // edited matches the file except for set 2's Username and LastResponse, and then only
            // set 2's stored time is changed. Loading with JustDynamic true must bring back the
            // stored answer and the new time but keep the unsaved username.
            List<GDSDDNSValues> edited = TenSets();
            edited[2].Username = "edited";
            edited[2].LastResponse = "old";
            DateTime now = DateTime.Now;
            Assert.True(cGratisDNSFunctions.SaveUpdateTime(2, now, ref error));

            Assert.True(cGratisDNSFunctions.LoadSettings(ref edited, true, ref error));
            Assert.Equal("edited", edited[2].Username);
            Assert.Equal("answer 2", edited[2].LastResponse);
            Assert.Equal(now, edited[2].LastUpdated);
        }

        [Fact]
        public void SaveResponseAndTimeChangeOneSetOnly()
        {
            string error = "";
            cGratisDNSFunctions.SaveSettings(TenSets(), ref error);
            DateTime time = new DateTime(2026, 5, 5, 5, 5, 5);
            Assert.True(cGratisDNSFunctions.SaveLastResponse(4, "new answer", ref error));
            Assert.True(cGratisDNSFunctions.SaveUpdateTime(4, time, ref error));

            List<GDSDDNSValues> loaded = null;
            cGratisDNSFunctions.LoadSettings(ref loaded, false, ref error);
            Assert.Equal("new answer", loaded[4].LastResponse);
            Assert.Equal(time, loaded[4].LastUpdated);
            // Neighbouring sets keep their own answer and time, which shows that only index 4 was
            // written.
            Assert.Equal("answer 5", loaded[5].LastResponse);
            Assert.Equal(new DateTime(2026, 1, 1, 12, 0, 3), loaded[3].LastUpdated);
            Assert.Equal("user4", loaded[4].Username);
        }

        [Fact]
        public void BrokenFileGivesFalseAndMessage()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(cGratisDNSFunctions.SettingsFile));
            // Not valid XML, so LoadSettings and the read inside SaveLastResponse both fail and
            // fill their error text.
            File.WriteAllText(cGratisDNSFunctions.SettingsFile, "<not settings");
            string error = "";
            List<GDSDDNSValues> loaded = null;
            Assert.False(cGratisDNSFunctions.LoadSettings(ref loaded, false, ref error));
            Assert.NotEqual("", error);
            string saveError = "";
            Assert.False(cGratisDNSFunctions.SaveLastResponse(0, "x", ref saveError));
            Assert.NotEqual("", saveError);
        }

        [Fact]
        public void IsValidNeedsAllButIP()
        {
            GDSDDNSValues set = TenSets()[0];
            // Set 0 has every field but IP filled, which is enough.
            Assert.True(set.IsValid);
            set.Domain = "";
            Assert.False(set.IsValid);
        }
    }
}
