/*
 * A palette entry that loads one image file and spawns a new prop each time it is pressed. Start
 * runs DownloadImage. That coroutine either loads a still image through UnityWebRequest or decodes
 * every GIF frame into ImageDelay entries, fits the RawImage rect to the image's aspect ratio, and
 * then sets downloaded. Presses before that are ignored. Afterwards, OnPointerDown asks
 * PropManager for a Prop sharing this button's textures, starts dragging its image, and records
 * the image so Remove can delete everything made from this entry.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PropButton : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler
{
    public string imagePath;
    public PropWindow window;
    private Texture2D texture;
    /// <summary>
    /// Set only for GIFs; texture then stays null, and Prop falls back to the first frame.
    /// </summary>
    private List<Prop.ImageDelay> animatedTextures;
    private RawImage image;
    private bool downloaded = false;
    private void Start()
    {
        image = GetComponent<RawImage>();

        StartCoroutine(DownloadImage());

        createdProps = new List<PropImage>();
    }
    private float animDelay = 0;
    private int animIndex = 0;
    /// <summary>
    /// Plays the GIF on the button with the same carried-over delay scheme as Prop.Update, using
    /// the button's own frame index.
    /// </summary>
    private void Update()
    {
        if (animatedTextures != null && animatedTextures.Count > 1)
        {
            animDelay -= Time.deltaTime;
            if (animDelay <= 0)
            {
                animIndex = (animIndex + 1) % animatedTextures.Count;
                image.texture = animatedTextures[animIndex].texture;
                animDelay += animatedTextures[animIndex].delay;
            }
        }
    }
    private IEnumerator DownloadImage()
    {
        int width = 0;
        int height = 0;
        // Any path not ending in .gif, in any letter case, goes through Unity's texture loader.
        if (!imagePath.EndsWith(".gif", System.StringComparison.OrdinalIgnoreCase))
        {
            // AbsoluteUri turns a local path into a file URI that UnityWebRequest can read.
            UnityWebRequest request = UnityWebRequestTexture.GetTexture(new System.Uri(imagePath).AbsoluteUri);
            yield return request.SendWebRequest();
            // A network error removes the button entirely.
            if (request.isNetworkError)
            {
                request.Dispose();
                Destroy(gameObject);
                yield break;
            }
            texture = DownloadHandlerTexture.GetContent(request);
            request.Dispose();
            texture.wrapMode = TextureWrapMode.Clamp;
            width = texture.width;
            height = texture.height;
            image.texture = texture;
        }
        else
        {
            using (MG.GIF.Decoder decoder = new MG.GIF.Decoder(File.ReadAllBytes(imagePath)))
            {
                animatedTextures = new List<Prop.ImageDelay>();
                MG.GIF.Image gifImage = decoder.NextImage();
                while (gifImage != null)
                {
                    // Delay is divided by 1000 to give the seconds the animation loops count down,
                    // e.g. 100 becomes 0.1.
                    animatedTextures.Add(new Prop.ImageDelay(gifImage.CreateTexture(), gifImage.Delay / 1000f));
                    gifImage = decoder.NextImage();
                }
                if (animatedTextures.Count > 0)
                {
                    image.texture = animatedTextures[0].texture;
                    animDelay = animatedTextures[0].delay;
                }
                width = decoder.Width;
                height = decoder.Height;
            }
        }
        // Shrinks the shorter side to keep the aspect ratio, e.g. a 200x100 image in a 100x100
        // rect becomes 100x50. Square images leave the rect as it is.
        if (width > height)
        {
            image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, image.rectTransform.rect.height * ((float)height / (float)width));
        }
        else if (width < height)
        {
            image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, image.rectTransform.rect.width * ((float)width / (float)height));
        }
        downloaded = true;
    }
    /// <summary>
    /// Destroys the whole entry, which is the button's parent. Hiding the button at once makes
    /// SaveList, which writes only active buttons, leave it out before the deferred destroy. Each
    /// image made from the entry is deleted, and its OnDestroy removes the pasted prop.
    /// </summary>
    public void Remove()
    {
        Destroy(transform.parent.gameObject);
        gameObject.SetActive(false);
        foreach (var propImage in createdProps)
        {
            if (propImage != null)
            {
                propImage.Delete();
            }
        }
        window.SaveList();
    }
    /// <summary>
    /// Frees the textures this button created; props spawned from it hold the same texture objects.
    /// </summary>
    private void OnDestroy()
    {
        if (texture != null)
        {
            Destroy(texture);
        }
        if (animatedTextures != null)
        {
            foreach (var animTexture in animatedTextures)
            {
                Destroy(animTexture.texture);
            }
        }
    }

    private List<PropImage> createdProps;
    public void OnPointerDown(PointerEventData eventData)
    {
        if (!downloaded)
        {
            return;
        }
        // The new prop gets this button's texture objects themselves, with no copy made.
        Prop newProp = PropManager.Singleton.CreateProp(texture, animatedTextures);
        newProp.propImage.transform.position = transform.position;
        newProp.propImage.OnPointerDown(eventData);
        createdProps.Add(newProp.propImage);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
    }

    public void OnDrag(PointerEventData eventData)
    {
    }
}
