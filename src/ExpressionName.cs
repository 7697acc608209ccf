/*
 * Links one expression trigger to the driver and hotkey manager assigned when its config object is
 * created.
 */
using VRM;
using UnityEngine;

public class ExpressionName : MonoBehaviour
{
    public string expression;
    public OpenSeeVRMDriver openSeeVRMDriver;
    public HotkeyManager hotkeyManager;
}
