// Stand-in for the VRoid Hub SDK's model cache: downloaded models are kept and reused while their version holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Caldatra.VroidSdk.Api;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Cache.DataModel;
using Caldatra.VroidSdk.Cache.Migrate;
using Caldatra.VroidSdk.Unity.Crypt;

namespace Caldatra.VroidSdk.Cache.DataModel
{
    public class CachedDownloadLicenseFile { public string character_model_id; public string path; }
}

namespace Caldatra.VroidSdk.Cache.Migrate
{
    public interface ICacheMigrator<T>
    {
        /// <summary>A model file of an older cache layout, moved to the given path, or null.</summary>
        T Migrate(string characterModelId, string destination);
    }

    /// <summary>The older layout kept a model as persistentDataPath/PREFIX_ID.</summary>
    public class LegacyCacheMigrator : ICacheMigrator<CachedDownloadLicenseFile>
    {
        readonly string prefix, folder;
        public LegacyCacheMigrator(string symbolPrefix, string persistentDataPath) { prefix = symbolPrefix; folder = persistentDataPath; }

        public CachedDownloadLicenseFile Migrate(string characterModelId, string destination)
        {
            var legacy = Path.Combine(folder, prefix + "_" + characterModelId);
            if (!File.Exists(legacy)) return null;
            File.Move(legacy, destination, true);
            return new CachedDownloadLicenseFile { character_model_id = characterModelId, path = destination };
        }
    }
}

namespace Caldatra.VroidSdk.Cache
{
    /// <summary>The version of each cached model, in a file encrypted with the cryptor.</summary>
    public class CharacterModelVersionCacheFile
    {
        readonly string path;
        readonly UnityFileCryptor cryptor;
        public CharacterModelVersionCacheFile(string path, UnityFileCryptor cryptor) { this.path = path; this.cryptor = cryptor; }

        Dictionary<string, string> Read()
        {
            try { return JsonSerializer.Deserialize<Dictionary<string, string>>(cryptor.Decrypt(File.ReadAllBytes(path))); }
            catch (Exception) { return new Dictionary<string, string>(); }
        }

        public string Get(string characterModelId) { return Read().TryGetValue(characterModelId, out var v) ? v : null; }

        public void Set(string characterModelId, string version)
        {
            var versions = Read();
            versions[characterModelId] = version;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, cryptor.Encrypt(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(versions))));
        }
    }

    /// <summary>The cached model files, at most maxCount; the oldest goes first.</summary>
    public class DownloadLicenseCacheStorage
    {
        static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true };
        readonly string path;
        readonly uint maxCount;
        readonly List<CachedDownloadLicenseFile> files;

        DownloadLicenseCacheStorage(string path, uint maxCount, List<CachedDownloadLicenseFile> files) { this.path = path; this.maxCount = maxCount; this.files = files; }

        public static DownloadLicenseCacheStorage Load(string path, uint maxCount)
        {
            var files = File.Exists(path) ? JsonSerializer.Deserialize<List<CachedDownloadLicenseFile>>(File.ReadAllText(path), json) : new List<CachedDownloadLicenseFile>();
            return new DownloadLicenseCacheStorage(path, maxCount, files);
        }

        public string FilePath(string characterModelId) { Directory.CreateDirectory(Path.GetDirectoryName(path)); return path + "_" + characterModelId; }
        public CachedDownloadLicenseFile Find(string characterModelId) { return files.FirstOrDefault(f => f.character_model_id == characterModelId && File.Exists(f.path)); }

        public void Add(CachedDownloadLicenseFile file)
        {
            files.RemoveAll(f => f.character_model_id == file.character_model_id);
            files.Add(file);
            while (files.Count > maxCount) { File.Delete(files[0].path); files.RemoveAt(0); }
            File.WriteAllText(path, JsonSerializer.Serialize(files, json));
        }
    }

    public class ModelDataCache
    {
        readonly IDownloadLicensePublishable api;
        readonly CharacterModelVersionCacheFile versions;
        readonly DownloadLicenseCacheStorage storage;
        readonly ICacheMigrator<CachedDownloadLicenseFile> migrator;

        public ModelDataCache(IDownloadLicensePublishable api, CharacterModelVersionCacheFile versions, DownloadLicenseCacheStorage storage, ICacheMigrator<CachedDownloadLicenseFile> migrator)
        {
            this.api = api; this.versions = versions; this.storage = storage; this.migrator = migrator;
        }

        /// <summary>The cached bytes while the model's version is the cached one; else an older cache's file, else a download.</summary>
        public void Fetch(CharacterModel model, Action<byte[]> onSuccess, Action<float> onProgress, Action<ApiErrorFormat> onError)
        {
            var version = model.latest_character_model_version?.id;
            var cached = storage.Find(model.id);
            if (cached == null || versions.Get(model.id) != version)
            {
                cached = migrator.Migrate(model.id, storage.FilePath(model.id));
                if (cached == null)
                {
                    api.PostDownloadLicenses(model.id, license => api.GetDownloadLicensesDownload(license.id, data =>
                    {
                        File.WriteAllBytes(storage.FilePath(model.id), data);
                        Keep(new CachedDownloadLicenseFile { character_model_id = model.id, path = storage.FilePath(model.id) }, version);
                        onSuccess?.Invoke(data);
                    }, onProgress, onError), onError);
                    return;
                }
                Keep(cached, version);
            }
            onProgress?.Invoke(1f);
            onSuccess?.Invoke(File.ReadAllBytes(cached.path));
        }

        void Keep(CachedDownloadLicenseFile file, string version)
        {
            storage.Add(file);
            versions.Set(file.character_model_id, version);
        }
    }
}
