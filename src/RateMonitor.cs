/*
 * Shows the app frame rate, the tracking data rate and the camera resolution in a UI text, rebuilt
 * each frame. Both rates come from rolling windows of at most 30 intervals, measured with Unity's
 * frame clock. The tracking rate counts only frames where the packet from GetOpenSeeData(0) has a
 * newer time stamp. The resolution string is rebuilt only when it changes, and it also goes to the
 * window title. OnEnable clears every window and baseline, so re-enabling starts the display from
 * "?".
 */
using OpenSee;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class RateMonitor : MonoBehaviour
{
    public OpenSee.OpenSee openSee;

    private Text text;
    /// <summary>
    /// Window length for both rolling averages; the oldest interval drops out once a 31st is added.
    /// </summary>
    private const int limit = 30;
    private Queue<double> trackingTimeHistory = new Queue<double>();
    private Queue<double> frameTimeHistory = new Queue<double>();
    /// <summary>
    /// Time stamp of the last tracking packet seen; -1 (not positive) means no baseline packet yet.
    /// </summary>
    private double lastTrackingTime = -1;
    /// <summary>
    /// Unity time at which the last new packet was noticed, so tracking intervals are always whole
    /// frame spans.
    /// </summary>
    private double lastReceived = 0;
    private double trackingTimeSum = 0;
    private double lastFrameTime = -1;
    private double frameTimeSum = 0;
    private string fps = "?";
    private string tr = "?";
    private string resolution = "";
    private StringBuilder sbRes = new StringBuilder();
    private StringBuilder sbAll = new StringBuilder();
    private float lastX = -1f;
    private float lastY = -1f;
    private bool first = true;

    private void Start()
    {
        text = GetComponent<Text>();
    }

    private void OnEnable()
    {
        fps = "?";
        tr = "?";
        resolution = "";

        trackingTimeHistory.Clear();
        trackingTimeSum = 0;
        lastTrackingTime = -1;
        lastReceived = 0;

        frameTimeHistory.Clear();
        frameTimeSum = 0;
        lastFrameTime = -1;

        lastX = -1f;
        lastY = -1f;
        first = true;
    }

    private void Update()
    {
        // Parse tracking rate

        OpenSee.OpenSee.OpenSeeData openSeeData = openSee.GetOpenSeeData(0);
        // Time.time (a float) is used for both rates; a new packet is only noticed on the next
        // Update, so tracking intervals snap to frame boundaries.
        double time = Time.time;

        if (openSeeData != null)
        {
            // A packet counts only if a baseline exists and its own time stamp moved forward; a
            // repeated packet falls through to the stall branch.
            if (lastTrackingTime > 0 && openSeeData.time > lastTrackingTime)
            {
                double t = time - lastReceived;
                trackingTimeSum += t;
                trackingTimeHistory.Enqueue(t);

                if (trackingTimeHistory.Count > limit)
                    trackingTimeSum -= trackingTimeHistory.Dequeue();

                lastReceived = time;

                // Average rate is count over summed seconds, e.g. 30 intervals summing 1.0 s gives
                // 30.
                tr = System.Math.Round(trackingTimeHistory.Count / trackingTimeSum).ToString();
            }
            else
            {
                // The baseline packet starts the first interval.
                if (lastTrackingTime <= 0)
                    lastReceived = time;

                double t = time - lastReceived;
                // After more than 0.25 s without a new packet, the current gap is added to the sum
                // so the shown rate decays: with 30 intervals over 1.0 s and a 0.5 s gap, 30 / 1.5
                // gives 20.
                if (t > 0.25)
                    tr = System.Math.Round(trackingTimeHistory.Count / (trackingTimeSum + t)).ToString();
            }

            // Parse resolution

            if (first || lastX != openSeeData.cameraResolution.x || lastY != openSeeData.cameraResolution.y)
            {
                // The title gets a bare "WxH", while the label copy starts with a newline so it
                // can be appended under the TR line.
                sbRes.Clear();
                sbRes.Append(openSeeData.cameraResolution.x);
                sbRes.Append("x");
                sbRes.Append(openSeeData.cameraResolution.y);
                SetWindowTitle.SetResolution(sbRes.ToString());

                sbRes.Clear();
                sbRes.Append("\n");
                sbRes.Append(openSeeData.cameraResolution.x);
                sbRes.Append("x");
                sbRes.Append(openSeeData.cameraResolution.y);
                resolution = sbRes.ToString();

                lastX = openSeeData.cameraResolution.x;
                lastY = openSeeData.cameraResolution.y;
            }

            // Stored for every packet, new or not, so the next Update compares against the latest
            // time stamp.
            lastTrackingTime = openSeeData.time;
        }

        // Parse frame rate

        if (lastFrameTime > 0)
        {
            // Same rolling window as the tracking rate, but fed every frame; the first Update
            // after enabling only sets the baseline.
            double t = time - lastFrameTime;
            frameTimeSum += t;
            frameTimeHistory.Enqueue(t);

            if (frameTimeHistory.Count > limit)
                frameTimeSum -= frameTimeHistory.Dequeue();

            fps = System.Math.Round(frameTimeHistory.Count / frameTimeSum).ToString();
        }
        lastFrameTime = time;

        // Output

        sbAll.Clear();
        sbAll.Append("FPS\t");
        sbAll.Append(fps);
        sbAll.Append("\nTR\t");
        sbAll.Append(tr);
        sbAll.Append(resolution);

        text.text = sbAll.ToString();

        // Cleared after the first output so the resolution is rebuilt once after each enable even
        // if it matches lastX/lastY.
        first = false;
    }
}
