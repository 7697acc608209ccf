using UnityEngine;

public class InvertedSetActive : MonoBehaviour
{
	/// <summary>
	/// Shows the object when inactive is false and hides it when inactive is true.
	/// </summary>
	public void SetInactive(bool inactive)
	{
        gameObject.SetActive(!inactive);
	}
}
