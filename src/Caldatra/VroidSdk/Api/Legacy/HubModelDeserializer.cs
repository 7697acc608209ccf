/*
 * Turns a CharacterModel into a loaded VRM GameObject. LoadCharacterAsync builds a new
 * ModelDataCache on each call from three parts: a version cache file with a UnityFileCryptor made
 * from the option's password, a download-license cache storage loaded with MaxCacheCount, and a
 * LegacyCacheMigrator. It then asks that cache to fetch the model's bytes. The bytes are parsed as
 * GLB, wrapped as VRMData and imported asynchronously, and the root object of the result is passed
 * to onLoadComplete. Initialize, called from HubApi.Initialize, must run first, because it
 * supplies the download API and the prefix and directory name that both cache file paths are built
 * from.
 */
using System;
using System.Security.Cryptography;
using Caldatra.VroidSdk.Api.Params;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Cache;
using Caldatra.VroidSdk.Cache.DataModel;
using Caldatra.VroidSdk.Cache.Migrate;
using Caldatra.VroidSdk.IO;
using Caldatra.VroidSdk.Unity.Crypt;
using UnityEngine;
using UniGLTF;
using VRM;

namespace Caldatra.VroidSdk.Api.Legacy

{
    /// <summary>
    /// Per-call settings for LoadCharacterAsync; the overload that takes a password string sets
    /// only CacheEncryptPassword, so MaxCacheCount keeps its default of 10.
    /// </summary>
    public class HubModelDeserializerOption
    {
        /// <summary>
        /// Passed to DownloadLicenseCacheStorage.Load as its second argument.
        /// </summary>
        public uint MaxCacheCount = 10;
        /// <summary>
        /// Declared here but not read by HubModelDeserializer.
        /// </summary>
        public int DownloadTimeout = 300;
        /// <summary>
        /// Used only to build the UnityFileCryptor for the character model version cache file; the
        /// license cache storage is loaded without it.
        /// </summary>
        public string CacheEncryptPassword = "";
    }

    /// <summary>
    /// VRoid Hub SDK for Unity 新Api非対応バージョン
    /// 新Apiには複数のアバター情報を管理し、鮮度を問い合わせるAPIが存在しており
    /// このSDKでキャッシュできるアバターは一つであることを鑑み、2020/11月時点のApi向けに作成
    /// </summary>
    [Obsolete("HubModelDeserializer is deprecated. Please use ModelLoader")]
    public class HubModelDeserializer
    {
        #region singleton

        /// <summary>
        /// Created on the first Instance access and kept from then on.
        /// </summary>
        private static HubModelDeserializer s_instance;

        /// <summary>
        /// staticシングルトン
        /// </summary>
        public static HubModelDeserializer Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new HubModelDeserializer();
                    // Both Unity paths are captured once, on first access, not on each load; Unity
                    // lets these properties be read only on the main thread, so the first Instance
                    // access has to happen there.
                    s_persistentDataPath = Application.persistentDataPath;
                    s_temporaryCachePath = Application.temporaryCachePath;
                }

                return s_instance;
            }
        }
        #endregion

        /// <summary>
        /// Keychainに保存するモデルデータファイル名のシンボル
        /// </summary>
        private string _symbolPrefix;

        /// <summary>
        /// 一時ファイルの保存先プレフィクス
        /// </summary>
        private string _baseDirectoryName;
        /// <summary>
        /// マイグレーションによってSDK2.x以前から参照する場合のファイルパス
        /// </summary>
        private static string s_persistentDataPath;
        /// <summary>
        /// キャッシュファイル
        /// </summary>
        private static string s_temporaryCachePath;

        /// <summary>
        /// ダウンロードAPIを公開しているサーバ。
        /// </summary>
        private IDownloadLicensePublishable _downloadableApi;

        /// <summary>
        /// Only stores the three values and does no I/O; a second call replaces them for any later
        /// LoadCharacterAsync.
        /// </summary>
        public void Initialize(IDownloadLicensePublishable api, ISdkConfig config)
        {
            _downloadableApi = api;
            _symbolPrefix = config.SymbolPrefix;
            _baseDirectoryName = config.BaseDirectoryName;
        }

        /// <summary>
        /// キャラクターモデルをVRMに変換し、モデルデータをキャッシュする
        /// </summary>
        /// <param name="characterModel"></param>
        /// <param name="onLoadComplete"></param>
        /// <param name="onDownloadProgress"></param>
        /// <param name="onError"></param>
        public void LoadCharacterAsync(CharacterModel characterModel, HubModelDeserializerOption option, Action<GameObject> onLoadComplete, Action<float> onDownloadProgress, Action<Exception> onError)
        {
            // Only the API reference is checked, but Initialize sets it together with the prefix
            // and directory name, so this check covers all three.
            if (_downloadableApi == null)
            {
                throw new Exception("HubModelDeserializer is not initialized.");
            }

            // A fresh set of cache objects is built on every call, so none of them are held in
            // memory between loads.
            var characterModelVersionFile = new CharacterModelVersionCacheFile(CharacterModelVersionCacheFilePath(),
                new UnityFileCryptor(option.CacheEncryptPassword));

            var cacheStorage =
                DownloadLicenseCacheStorage.Load(DownloadLicenseCacheStorageFilePath(), option.MaxCacheCount);
            // The migrator gets the persistent-data path, while both cache files built here live
            // under the temporary-cache path.
            ICacheMigrator<CachedDownloadLicenseFile> migrator =
                new LegacyCacheMigrator(_symbolPrefix, s_persistentDataPath);
            var modelDataCache = new ModelDataCache(_downloadableApi, characterModelVersionFile, cacheStorage, migrator);

            // On success the bytes go straight to VRM conversion; an API error is wrapped in
            // ModelLoadFailException, so onError receives an Exception for fetch failures as well.
            modelDataCache.Fetch(characterModel, (binary) => { LoadVRMFromBinary(binary, onLoadComplete, onError); }, onDownloadProgress, (apiError) =>
            {
                onError?.Invoke(new ModelLoadFailException(apiError));
            });
        }


        /// <summary>
        /// Convenience overload: the password is the only setting given, so every other option
        /// keeps its default.
        /// </summary>
        public void LoadCharacterAsync(CharacterModel characterModel, string encryptPassword, Action<GameObject> onLoadComplete, Action<float> onDownloadProgress, Action<Exception> onError)
        {
            LoadCharacterAsync(characterModel, new HubModelDeserializerOption() { CacheEncryptPassword = encryptPassword },
                onLoadComplete, onDownloadProgress, onError);
        }

        /// <summary>
        /// モデルをVRMに変換
        /// </summary>
        /// <param name="characterBinary"></param>
        /// <param name="onVrmModelLoaded"></param>
        private void LoadVRMFromBinary(byte[] characterBinary, Action<GameObject> onVrmModelLoaded, Action<ModelLoadFailException> onFailed)
        {
            VRMData vrmData;
            // Parse errors are caught here and reported through onFailed, so a corrupt download
            // ends the load instead of throwing out of Fetch's success callback.
            try
            {
                var parser = new GlbLowLevelParser(string.Empty, characterBinary);
                vrmData = new VRMData(parser.Parse());
            }
            catch (Exception e)
            {
                onFailed?.Invoke(new ModelLoadFailException(e.Message));
                return;
            }

            // Loading runs asynchronously; the callbacks run in the continuation on the caller's
            // (main) thread, not before this method returns.
            var context = new VRMImporterContext(vrmData, null, null, null);
            context.LoadAsync(null, null).ContinueWith(result =>
            {
                // The loaded instance owns its meshes and textures; the importer is done either way.
                context.Dispose();
                if (result.Exception != null)
                {
                    // Flatten unwraps nested AggregateExceptions, so the message reported is that
                    // of the first real cause, not the wrapper's.
                    var exception = result.Exception.Flatten().InnerException;
                    onFailed?.Invoke(new ModelLoadFailException(exception.Message));
                    return;
                }

                // ShowMeshes runs before the callback, so the caller gets the root GameObject of
                // the loaded instance already shown.
                result.Result.ShowMeshes();
                onVrmModelLoaded?.Invoke(result.Result.gameObject);
            }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// キャラクターのバージョンと鮮度を管理するファイルパス
        /// </summary>
        /// <returns></returns>
        private string CharacterModelVersionCacheFilePath()
        {
            // Example: temporary cache path T and directory name D give
            // T/D/character_model_version_cache_files, using the platform's separator.
            return System.IO.Path.Combine(System.IO.Path.Combine(s_temporaryCachePath, _baseDirectoryName),
                "character_model_version_cache_files");
        }

        /// <summary>
        /// ダウンロードライセンスのキャッシュのファイルパス
        /// </summary>
        /// <returns></returns>
        private string DownloadLicenseCacheStorageFilePath()
        {
            // Both cache files share one directory, and the prefix keeps license caches apart when
            // their SymbolPrefix values differ.
            return System.IO.Path.Combine(System.IO.Path.Combine(s_temporaryCachePath, _baseDirectoryName),
                $"{_symbolPrefix}_download_license_cache");
        }
    }
}
