// Stand-in for the WindForVRM package's VRMWind: keeps the wind settings, blows nothing.
using UnityEngine;

namespace WindForVRM
{
    public class VRMWind : MonoBehaviour
    {
        public bool SkipChest;
        public float StrengthFactor = 1f;
        public float TimeFactor = 1f;
        public Vector3 WindBaseOrientation;
        public bool EnableWind;
        public Transform Root;

        public void LoadVrm(Transform root) { Root = root; }
    }
}
