/*
 * Shows or hides its game object by counting how many of five flags are true, rechecked after each
 * setter call.
 */
using UnityEngine;

public class MultiConditionEnable : MonoBehaviour
{
    private bool v1, v2, v3, v4, v5;

    public int threshold = 2;

    private void Check()
    {
        int trueCount = 0;
        if (v1) ++trueCount;
        if (v2) ++trueCount;
        if (v3) ++trueCount;
        if (v4) ++trueCount;
        if (v5) ++trueCount;

        // With threshold 2, setting v1 and v3 true activates it; a threshold of 0 activates on any
        // setter call, and above 5 it never does.
        if( trueCount >= threshold )
            gameObject.SetActive( true );
        else
            gameObject.SetActive( false );


    }
    public void SetV1(bool v) { v1=v; Check(); }
    public void SetV2(bool v) { v2 = v; Check(); }
    public void SetV3(bool v) { v3 = v; Check(); }
    public void SetV4(bool v) { v4 = v; Check(); }
    public void SetV5(bool v) { v5 = v; Check(); }
}
