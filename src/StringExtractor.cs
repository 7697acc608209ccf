/*
 * Empty component that runs in edit mode and declares no members.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using VSeeFace;

[ExecuteInEditMode]
public class StringExtractor : MonoBehaviour 
{
}
