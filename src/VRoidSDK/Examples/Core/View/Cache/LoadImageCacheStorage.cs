using System.Collections.Generic;
using UnityEngine;

namespace VRoidSDK.Examples.Core.View.Cache
{
    /// <summary>
    /// Images already downloaded in this run, by URL, so that a list shown again does not fetch them again.
    /// </summary>
    public class LoadImageCacheStorage
    {
        public static LoadImageCacheStorage Instance { get; } = new LoadImageCacheStorage();

        private readonly Dictionary<string, Texture2D> _textures = new Dictionary<string, Texture2D>();

        public Texture2D Load(string url)
        {
            return _textures.TryGetValue(url, out var texture) && texture != null ? texture : null;
        }

        public void Save(string url, Texture2D texture)
        {
            _textures[url] = texture;
        }
    }
}
