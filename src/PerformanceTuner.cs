/*
 * Runs a tracking benchmark a few frames after being started, then derives a recommended model and
 * frame rate from the measured rates. RunBenchmark activates the object and arms a frame
 * countdown. Update does the whole benchmark inside the frame where the countdown reaches zero. It
 * averages two runs when time allows, records the rate for each of seven models, and picks a model
 * through a fixed cascade of thresholds. The result goes to switchTrackerOptions and
 * performanceResults, and the object then deactivates itself.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using OpenSee;
using System.Collections.Generic;
using System;
using VSeeFace;

public class PerformanceTuner : MonoBehaviour
{
    public OpenSeeLauncher openSeeLauncher;
    public SwitchTrackerOptions switchTrackerOptions;
    public PerformanceResults performanceResults;

    /// <summary>
    /// Frames left before the benchmark runs. Zero or less means idle.
    /// </summary>
    private int count;

    public void RunBenchmark()
    {
        gameObject.SetActive(true);
        count = 5;
    }

    void Update()
    {
        if (count < 1) { return; }
        count--;
        // From 5, the first four Updates only count down, and the fifth reaches zero and runs the
        // benchmark.
        if (count > 0) { return; }

        List<float[]> averageBestResults = new List<float[]>();

        bool canRun = true;
        float startTime = Time.realtimeSinceStartup;

        int benchmarkAttempts = 1;
        for (int i = 0; i < benchmarkAttempts; i++)
        {
            // Benchmark returns one frame rate per model, and at least seven are read below.
            averageBestResults.Add(openSeeLauncher.Benchmark(1 + i));
            // If this first run took more than 30 seconds, the second averaging run is skipped.
            if (Time.realtimeSinceStartup - startTime > 30f)
            {
                canRun = false;
                break;
            }
        }
        if (canRun)
        {
            float[] otherResult = openSeeLauncher.Benchmark(1);
            for (int m = 0; m < 7; m++)
            {
                // Averages the two runs per model, for example 40 and 50 fps give 45.
                averageBestResults[0][m] += otherResult[m];
                averageBestResults[0][m] /= 2f;
            }
        }

        Tuple<float, int>[] bestResults = new Tuple<float, int>[7];
        for (int m = 0; m < 7; m++)
        {
            int bestThreads = 0;
            float bestFps = averageBestResults[0][m];
            // With a single attempt, entry 0 is only compared with itself, so bestThreads stays 0
            // until the increment below.
            for (int i = 0; i < benchmarkAttempts; i++)
            {
                if (averageBestResults[i][m] > bestFps)
                {
                    bestThreads = 1 + i;
                    bestFps = averageBestResults[i][m];
                }
            }
            // The reported thread count is the attempt index plus one, so a single attempt reports
            // 1 thread.
            bestThreads++;
            Debug.Log("Model " + (3 - m) + ": " + bestThreads + " threads, " + bestFps + " fps");
            bestResults[m] = new Tuple<float, int>(bestFps, bestThreads);
        }

        int optimalFps = 30;
        int optimalModel = 0;
        float defaultThreshold = 1.75f;
        float slowThreshold = 1.4f;

        // Tries models 0 and 1 at a 15 fps target, then at 12, then model 5, then model 6 with the
        // looser 1.4 divisor. For example, rates of 24 and 28 give 24 / 1.75 = 13.7 for model 0,
        // which misses 15, and 28 / 1.75 = 16 for model 1, which is chosen at 16 fps.
        if (averageBestResults[0][0] / defaultThreshold >= 15f)
        {
            optimalFps = (int)Mathf.Floor(averageBestResults[0][0] / defaultThreshold);
            optimalModel = 0;
        }
        else if (averageBestResults[0][1] / defaultThreshold >= 15f)
        {
            optimalFps = (int)Mathf.Floor(averageBestResults[0][1] / defaultThreshold);
            optimalModel = 1;
        }
        else if (averageBestResults[0][0] / defaultThreshold >= 12f)
        {
            optimalFps = (int)Mathf.Floor(averageBestResults[0][0] / defaultThreshold);
            optimalModel = 0;
        }
        else if (averageBestResults[0][1] / defaultThreshold >= 12f)
        {
            optimalFps = (int)Mathf.Floor(averageBestResults[0][1] / defaultThreshold);
            optimalModel = 1;
        }
        else if (averageBestResults[0][5] / defaultThreshold >= 15f)
        {
            optimalFps = (int)Mathf.Floor(averageBestResults[0][5] / defaultThreshold);
            optimalModel = 5;
        }
        else if (averageBestResults[0][5] / defaultThreshold >= 12f)
        {
            optimalFps = (int)Mathf.Floor(averageBestResults[0][5] / defaultThreshold);
            optimalModel = 5;
        }
        else if (averageBestResults[0][6] / slowThreshold >= 15f)
        {
            optimalFps = (int)Mathf.Floor(averageBestResults[0][6] / slowThreshold);
            optimalModel = 6;
        }
        else if (averageBestResults[0][6] / slowThreshold >= 12f)
        {
            optimalFps = (int)Mathf.Floor(averageBestResults[0][6] / slowThreshold);
            optimalModel = 6;
        }
        else if (averageBestResults[0][5] / slowThreshold >= 10f)
        {
            optimalFps = (int)Mathf.Floor(averageBestResults[0][5] / slowThreshold);
            optimalModel = 5;
        }
        else if (averageBestResults[0][6] / slowThreshold >= 10f)
        {
            optimalFps = (int)Mathf.Floor(averageBestResults[0][6] / slowThreshold);
            optimalModel = 6;
        }
        else if (averageBestResults[0][5] / slowThreshold >= 8f)
        {
            optimalFps = (int)Mathf.Floor(averageBestResults[0][5] / slowThreshold);
            optimalModel = 5;
        }
        else if (averageBestResults[0][6] / slowThreshold >= 8f)
        {
            optimalFps = (int)Mathf.Floor(averageBestResults[0][6] / slowThreshold);
            optimalModel = 6;
        }

        else
        {
            // If nothing met a threshold, the result is model 4 at no less than 8 fps.
            optimalFps = Math.Max((int)Mathf.Floor(averageBestResults[0][4] / slowThreshold), 8);
            optimalModel = 4;

        }

        // Clamps the result to 4 to 30 fps, for example 70 / 1.75 = 40 becomes 30.
        optimalFps = Math.Max(Math.Min(30, optimalFps), 4);

        switchTrackerOptions.SetOptimized(optimalFps, optimalModel, bestResults);
        performanceResults.ShowResults(optimalFps, optimalModel, bestResults);

        // Deactivating stops further Update calls until RunBenchmark is called again.
        gameObject.SetActive(false);
    }
}
