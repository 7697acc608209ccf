/*
 * Shows a texture in a RawImage and lets an optional fitter size the image to it. For web images
 * it first looks in LoadImageCacheStorage by URL, and only on a miss downloads with
 * UnityWebRequest and stores the result.
 */
using System.Collections;
using Caldatra.VroidSdk.Api.DataModel;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using VRoidSDK.Examples.Core.View.Cache;
using VRoidSDK.Examples.Core.View.Resize;

namespace VRoidSDK.Examples.Core.View.Parts
{
    public class LoadImage : BaseView
    {
        [SerializeField] private RawImage _rawImage;
        [SerializeField] private LoadImageFitter _fitter;

        public void Load(WebImage image)
        {
            // Runs as a coroutine on this component, so Unity stops it if the GameObject is
            // deactivated or destroyed.
            StartCoroutine(LoadWebImage(image));
        }

        public void Load(Texture2D texture)
        {
            // The color is reset to white so the texture shows without a tint.
            _rawImage.color = Color.white;
            _rawImage.texture = texture;

            if (_fitter != null)
            {
                _fitter.Fit(_rawImage, texture);
            }
        }

        private IEnumerator LoadWebImage(WebImage image)
        {
            var cached = LoadImageCacheStorage.Instance.Load(image.url);

            if (cached != null)
            {
                Load(cached);
            }
            else
            {
                using(UnityWebRequest request = UnityWebRequestTexture.GetTexture(image.url))
                {
                    yield return request.SendWebRequest();

                    // On a network or HTTP error nothing is shown or cached, and the image keeps
                    // whatever it showed before.
                    if (!request.isNetworkError && !request.isHttpError)
                    {
                        var texture = DownloadHandlerTexture.GetContent(request);
                        Load(texture);
                        // Cached only after a successful download, under the same URL that the
                        // lookup used.
                        LoadImageCacheStorage.Instance.Save(image.url, texture);
                    }
                }
            }
        }
    }
}
