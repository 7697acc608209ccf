/*
 * Holds the shared prop settings and the selected prop, and builds each new Prop together with its
 * PropImage. CreateProp links the two, copies baseSettings into the prop, and calls Init while the
 * prop is inactive. Selecting a prop loads its settings into baseSettings. The settings properties
 * write into baseSettings and copy the whole struct to the selected prop, and onSelectedPropChange
 * lets UI such as PropSettingsWindow re-read them.
 */
using System.Collections.Generic;
using UnityEngine;

public class PropManager : MonoBehaviour
{
    public GameObject propPrefab;
    public GameObject propImagePrefab;
    public Transform propImageContainer;
    public GameObject dragText;

    public delegate void OnSelectedPropChange();
    public event OnSelectedPropChange onSelectedPropChange;
    public Prop selectedProp = null;
    /// <summary>
    /// Assigned in Start; null until then.
    /// </summary>
    public static PropManager Singleton { get; private set; }

    private ShellFileDialogs.Filter[] filters;
    void Start()
    {
        filters = new ShellFileDialogs.Filter[] {
            new ShellFileDialogs.Filter("Image", new string[] { "png", "jpg", "jpeg" })
        };
        Singleton = this;
    }

    public Prop CreateProp(Texture2D texture, List<Prop.ImageDelay> animatedTextures)
    {
        Prop prop = Instantiate(propPrefab).GetComponent<Prop>();
        prop.spriteTexture = texture;
        prop.animatedTextures = animatedTextures;
        PropImage propImage = Instantiate(propImagePrefab, propImageContainer).GetComponent<PropImage>();
        prop.propImage = propImage;
        propImage.prop = prop;
        // The struct is copied, so later changes to baseSettings reach this prop only through the
        // setters while it is selected.
        prop.currentSettings = baseSettings;
        // Kept inactive until a drag begins; PropImage activates it on release.
        prop.gameObject.SetActive(false);
        prop.Init();
        return prop;
    }
    public void SelectProp(Prop prop)
    {
        selectedProp = prop;
        if (prop != null)
        {
            // Passing null clears the selection but leaves baseSettings as they were.
            baseSettings = prop.currentSettings;
        }
        if (onSelectedPropChange != null)
        {
            onSelectedPropChange();
        }
    }
    public void RefreshProp()
    {
        if (onSelectedPropChange != null)
        {
            onSelectedPropChange();
        }
    }
    public void ToggleText(bool toggle)
    {
        dragText.SetActive(toggle);
    }
    public void ClearProps()
    {
        // The true argument also finds hidden images of pasted props; each destroyed image takes
        // its prop with it.
        foreach (PropImage propImage in propImageContainer.GetComponentsInChildren<PropImage>(true))
        {
            Destroy(propImage.gameObject);
        }
    }

    /**
        * Settings applied to current prop
        */
    public Prop.PropSettings baseSettings = new Prop.PropSettings(false, 0.05f, 0f);
    /// <summary>
    /// Each setter changes the shared value and, if a prop is selected, copies all three settings
    /// to it; Prop.LateUpdate then picks up the difference.
    /// </summary>
    public float SettingsDistanceToAvatar
    {
        get
        {
            return baseSettings.distanceToAvatar;
        }
        set
        {
            baseSettings.distanceToAvatar = value;
            if (selectedProp != null)
            {
                selectedProp.currentSettings = baseSettings;
            }
        }
    }
    public float SettingsSmoothing
    {
        get
        {
            return baseSettings.smoothing;
        }
        set
        {
            baseSettings.smoothing = value;
            if (selectedProp != null)
            {
                selectedProp.currentSettings = baseSettings;
            }
        }
    }
    public bool SettingsAlwaysOnTop
    {
        get
        {
            return baseSettings.alwaysOnTop;
        }
        set
        {
            baseSettings.alwaysOnTop = value;
            if (selectedProp != null)
            {
                selectedProp.currentSettings = baseSettings;
            }
        }
    }
    public void ApplyMirrorX()
    {
        if (selectedProp != null)
        {
            selectedProp.MirrorX();
        }
    }
    public void ApplyMirrorY()
    {
        if (selectedProp != null)
        {
            selectedProp.MirrorY();
        }
    }
}
