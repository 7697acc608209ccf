using UnityEngine;

public class InvertedSetActive : MonoBehaviour
{
	/// <summary>
	/// Shows the object when the flag is false and hides it when the flag is true.
	/// </summary>
	public void SetInactive(bool flag)
	{
        gameObject.SetActive(!flag);
	}
}
