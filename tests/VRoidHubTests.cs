/*
 * Tests the hub integration end to end: login by code, the account and model list panels with
 * their usage conditions, the HubApi calls, model loading with progress, and reuse of a downloaded
 * model. Hub writes two models into a VRoidHub folder under the fixture's data path, and the code
 * that signs in is read from the oauth/authorize file there. Answer and Load turn callback calls
 * into a single value by running frames until a success or error callback stores one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Caldatra.VroidSdk.Api;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Api.Legacy;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class VRoidHubTests
    {
        /// <summary>
        /// Path prefix of the login panel's objects.
        /// </summary>
        const string L = "Canvas/VRoidHub/Login/";

        static string Hub(SceneFixture s)
        {
            // Alice gets a thumbnail and Bob none, and the model list test waits on Alice's
            // thumbnail.
            var dir = Path.Combine(s.DataPath, "VRoidHub");
            Directory.CreateDirectory(dir);
            new VrmFiles { Title = "Alice" }.Write(dir, "alice.vrm");
            new VrmFiles { Title = "Bob", Thumbnail = false }.Write(dir, "bob.vrm");
            return dir;
        }

        static string Connect(SceneFixture s, string code)
        {
            // Sets the code field and clicks Connect in one Run, then runs three frames before the
            // caller checks the panels; Run's output is returned.
            var output = s.Run("set " + L + "Code/Input " + code, "click " + L + "Connect");
            s.Frames(3);
            return output;
        }

        static void SignIn(SceneFixture s)
        {
            s.Run("click " + L + "Login");
            // The accepted code is the content of the oauth/authorize file, read after Login is
            // clicked.
            Connect(s, File.ReadAllText(Path.Combine(s.DataPath, "VRoidHub", "oauth", "authorize")));
        }

        /// <summary>Runs a hub call and frames until it answers; gives the result or the ApiErrorFormat.</summary>
        static object Answer<T>(SceneFixture s, Action<Action<T>, Action<ApiErrorFormat>> call)
        {
            // Both callbacks write the same slot, so the result is the value or an ApiErrorFormat;
            // after ten frames without an answer null comes back, and a success passing null looks
            // the same.
            object result = null;
            call(r => result = r, e => result = e);
            for (int i = 0; i < 10 && result == null; i++) s.Frames(1);
            return result;
        }

        /// <summary>
        /// Casts straight to a list, so an error answer or null fails the test at this call rather
        /// than at a later assert.
        /// </summary>
        static List<string> Ids(object models) { return ((List<CharacterModel>)models).ConvertAll(m => m.id); }

        static object Load(SceneFixture s, CharacterModel model, List<float> progress = null)
        {
            object result = null;
            // Same pattern as Answer: a GameObject on success, the exception on failure, and each
            // progress value appended when a list is given.
            HubModelDeserializer.Instance.LoadCharacterAsync(model, "", go => result = go, p => progress?.Add(p), e => result = e);
            for (int i = 0; i < 10 && result == null; i++) s.Frames(1);
            return result;
        }

        [Fact]
        public void LoginShowsUrlTakesCodeShowsAccountAndLogsOut()
        {
            using var s = new SceneFixture();
            Hub(s);
            // Clicking Login prints an open command with a file URL and shows the code field; the
            // wrong code 12345 shows LoginFailed and no Logout.
            Assert.Contains("open file:///", s.Run("click " + L + "Login"));
            Assert.True(s.Find(L + "Code").activeSelf);
            Connect(s, "12345");
            Assert.True(s.Find(L + "LoginFailed").activeSelf);
            Assert.False(s.Find(L + "Logout").activeSelf);

            Connect(s, File.ReadAllText(Path.Combine(s.DataPath, "VRoidHub", "oauth", "authorize")));
            Assert.False(s.Find(L + "LoginFailed").activeSelf);
            Assert.True(s.Find(L + "Logout").activeSelf);
            Assert.False(s.Find(L + "Login").activeSelf);
            // The signed-in name must equal the current OS user name.
            Assert.Equal(Environment.UserName, s.Get<Text>(L + "Account/Name").text);

            s.Run("click " + L + "Logout");
            Assert.True(s.Find(L + "Login").activeSelf);
            Assert.False(s.Find(L + "Account").activeSelf);
            Assert.False(s.Find("Canvas/VRoidHub/Models").activeSelf);
        }

        [Fact]
        public void ModelListShowsModelsAndChosenConditionsNeedConfirming()
        {
            using var s = new SceneFixture();
            Hub(s);
            SignIn(s);
            var list = "Canvas/VRoidHub/Models/List/";
            // Waits up to 300 rounds of a 10 ms sleep and one frame for Alice's thumbnail texture.
            for (int i = 0; i < 300 && s.Get<RawImage>(list + "alice/Thumbnail").texture == null; i++) { System.Threading.Thread.Sleep(10); s.Frames(1); }
            Assert.Equal("Alice", s.Get<Text>(list + "alice/Text").text);
            Assert.Equal("Bob", s.Get<Text>(list + "bob/Text").text);
            Assert.NotNull(s.Get<RawImage>(list + "alice/Thumbnail").texture);
            // Approved is true before any model is picked; picking alice makes it false until
            // Conditions/Confirm is clicked, and picking bob makes it false again.
            Assert.True(VRoidAvatarInfo.instance.Approved());

            s.Run("click " + list + "alice");
            Assert.Equal("alice", VRoidAvatarSelect.selectedAvatar.id);
            Assert.Equal("Everyone", s.Get<Text>("Canvas/VRoidHub/Conditions/AllowedUser").text);
            Assert.Equal("CC_BY", s.Get<Text>("Canvas/VRoidHub/Conditions/License").text);
            Assert.False(VRoidAvatarInfo.instance.Approved());
            s.Run("click Canvas/VRoidHub/Conditions/Confirm");
            Assert.True(VRoidAvatarInfo.instance.Approved());
            s.Run("click " + list + "bob");
            Assert.False(VRoidAvatarInfo.instance.Approved());
        }

        [Fact]
        public void HubApiAnswersFromTheHubAndFailsBeforeInitialize()
        {
            // Clears the static default API by reflection before any fixture exists, so the first
            // GetAccount throws UnInitializedApiException; the calls after the fixture is created
            // succeed again.
            typeof(HubApi).GetField("s_defaultApi", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            Assert.Throws<UnInitializedApiException>(() => HubApi.GetAccount(null, null));
            using var s = new SceneFixture();
            var dir = Hub(s);
            SignIn(s);
            Assert.Equal(Environment.UserName, ((Account)Answer<Account>(s, HubApi.GetAccount)).user.name);
            // The account's models come back as bob, then alice.
            Assert.Equal(new[] { "bob", "alice" }, Ids(Answer<List<CharacterModel>>(s, (ok, err) => HubApi.GetAccountCharacterModels(10, ok, err))));

            // PostHeart answers with an EmptySerializer; GetHearts and the Hearts tab then show
            // only bob, and after DeleteHeart the list is empty.
            Assert.IsType<EmptySerializer>(Answer<EmptySerializer>(s, (ok, err) => HubApi.PostHeart("bob", ok, err)));
            Assert.Equal(new[] { "bob" }, Ids(Answer<List<CharacterModel>>(s, (ok, err) => HubApi.GetHearts(10, ok, err))));
            s.Run("click Canvas/VRoidHub/Models/Tabs/Hearts");
            Assert.Null(s.Find("Canvas/VRoidHub/Models/List/alice"));
            Assert.NotNull(s.Find("Canvas/VRoidHub/Models/List/bob"));
            Answer<EmptySerializer>(s, (ok, err) => HubApi.DeleteHeart("bob", ok, err));
            Assert.Empty(Ids(Answer<List<CharacterModel>>(s, (ok, err) => HubApi.GetHearts(10, ok, err))));

            // The posted license names alice, its download equals the alice.vrm bytes with a last
            // progress of 1, and once deleted, fetching it answers not_found.
            var license = (DownloadLicense)Answer<DownloadLicense>(s, (ok, err) => HubApi.PostDownloadLicense("alice", ok, err));
            Assert.Equal("alice", ((DownloadLicense)Answer<DownloadLicense>(s, (ok, err) => HubApi.GetDownloadLicense(license.id, ok, err))).character_model_id);
            var progress = new List<float>();
            var data = Answer<byte[]>(s, (ok, err) => HubApi.GetDownloadLicenseDownload(license.id, ok, progress.Add, err));
            Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "alice.vrm")), data);
            Assert.Equal(1f, progress[progress.Count - 1]);
            Answer<EmptySerializer>(s, (ok, err) => HubApi.DeleteDownloadLicense(license.id, ok, err));
            Assert.Equal("not_found", ((ApiErrorFormat)Answer<DownloadLicense>(s, (ok, err) => HubApi.GetDownloadLicense(license.id, ok, err))).code);
        }

        [Fact]
        public void LoadCharacterReturnsModelWithProgressAndUnknownModelFails()
        {
            using var s = new SceneFixture();
            Hub(s);
            SignIn(s);
            // The detail answer is handed to the loader as a CharacterModel.
            var model = (CharacterModelDetail)Answer<CharacterModelDetail>(s, (ok, err) => HubApi.GetCharacterModel("alice", ok, err));
            var progress = new List<float>();
            var go = Assert.IsType<GameObject>(Load(s, model, progress));
            Assert.Equal("Alice", go.GetComponent<VRM.VRMMeta>().Meta.Title);
            Assert.Equal(1f, progress[progress.Count - 1]);
            // An unknown id makes the loader call its error callback with ModelLoadFailException.
            Assert.IsType<ModelLoadFailException>(Load(s, new CharacterModel { id = "nobody" }));
        }

        [Fact]
        public void FacadeForwardsPagesAndSignedOutCallsFail()
        {
            using var s = new SceneFixture();
            Hub(s);
            SignIn(s);
            ApiLinksFormat links = null;
            // With page size 1 the first page holds bob; the links from that callback are kept so
            // links.next fetches the page with alice.
            var first = Answer<List<CharacterModel>>(s, (ok, err) => HubApi.GetAccountCharacterModels(1, (l, k) => { links = k; ok(l); }, err));
            Assert.Equal(new[] { "bob" }, Ids(first));
            Assert.Equal(new[] { "alice" }, Ids(Answer<List<CharacterModel>>(s, (ok, err) => HubApi.GetAccountCharacterModels(1, links.next, ok, err))));
            Assert.Equal(new[] { "alice" }, Ids(Answer<List<CharacterModel>>(s, (ok, err) => HubApi.GetCharactersModels("alice", 5, ok, err))));
            Assert.Equal("Allow", ((CharacterModelProperty)Answer<CharacterModelProperty>(s, (ok, err) => HubApi.GetCharacterModelsProperty("bob", ok, err))).license.commercial_use);
            // Unknown ids answer not_found, and after Logout GetAccount answers unauthorized.
            Assert.Equal("not_found", ((ApiErrorFormat)Answer<CharacterDetail>(s, (ok, err) => HubApi.GetCharacter("nobody", ok, err))).code);
            s.Run("click " + L + "Logout");
            Assert.Equal("unauthorized", ((ApiErrorFormat)Answer<Account>(s, HubApi.GetAccount)).code);
        }

        [Fact]
        public void DownloadedModelIsReusedUntilItsVersionChanges()
        {
            using var s = new SceneFixture();
            var dir = Hub(s);
            SignIn(s);
            // Model fetches alice's detail afresh each time; Licenses counts occurrences of
            // character_model_id in hub.json, Split giving one more piece than matches.
            CharacterModel Model() => (CharacterModel)Answer<CharacterModelDetail>(s, (ok, err) => HubApi.GetCharacterModel("alice", ok, err));
            int Licenses() => File.ReadAllText(Path.Combine(dir, "hub.json")).Split("character_model_id").Length - 1;
            Load(s, Model());
            // A second load of the same file adds no license.
            Assert.IsType<GameObject>(Load(s, Model()));
            Assert.Equal(1, Licenses());
            new VrmFiles { Title = "Alice 2" }.Write(dir, "alice.vrm");
            // The rewritten file's write time is set a minute ahead so it differs from the first
            // file's time; the next load must show the new title and a second license.
            File.SetLastWriteTimeUtc(Path.Combine(dir, "alice.vrm"), DateTime.UtcNow.AddMinutes(1));
            Assert.Equal("Alice 2", ((GameObject)Load(s, Model())).GetComponent<VRM.VRMMeta>().Meta.Title);
            Assert.Equal(2, Licenses());
        }
    }
}
