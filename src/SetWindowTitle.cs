/*
 * Keeps the native window title in sync with the version, tracking quality, resolution and frame
 * rate. Each setter stores its part and rebuilds the whole title. The window is found once by its
 * initial title and the handle is cached. Quality, resolution and frame rate appear only for the
 * leader instance.
 */
using UnityEngine;
using System.Text;
using System;
using System.Runtime.InteropServices;

public class SetWindowTitle
{
    [DllImport("user32.dll", EntryPoint = "SetWindowText")]
    public static extern bool SetWindowText(IntPtr hwnd, string lpString);

    [DllImport("user32.dll", EntryPoint = "FindWindow")]
    public static extern IntPtr FindWindow(string className, string windowName);

    static string version = null;
    static int? quality = null;
    static int? fps = null;
    static string resolution = null;
    static IntPtr windowPtr = IntPtr.Zero;

    public static void SetVersion(string v)
    {
        version = v;
        UpdateWindowTitle();
    }

    public static void SetTrackingQuality(int v)
    {
        quality = v;
        UpdateWindowTitle();
    }

    public static void SetFPS(int v)
    {
        fps = v;
        UpdateWindowTitle();
    }

    public static void SetResolution(string v)
    {
        resolution = v;
        UpdateWindowTitle();
    }

    static void UpdateWindowTitle()
    {
        if (windowPtr == IntPtr.Zero)
        {
            // Looked up by the initial title. Caching matters because, once renamed with extra
            // parts, the window no longer has this exact title. If it is not found, nothing is
            // written and the next update tries again.
            windowPtr = SetWindowTitle.FindWindow(null, "VSeeFace");
            if (windowPtr == IntPtr.Zero)
                return;
        }
        StringBuilder builder = new StringBuilder();
        builder.Append("VSeeFace");
        if(version != null)
        {
            builder.Append(" v");
            builder.Append(version);
        }
        bool isLeader = true;
        if (InstanceManager.IsInitialized())
        {
            int id = InstanceManager.GetID();
            // Example: version "1.2", ID 2, leader, quality 3, resolution "1280x720" and fps 30
            // append " v1.2 [2] Q3 1280x720@30" to the base name.
            if (id > 0)
            {
                builder.Append(" [");
                builder.Append(id);
                builder.Append("]");
            }
            isLeader = InstanceManager.IsLeader();
        }
        if (isLeader && quality != null)
        {
            builder.Append(" Q");
            builder.Append(quality.ToString());
        }
        if (isLeader && resolution != null)
        {
            builder.Append(" ");
            builder.Append(resolution);
            // The frame rate is shown only after a resolution.
            if (fps != null)
            {
                builder.Append("@");
                builder.Append(fps.ToString());
            }
        }
        string title = builder.ToString();
        SetWindowText(windowPtr, title);
    }
}
