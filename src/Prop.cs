/*
 * Shows an image as a world-space sprite pasted onto a model and keeps it following the bone it
 * was pasted on. Init sets the texture and an aspect-ratio scale on the first child's material.
 * EndDrag is called when the paired PropImage drag is released; it raycasts through MeshRaycaster
 * to pick a bone, turns the screen image's position, tilt and size into bone-local values, and
 * reports whether the paste succeeded. LateUpdate then eases the prop toward that bone-local pose
 * each frame, applies changes in currentSettings, and hides or destroys the sprite when the bone
 * is inactive or gone. Prop and its PropImage destroy each other, and the animation fields are
 * shared with PropImage.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Prop : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerDownHandler
{
    /// <summary>
    /// Set by Init, so Start does not initialize again after PropManager.CreateProp has already
    /// called Init.
    /// </summary>
    private bool initialized = false;
    /// <summary>
    /// Static image; when null, Init and PropImage use the first frame of animatedTextures instead.
    /// </summary>
    public Texture2D spriteTexture = null;
    private Transform sprite;
    private Material spriteMaterial;
    /// <summary>
    /// Transform the prop follows; null until a successful EndDrag, and LateUpdate destroys the
    /// prop if it runs while this is null.
    /// </summary>
    private Transform attachedBone;
    /// <summary>
    /// Pose relative to attachedBone; LateUpdate turns it back into world space each frame, so the
    /// prop moves with the bone.
    /// </summary>
    private Vector3 attachedPosition;
    private Quaternion attachedRotation;
    public bool billboard = false;

    /// <summary>
    /// One animation frame: its texture and how many seconds it stays shown.
    /// </summary>
    public class ImageDelay
    {
        public Texture2D texture;
        public float delay;

        public ImageDelay(Texture2D texture, float delay)
        {
            this.texture = texture;
            this.delay = delay;
        }
    }

    /// <summary>
    /// Frames of an animated prop; animDelay is the time left on the shown frame and animIndex its
    /// position. PropImage.Update reads and advances these same fields.
    /// </summary>
    public System.Collections.Generic.List<ImageDelay> animatedTextures = null;
    public float animDelay = 0;
    public int animIndex = 0;
    private float propScale = 1f;
    private Camera mainCamera;

    private bool dragging = false;

    /// <summary>
    /// Screen-space gap from the pointer to the prop's projected position, recorded in
    /// OnPointerDown and handed to PropImage when a drag begins, so the image does not jump under
    /// the cursor.
    /// </summary>
    private Vector3 offset;
    /// <summary>
    /// Base sprite size before the billboard squeeze and propScale; the signs of x and y carry the
    /// mirror state.
    /// </summary>
    private Vector3 spriteScale;

    private void Start()
    {
        if (!initialized)
        {
            Init();
        }
    }

    /// <summary>
    /// Must run before LateUpdate, OnEnable or CalculateScale use sprite, mainCamera or
    /// spriteMaterial. The sprite's width follows the texture's aspect ratio, e.g. a 200x100
    /// texture gives a scale of (2, 1, 1). With no static texture, animatedTextures must hold at
    /// least one frame.
    /// </summary>
    public void Init()
    {
        sprite = transform.GetChild(0);
        mainCamera = Camera.main;
        MeshRenderer spriteRenderer = sprite.GetComponent<MeshRenderer>();
        // Renderer.material gives this renderer its own material instance, so UpdateOnTop changes
        // only this prop.
        spriteMaterial = spriteRenderer.material;
        Texture2D spriteTexture = this.spriteTexture;
        if (this.spriteTexture == null)
        {
            spriteTexture = animatedTextures[0].texture;
            animDelay = animatedTextures[0].delay;
        }
        spriteMaterial.SetTexture("_MainTex", spriteTexture);
        float textureRatio = (float)spriteTexture.width / (float)spriteTexture.height;
        spriteScale = new Vector3(textureRatio, 1f, 1f);
        sprite.localScale = spriteScale;
        // Starting both settings equal keeps LateUpdate from treating the initial values as a
        // change.
        previousSettings = currentSettings;
        initialized = true;
    }

    public void StartDrag()
    {
        if (dragging)
        {
            return;
        }
        dragging = true;
    }

    public bool EndDrag()
    {
        dragging = false;

        // Reapplies the depth settings from currentSettings before the paste.
        UpdateOnTop(currentSettings.alwaysOnTop);

        int hitVertex;
        float hitDistance;
        // Gives the renderer under the pointer, plus a vertex index and a distance along the mouse
        // ray that are used below.
        Renderer renderer = MeshRaycaster.Singleton.RaycastMesh(out hitVertex, out hitDistance);
        if (renderer == null)
        {
            return false;
        }


        // A static mesh is followed through its own transform.
        if (renderer is MeshRenderer)
        {
            attachedBone = renderer.transform;
        }
        else if (renderer is SkinnedMeshRenderer)
        {
            SkinnedMeshRenderer skinnedMeshRenderer = (renderer as SkinnedMeshRenderer);
            // The raycast gives the hit vertex, bounds-checked against vertexCount. Outside that
            // range attachedBone stays as it was.
            if (hitVertex < skinnedMeshRenderer.sharedMesh.vertexCount)
            {
                BoneWeight boneWeight = skinnedMeshRenderer.sharedMesh.boneWeights[hitVertex];
                // Chooses the bone whose weight is strictly larger than the other three, e.g.
                // weights 0.2, 0.5, 0.2, 0.1 choose boneIndex1. On a tie for the largest weight,
                // boneIndex0 is kept.
                int largestIndex = boneWeight.boneIndex0;
                if (boneWeight.weight1 > boneWeight.weight0 && boneWeight.weight1 > boneWeight.weight2 && boneWeight.weight1 > boneWeight.weight3)
                {
                    largestIndex = boneWeight.boneIndex1;
                }
                else if (boneWeight.weight2 > boneWeight.weight0 && boneWeight.weight2 > boneWeight.weight1 && boneWeight.weight2 > boneWeight.weight3)
                {
                    largestIndex = boneWeight.boneIndex2;
                }
                else if (boneWeight.weight3 > boneWeight.weight0 && boneWeight.weight3 > boneWeight.weight1 && boneWeight.weight3 > boneWeight.weight2)
                {
                    largestIndex = boneWeight.boneIndex3;
                }
                // An index outside the bones array leaves attachedBone unchanged.
                if (largestIndex < skinnedMeshRenderer.bones.Length)
                {
                    attachedBone = skinnedMeshRenderer.bones[largestIndex];
                }
            }
        }
        // With no bone to follow the paste fails as a miss does.
        if (attachedBone == null)
        {
            return false;
        }

        Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);

        // Camera distance to the plane distanceToAvatar in front of the hit. It sizes the sprite
        // and is kept on the PropImage for the next pick-up.
        float hitDistanceToPlane = hitDistance - currentSettings.distanceToAvatar;

        Vector3 hitPosition = ray.origin + ray.direction * hitDistance;

        // The image's position is in mouse coordinates, so this ray passes through the image's
        // centre.
        Ray spriteRay = mainCamera.ScreenPointToRay(propImage.transform.position);
        // The point on the image-centre ray that is closest to the hit.
        Vector3 spritePosition = Vector3.Project(hitPosition - spriteRay.origin, spriteRay.direction) + spriteRay.origin;

        // The point and a direction back toward the camera are stored in bone space, so LateUpdate
        // can later move the prop along them when the distance changes.
        attachmentRay.origin = attachedBone.InverseTransformPoint(spritePosition);
        attachmentRay.direction = attachedBone.InverseTransformDirection(-spriteRay.direction);
        // Offsets the prop distanceToAvatar along that direction, measured in bone-local units.
        attachedPosition = attachmentRay.origin + attachmentRay.direction * currentSettings.distanceToAvatar;
        transform.position = attachedBone.TransformPoint(attachedPosition);

        // Faces the prop back along the mouse ray, with its up taken from the image's on-screen
        // up, so a rotated image keeps its tilt.
        transform.rotation = Quaternion.LookRotation(ray.direction * -1, mainCamera.transform.rotation * propImage.transform.up);
        attachedRotation = Quaternion.Inverse(attachedBone.rotation) * transform.rotation;

        propImage.pastedDistance = hitDistanceToPlane;

        // At depth d, a ray through the image's right edge at angle a from the centre ray marks
        // half the width as d·tan(a), and doubling that gives the full width. E.g. d = 1 and a =
        // 10° give about 0.353. The sign of the image scale carries any mirror.
        Ray rightRay = mainCamera.ScreenPointToRay(propImage.RightPoint());
        float rightAngle = Vector3.Angle(spriteRay.direction, rightRay.direction);

        spriteScale.x = hitDistanceToPlane * Mathf.Tan(rightAngle * Mathf.Deg2Rad) * 2 * Mathf.Sign(propImage.transform.localScale.x);

        // The height is found the same way through the top edge.
        Ray topRay = mainCamera.ScreenPointToRay(propImage.TopPoint());
        float topAngle = Vector3.Angle(spriteRay.direction, topRay.direction);

        spriteScale.y = hitDistanceToPlane * Mathf.Tan(topAngle * Mathf.Deg2Rad) * 2 * Mathf.Sign(propImage.transform.localScale.y);

        // Applies the new size and turns the sprite toward the camera.
        CalculateScale();

        return true;
    }

    /// <summary>
    /// Flips the sprite and the screen image together. spriteScale only reaches the sprite at the
    /// next CalculateScale, which runs every frame only for billboard props.
    /// </summary>
    public void MirrorX()
    {
        spriteScale.x *= -1;
        propImage.MirrorX();
    }
    public void MirrorY()
    {
        spriteScale.y *= -1;
        propImage.MirrorY();
    }

    private Vector3 debugVertex;
    void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(debugVertex, 0.01f);
    }
    /// <summary>
    /// Destroying the prop also removes its screen image; PropImage.OnDestroy does the reverse, and
    /// the null checks skip a partner that is already destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (propImage != null)
        {
            Destroy(propImage.gameObject);
        }
    }
    /// <summary>
    /// Screen-space image paired with this prop, set by PropManager.CreateProp.
    /// </summary>
    public PropImage propImage;
    private Ray attachmentRay;

    /// <summary>
    /// Per-prop options. alwaysOnTop changes the depth test, distanceToAvatar is the offset along
    /// attachmentRay, and smoothing divides the follow fraction, with 0 snapping straight to the
    /// bone.
    /// </summary>
    public struct PropSettings
    {
        public bool alwaysOnTop;
        public float distanceToAvatar;
        public float smoothing;

        public PropSettings(bool alwaysOnTop, float distanceToAvatar, float smoothing)
        {
            this.alwaysOnTop = alwaysOnTop;
            this.distanceToAvatar = distanceToAvatar;
            this.smoothing = smoothing;
        }
    }

    /// <summary>
    /// Written by PropManager while this prop is selected; LateUpdate compares it with
    /// previousSettings to find changes.
    /// </summary>
    public PropSettings currentSettings;
    private PropSettings previousSettings;
    /// <summary>
    /// Runs after Unity's animation update, so the bone pose read here is this frame's.
    /// </summary>
    private void LateUpdate()
    {
        if (attachedBone == null)
        {
            Destroy(gameObject);
            return;
        }
        // Hides the sprite while the bone is inactive in the hierarchy and shows it again when the
        // bone returns; the frame that hides it skips the rest.
        if (!attachedBone.gameObject.activeInHierarchy && sprite.gameObject.activeSelf)
        {
            sprite.gameObject.SetActive(false);
            return;
        }
        if (attachedBone.gameObject.activeInHierarchy && !sprite.gameObject.activeSelf)
        {
            sprite.gameObject.SetActive(true);
        }

        if (previousSettings.alwaysOnTop != currentSettings.alwaysOnTop)
        {
            UpdateOnTop(currentSettings.alwaysOnTop);
            previousSettings.alwaysOnTop = currentSettings.alwaysOnTop;
        }

        // Recomputes attachedPosition along the saved ray at the new distance.
        if (previousSettings.distanceToAvatar != currentSettings.distanceToAvatar)
        {
            Vector3 newPosition = attachedBone.TransformPoint(attachmentRay.origin + attachmentRay.direction * currentSettings.distanceToAvatar);
            attachedPosition = attachedBone.InverseTransformPoint(newPosition);
        }
        previousSettings = currentSettings;

        // Fraction of the remaining gap closed this frame. With smoothing 0.1 and a 0.0167 s
        // frame, lerpT is about 0.167. Lerp and Slerp clamp values above 1, so a smoothing shorter
        // than the frame time snaps.
        float lerpT;
        if (currentSettings.smoothing == 0)
        {
            lerpT = 1f;
        }
        else
        {
            lerpT = Time.deltaTime / currentSettings.smoothing;
        }

        transform.position = Vector3.Lerp(transform.position, attachedBone.TransformPoint(attachedPosition), lerpT);
        transform.rotation = Quaternion.Slerp(transform.rotation, attachedBone.rotation * attachedRotation, lerpT);

        if (billboard)
        {
            CalculateScale();
        }
    }
    /// <summary>
    /// Shows the current frame again on reactivation; relies on Init having set spriteMaterial.
    /// </summary>
    private void OnEnable()
    {
        if (animatedTextures != null)
        {
            spriteMaterial.SetTexture("_MainTex", animatedTextures[animIndex].texture);
        }
    }
    /// <summary>
    /// Time past zero carries into the next frame: 0.1 s frames with -0.02 s left give the next
    /// frame 0.08 s. At most one frame advances per Update.
    /// </summary>
    private void Update()
    {
        if (animatedTextures != null && animatedTextures.Count > 1)
        {
            animDelay -= Time.deltaTime;
            if (animDelay <= 0)
            {
                animIndex = (animIndex + 1) % animatedTextures.Count;
                spriteMaterial.SetTexture("_MainTex", animatedTextures[animIndex].texture);
                animDelay += animatedTextures[animIndex].delay;
            }
        }
    }

    /// <summary>
    /// On top, _ZTest is 0 and the render queue is 5000; otherwise depth uses Less and the queue is
    /// -1, which makes Unity use the shader's own queue.
    /// </summary>
    private void UpdateOnTop(bool onTop)
    {
        if (onTop)
        {
            spriteMaterial.SetInt("_ZTest", 0);
            spriteMaterial.renderQueue = 5000;
        }
        else
        {
            spriteMaterial.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Less);
            spriteMaterial.renderQueue = -1;
        }
    }

    /// <summary>
    /// Turns the sprite to face the camera, keeping the prop's up, then narrows its width by how
    /// squarely the prop faces the camera. billboardY is the cosine between the prop's forward and
    /// the camera direction flattened onto the prop's up plane, then square-rooted with its sign
    /// kept. A cosine of 0.25 gives a width factor of 0.5, and a negative cosine flips the width.
    /// </summary>
    private void CalculateScale()
    {
        sprite.rotation = Quaternion.LookRotation(mainCamera.transform.position - sprite.position, transform.up);
        Vector3 cameraDirection = Vector3.ProjectOnPlane(mainCamera.transform.position - sprite.position, transform.up).normalized;

        float billboardY = Vector3.Dot(transform.forward, cameraDirection);
        billboardY = Mathf.Sign(billboardY) * Mathf.Sqrt(Mathf.Abs(billboardY));
        sprite.localScale = Vector3.Scale(spriteScale, new Vector3(billboardY, 1f, 1f)) * propScale;
    }

    /// <summary>
    /// A plain left drag, with no Alt or Ctrl held, lifts a pasted prop back into its screen image.
    /// The image is placed at the prop's screen position and scaled by pastedDistance over the
    /// current distance, e.g. pasted at 2 and now 4 away halves it.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left ||
             (Input.GetKey(KeyCode.LeftAlt) ||
             Input.GetKey(KeyCode.RightAlt) ||
             Input.GetKey(KeyCode.LeftControl) ||
             Input.GetKey(KeyCode.RightControl)))
        {
            return;
        }
        propImage.transform.position = mainCamera.WorldToScreenPoint(transform.position);
        float currentDistance = (transform.position - mainCamera.transform.position).magnitude;
        propImage.transform.localScale *= propImage.pastedDistance / currentDistance;
        propImage.gameObject.SetActive(true);
        // The offset from OnPointerDown keeps the grab point under the cursor.
        propImage.StartDragging(offset);
    }
    public void OnEndDrag(PointerEventData eventData)
    {
    }

    public void OnDrag(PointerEventData eventData)
    {
    }

    /// <summary>
    /// Records the pointer's offset from the prop's screen position for a drag that may follow.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        offset = Input.mousePosition - mainCamera.WorldToScreenPoint(transform.position);
    }

}
