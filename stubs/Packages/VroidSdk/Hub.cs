// Stand-in for VRoid Hub itself: a folder on this machine whose .vrm files are the account's character models.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Caldatra.VroidSdk.Api.DataModel;
using UnityEngine;
using UniGLTF;
using VRM;

namespace Caldatra.VroidSdk.IO
{
    public class HubException : Exception
    {
        public readonly string Code;
        public HubException(string code, string message) : base(message) { Code = code; }
    }

    public class HubState
    {
        public string name;
        public HashSet<string> hearts = new HashSet<string>();
        public List<DownloadLicense> licenses = new List<DownloadLicense>();
        public List<ArtworkDetail> artworks = new List<ArtworkDetail>();
    }

    /// <summary>
    /// The hub folder is persistentDataPath/VRoidHub, or the folder that the environment variable VROID_HUB names.
    /// A model's id is its file name; name, thumbnail and licence come from its VRM meta. Hearts, download
    /// licences and artworks are kept in hub.json there, artwork images in artworks/.
    /// </summary>
    public static class Hub
    {
        static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true };

        public static string Folder { get { return Path.Combine(Application.persistentDataPath, Environment.GetEnvironmentVariable("VROID_HUB") ?? "VRoidHub"); } }
        static string StatePath { get { return Path.Combine(Folder, "hub.json"); } }
        static WebImage Image(string path) { return new WebImage { url = new Uri(path).AbsoluteUri }; }
        public static string NewId() { return Guid.NewGuid().ToString("N").Substring(0, 12); }

        public static HubState State()
        {
            if (!Directory.Exists(Folder)) throw new DirectoryNotFoundException("VRoid Hub is not reachable");
            return File.Exists(StatePath) ? JsonSerializer.Deserialize<HubState>(File.ReadAllText(StatePath), json) : new HubState();
        }

        public static T Update<T>(Func<HubState, T> change)
        {
            var state = State();
            var result = change(state);
            File.WriteAllText(StatePath, JsonSerializer.Serialize(state, json));
            return result;
        }

        public static T Detail<T>(object value) { return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, value.GetType(), json), json); }

        public static Account Account()
        {
            var name = State().name ?? Environment.UserName;
            return new Account { user = new User { id = name, name = name, icon = Image(Path.Combine(Folder, "icon.png")) } };
        }

        public static List<CharacterModel> Models()
        {
            var hearts = State().hearts;
            return Directory.GetFiles(Folder, "*.vrm").OrderBy(f => f, StringComparer.Ordinal).Select(f => Read(f, hearts)).ToList();
        }

        public static CharacterModel Model(string id)
        {
            var path = Path.Combine(Folder, id + ".vrm");
            if (string.IsNullOrEmpty(id) || id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(path)) throw new HubException("not_found", "no character model " + id);
            return Read(path, State().hearts);
        }

        public static byte[] ModelBytes(string id) { Model(id); return File.ReadAllBytes(Path.Combine(Folder, id + ".vrm")); }

        public static DownloadLicense License(string id) { return State().licenses.FirstOrDefault(l => l.id == id) ?? throw new HubException("not_found", "no download license " + id); }

        public static ArtworkMedium SaveMedium(byte[] image)
        {
            var id = NewId();
            Directory.CreateDirectory(Path.Combine(Folder, "artworks"));
            File.WriteAllBytes(Path.Combine(Folder, "artworks", id + ".png"), image);
            return new ArtworkMedium { id = id, image = Medium(id) };
        }

        public static WebImage Medium(string id)
        {
            var path = Path.Combine(Folder, "artworks", id + ".png");
            if (id == null || !File.Exists(path)) throw new HubException("not_found", "no artwork medium " + id);
            return Image(path);
        }

        static CharacterModel Read(string path, HashSet<string> hearts)
        {
            var id = Path.GetFileNameWithoutExtension(path);
            VRMMetaObject meta;
            using (var context = new VRMImporterContext(new VRMData(new GlbFileParser(path).Parse())))
                meta = context.ReadMeta(true);
            var thumbnail = Path.Combine(Folder, "thumbnails", id + ".png");
            if (meta.Thumbnail != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(thumbnail));
                File.WriteAllBytes(thumbnail, meta.Thumbnail.EncodeToPNG());
            }
            var info = new FileInfo(path);
            var user = Account().user;
            // heart_count is only 0 or 1 here, because the hub folder holds the hearts of this one
            // account; on VRoid Hub it counts the hearts of all users.
            return new CharacterModel
            {
                id = id,
                name = string.IsNullOrEmpty(meta.Title) ? id : meta.Title,
                character = new Character { id = id, name = string.IsNullOrEmpty(meta.Title) ? id : meta.Title, user = user },
                portrait_image = Image(thumbnail),
                license = new CharacterModelLicense
                {
                    characterization_allowed_user = meta.AllowedUser.ToString(),
                    violent_expression = meta.ViolentUssage.ToString(),
                    sexual_expression = meta.SexualUssage.ToString(),
                    commercial_use = meta.CommercialUssage.ToString(),
                    license = meta.LicenseType.ToString(),
                    other_permission_url = meta.OtherPermissionUrl,
                },
                latest_character_model_version = new CharacterModelVersion { id = info.Length + "-" + info.LastWriteTimeUtc.Ticks },
                heart_count = hearts.Contains(id) ? 1 : 0,
                is_hearted = hearts.Contains(id),
            };
        }
    }
}
