/*
 * Pressing Ctrl+P records 300 frames of Unity profiler data to a numbered binary log under the
 * persistent data path.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Profiling;

public class ProfilerDataLogger : MonoBehaviour
{
    private int fileNumber;

    void Update()
    {
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.P))
        {
            // A new press cancels any capture in progress and starts another file.
            StopAllCoroutines();
            fileNumber++;
            StartCoroutine(DataLogger());
        }
    }

    IEnumerator DataLogger()
    {
        Profiler.logFile = Application.persistentDataPath + "/profilerData" + fileNumber + ".log";
        Profiler.enableBinaryLog = true;
        Profiler.enabled = true;
        for (int i = 0; i < 300; i++)
        {
            yield return new WaitForEndOfFrame();
            if (!Profiler.enabled)
            {
                Profiler.enabled = true;
            }
        }
        // Bumps the number again, so the next press writes to a file two numbers higher.
        fileNumber++;
        Profiler.enableBinaryLog = false;
        Profiler.enabled = false;
    }
}
