/*
 * Shows a selected avatar file in a preview area, fills the info panel from its VRM metadata and
 * slowly turns a camera rig around it. LoadAvatarPreview first clears any earlier preview through
 * RemoveAvatarPreview. It then either instantiates the "VSFAvatar" prefab from an asset bundle or
 * parses a GLB file into a RuntimeGltfInstance. Both paths end in AvatarPreviewCompleted, which
 * parents the avatar, checks its pose, sizes the camera and fills the text fields.
 * GrabPreviewContext hands the loaded glTF instance to a caller; after that, RemoveAvatarPreview
 * only destroys the GameObject instead of disposing the instance.
 */
using UnityEngine;
using VRM;
using System;
using System.Text.RegularExpressions;
using UnityEngine.UI;
using TMPro;
using System.IO;
using UniGLTF;
using VRMShaders;
using VSeeFace;

public class AvatarPreview : MonoBehaviour, ILocalizedString
{
    /// <summary>
    /// Set in Awake, so it holds whichever component awoke last.
    /// </summary>
    public static AvatarPreview instance { get; private set; }

    private GameObject avatar;
    public ArmAngleAdjust armAngleAdjust;
    public TextMeshProUGUI title;
    public TextMeshProUGUI author;
    public TextMeshProUGUI version;
    public TextMeshProUGUI contact;
    public TextMeshProUGUI reference;
    public TextMeshProUGUI canPerform;
    public TextMeshProUGUI violence;
    public TextMeshProUGUI sexual;
    public TextMeshProUGUI commercialUse;
    public TextMeshProUGUI license;
    public TextMeshProUGUI licenseURL;
    public GameObject removeAvatarButton;
    public AvatarList avatarList;
    public Button startButton;
    public GameObject cecilAvatar;
    public Transform previewCameraContainer;
    public GameObject freezePoseWarning;
    public RuntimeAnimatorController previewController;

    /// <summary>
    /// Non-null only for avatars loaded from GLB. Bundle avatars keep it null, which makes
    /// RemoveAvatarPreview destroy the GameObject instead of disposing the instance.
    /// </summary>
    private RuntimeGltfInstance context;
    /// <summary>
    /// Remembers the instance handed out, so a repeated GrabPreviewContext call returns the same
    /// one.
    /// </summary>
    private RuntimeGltfInstance grabbedContext;
    /// <summary>
    /// Only holds a bundle this class opened itself. It is passed by ref to
    /// AvatarLoader.MaybeUnloadBundle, which can change it.
    /// </summary>
    public AssetBundle assetBundle;
    public RawImage VRoidPreview;
    private UnityEngine.Object[] assets;

    private void Awake()
    {
        instance = this;
    }

    public void LoadAvatarPreview(string filename)
    {
        RemoveAvatarPreview();
        // The extension test ignores case. A .vsfavatar file that is not allowed falls through to
        // the GLB parser and fails there.
        if (filename.ToLower().EndsWith(".vsfavatar") && AvatarLoader.CheckAllowVSFAvatar())
        {
            GameObject prefab;
            // Unity cannot load the same bundle file twice at once, so a bundle AvatarLoader
            // already holds for this file is reused.
            if (AvatarLoader.assetBundle != null && AvatarLoader.assetBundle.name == filename)
            {
                prefab = AvatarLoader.assetBundle.LoadAsset<GameObject>("VSFAvatar");
            }
            else
            {
                assetBundle = AssetBundle.LoadFromFile(filename);
                // Naming the bundle after its path lets the name comparison above find it later.
                assetBundle.name = filename;
                prefab = assetBundle.LoadAsset<GameObject>("VSFAvatar");
            }
            string error;
            if (!AvatarCheck.CheckAvatar(prefab, out error))
            {
                // Only a bundle opened here is unloaded; a reused one stays with AvatarLoader.
                if (assetBundle != null)
                    assetBundle.Unload(true);
                assetBundle = null;
                // Select in AvatarSelect catches this and removes the list entry.
                throw new InvalidDataException(error);
            }
            // A null context marks this as a bundle avatar for RemoveAvatarPreview and
            // GrabPreviewContext.
            context = null;
            avatar = Instantiate(prefab);
            // The true argument also reaches inactive children.
            foreach (var paintable in avatar.GetComponentsInChildren<DokoDemoPainterPaintable>(true))
            {
                paintable.modelReady = false;
            }
            AvatarLoader.MaybeUnloadBundle(avatar, ref assetBundle);
            AvatarPreviewCompleted(null);
        }
        else
        {
            var vrmData = new VRM.VRMData(new GlbFileParser(filename).Parse());
            context = new VRMImporterContext(vrmData).Load();
            AvatarPreviewCompleted(context);
        }
    }

    public void LoadCecil()
    {
        cecilAvatar.SetActive(true);
        freezePoseWarning.SetActive(false);
        startButton.interactable = true;
        // Scales the camera rig from head height; for example, a head at 1.6 gives a scale of 1.6
        // × 0.5875 = 0.94.
        previewCameraContainer.localScale = Vector3.one * (cecilAvatar.GetComponent<Animator>().GetBoneTransform(HumanBodyBones.Head).position.y * 0.5875f);
        previewCameraContainer.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Centres the hips on the vertical axis and shows the pose warning if any mapped bone is
    /// rotated more than 5 degrees from identity in local space. Each such bone is logged.
    /// </summary>
    private void CheckNormalization(Animator animator)
    {
        freezePoseWarning.SetActive(false);
        foreach (var bone in System.Enum.GetValues(typeof(HumanBodyBones)))
        {
            // LastBone only counts the enum values and is not a real bone.
            if ((HumanBodyBones)bone == HumanBodyBones.LastBone)
                continue;
            var boneTransform = animator.GetBoneTransform((HumanBodyBones)bone);

            // Optional bones that the avatar doesn't map return null.
            if (boneTransform == null)
                continue;

            // Zeroing the hips' world x and z keeps the avatar under the rotating camera.
            if ((HumanBodyBones)bone == HumanBodyBones.Hips) {
                Vector3 position = boneTransform.position;
                position.x = 0.0f;
                position.z = 0.0f;
                boneTransform.position = position;
            }

            if (Mathf.Abs(Quaternion.Angle(boneTransform.localRotation, Quaternion.identity)) > 5f) {
                freezePoseWarning.SetActive(true);
                Debug.LogWarning("Non-zero rotation bone: " + boneTransform.name);
            }
        }
    }

    /// <summary>
    /// Receives null from the bundle path, where avatar is already set.
    /// </summary>
    private void AvatarPreviewCompleted(RuntimeGltfInstance loadedContext)
    {
        if (loadedContext != null) {
            avatar = loadedContext.Root;
            loadedContext.EnableUpdateWhenOffscreen();
            loadedContext.ShowMeshes();
        }
        avatar.transform.parent = transform;
        var animator = avatar.GetComponent<Animator>();
        avatar.AddComponent<SpringBoneReset>().Initialize();

		// Runs before the preview controller is assigned, so it reads the rotations the avatar was
		// loaded with.
		CheckNormalization(animator);

        animator.runtimeAnimatorController = previewController;
        armAngleAdjust.ApplyChanges(animator);
        Utility.SetLayerRecursively(avatar, 9);

        float floorHeight;
        float avatarScale = Utility.GetAvatarHeight(avatar, out floorHeight, true);
        // For example, a measured height of 1.6 becomes 1.44, which gives a camera scale of 0.72.
        avatarScale *= 0.9f;
        previewCameraContainer.localPosition = new Vector3(0f, floorHeight, 0f);
        previewCameraContainer.localScale = Vector3.one * (avatarScale * 0.5f);
        previewCameraContainer.localRotation = Quaternion.identity;

        var meta = avatar.GetComponent<VRM.VRMMeta>().Meta;
        title.text = meta.Title;
        author.text = meta.Author;
        version.text = meta.Version;
        contact.text = meta.ContactInformation;
        reference.text = meta.Reference;
        // The enum names serve as localization keys; UpdateLocalizedString repeats these five
        // lines.
        canPerform.text = Localizer.localizer.Get(meta.AllowedUser.ToString());
        violence.text = Localizer.localizer.Get(meta.ViolentUssage.ToString());
        sexual.text = Localizer.localizer.Get(meta.SexualUssage.ToString());
        commercialUse.text = Localizer.localizer.Get(meta.CommercialUssage.ToString());
        license.text = Localizer.localizer.Get(meta.LicenseType.ToString());
        if (meta.OtherLicenseUrl != "" && meta.OtherLicenseUrl != null) {
            licenseURL.text = Regex.Unescape(meta.OtherLicenseUrl);
        } else {
            licenseURL.text = "";
        }



        removeAvatarButton.SetActive(true);
        startButton.interactable = true;
    }

    /// <summary>
    /// Also hides the fixed fallback avatar, clears every text field and disables Start until
    /// something new loads.
    /// </summary>
    public void RemoveAvatarPreview() {
        cecilAvatar.SetActive(false);
        if (avatar != null) {
            if (assetBundle != null) {
                // Unload(false) keeps objects already created from the bundle, so the avatar is
                // still there to destroy below.
                assetBundle.Unload(false);
                assetBundle = null;
            }
            if (context != null) {
                context.Dispose();
            } else {
                Destroy(avatar);
            }
            avatar = null;
            context = null;
            grabbedContext = null;
        }
        avatar = null;
        title.text = "";
        author.text = "";
        version.text = "";
        contact.text = "";
        reference.text = "";
        canPerform.text = "";
        violence.text = "";
        sexual.text = "";
        commercialUse.text = "";
        license.text = "";
        licenseURL.text = "";
        removeAvatarButton.SetActive(false);
        freezePoseWarning.SetActive(false);
        startButton.interactable = false;
        VRoidPreview.gameObject.SetActive(false);
    }

    public GameObject GetPreviewAvatar() {
        return avatar;
    }

    /// <summary>
    /// Hands ownership of the instance to the caller. Clearing context stops RemoveAvatarPreview
    /// from disposing it. Bundle avatars have no instance, so the result can be null.
    /// </summary>
    public RuntimeGltfInstance GrabPreviewContext() {
        if (context != null) {
            grabbedContext = context;
        }
        context = null;
        return grabbedContext;
    }

    /// <summary>
    /// Turns the rig 100 degrees per second, which is one full turn in about 3.6 seconds.
    /// </summary>
    private void Update() {
        if (avatar != null || cecilAvatar.activeSelf)
            previewCameraContainer.localRotation *= Quaternion.AngleAxis(100f * Time.deltaTime, Vector3.up);
    }

    /// <summary>
    /// Only the enum-based fields depend on the language, so only those are redone.
    /// </summary>
    public void UpdateLocalizedString()
    {
        if (avatar != null)
        {
            var meta = avatar.GetComponent<VRM.VRMMeta>().Meta;
            canPerform.text = Localizer.localizer.Get(meta.AllowedUser.ToString());
            violence.text = Localizer.localizer.Get(meta.ViolentUssage.ToString());
            sexual.text = Localizer.localizer.Get(meta.SexualUssage.ToString());
            commercialUse.text = Localizer.localizer.Get(meta.CommercialUssage.ToString());
            license.text = Localizer.localizer.Get(meta.LicenseType.ToString());
        }
    }
}
