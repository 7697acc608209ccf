using System;
using System.Threading.Tasks;
using Caldatra.VroidSdk.Api.Legacy;
using UnityEngine;

/// <summary>
/// Loads the VRoid Hub model chosen in the hub panel and hands the model, or the failure, to the
/// avatar loader as a finished task.
/// </summary>
public class VRoidAvatarLoading : MonoBehaviour
{
    public AvatarLoader avatarLoader;

    public void LoadVRoid()
    {
        var result = new TaskCompletionSource<GameObject>();
        HubModelDeserializer.Instance.LoadCharacterAsync(VRoidAvatarSelect.selectedAvatar, new HubModelDeserializerOption(),
            model =>
            {
                result.SetResult(model);
                avatarLoader.CompletedVRoidAvatar(result.Task);
            },
            progress => { },
            error =>
            {
                result.SetException(error);
                avatarLoader.CompletedVRoidAvatar(result.Task);
            });
    }
}
