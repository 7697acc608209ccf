/*
 * Static helpers shared across the program. They cover layer and path utilities for the hierarchy,
 * avatar height measurement, SHA-256 hashing, timestamps, invariant float parsing, a search for a
 * free UDP port, and a backup and restore of humanoid bone poses. Most methods are independent.
 * BackupHumanoid and RestoreHumanoid share two static arrays that hold one saved pose, so a later
 * backup overwrites the earlier one and a restore applies the last backup. The two shorter
 * GetAvatarHeight overloads delegate to the four-argument version.
 */
using System;
using System.Net.NetworkInformation;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Globalization;
using UnityEngine;
using System.Runtime.InteropServices;

public static class Utility
{
    [DllImport("kernel32.dll")]
    public static extern bool QueryPerformanceCounter(out long value);
    [DllImport("kernel32.dll")]
    public static extern bool QueryPerformanceFrequency(out long value);

    /// <summary>
    /// Has one slot per HumanBodyBones name, indexed in enum order. That is more slots than the
    /// bones below LastBone that are actually stored.
    /// </summary>
    private static Quaternion[] rotationBackups = new Quaternion[Enum.GetNames(typeof(HumanBodyBones)).Length];
    private static Vector3[] positionBackups = new Vector3[Enum.GetNames(typeof(HumanBodyBones)).Length];

    /// <summary>
    /// Sets the layer on the object and on every descendant, depth first.
    /// </summary>
    public static void SetLayerRecursively(GameObject go, int layer)
    {
        go.layer = layer;
        var t = go.transform;
        for (int i = 0; i < t.childCount; i++)
        {
            SetLayerRecursively(t.GetChild(i).gameObject, layer);
        }
    }

    public static string GetGameObjectPath(Transform transform)
    {
        string path = transform.name;
        while(transform.parent != null)
        {
            transform = transform.parent;
            path = transform.name + "/" + path;
        }
        return path;
    }

    /// <summary>
    /// Stops before root, so root's name is left out. For Root/Body/Hand with root Root, the result
    /// is Body/Hand. If root is not an ancestor, the full path is returned as with the
    /// single-argument overload.
    /// </summary>
    public static string GetGameObjectPath(Transform transform, Transform root)
    {
        string path = transform.name;
        while(transform.parent != null && transform.parent != root)
        {
            transform = transform.parent;
            path = transform.name + "/" + path;
        }
        return path;
    }

    /// <summary>
    /// Measures the vertical span from the lowest to the highest point found, starting from the
    /// avatar root's y, so the root itself counts as a point. A configuration with
    /// overrideModelHeight returns its stored values before any measuring. Otherwise each humanoid
    /// bone transform widens the range, and with includeRenderers the world bounds of mesh and
    /// skinned mesh renderers widen it too. Example: a root at y 0 with bones from 0.05 to 1.6
    /// gives 1.6 and minHeight 0, and a mesh reaching 1.75 raises the result to 1.75.
    /// </summary>
    public static float GetAvatarHeight(GameObject avatar, out float minHeight, out float minBoneHeight, bool includeRenderers = false)
    {
        float floorHeight = avatar.transform.position.y;
        float maxHeight = avatar.transform.position.y;
        var configuration = avatar.GetComponent<VSeeFace.VSF_Configuration>();
        if (configuration != null && configuration.overrideModelHeight)
        {
            Debug.Log("Overriding model height.");
            minBoneHeight = configuration.modelGroundOffset;
            minHeight = configuration.modelGroundOffset;
            return configuration.modelHeight;
        }
        // Without an Animator, minBoneHeight stays 0 even if renderers later lower the floor.
        minBoneHeight = 0;
        var animator = avatar.GetComponent<Animator>();
        if (animator != null)
        {
            foreach (HumanBodyBones bone in Enum.GetValues(typeof(HumanBodyBones)))
            {
                // LastBone is a count marker, not a bone, so it is excluded from the lookup.
                if (bone >= 0 && bone < HumanBodyBones.LastBone)
                {
                    var t = animator.GetBoneTransform(bone);
                    if (t == null)
                    {
                        continue;
                    }
                    if (t.position.y < floorHeight)
                    {
                        floorHeight = t.position.y;
                    }
                    if (t.position.y > maxHeight)
                    {
                        maxHeight = t.position.y;
                    }
                }
            }
            minBoneHeight = floorHeight;
        }
        if (includeRenderers)
        {
            var renderers = avatar.GetComponentsInChildren<Renderer>();
            foreach(var renderer in renderers)
            {
                if (renderer is MeshRenderer || renderer is SkinnedMeshRenderer)
                {
                    if (renderer.bounds.min.y < floorHeight)
                    {
                        floorHeight = renderer.bounds.min.y;
                    }
                    if (renderer.bounds.max.y > maxHeight)
                    {
                        maxHeight = renderer.bounds.max.y;
                    }
                }
            }
        }
        minHeight = floorHeight;
        return maxHeight - floorHeight;
    }

    public static float GetAvatarHeight(GameObject avatar, bool includeRenderers = false)
    {
        float minHeight;
        return GetAvatarHeight(avatar, out minHeight, includeRenderers);
    }

    public static float GetAvatarHeight(GameObject avatar, out float minHeight, bool includeRenderers = false)
    {
        float minBoneHeight;
        return GetAvatarHeight(avatar, out minHeight, out minBoneHeight, includeRenderers);
    }

    public static string HashString(string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        var sha256Hasher = new SHA256Managed();
        var hash = sha256Hasher.ComputeHash(bytes);
        var sb = new StringBuilder();
        for (var i = 0; i < hash.Length; ++i)
        {
            sb.Append(hash[i].ToString("x2"));
        }
        // Produces 64 uppercase hex characters, two for each hash byte.
        return sb.ToString().ToUpper();
    }

    public static long GetTimestamp()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    // This timestamp will stop updating when the computer is suspended
    public static double GetTimestampDouble()
    {
        // Returns seconds as the performance counter divided by its frequency. Only differences
        // between two readings are meaningful.
        long frequency;
        long time;
        QueryPerformanceFrequency(out frequency);
        QueryPerformanceCounter(out time);
        return (double)time / (double)frequency;
    }

    public static bool ParseFloat(string str, out float v)
    {
        // NumberStyles.Any with the invariant culture takes a dot as the decimal separator
        // whatever the system locale, so "1.5" parses as 1.5 everywhere.
        return float.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out v);
    }

    /// <summary>
    /// Returns the first port above basePort that no active UDP listener uses, scanning the
    /// listeners in ascending port order. Example: base 39539 with listeners on 39540 and 39541
    /// returns 39542. Ports below the candidate, including a port listed twice, are skipped, and
    /// the first gap ends the scan. It throws if a listener occupies a candidate above basePort +
    /// 500 or above 65535.
    /// </summary>
    public static int FindOpenPort(int basePort)
    {
        var listeners = IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners();
        Array.Sort(listeners, (a, b) => { return a.Port.CompareTo(b.Port); });
        int port = basePort + 1;
        for (int i = 0; i < listeners.Length; ++i)
        {
            if (listeners[i].Port < port) continue;
            if (listeners[i].Port != port) break;

            if (port <= basePort + 500 && port <= 65535)
            {
                ++port;
            }
            else
            {
                throw new InvalidDataException("Could not find port that is not in use.");
            }
        }
        return port;
    }

    /// <summary>
    /// Saves the local rotation and position of each bone below LastBone into the static arrays.
    /// ind advances for every such bone even when its transform is missing, which keeps slots
    /// aligned with enum order for RestoreHumanoid. A missing bone's slot keeps whatever it held
    /// before.
    /// </summary>
    public static void BackupHumanoid(Animator animator)
    {
        if (animator == null)
        {
            return;
        }
        var bones = (HumanBodyBones[])Enum.GetValues(typeof(HumanBodyBones));
        int ind = 0;
        foreach (var boneEnum in bones)
        {
            if (boneEnum < HumanBodyBones.LastBone)
            {
                var t = animator.GetBoneTransform(boneEnum);
                if (t != null)
                {
                    rotationBackups[ind] = t.localRotation;
                    positionBackups[ind] = t.localPosition;
                }
                ++ind;
            }
        }
    }

    /// <summary>
    /// Writes the saved local pose back using the same index walk as BackupHumanoid. Bones absent
    /// from this animator are left untouched.
    /// </summary>
    public static void RestoreHumanoid(Animator animator)
    {
        if (animator == null)
        {
            return;
        }
        var bones = (HumanBodyBones[])Enum.GetValues(typeof(HumanBodyBones));
        int ind = 0;
        foreach (var boneEnum in bones)
        {
            if (boneEnum < HumanBodyBones.LastBone)
            {
                var t = animator.GetBoneTransform(boneEnum);
                if (t != null)
                {
                    t.localRotation = rotationBackups[ind];
                    t.localPosition = positionBackups[ind];
                }
                ++ind;
            }
        }
    }
}
