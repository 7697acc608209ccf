/*
 * Checks the user-visible localisation, the title and instance coordination, and the update check,
 * each against a scene built by SceneFixture and driven through its text commands. Assertions read
 * UI text, the saved settings text (s.Settings) and Player.log in the fixture's data folder. The
 * string-table test rewrites the shipped language list for its run and restores it in a finally
 * block. The title and leadership tests start a second program copy through dotnet and read its
 * console output. The update tests redirect the update URL to a local HttpListener through an
 * environment variable that is set only while the fixture starts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using StringTable = VSeeFace.StringTable;

namespace Tests
{
    public class LocalizationTests
    {
        /// <summary>
        /// Reads the legacy Text component's text, falling back to the TextMeshProUGUI found
        /// through the fixture when the object has no Text.
        /// </summary>
        static string TextOf(SceneFixture s, string path) { return s.Find(path).GetComponent<Text>()?.text ?? s.Get<TextMeshProUGUI>(path).text; }

        [Fact]
        public void PickingALanguageRetranslatesMovesTheOtherPickerAndPersists()
        {
            using var s = new SceneFixture();
            s.OpenSettings("About");
            // Index 1 of the start-screen language picker is German, as the following asserts
            // show.
            s.Run("set Canvas/LanguagePicker/Dropdown 1");
            Assert.Equal("Allgemein", TextOf(s, "Canvas/Settings/Tabs/General/Text"));
            // The IP line keeps its untranslated "IP: " prefix in German.
            Assert.StartsWith("IP: ", TextOf(s, "Canvas/Settings/About/IP"));
            Assert.Equal("Niedrig", s.Get<Dropdown>("Canvas/Settings/General/Quality").options[0].text);
            Assert.StartsWith("Deutsche", TextOf(s, "Canvas/Settings/About/Credits"));
            Assert.Equal("Danke, dass du dieses Programm benutzt!", TextOf(s, "Canvas/Settings/About/Thanks"));
            // Picking on one dropdown also moves the other one, the Language dropdown in General
            // settings.
            Assert.Equal(1, s.Get<Dropdown>("Canvas/Settings/General/Language").value);
            Assert.Contains("Language=de", s.Settings);

            // After Restart the German text must come back from the saved Language=de alone.
            s.Restart();
            s.OpenSettings();
            Assert.Equal("Allgemein", TextOf(s, "Canvas/Settings/Tabs/General/Text"));
            Localizer.localizer.RefreshMap();
            s.Run("set Canvas/Settings/General/Language 0");
            Assert.Equal("General", TextOf(s, "Canvas/Settings/Tabs/General/Text"));
            Assert.Equal("Low", s.Get<Dropdown>("Canvas/Settings/General/Quality").options[0].text);
            // The English credits text is empty, while the German one starts with "Deutsche".
            Assert.Equal("", TextOf(s, "Canvas/Settings/About/Credits"));
            Assert.Equal(0, s.Get<Dropdown>("Canvas/LanguagePicker/Dropdown").value);
            Assert.Contains("Language=en", s.Settings);
        }

        [Fact]
        public void UnknownSavedLanguageIsIgnored()
        {
            // The settings file is written before Restart so that the new start reads it.
            using var s = new SceneFixture(false);
            File.WriteAllText(Path.Combine(s.DataPath, "settings.ini"), "Language=xx\n");
            s.Restart();
            Assert.Equal(0, s.Get<Dropdown>("Canvas/LanguagePicker/Dropdown").value);
            Assert.Equal("General", TextOf(s, "Canvas/Settings/Tabs/General/Text"));
            // The unknown code stays in the settings, because nothing rewrites it, while the UI
            // falls back to index 0 and English.
            Assert.Contains("Language=xx", s.Settings);
        }

        [Fact]
        public void TableSkipsBadCodesUlAndNullTextsAndNormalisesKeys()
        {
            using var s = new SceneFixture(false);
            // The real language list is kept in saved and written back in the finally block, so
            // later tests see the shipped list.
            string list = StringTable.StringsPath("Languages.json"), saved = File.ReadAllText(list);
            try
            {
                // The list holds a code with an upper-case letter, a code given twice and an entry
                // named comment, so each skip rule gets a case.
                File.WriteAllText(list, "[{\"code\":\"en\"},{\"code\":\"De\"},{\"code\":\"tt\"},{\"code\":\"tt\"},{\"code\":\"comment\"}]");
                File.WriteAllText(StringTable.StringsPath("tt.json"),
                    "{\" ⏺Save \":{\"comment\":\"\",\"text\":\"Sichern\"},\"Skip\":{\"comment\":\"\",\"text\":\"ul\"},\"Gone\":{\"comment\":\"\",\"text\":null}}");
                var table = StringTable.GetTable();
                // "De" is rejected and logged, so the language stays at "en".
                table.SetLanguage("De");
                Assert.Equal("en", table.GetLanguage());
                table.SetLanguage("tt");
                Assert.Equal("Sichern", table.Get("Save"));
                // The stored key " ⏺Save " is found both as "Save" and as "⏺Save", so the spaces
                // and the ⏺ mark are removed from keys.
                Assert.Equal("Sichern", table.Get("⏺Save"));
                // A text of "ul" counts as missing, and Get returns the key itself.
                Assert.Equal("Skip", table.Get("Skip"));
                Assert.Equal("Gone", table.Get("Gone"));
                // A null text leaves the key with no translation, so Check is false and Get
                // returns the key.
                Assert.False(table.Check("Gone"));
                var log = File.ReadAllText(Path.Combine(s.DataPath, "Player.log"));
                Assert.Contains("Invalid language code: De", log);
                Assert.Contains("Duplicate language code: tt", log);
            }
            finally
            {
                File.WriteAllText(list, saved);
                File.Delete(StringTable.StringsPath("tt.json"));
            }
        }

        /// <summary>A second copy of the program, started from the built start.</summary>
        static Process SecondCopy()
        {
            // Runs the built Start.dll as a separate process with all three standard streams
            // redirected, so the test can send it commands and read its answers.
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Start.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            var p = Process.Start(info);
            p.ErrorDataReceived += (o, e) => { };
            // stderr is read asynchronously and discarded, so the child cannot block on a full
            // error pipe.
            p.BeginErrorReadLine();
            return p;
        }

        static string WindowLine(Process p)
        {
            // Sends "wait 5" and then "tree". Flush pushes both to the child at once.
            p.StandardInput.WriteLine("wait 5");
            p.StandardInput.WriteLine("tree");
            p.StandardInput.Flush();
            string line;
            // Skips output until the "window: " line. It returns null if the child closes stdout
            // first.
            while ((line = p.StandardOutput.ReadLine()) != null && !line.StartsWith("window: ")) { }
            return line;
        }

        [Fact]
        public void TitleShowsVersionAndTheSecondCopyItsId()
        {
            using var s = new SceneFixture();
            int id = InstanceManager.GetID();
            // The title carries " [id]" only when the instance id is above 0. With id 0 this
            // copy's title ends in " v1.4.2" and the second copy's in " v1.4.2 [1]".
            Assert.Contains(" v1.4.2" + (id > 0 ? " [" + id + "]" : ""), s.Run("tree").Split('\n')[0]);
            using var copy = SecondCopy();
            try { Assert.EndsWith(" v1.4.2 [" + (id + 1) + "]", WindowLine(copy)); }
            finally { copy.Kill(); copy.WaitForExit(); }
        }

        [Fact]
        public void LeadershipPassesOnWhenTheLeadingCopyEnds()
        {
            using var s = new SceneFixture();
            using var copy = SecondCopy();
            // Waits until the second copy answers, so it is running before its process id is
            // written as the leader.
            WindowLine(copy);
            // The other copy leads camera 5 (entry: leader, leader pid, followers, then its follower record).
            var view = (System.IO.MemoryMappedFiles.MemoryMappedViewAccessor)typeof(InstanceManager).GetField("shmemView", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            int at = 12 + 5 * 1548;
            // Writes six 4-byte ints in a row, starting at the offset of camera 5's entry.
            foreach (int v in new[] { InstanceManager.GetID() + 1, copy.Id, 1, InstanceManager.GetID() + 2, copy.Id, 0 }) { view.Write(at, v); at += 4; }
            InstanceManager.SetCamera(5);
            // The listed leader is still alive, so this copy stays a follower.
            Assert.False(InstanceManager.IsLeader());
            copy.Kill();
            copy.WaitForExit();
            InstanceManager.SetCamera(5);
            // With the leader's process gone, the next SetCamera(5) takes over the lead.
            Assert.True(InstanceManager.IsLeader());
            // Setting the same camera again (a new port) keeps one follower record.
            Assert.Equal(1, view.ReadInt32(12 + 5 * 1548 + 8));
            // Leaves the camera again so no entry stays held after the test.
            InstanceManager.SetCamera(-1);
        }

        /// <summary>Serves body as the update file on 127.0.0.1 and maps the update URL to it (null: nothing listens).</summary>
        static SceneFixture WithUpdateServer(string body)
        {
            // Random.Next's upper bound is exclusive, so the port lies in 20000..39999.
            int port = new System.Random().Next(20000, 40000);
            Environment.SetEnvironmentVariable("UNITY_URL_MAP", "https://updates.example/current.txt=http://127.0.0.1:" + port + "/current.txt");
            // Starts set when body is null, so the Wait below returns at once when no server is
            // listening.
            var served = new ManualResetEventSlim(body == null);
            HttpListener listener = null;
            if (body != null)
            {
                listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // Only one request is accepted and answered, and the event is set once the body is
                // written.
                listener.BeginGetContext(r =>
                {
                    var c = listener.EndGetContext(r);
                    using (var o = new StreamWriter(c.Response.OutputStream)) o.Write(body);
                    served.Set();
                }, null);
            }
            try
            {
                var s = new SceneFixture();
                // Waits up to 5 s for the request, then polls Player.log up to 100 times, 20 ms
                // and one frame apiece, for "Update found" or "Failed".
                served.Wait(5000);
                for (int i = 0; i < 100 && !File.ReadAllText(Path.Combine(s.DataPath, "Player.log")).Contains("Update found") && !File.ReadAllText(Path.Combine(s.DataPath, "Player.log")).Contains("Failed"); i++) { Thread.Sleep(20); s.Frames(1); }
                return s;
            }
            finally { listener?.Close(); Environment.SetEnvironmentVariable("UNITY_URL_MAP", null); }
        }

        [Theory]
        [InlineData("1.5.0")]
        [InlineData("1.10.0")]
        public void NewerVersionShowsTheNotice(string latest)
        {
            using var s = WithUpdateServer(latest + "\n");
            Assert.True(s.Find("Canvas/UpdateNotice").activeSelf);
            Assert.Contains("(" + latest + ")", TextOf(s, "Canvas/UpdateNotice"));
        }

        [Theory]
        [InlineData("1.4.2")]
        [InlineData("1.3.9")]
        [InlineData("")]
        [InlineData(null)]
        public void SameLowerEmptyOrNoServerKeepsTheNoticeHidden(string body)
        {
            using var s = WithUpdateServer(body);
            Assert.False(s.Find("Canvas/UpdateNotice").activeSelf);
            // With no listener, the log must show the failed open.
            if (body == null) Assert.Contains("Failed to open update URL", File.ReadAllText(Path.Combine(s.DataPath, "Player.log")));
        }
    }
}
