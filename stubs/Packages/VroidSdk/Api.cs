// Stand-in for the VRoid Hub SDK's web API (DefaultApi, HeartApi, data model): answers from the hub folder.
using System;
using System.Collections.Generic;
using System.Linq;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Api.Params;
using Caldatra.VroidSdk.IO;
using Caldatra.VroidSdk.Oauth;

namespace Caldatra.VroidSdk.Api.DataModel
{
    public class WebImage { public string url; }
    public class User { public string id; public string name; public WebImage icon; }
    public class Account { public User user; }
    public class Character { public string id; public string name; public User user; }
    public class CharacterDetail : Character { }
    public class CharacterModelVersion { public string id; }
    public class CharacterModelLicense
    {
        public string characterization_allowed_user, violent_expression, sexual_expression, commercial_use, license, other_permission_url;
    }
    public class CharacterModel
    {
        public string id;
        public string name;
        public Character character;
        public WebImage portrait_image;
        public CharacterModelLicense license;
        public CharacterModelVersion latest_character_model_version;
        public int heart_count;
        public bool is_hearted;
    }
    public class CharacterModelDetail : CharacterModel { }
    public class StaffPicksCharacterModel { public CharacterModel character_model; }
    public class CharacterModelProperty { public string id; public CharacterModelLicense license; }
    public class DownloadLicense { public string id; public string character_model_id; }
    public class EmptySerializer { }
    public class ArtworkMedium { public string id; public WebImage image; }
    public class Artwork { public string id; public string caption; public User user; public WebImage image; }
    public class ArtworkDetail : Artwork { }
    public class ApiLinksFormat { public string next; }
    public class ApiErrorFormat { public string code; public string message; }
}

namespace Caldatra.VroidSdk.Api.Params
{
    public class PostArtworkMediaImagesParams { public byte[] image; }
    public class PostArtworksParams { public string caption; public string artwork_medium_id; }
}

namespace Caldatra.VroidSdk.Api
{
    public class UnInitializedApiException : Exception { public UnInitializedApiException(string message) : base(message) { } }

    public class ModelLoadFailException : Exception
    {
        public readonly ApiErrorFormat Error;
        public ModelLoadFailException(ApiErrorFormat error) : base(error.code + ": " + error.message) { Error = error; }
        public ModelLoadFailException(string message) : base(message) { }
    }

    public interface IDownloadLicensePublishable
    {
        void PostDownloadLicenses(string characterModelId, Action<DownloadLicense> onSuccess, Action<ApiErrorFormat> onError);
        void GetDownloadLicensesDownload(string licenseId, Action<byte[]> onSuccess, Action<float> onProgress, Action<ApiErrorFormat> onError);
    }

    /// <summary>Requests of a signed-in client; each answers through its success or its error callback.</summary>
    public class ApiBase
    {
        readonly Client client;
        public ApiBase(Client client) { this.client = client; }

        /// <summary>
        /// This stub runs each request against the local hub state through the client's driver and
        /// sends nothing to the web API. A missing access token gives the error code unauthorized,
        /// a HubException gives its own code, and any other exception gives connection_failed.
        /// </summary>
        protected void Call<T>(Func<T> request, Action<T> onSuccess, Action<ApiErrorFormat> onError)
        {
            client.Driver.Request(() =>
            {
                T result;
                try
                {
                    if (client.AccessToken == null) throw new HubException("unauthorized", "not signed in");
                    result = request();
                }
                catch (Exception e)
                {
                    onError?.Invoke(new ApiErrorFormat { code = e is HubException h ? h.Code : "connection_failed", message = e.Message });
                    return;
                }
                onSuccess?.Invoke(result);
            });
        }

        /// <summary>Newest first; a page holds ids below maxId, and its next link is the last id when more follow.</summary>
        protected void Page<T>(Func<IEnumerable<T>> all, Func<T, string> id, int count, string maxId, Action<List<T>, ApiLinksFormat> onSuccess, Action<ApiErrorFormat> onError)
        {
            Call(() =>
            {
                var rest = all().OrderByDescending(id, StringComparer.Ordinal).Where(x => maxId == null || string.CompareOrdinal(id(x), maxId) < 0).ToList();
                var page = rest.Take(count).ToList();
                return Tuple.Create(page, new ApiLinksFormat { next = rest.Count > count ? id(page[page.Count - 1]) : null });
            }, r => onSuccess?.Invoke(r.Item1, r.Item2), onError);
        }
    }

    public class DefaultApi : ApiBase, IDownloadLicensePublishable
    {
        public DefaultApi(Client client) : base(client) { }

        public void GetAccount(Action<Account> onSuccess, Action<ApiErrorFormat> onError) { Call(Hub.Account, onSuccess, onError); }

        public void GetAccountCharacterModels(int count, string maxId, Action<List<CharacterModel>, ApiLinksFormat> onSuccess, Action<ApiErrorFormat> onError) { Page(Hub.Models, m => m.id, count, maxId, onSuccess, onError); }
        public void GetAccountCharacterModels(int count, string maxId, Action<List<CharacterModel>> onSuccess, Action<ApiErrorFormat> onError) { GetAccountCharacterModels(count, maxId, (l, _) => onSuccess?.Invoke(l), onError); }
        public void GetAccountCharacterModels(int count, Action<List<CharacterModel>, ApiLinksFormat> onSuccess, Action<ApiErrorFormat> onError) { GetAccountCharacterModels(count, null, onSuccess, onError); }
        public void GetAccountCharacterModels(int count, Action<List<CharacterModel>> onSuccess, Action<ApiErrorFormat> onError) { GetAccountCharacterModels(count, null, onSuccess, onError); }

        public void GetAccountCharacters(int count, string maxId, Action<List<Character>, ApiLinksFormat> onSuccess, Action<ApiErrorFormat> onError) { Page(() => Hub.Models().Select(m => m.character), c => c.id, count, maxId, onSuccess, onError); }
        public void GetAccountCharacters(int count, string maxId, Action<List<Character>> onSuccess, Action<ApiErrorFormat> onError) { GetAccountCharacters(count, maxId, (l, _) => onSuccess?.Invoke(l), onError); }
        public void GetAccountCharacters(int count, Action<List<Character>, ApiLinksFormat> onSuccess, Action<ApiErrorFormat> onError) { GetAccountCharacters(count, null, onSuccess, onError); }
        public void GetAccountCharacters(int count, Action<List<Character>> onSuccess, Action<ApiErrorFormat> onError) { GetAccountCharacters(count, null, onSuccess, onError); }

        public void GetCharacterModels(string characterModelId, Action<CharacterModelDetail> onSuccess, Action<ApiErrorFormat> onError) { Call(() => Hub.Detail<CharacterModelDetail>(Hub.Model(characterModelId)), onSuccess, onError); }
        public void PostCharacterModelsBatch(string[] characterModelIds, Action<List<CharacterModel>> onSuccess, Action<ApiErrorFormat> onError) { Call(() => characterModelIds.Select(Hub.Model).ToList(), onSuccess, onError); }
        public void GetCharacters(string characterId, Action<CharacterDetail> onSuccess, Action<ApiErrorFormat> onError) { Call(() => Hub.Detail<CharacterDetail>(Hub.Model(characterId).character), onSuccess, onError); }

        public void GetCharactersModels(string characterId, int count, string maxId, Action<List<CharacterModel>, ApiLinksFormat> onSuccess, Action<ApiErrorFormat> onError) { Page(() => Hub.Models().Where(m => m.character.id == characterId), m => m.id, count, maxId, onSuccess, onError); }
        public void GetCharactersModels(string characterId, int count, string maxId, Action<List<CharacterModel>> onSuccess, Action<ApiErrorFormat> onError) { GetCharactersModels(characterId, count, maxId, (l, _) => onSuccess?.Invoke(l), onError); }
        public void GetCharactersModels(string characterId, int count, Action<List<CharacterModel>, ApiLinksFormat> onSuccess, Action<ApiErrorFormat> onError) { GetCharactersModels(characterId, count, null, onSuccess, onError); }
        public void GetCharactersModels(string characterId, int count, Action<List<CharacterModel>> onSuccess, Action<ApiErrorFormat> onError) { GetCharactersModels(characterId, count, null, onSuccess, onError); }

        /// <summary>
        /// Here every model in the local hub comes back as a staff pick, whereas the web API
        /// returns only the models its staff picked. Paging always starts from the newest because
        /// no maxId is passed.
        /// </summary>
        public void GetStaffPicks(int count, Action<List<StaffPicksCharacterModel>, ApiLinksFormat> onSuccess, Action<ApiErrorFormat> onError) { Page(() => Hub.Models().Select(m => new StaffPicksCharacterModel { character_model = m }), p => p.character_model.id, count, null, onSuccess, onError); }
        public void PostCharacterModelsPropertiesBatch(List<string> characterModelIds, Action<List<CharacterModelProperty>> onSuccess, Action<ApiErrorFormat> onError) { Call(() => characterModelIds.Select(Property).ToList(), onSuccess, onError); }
        public void GetCharacterModelsProperty(string characterModelId, Action<CharacterModelProperty> onSuccess, Action<ApiErrorFormat> onError) { Call(() => Property(characterModelId), onSuccess, onError); }
        static CharacterModelProperty Property(string id) { return new CharacterModelProperty { id = id, license = Hub.Model(id).license }; }

        public void GetHearts(int count, string maxId, Action<List<CharacterModel>, ApiLinksFormat> onSuccess, Action<ApiErrorFormat> onError) { Page(() => Hub.Models().Where(m => m.is_hearted), m => m.id, count, maxId, onSuccess, onError); }
        public void GetHearts(int count, string maxId, Action<List<CharacterModel>> onSuccess, Action<ApiErrorFormat> onError) { GetHearts(count, maxId, (l, _) => onSuccess?.Invoke(l), onError); }
        public void GetHearts(int count, Action<List<CharacterModel>, ApiLinksFormat> onSuccess, Action<ApiErrorFormat> onError) { GetHearts(count, null, onSuccess, onError); }
        public void GetHearts(int count, Action<List<CharacterModel>> onSuccess, Action<ApiErrorFormat> onError) { GetHearts(count, null, onSuccess, onError); }

        public void GetDownloadLicenses(string licenseId, Action<DownloadLicense> onSuccess, Action<ApiErrorFormat> onError) { Call(() => Hub.License(licenseId), onSuccess, onError); }
        public void PostDownloadLicenses(string characterModelId, Action<DownloadLicense> onSuccess, Action<ApiErrorFormat> onError) { Call(() => Hub.Update(s => { var l = new DownloadLicense { id = Hub.NewId(), character_model_id = Hub.Model(characterModelId).id }; s.licenses.Add(l); return l; }), onSuccess, onError); }
        public void DeleteDownloadLicenses(string licenseId, Action<EmptySerializer> onSuccess, Action<ApiErrorFormat> onError) { Call(() => Hub.Update(s => { if (s.licenses.RemoveAll(l => l.id == licenseId) == 0) throw new HubException("not_found", "no download license " + licenseId); return new EmptySerializer(); }), onSuccess, onError); }
        public void GetDownloadLicensesDownload(string licenseId, Action<byte[]> onSuccess, Action<float> onProgress, Action<ApiErrorFormat> onError) { GetDownloadLicensesDownload(licenseId, 60, onSuccess, onProgress, onError); }

        /// <summary>Progress is reported per 64 KB read.</summary>
        public void GetDownloadLicensesDownload(string licenseId, int timeout, Action<byte[]> onSuccess, Action<float> onProgress, Action<ApiErrorFormat> onError)
        {
            // The timeout is ignored in this stub. The progress steps are reported over bytes
            // already held, all before onSuccess, instead of while a download runs.
            Call(() =>
            {
                var data = Hub.ModelBytes(Hub.License(licenseId).character_model_id);
                for (int read = 0; read < data.Length; read += 65536) onProgress?.Invoke((float)read / data.Length);
                onProgress?.Invoke(1f);
                return data;
            }, onSuccess, onError);
        }

        public void GetUsersArtworks(User user, int count, Action<List<Artwork>, ApiLinksFormat> onSuccess, Action<ApiErrorFormat> onError) { GetUsersArtworks(user, count, null, onSuccess, onError); }
        public void GetUsersArtworks(User user, int count, string maxId, Action<List<Artwork>, ApiLinksFormat> onSuccess, Action<ApiErrorFormat> onError) { Page(() => Hub.State().artworks.Where(a => a.user.id == user.id).Select(a => (Artwork)a), a => a.id, count, maxId, onSuccess, onError); }
        public void GetArtworks(string artworkId, Action<ArtworkDetail> onSuccess, Action<ApiErrorFormat> onError) { Call(() => Hub.State().artworks.FirstOrDefault(a => a.id == artworkId) ?? throw new HubException("not_found", "no artwork " + artworkId), onSuccess, onError); }

        public void PostArtworkMediaImages(PostArtworkMediaImagesParams requestParams, Action<ArtworkMedium> onSuccess, Action<float> onProgress, Action<ApiErrorFormat> onError)
        {
            // Progress is reported once, at 1, after the image is stored; the web API reports
            // progress while the upload runs.
            Call(() => { var m = Hub.SaveMedium(requestParams.image); onProgress?.Invoke(1f); return m; }, onSuccess, onError);
        }

        public void PostArtworks(PostArtworksParams requestParams, Action<ArtworkDetail> onSuccess, Action<ApiErrorFormat> onError)
        {
            Call(() => Hub.Update(s =>
            {
                var a = new ArtworkDetail { id = Hub.NewId(), caption = requestParams.caption, user = Hub.Account().user, image = Hub.Medium(requestParams.artwork_medium_id) };
                s.artworks.Add(a);
                return a;
            }), onSuccess, onError);
        }
    }

    public class HeartApi : ApiBase
    {
        public HeartApi(Client client) : base(client) { }
        public void PostHearts(string characterModelId, Action<EmptySerializer> onSuccess, Action<ApiErrorFormat> onError) { Call(() => Hub.Update(s => { s.hearts.Add(Hub.Model(characterModelId).id); return new EmptySerializer(); }), onSuccess, onError); }
        public void DeleteHearts(string characterModelId, Action<EmptySerializer> onSuccess, Action<ApiErrorFormat> onError) { Call(() => Hub.Update(s => { s.hearts.Remove(characterModelId); return new EmptySerializer(); }), onSuccess, onError); }
    }
}
