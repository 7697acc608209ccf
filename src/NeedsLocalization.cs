using UnityEngine;

/// <summary>
/// Registers this object's subtree with the localizer once the localizer exists.
/// </summary>
public class NeedsLocalization : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		Localizer.localizer.AddMap(gameObject);
	}
}
