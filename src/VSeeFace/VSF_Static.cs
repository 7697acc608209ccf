using UnityEngine;

namespace VSeeFace
{
	/// <summary>
	/// Keeps a part of a model where it is in the world: the loader calls Start once the model is
	/// placed, and from then on the part holds that world pose however the model moves.
	/// </summary>
	public class VSF_Static : MonoBehaviour
	{
		private Vector3 position;
		private Quaternion rotation;
		private bool started = false;

		public void Start()
		{
			position = transform.position;
			rotation = transform.rotation;
			started = true;
		}

		private void LateUpdate()
		{
			if (!started)
				return;
			transform.position = position;
			transform.rotation = rotation;
		}
	}
}
