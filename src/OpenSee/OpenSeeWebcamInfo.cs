using System.Collections.Generic;
using UnityEngine;

namespace OpenSee
{
    public enum OpenSeeWebcamType { DirectShow, Blackmagic }

    public struct OpenSeeWebcamCapability
    {
        /// <summary>The capture mode's number for the tracker's -D option; -1 is the camera's default.</summary>
        public int id;
        public int minCX, minCY;
        /// <summary>The shortest frame interval in 100 ns units.</summary>
        public int minInterval;
    }

    public class OpenSeeWebcam
    {
        public string name;
        public OpenSeeWebcamType type;
        /// <summary>The mode names shown to the user; entry 0 is the camera's default.</summary>
        public List<string> prettyCaps = new List<string>();
        public List<OpenSeeWebcamCapability> caps = new List<OpenSeeWebcamCapability>();

        public OpenSeeWebcamCapability GetCapabilityByPrettyIndex(int index)
        {
            return caps[index];
        }
    }

    /// <summary>The camera list and each camera's capture modes, read from the engine's webcam list.</summary>
    public class OpenSeeWebcamInfo : MonoBehaviour
    {
        public List<OpenSeeWebcam> cameras = new List<OpenSeeWebcam>();

        /// <summary>Blackmagic capture cards are listed only when asked for; the engine's list has none.</summary>
        public void Initialize(bool blackmagic)
        {
            cameras.Clear();
            foreach (var device in WebCamTexture.devices)
            {
                var camera = new OpenSeeWebcam { name = device.name, type = OpenSeeWebcamType.DirectShow };
                var modes = device.availableResolutions ?? new Resolution[0];
                for (int i = -1; i < modes.Length; i++)
                {
                    var mode = modes[System.Math.Max(i, 0)];
                    camera.caps.Add(new OpenSeeWebcamCapability { id = i, minCX = mode.width, minCY = mode.height, minInterval = 10000000 / System.Math.Max(1, mode.refreshRate) });
                    camera.prettyCaps.Add(i < 0 ? "Default settings" : mode.width + "x" + mode.height + ", " + mode.refreshRate + " fps");
                }
                if (camera.caps.Count > 0) cameras.Add(camera);
            }
        }
    }
}
