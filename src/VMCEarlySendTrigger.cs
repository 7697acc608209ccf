/*
 * Calls the sender's VeryLateUpdate from LateUpdate whenever its sendEarly flag is set.
 */
using UnityEngine;

public class VMCEarlySendTrigger : MonoBehaviour
{
    public VMCSendData sender;

    private void LateUpdate()
    {
        if (sender.sendEarly)
        {
            sender.VeryLateUpdate();
        }
    }
}
