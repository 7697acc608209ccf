/*
 * Recomputes every frame whether the start button is usable. It needs a camera entry past index 0,
 * one of three avatar sources, and approval from the avatar info, and the warning objects mirror
 * whichever pieces are missing.
 */
using UnityEngine;
using UnityEngine.UI;
using VSeeFace;

public class CheckStartReady : MonoBehaviour
{
	public Button startButton;
	public Dropdown cameraDropdown;
	public Dropdown cameraSettingsDropdown;
	public AvatarPreview avatarPreview;
	public GameObject noCamera;
	public GameObject noCameraSettings;
	public GameObject noAvatar;

	void Update()
	{
		startButton.interactable = cameraDropdown.value > 0
			&& (AvatarSelect.selectedAvatar != null || avatarPreview.cecilAvatar.activeSelf || VRoidAvatarSelect.selectedAvatar != null)
			&& VRoidAvatarInfo.instance.Approved();
		noCamera.SetActive(cameraDropdown.value < 1);
		// Neither the first nor the last camera entry shows the settings warning.
		noCameraSettings.SetActive(gameObject.activeInHierarchy && cameraSettingsDropdown.value < 1 && cameraDropdown.value > 0 && cameraDropdown.value < cameraDropdown.options.Count - 1);
		noAvatar.SetActive(AvatarSelect.selectedAvatar == null && !avatarPreview.cecilAvatar.activeSelf && VRoidAvatarSelect.selectedAvatar == null);
	}
}
