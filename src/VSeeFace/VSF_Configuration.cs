using UnityEngine;

namespace VSeeFace
{
	/// <summary>
	/// Per-avatar settings that a model brings along as a component on its root.
	/// </summary>
	public class VSF_Configuration : MonoBehaviour
	{
		public bool overrideModelHeight = false;
		public float modelHeight = 1.5f;
		public float modelGroundOffset = 0f;
		public bool disableDefaultReflectionProbe = false;
		public bool disableAutomaticTwistRelaxers = false;
	}
}
