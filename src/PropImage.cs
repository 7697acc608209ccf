using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PropImage : MonoBehaviour, IPointerDownHandler
{
    private bool dragging = false;
    /// <summary>
    /// Pointer position minus image position at grab time, so the image keeps its place relative to
    /// the cursor.
    /// </summary>
    private Vector3 positionOffset;
    public Prop prop;
    private RawImage image;
    /// <summary>
    /// Camera distance of the last paste plane, written by Prop.EndDrag and read by
    /// Prop.OnBeginDrag to rescale this image.
    /// </summary>
    public float pastedDistance = 0;
    public void OnPointerDown(PointerEventData eventData)
    {
        // Only a plain left press starts a drag; with Alt or Ctrl held, the press is ignored.
        if (eventData.button != PointerEventData.InputButton.Left ||
             (Input.GetKey(KeyCode.LeftAlt) ||
             Input.GetKey(KeyCode.RightAlt) ||
             Input.GetKey(KeyCode.LeftControl) ||
             Input.GetKey(KeyCode.RightControl)))
        {
            return;
        }
        StartDragging(Input.mousePosition - transform.position);
    }
    public void StartDragging(Vector3 offset)
    {
        dragging = true;
        positionOffset = offset;
        prop.gameObject.SetActive(false);
        PropManager.Singleton.ToggleText(true);

        PropManager.Singleton.SelectProp(prop);
    }
    /// <summary>
    /// Shows the static texture or the first frame, and fits the rect to its aspect ratio the same
    /// way PropButton does.
    /// </summary>
    private void Start()
    {
        image = GetComponent<RawImage>();
        if (prop.spriteTexture != null)
        {
            image.texture = prop.spriteTexture;
        }
        else if (prop.animatedTextures != null)
        {
            image.texture = prop.animatedTextures[0].texture;
        }

        if (image.texture.width > image.texture.height)
        {
            image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, image.rectTransform.rect.height * ((float)image.texture.height / (float)image.texture.width));
        }
        else if (image.texture.width < image.texture.height)
        {
            image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, image.rectTransform.rect.width * ((float)image.texture.width / (float)image.texture.height));
        }
    }
    private void Update()
    {
        // Advances the same prop.animDelay and prop.animIndex that Prop.Update uses, so the
        // animation goes on from where it was when the prop is hidden.
        if (prop.animatedTextures != null && prop.animatedTextures.Count > 1)
        {
            prop.animDelay -= Time.deltaTime;
            if (prop.animDelay <= 0)
            {
                prop.animIndex = (prop.animIndex + 1) % prop.animatedTextures.Count;
                image.texture = prop.animatedTextures[prop.animIndex].texture;
                prop.animDelay += prop.animatedTextures[prop.animIndex].delay;
            }
        }
    }
    private void OnEnable()
    {
        if (prop != null && prop.animatedTextures != null)
        {
            image.texture = prop.animatedTextures[prop.animIndex].texture;
        }
    }
    private void LateUpdate()
    {
        if (!dragging)
        {
            return;
        }
        // Releasing the left button ends the drag. The prop is activated before EndDrag. On
        // success the image hides; otherwise the prop is hidden again and the image stays where it
        // was dropped.
        if (!Input.GetMouseButton(0))
        {
            dragging = false;
            PropManager.Singleton.ToggleText(false);
            prop.gameObject.SetActive(true);
            if (prop.EndDrag())
            {
                gameObject.SetActive(false);
            }
            else
            {
                prop.gameObject.SetActive(false);
            }
        }
        else
        {
            PropManager propManager = PropManager.Singleton;
            // The image is positioned directly in mouse coordinates.
            transform.position = Input.mousePosition - positionOffset;
            if (Input.mouseScrollDelta.y != 0)
            {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    // Each scroll unit rotates the image 2 degrees about the screen axis.
                    transform.localRotation = Quaternion.AngleAxis(Input.mouseScrollDelta.y * 2f, Vector3.forward) * transform.localRotation;
                }
                else
                {
                    // Adds to the size in the current sign direction of each axis, so scrolling
                    // never undoes a mirror. Each scroll step changes the scale by 0.05; a step
                    // that would bring the size to zero or past it is not taken.
                    if (Mathf.Min(Mathf.Abs(transform.localScale.x), Mathf.Abs(transform.localScale.y)) + Input.mouseScrollDelta.y * 0.05f > 0.025f)
                    {
                        transform.localScale = transform.localScale + Vector3.Scale(Vector3.one * Input.mouseScrollDelta.y * 0.05f,
                        new Vector3(Mathf.Sign(transform.localScale.x), Mathf.Sign(transform.localScale.y), 1));
                    }
                }
            }
            if (Input.GetKeyDown(KeyCode.X))
            {
                MirrorX();
            }
            if (Input.GetKeyDown(KeyCode.Y))
            {
                MirrorY();
            }
            if (Input.GetMouseButtonDown(2))
            {
                // Flips always-on-top in the shared settings; the setter copies them to the
                // selected prop, and RefreshProp updates the settings window.
                propManager.SettingsAlwaysOnTop = !propManager.baseSettings.alwaysOnTop;
                propManager.RefreshProp();
            }
            if (Input.GetKeyDown(KeyCode.Delete))
            {
                Delete();
            }
        }
    }

    public void MirrorX()
    {
        transform.localScale = Vector3.Scale(transform.localScale, new Vector3(-1, 1, 1));
    }
    public void MirrorY()
    {
        transform.localScale = Vector3.Scale(transform.localScale, new Vector3(1, -1, 1));
    }

    /// <summary>
    /// Destroying the image also destroys its prop through OnDestroy.
    /// </summary>
    public void Delete()
    {
        Destroy(gameObject);
        PropManager.Singleton.ToggleText(false);
    }

    private void OnDestroy()
    {
        if (prop != null)
        {
            Destroy(prop.gameObject);
        }
    }

    /// <summary>
    /// Screen point at the middle of the right edge, after rotation and scale. Prop.EndDrag casts
    /// rays through this point and TopPoint to size the sprite.
    /// </summary>
    public Vector3 RightPoint()
    {
        float width = ((RectTransform)transform).rect.width;
        return transform.TransformPoint(Vector3.right * width / 2f);
    }
    public Vector3 TopPoint()
    {
        float height = ((RectTransform)transform).rect.height;
        return transform.TransformPoint(Vector3.up * height / 2f);
    }
    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawCube(RightPoint(), Vector3.one);

        Gizmos.color = Color.green;
        Gizmos.DrawCube(TopPoint(), Vector3.one);
    }
}
