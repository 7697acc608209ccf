/*
 * Empty marker component; Localizer translates the option texts of the Dropdown on the same
 * object.
 */
using UnityEngine;

public class LocalizedDropdownTag : MonoBehaviour 
{
}
