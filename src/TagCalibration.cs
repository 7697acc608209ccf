/*
 * Declares an empty component with no fields or methods, so it does nothing at runtime.
 */
using UnityEngine;
using VRM;

public class TagCalibration : MonoBehaviour
{
}
