using Caldatra.VroidSdk.Api.DataModel;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The conditions of use of the chosen VRoid Hub model. Approved() holds once the user has confirmed
/// them for the model now chosen, or when no hub model is chosen.
/// </summary>
public class VRoidAvatarInfo : MonoBehaviour
{
    public static VRoidAvatarInfo instance;

    public GameObject view;
    public Text title;
    public Text allowedUser;
    public Text violence;
    public Text sexual;
    public Text commercialUse;
    public Text license;

    private CharacterModel approved;

    void Awake()
    {
        instance = this;
    }

    public void Show(CharacterModel model)
    {
        title.text = model.name;
        allowedUser.text = model.license.characterization_allowed_user;
        violence.text = model.license.violent_expression;
        sexual.text = model.license.sexual_expression;
        commercialUse.text = model.license.commercial_use;
        license.text = model.license.license;
        view.SetActive(true);
    }

    public void Confirm()
    {
        approved = VRoidAvatarSelect.selectedAvatar;
        view.SetActive(false);
    }

    public bool Approved()
    {
        return VRoidAvatarSelect.selectedAvatar == null || approved == VRoidAvatarSelect.selectedAvatar;
    }
}
