/*
 * SetHideModel moves the model and the second object, with all their children, to layer 13 to hide
 * them, or to layer 0 to show them. Any other layer they had before is lost. SettingInit does
 * nothing.
 */
using UnityEngine.UI;
using UnityEngine;

public class ToggleHideModel : MonoBehaviour, IAvatarProperty, ISettingInit
{
    public GameObject cecil;
    public GameObject model;

    private bool hidden = false;

    public void SettingInit() { }

    public void SetHideModel(bool v)
    {
        hidden = v;
        ApplyChanges();
    }

    public void ApplyChanges()
    {
        if (hidden)
        {
            Utility.SetLayerRecursively(model, 13);
            Utility.SetLayerRecursively(cecil, 13);
        }
        else
        {
            Utility.SetLayerRecursively(model, 0);
            Utility.SetLayerRecursively(cecil, 0);
        }
    }
}
