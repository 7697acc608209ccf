using UnityEngine;

namespace OpenSee
{
    /// <summary>The tracked points view; with only30Points it draws the 30 points that model -1 gives.</summary>
    public class OpenSeeShowPoints : MonoBehaviour
    {
        public bool only30Points;
    }
}
