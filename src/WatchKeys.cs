using UnityEngine;

/// <summary>
/// Holds requests from the UI; resetSkeleton asks the avatar to return its skeleton to the rest pose.
/// </summary>
public class WatchKeys : MonoBehaviour
{
    public bool resetSkeleton = false;
    public AvatarLoader avatarLoader;

    void Update()
    {
        // Carried out once per request, in the frame after it was made.
        if (resetSkeleton)
        {
            resetSkeleton = false;
            avatarLoader.ResetSkeleton();
        }
    }
}
