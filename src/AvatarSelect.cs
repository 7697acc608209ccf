/*
 * One entry in the avatar list. On Start it reads only the file's title and thumbnail, from the
 * bundle prefab or through ReadMeta on the GLB. Clicking calls Select, which keeps a single
 * selected entry in the static selectedAvatar and asks AvatarPreview to load the full model. If
 * either step throws, the entry removes itself, shows an error box and saves the list.
 */
using UnityEngine;
using UnityEngine.UI;
using VRM;
using System;
using UniGLTF;
using VRMShaders;
using System.IO;
using TMPro;
using UnityEngine.EventSystems;

public class AvatarSelect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    /// <summary>
    /// Standard Win32 MessageBox flags, combined with OR for an error icon in a task-modal box.
    /// </summary>
    private const uint MB_OK = 0x00000000;
    private const uint MB_ICONERROR = 0x00000010;
    private const uint MB_TASKMODAL = 0x00002000;

    /// <summary>
    /// Shared by all entries, so selecting one can unselect the previous entry.
    /// </summary>
    public static AvatarSelect selectedAvatar;
    public static Button selectButton;

    public string filename;
    public TextMeshProUGUI nameText;

    public RawImage thumbnail;
    
    private Image bgImage;
    public Sprite unselectedBG;
    public Sprite selectedBG;
    private bool selected;

    private void Start() {
        bgImage = GetComponent<Image>();

        try {
            if (filename.ToLower().EndsWith(".vsfavatar") && AvatarLoader.CheckAllowVSFAvatar())
            {
                // This bundle is opened only to read metadata and is unloaded again below.
                var bundle = AssetBundle.LoadFromFile(filename);
                GameObject prefab = bundle.LoadAsset<GameObject>("VSFAvatar");
                string error;
                if (!AvatarCheck.CheckAvatar(prefab, out error))
                {
                    // Unload(true) also destroys the loaded prefab.
                    bundle.Unload(true);
                    throw new InvalidDataException(error);
                }
                VRMMetaObject meta = prefab.GetComponent<VRM.VRMMeta>().Meta;

                nameText.text = meta.Title;
                thumbnail.texture = meta.Thumbnail;
                // Unload(false) keeps the thumbnail texture that was already taken from the
                // bundle.
                bundle.Unload(false);
            }
            else
            {
                var gltfData = new GlbFileParser(filename).Parse();
                // The using block disposes the importer once the metadata is read; ReadMeta(true)
                // asks for the thumbnail texture.
                using (var context = new VRMImporterContext(new VRMData(gltfData)))
                {
                    var meta = context.ReadMeta(true);
                    nameText.text = meta.Title;
                    thumbnail.texture = meta.Thumbnail;
                }
            }
        } catch (Exception e) {
            // The list is looked up before detaching, because afterwards GetComponentInParent
            // could no longer reach it. DestroyImmediate removes the entry before SaveList runs.
            var avatarList = GetComponentInParent<AvatarList>();
            transform.SetParent(null, false);
            DestroyImmediate(gameObject);
            Debug.Log("Loading VRM avatar failed. " + e + "\n\nIf this is a VSFAvatar file, make sure it was exported from Unity 2019.4.31f1 and was exported to VRM format and reimported before being exported to VSFAvatar format.");
            QuitCheck.MessageBox(QuitCheck.GetActiveWindow(), "Loading VRM avatar (" + filename + ") failed. " + e.Message + "\n\nIf this is a VSFAvatar file, make sure it was exported from Unity 2019.4.31f1 and was exported to VRM format and reimported before being exported to VSFAvatar format.", "Error", MB_OK | MB_ICONERROR | MB_TASKMODAL);
            avatarList.SaveList();
        }
    }

    public void Unselect()
    {
        if (!selected)
            return;
        bgImage.sprite = unselectedBG;
        bgImage.color = new Color(1f, 1f, 1f, 0.5f);
        selected = false;
    }

    public void Select(bool scrollDown = false)
    {
        // Clicking an entry that is already selected does not reload the preview.
        if (selected)
            return;
        if (selectedAvatar != null)
            selectedAvatar.Unselect();
        bgImage.sprite = selectedBG;
        bgImage.color = new Color(1f, 1f, 1f, 1f);
        selected = true;
        // Set before loading, so the catch block can reset it to null on failure.
        selectedAvatar = this;
        try {
            AvatarPreview.instance.LoadAvatarPreview(filename);
            if (scrollDown) {
                var scrollRect = transform.parent as RectTransform;
                var grid = scrollRect.GetComponent<GridLayoutGroup>();
                // Scrolls the entry near the top of the view. For example, an entry at y = -300
                // with cells 100 high and spacing 10 puts the content at y = 300 - 50 - 10 = 240.
                scrollRect.localPosition = new Vector3(scrollRect.localPosition.x, -transform.localPosition.y - grid.cellSize.y / 2.0f - grid.spacing.y, scrollRect.localPosition.z);
            }
        } catch (Exception e) {
            var avatarList = GetComponentInParent<AvatarList>();
            transform.SetParent(null, false);
            DestroyImmediate(gameObject);
            QuitCheck.MessageBox(QuitCheck.GetActiveWindow(), "Loading VRM avatar (" + filename + ") failed. " + e.Message, "Error", MB_OK | MB_ICONERROR | MB_TASKMODAL);
            selectedAvatar = null;
            avatarList.SaveList();
        }
        // Leaves the select button disabled after a failed load.
        selectButton.interactable = selectedAvatar != null;
    }

    /// <summary>
    /// Hovering brightens only unselected entries; selected ones stay fully opaque.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!selected)
        {
            bgImage.color = new Color(1f, 1f, 1f, 1f);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!selected)
        {
            bgImage.color = new Color(1f, 1f, 1f, 0.5f);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Select();
    }
}
