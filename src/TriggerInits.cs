/*
 * On the first frame, runs SettingInit on each ISettingInit found, then disables itself so Update
 * doesn't run again, and then initializes MagicSliders.
 */
using UnityEngine;

public class TriggerInits : MonoBehaviour
{
    void Update()
    {
        foreach(ISettingInit inst in Glitchers.FindInterfaces.Find<ISettingInit>()) {
            inst.SettingInit();
        }
        enabled = false;    
        MagicSliders.Initialize();    
    }
}
