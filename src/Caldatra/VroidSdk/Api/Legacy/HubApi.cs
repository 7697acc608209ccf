/*
 * Static facade that keeps one DefaultApi and one HeartApi, both built over the same Client, and
 * passes each public call straight to one of them with its arguments unchanged. Initialize must
 * run first. It creates both instances and gives the DefaultApi and the config to the
 * HubModelDeserializer singleton, so model loading there also depends on this call. Every
 * forwarding method first checks that both instances exist and throws UnInitializedApiException if
 * either is missing, so no request starts before setup. Only adding and removing a heart go to
 * HeartApi; every read, including the heart list, goes to DefaultApi. Results and failures reach
 * the caller only through the onSuccess and onError callbacks.
 */
using System;
using System.Collections.Generic;
using Caldatra.VroidSdk.Api;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Api.Params;
using Caldatra.VroidSdk.Oauth;

namespace Caldatra.VroidSdk.Api.Legacy
{
    /// <summary>
    /// HubAPIはオブソリートです。今後はDefaultApi,HeartApiを用いてください。
    /// </summary>
    [Obsolete("HubApi is deprecated. Please use DefaultApi or HeartApi")]
    public class HubApi
    {
        /// <summary>
        /// Static state shared by all callers; it stays null until Initialize runs and is
        /// overwritten if Initialize is called again.
        /// </summary>
        private static DefaultApi s_defaultApi;
        /// <summary>
        /// Only PostHeart and DeleteHeart use this, yet every forwarding method's guard also
        /// requires it, so a null here blocks calls that never touch it.
        /// </summary>
        private static HeartApi s_heartApi;

        /// <summary>
        /// HubModelDeserializerとHubApiが利用する。
        /// </summary>
        /// <param name="client"></param>
        public static void Initialize(Client client, ISdkConfig config)
        {
            // Both instances receive the same Client reference; there is no separate client per
            // API.
            s_defaultApi = new DefaultApi(client);
            s_heartApi = new HeartApi(client);

            // The deserializer singleton gets the DefaultApi as its download API, plus the prefix
            // and directory name from config, so its LoadCharacterAsync stops throwing only once
            // this line has run; a null config throws here after both API fields are already set.
            HubModelDeserializer.Instance.Initialize(s_defaultApi, config);
        }

        /// <summary>
        /// 認証中のアカウント情報を取得する
        /// </summary>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetAccount(Action<Account> onSuccess, Action<ApiErrorFormat> onError)
        {
            // The guard throws straight out of this call instead of reporting through onError, so
            // a caller that skipped Initialize must catch UnInitializedApiException itself.
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }

            // Nothing is returned here; the Account reaches the caller only through onSuccess, and
            // failures only through onError.
            s_defaultApi.GetAccount(onSuccess, onError);
        }

        /// <summary>
        /// アカウント中のキャラクターモデルを取得する
        /// </summary>
        /// <param name="count"></param>
        /// <param name="maxId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetAccountCharacterModels(int count,
            string maxId, Action<List<CharacterModel>, ApiLinksFormat> onSuccess,
            Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                // A single check covers both fields, so the message cannot say which one is
                // missing.
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }

            // Arguments go to DefaultApi unchanged and unchecked; this overload's success callback
            // gets the ApiLinksFormat along with the list, which the list-only overloads below
            // never expose.
            s_defaultApi.GetAccountCharacterModels(count, maxId, onSuccess, onError);
        }

        /// <summary>
        /// アカウント中のキャラクターモデルを取得する
        /// </summary>
        /// <param name="count"></param>
        /// <param name="maxId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetAccountCharacterModels(int count,
            string maxId, Action<List<CharacterModel>> onSuccess, Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }

            // Same arguments as the overload above, but the success callback takes only the list,
            // so the caller never sees the ApiLinksFormat.
            s_defaultApi.GetAccountCharacterModels(count, maxId, onSuccess, onError);
        }


        /// <summary>
        /// アカウント中のキャラクターモデルを取得する
        /// </summary>
        /// <param name="count"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetAccountCharacterModels(int count,
            Action<List<CharacterModel>, ApiLinksFormat> onSuccess,
            Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }

            // Without maxId; what leaving it out means for the request is decided by the matching
            // DefaultApi overload, not here.
            s_defaultApi.GetAccountCharacterModels(count, onSuccess, onError);
        }

        /// <summary>
        /// アカウント中のキャラクターモデルを取得する
        /// </summary>
        /// <param name="count"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetAccountCharacterModels(int count,
            Action<List<CharacterModel>> onSuccess,
            Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }

            // Fourth variant, with no maxId and a list-only callback, so neither maxId nor the
            // links object is involved at this level.
            s_defaultApi.GetAccountCharacterModels(count, onSuccess, onError);
        }

        /// <summary>
        /// アカウントが認証するキャラクター一覧を取得する
        /// </summary>
        /// <param name="count"></param>
        /// <param name="maxId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetAccountCharacters(int count,
            string maxId, Action<List<Character>, ApiLinksFormat> onSuccess,
            Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }

            // Mirrors the character-model overload set but for Character items; count and maxId
            // are forwarded exactly as given.
            s_defaultApi.GetAccountCharacters(count, maxId, onSuccess, onError);
        }

        /// <summary>
        /// アカウントが認証するキャラクター一覧を取得する
        /// </summary>
        /// <param name="count"></param>
        /// <param name="maxId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetAccountCharacters(int count,
            string maxId,
            Action<List<Character>> onSuccess,
            Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }

            // List-only callback variant; because the Action types differ, the compiler chooses
            // between this and the links overload by how many parameters the caller's lambda
            // takes.
            s_defaultApi.GetAccountCharacters(count, maxId, onSuccess, onError);
        }

        /// <summary>
        /// アカウントが認証するキャラクター一覧を取得する
        /// </summary>
        /// <param name="count"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetAccountCharacters(int count,
            Action<List<Character>, ApiLinksFormat> onSuccess,
            Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }

            // No maxId here, but the links object is still passed to the callback, as in the maxId
            // variant.
            s_defaultApi.GetAccountCharacters(count, onSuccess, onError);
        }

        /// <summary>
        /// アカウントが認証するキャラクター一覧を取得する
        /// </summary>
        /// <param name="count"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetAccountCharacters(int count,
            Action<List<Character>> onSuccess,
            Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }

            // Simplest form: only count and a list callback reach DefaultApi.
            s_defaultApi.GetAccountCharacters(count, onSuccess, onError);
        }


        /// <summary>
        /// 指定したモデルを返却する
        /// </summary>
        /// <param name="characterModelId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetCharacterModel(string characterModelId,
            Action<CharacterModelDetail> onSuccess, Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }
            // One id in, one CharacterModelDetail out; the call goes to
            // DefaultApi.GetCharacterModels with the id as its only key.
            s_defaultApi.GetCharacterModels(characterModelId, onSuccess, onError);
        }

        /// <summary>
        /// 複数のモデルを返却する
        /// </summary>
        /// <param name="characterModelIds"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void PostCharacterModelBatch(string[] characterModelIds,
            Action<List<CharacterModel>> onSuccess, Action<ApiErrorFormat> onError)
        {
            // The guard runs before anything looks at the array, so an uninitialized state is
            // reported even when the ids are empty or null.
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }
            // The id array is passed on as is; an empty or null array reaches DefaultApi without
            // any check here.
            s_defaultApi.PostCharacterModelsBatch(characterModelIds, onSuccess, onError);
        }

        /// <summary>
        /// 指定したキャラクターを返却する。
        /// </summary>
        /// <param name="characterId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetCharacter(string characterId,
            Action<CharacterDetail> onSuccess, Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }
            // Single-character lookup forwarded to DefaultApi.GetCharacters; the result type is
            // CharacterDetail, not the list item type Character.
            s_defaultApi.GetCharacters(characterId, onSuccess, onError);
        }

        /// <summary>
        /// 指定したキャラクターのモデルを一覧で返却する。
        /// </summary>
        /// <param name="characterId"></param>
        /// <param name="count"></param>
        /// <param name="maxId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetCharactersModels(string characterId, int count,
            string maxId, Action<List<CharacterModel>, ApiLinksFormat> onSuccess,
            Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }
            // characterId chooses whose models are listed; count and maxId follow it in the order
            // DefaultApi expects.
            s_defaultApi.GetCharactersModels(characterId, count, maxId, onSuccess, onError);
        }

        /// <summary>
        /// 指定したキャラクターのモデルを一覧で返却する。
        /// </summary>
        /// <param name="characterId"></param>
        /// <param name="count"></param>
        /// <param name="maxId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetCharactersModels(string characterId, int count,
            string maxId, Action<List<CharacterModel>> onSuccess, Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }
            // Same request as above, with a list-only callback.
            s_defaultApi.GetCharactersModels(characterId, count, maxId, onSuccess, onError);
        }


        /// <summary>
        /// 指定したキャラクターのモデルを一覧で返却する。
        /// </summary>
        /// <param name="characterId"></param>
        /// <param name="count"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetCharactersModels(string characterId, int count,
            Action<List<CharacterModel>, ApiLinksFormat> onSuccess,
            Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }
            // No maxId; the links object is still delivered with the list.
            s_defaultApi.GetCharactersModels(characterId, count, onSuccess, onError);
        }

        /// <summary>
        /// 指定したキャラクターのモデルを一覧で返却する。
        /// </summary>
        /// <param name="characterId"></param>
        /// <param name="count"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetCharactersModels(string characterId, int count,
            Action<List<CharacterModel>> onSuccess, Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }
            // No maxId and a list-only callback.
            s_defaultApi.GetCharactersModels(characterId, count, onSuccess, onError);
        }


        /// <summary>
        /// スタッフピックスを返却する
        /// </summary>
        /// <param name="count"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetStaffPicks(int count,
            Action<List<StaffPicksCharacterModel>, ApiLinksFormat> onSuccess,
            Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }
            // This call has only one overload: it takes no maxId and always delivers the links
            // object with the list.
            s_defaultApi.GetStaffPicks(count, onSuccess, onError);
        }


        /// <summary>
        /// 指定したモデルの許諾内容を一括で返却する。
        /// </summary>
        /// <param name="characterModelIds"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void PostCharacterModelsPropertiesBatch(List<string> characterModelIds,
            Action<List<CharacterModelProperty>> onSuccess, Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }
            // Takes a List<string>, whereas PostCharacterModelBatch takes an array; the success
            // list holds CharacterModelProperty entries, not models.
            s_defaultApi.PostCharacterModelsPropertiesBatch(characterModelIds, onSuccess, onError);
        }


        /// <summary>
        /// 指定したモデルの許諾内容を返却する。
        /// </summary>
        /// <param name="characterModelId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetCharacterModelsProperty(string characterModelId,
            Action<CharacterModelProperty> onSuccess, Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }
            // Single-model form of the properties call; the result is one CharacterModelProperty.
            s_defaultApi.GetCharacterModelsProperty(characterModelId, onSuccess, onError);
        }

        /// <summary>
        /// いいねしたモデルの一覧を取得する。
        /// </summary>
        /// <param name="count"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetHearts(int count,
            Action<List<CharacterModel>, ApiLinksFormat> onSuccess,
            Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }
            // The heart list is read through DefaultApi, not HeartApi; HeartApi is used here only
            // to add and remove hearts.
            s_defaultApi.GetHearts(count, onSuccess, onError);
        }

        /// <summary>
        /// いいねしたモデルの一覧を取得する。
        /// </summary>
        /// <param name="count"></param>
        /// <param name="maxId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetHearts(int count, string maxId,
            Action<List<CharacterModel>, ApiLinksFormat> onSuccess,
            Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }
            // maxId variant with the links callback; arguments are forwarded in the order
            // received.
            s_defaultApi.GetHearts(count, maxId, onSuccess, onError);
        }

        /// <summary>
        /// いいねしたモデルの一覧を取得する。
        /// </summary>
        /// <param name="count"></param>
        /// <param name="maxId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetHearts(int count, string maxId,
            Action<List<CharacterModel>> onSuccess, Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }
            // maxId variant whose callback receives only the list.
            s_defaultApi.GetHearts(count, maxId, onSuccess, onError);
        }

        /// <summary>
        /// いいねしたモデルの一覧を取得する。
        /// </summary>
        /// <param name="count"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetHearts(int count,
            Action<List<CharacterModel>> onSuccess, Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }
            // Neither maxId nor links: the smallest of the four heart-list overloads.
            s_defaultApi.GetHearts(count, onSuccess, onError);
        }


        /// <summary>
        /// モデルにいいねする。
        /// </summary>
        /// <param name="characterModelId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void PostHeart(string characterModelId,
            Action<EmptySerializer> onSuccess, Action<ApiErrorFormat> onError)
        {
            // s_defaultApi is still required by this guard, although only s_heartApi is used
            // below.
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }
            // One of only two methods that reach HeartApi; on success the callback receives an
            // EmptySerializer, not model data.
            s_heartApi.PostHearts(characterModelId, onSuccess, onError);
        }

        /// <summary>
        /// モデルに対するいいねを解除する。
        /// </summary>
        /// <param name="characterModelId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void DeleteHeart(string characterModelId,
            Action<EmptySerializer> onSuccess, Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }
            // Reverses PostHeart through HeartApi, with the same id and callback shapes.
            s_heartApi.DeleteHearts(characterModelId, onSuccess, onError);
        }

        /// <summary>
        /// 指定されたダウンロードライセンスを返却する
        /// </summary>
        /// <param name="licenseId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetDownloadLicense(string licenseId,
            Action<DownloadLicense> onSuccess, Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }
            // Looks up an existing license by licenseId, which is a different key from the
            // characterModelId used to create one.
            s_defaultApi.GetDownloadLicenses(licenseId, onSuccess, onError);
        }

        /// <summary>
        /// ダウンロードライセンスを作成する
        /// </summary>
        /// <param name="characterModelId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void PostDownloadLicense(string characterModelId,
            Action<DownloadLicense> onSuccess, Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }
            // Creation is keyed by the model id, and the new DownloadLicense arrives through
            // onSuccess.
            s_defaultApi.PostDownloadLicenses(characterModelId, onSuccess, onError);
        }

        /// <summary>
        /// 指定されたライセンスIDのダウンロードライセンスを削除する
        /// </summary>
        /// <param name="licenseId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void DeleteDownloadLicense(string licenseId,
            Action<EmptySerializer> onSuccess, Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }
            // Deletion takes the license id and reports success with an EmptySerializer, as the
            // heart calls do.
            s_defaultApi.DeleteDownloadLicenses(licenseId, onSuccess, onError);
        }

        /// <summary>
        /// ダウンロードライセンスを利用してモデルデータをダウンロードする
        /// </summary>
        /// <param name="licenseId">ライセンスID</param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetDownloadLicenseDownload(string licenseId, Action<byte[]> onSuccess, Action<float> onProgress, Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }
            // onProgress is passed on untouched, so both the progress values and the final byte
            // array come from DefaultApi; this overload sets no timeout itself.
            s_defaultApi.GetDownloadLicensesDownload(licenseId, onSuccess, onProgress, onError);
        }

        /// <summary>
        /// ダウンロードライセンスを利用してモデルデータをダウンロードする
        /// </summary>
        /// <param name="licenseId">ライセンスID</param>
        /// <param name="timeout">ダウンロードするバイナリサイズが大きいモデルの場合は300秒などの大きい値を指定する</param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetDownloadLicenseDownload(string licenseId, int timeout, Action<byte[]> onSuccess, Action<float> onProgress, Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }
            // timeout is passed on with no range check, and its unit is not converted here.
            s_defaultApi.GetDownloadLicensesDownload(licenseId, timeout, onSuccess, onProgress, onError);
        }

        /// <summary>
        /// ユーザーの作品を取得する
        /// </summary>
        /// <param name="user"></param>
        /// <param name="count"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetUsersArtworks(User user,
            int count, Action<List<Artwork>, ApiLinksFormat>
            onSuccess, Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }

            // Takes a whole User object, not a user id string, and hands that object to
            // DefaultApi.
            s_defaultApi.GetUsersArtworks(user, count, onSuccess, onError);
        }


        /// <summary>
        /// ユーザーの作品を取得する
        /// </summary>
        /// <param name="user"></param>
        /// <param name="count"></param>
        /// <param name="maxId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetUsersArtworks(User user,
            int count, string maxId, Action<List<Artwork>, ApiLinksFormat>
            onSuccess, Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }

            // Adds maxId to the call above; both artwork-list overloads deliver the links object.
            s_defaultApi.GetUsersArtworks(user, count, maxId, onSuccess, onError);
        }


        /// <summary>
        /// アートワーク情報を取得する。
        /// </summary>
        /// <param name="artworkId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void GetArtwork(string artworkId,
            Action<ArtworkDetail> onSuccess, Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }
            // Single artwork lookup; the detail type is the same one PostArtwork returns on
            // success.
            s_defaultApi.GetArtworks(artworkId, onSuccess, onError);
        }

        /// <summary>
        /// アートワークに画像アップロード
        /// </summary>
        /// <param name="requestParams"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onProgress"></param>
        /// <param name="onError"></param>
        public static void PostArtworkMediaImage(PostArtworkMediaImagesParams requestParams, Action<ArtworkMedium> onSuccess, Action<float> onProgress, Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }

            // The params object is forwarded unchanged; onProgress receives progress reported by
            // DefaultApi, and onSuccess receives an ArtworkMedium.
            s_defaultApi.PostArtworkMediaImages(requestParams, onSuccess, onProgress, onError);
        }

        /// <summary>
        /// 作品をアップロード
        /// </summary>
        /// <param name="requestParams"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        public static void PostArtwork(PostArtworksParams requestParams,
            Action<ArtworkDetail> onSuccess, Action<ApiErrorFormat> onError)
        {
            if (s_defaultApi == null || s_heartApi == null)
            {
                throw new UnInitializedApiException("s_defaultApi or s_heartApi is not initialized");
            }

            // Creates the artwork from its params object; as in every method here, the params are
            // not inspected before forwarding.
            s_defaultApi.PostArtworks(requestParams, onSuccess, onError);
        }
    }
}
