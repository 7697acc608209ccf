/*
 * Streams the loaded model to a VMC receiver. UpdateModel must run first: it caches the blendshape
 * proxy and the humanoid bones the Animator maps, and nothing is sent while no model is set or
 * sending is off. Each send builds one bundle holding the root pose, every cached bone, the value
 * of every blendshape clip followed by Apply, then OK and the time. Host and port are copied into
 * the client right before each send, so edits take effect on the next one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VRM;

/// <summary>
/// Sends the model's root, bones and blendshape values over the VMC protocol (OSC over UDP) to host
/// and port while sending is on: at the end of each frame, or from VMCEarlySendTrigger's LateUpdate
/// when sendEarly is set.
/// </summary>
[RequireComponent(typeof(uOSC.uOscClient))]
public class VMCSendData : MonoBehaviour
{
    public bool sending;
    public bool sendEarly;
    public string host = "127.0.0.1";
    public int port = 39539;

    private uOSC.uOscClient client;
    private GameObject model;
    private VRMBlendShapeProxy proxy;
    /// <summary>
    /// Bones in enum order from Hips; bones the avatar lacks are left out.
    /// </summary>
    private readonly List<KeyValuePair<HumanBodyBones, Transform>> bones = new List<KeyValuePair<HumanBodyBones, Transform>>();

    public void UpdateModel(GameObject newModel)
    {
        model = newModel;
        proxy = model.GetComponent<VRMBlendShapeProxy>();
        bones.Clear();
        var animator = model.GetComponent<Animator>();
        // Without an Animator the list stays empty and only root and blendshapes are sent.
        for (var bone = HumanBodyBones.Hips; animator != null && bone < HumanBodyBones.LastBone; bone++)
        {
            var t = animator.GetBoneTransform(bone);
            if (t != null) bones.Add(new KeyValuePair<HumanBodyBones, Transform>(bone, t));
        }
    }

    public void SetSending(bool on) { sending = on; }
    public void SetSendEarly(bool early) { sendEarly = early; }
    public void SetHost(string newHost) { host = newHost.Trim(); }

    /// <summary>Takes 1 to 65535; anything else keeps the old port.</summary>
    public void SetPort(string portStr)
    {
        if (int.TryParse(portStr, out int p) && p >= 1 && p <= 65535) port = p;
    }

    private void OnEnable()
    {
        client = GetComponent<uOSC.uOscClient>();
        StartCoroutine(SendAtEndOfFrame());
    }

    private IEnumerator SendAtEndOfFrame()
    {
        while (true)
        {
            yield return new WaitForEndOfFrame();
            // With sendEarly set, this end-of-frame send is skipped and VeryLateUpdate is left to
            // its early caller.
            if (!sendEarly) VeryLateUpdate();
        }
    }

    public void VeryLateUpdate()
    {
        if (!sending || model == null) return;
        var bundle = new uOSC.Bundle();
        var root = model.transform;
        bundle.Add(Pose("/VMC/Ext/Root/Pos", "root", root.localPosition, root.localRotation));
        foreach (var b in bones)
            if (b.Value != null) bundle.Add(Pose("/VMC/Ext/Bone/Pos", b.Key.ToString(), b.Value.localPosition, b.Value.localRotation));
        if (proxy != null && proxy.BlendShapeAvatar != null)
        {
            foreach (var clip in proxy.BlendShapeAvatar.Clips)
            {
                var key = BlendShapeKey.CreateFromClip(clip);
                bundle.Add(new uOSC.Message("/VMC/Ext/Blend/Val", key.Name, proxy.GetValue(key)));
            }
            // Sent after all values, so the receiver gets the whole set before applying it.
            bundle.Add(new uOSC.Message("/VMC/Ext/Blend/Apply"));
        }
        bundle.Add(new uOSC.Message("/VMC/Ext/OK", 1));
        bundle.Add(new uOSC.Message("/VMC/Ext/T", Time.time));
        client.address = host;
        client.port = port;
        client.Send(bundle);
    }

    private static uOSC.Message Pose(string address, string name, Vector3 p, Quaternion q)
    {
        return new uOSC.Message(address, name, p.x, p.y, p.z, q.x, q.y, q.z, q.w);
    }
}
