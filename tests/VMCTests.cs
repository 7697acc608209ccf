/*
 * Checks the VMC path both ways over loopback UDP: OSC bundles sent to the receiver move the
 * avatar's bones, root and expressions, the sender sends the model's pose to a chosen port, and
 * the Osc parser reads messages and nested bundles. A further test calls the receiver's
 * OnDataReceived directly to see which parts each skip and synchronise setting keeps. Bone and
 * FreePort build bone messages and pick an unused port.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using uOSC;
using VRM;
using Xunit;

namespace Tests
{
    public class VMCTests
    {
        /// <summary>
        /// Arguments run bone name, position x, y, z, then rotation x, y, z, w; only the y of the
        /// position can be set, which the Hips checks use.
        /// </summary>
        static Message Bone(string name, Quaternion q, float y = 0f) { return new Message("/VMC/Ext/Bone/Pos", name, 0f, y, 0f, q.x, q.y, q.z, q.w); }

        static int FreePort()
        {
            // Binding to port 0 lets the system choose a free port; the number is read and the
            // client disposed so the receiver can bind it.
            using var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)u.Client.LocalEndPoint).Port;
        }

        [Fact]
        public void SenderPacketsMoveBonesAndExpressionsThroughTheReceiver()
        {
            using var s = new SceneFixture();
            s.Get<RootMotion.FinalIK.VRIK>("Character").enabled = false; // the body IK would turn the head to the tracking target
            var receiver = s.Find("VMCReceiver");
            // The port is assigned before the receiver object is activated, and one frame runs
            // after activation before anything is sent.
            int port = receiver.GetComponent<uOscServer>().port = FreePort();
            receiver.SetActive(true);
            s.Frames(1);
            var turn = Quaternion.Euler(0f, 30f, 0f);
            // One bundle carries a root position of (0, 0, 1), a head turned 30 degrees on y, a
            // Joy value, and Apply after the value.
            var bundle = new Bundle();
            bundle.Add(new Message("/VMC/Ext/Root/Pos", "root", 0f, 0f, 1f, 0f, 0f, 0f, 1f));
            bundle.Add(Bone("Head", turn));
            bundle.Add(new Message("/VMC/Ext/Blend/Val", "Joy", 1f));
            bundle.Add(new Message("/VMC/Ext/Blend/Apply"));
            using var udp = new UdpClient();
            var data = bundle.ToBytes();
            udp.Send(data, data.Length, "127.0.0.1", port);
            var proxy = s.Get<VRMBlendShapeProxy>("Character");
            // Reception is not immediate, so frames run with 5 ms sleeps, at most 200 times, until
            // Joy turns non-zero.
            for (int i = 0; i < 200 && proxy.GetValue(new BlendShapeKey(BlendShapePreset.Joy)) == 0f; i++) { System.Threading.Thread.Sleep(5); s.Frames(1); }
            Assert.Equal(1f, proxy.GetValue(new BlendShapeKey(BlendShapePreset.Joy)));
            Assert.Equal(turn, s.Find("Character/Hips/Spine/Chest/Neck/Head").transform.localRotation);
            Assert.Equal(new Vector3(0f, 0f, 1f), s.Find("Character").transform.localPosition);
        }

        [Fact]
        public void SenderEmitsTheModelPoseToHostAndPort()
        {
            using var s = new SceneFixture();
            using var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // A five-second timeout makes Receive throw instead of blocking for good if nothing
            // arrives.
            listener.Client.ReceiveTimeout = 5000;
            s.Get<RootMotion.FinalIK.VRIK>("Character").enabled = false;
            // The head pose and a custom clip weight are set directly, giving known values to find
            // in the sent messages.
            s.Find("Character/Hips/Spine/Chest/Neck/Head").transform.localRotation = Quaternion.Euler(10f, 0f, 0f);
            s.Get<VRMBlendShapeProxy>("Character").ImmediatelySetValue(BlendShapeKey.CreateUnknown("Surprised"), 0.5f);
            s.OpenSettings("Avatar");
            s.Run("set Canvas/Settings/Avatar/VMCSender/Port " + ((IPEndPoint)listener.Client.LocalEndPoint).Port, "set Canvas/Settings/Avatar/VMCSender/Send on");
            IPEndPoint from = null;
            // Only the first datagram is parsed, so it must already hold the head, the Surprised
            // value and the root message.
            var messages = Osc.Parse(listener.Receive(ref from));
            var head = messages.Single(m => m.address == "/VMC/Ext/Bone/Pos" && (string)m.values[0] == "Head");
            // values[4] is rotation x, after the name and the three position values.
            Assert.Equal(Quaternion.Euler(10f, 0f, 0f).x, (float)head.values[4]);
            Assert.Contains(messages, m => m.address == "/VMC/Ext/Blend/Val" && (string)m.values[0] == "Surprised" && (float)m.values[1] == 0.5f);
            Assert.Contains(messages, m => m.address == "/VMC/Ext/Root/Pos");
            // Skips to the first Blend/Val and then past the whole run of them; the next message
            // must be Apply.
            Assert.Equal("/VMC/Ext/Blend/Apply", messages.SkipWhile(m => m.address != "/VMC/Ext/Blend/Val").SkipWhile(m => m.address == "/VMC/Ext/Blend/Val").First().address);
        }

        [Fact]
        public void OscParsesMessagesAndNestedBundles()
        {
            // A bundle holding a message and a bundle with a second message, written out as the OSC 1.0 bytes.
            byte[] inner = { (byte)'/', (byte)'b', 0, 0, (byte)',', (byte)'s', (byte)'b', 0, (byte)'x', 0, 0, 0, 0, 0, 0, 1, 7, 0, 0, 0 };
            byte[] first = { (byte)'/', (byte)'a', 0, 0, (byte)',', (byte)'i', (byte)'f', 0, 0, 0, 1, 0, 0x3f, 0x80, 0, 0 };
            // A bundle is the text #bundle with its terminator, an 8-byte time tag, then elements
            // each behind a 4-byte big-endian size; only the low byte is filled, which fits
            // because first is 16 bytes and inner 20.
            var packet = new System.Collections.Generic.List<byte>(System.Text.Encoding.ASCII.GetBytes("#bundle\0"));
            packet.AddRange(new byte[8]);
            packet.AddRange(new byte[] { 0, 0, 0, (byte)first.Length }); packet.AddRange(first);
            // The nested bundle is 8 + 8 + 4 + 20 = 40 bytes and becomes the outer bundle's second
            // element.
            var nested = System.Text.Encoding.ASCII.GetBytes("#bundle\0").Concat(new byte[8]).Concat(new byte[] { 0, 0, 0, (byte)inner.Length }).Concat(inner).ToArray();
            packet.AddRange(new byte[] { 0, 0, 0, (byte)nested.Length }); packet.AddRange(nested);
            var messages = Osc.Parse(packet.ToArray());
            Assert.Equal(new[] { "/a", "/b" }, messages.Select(m => m.address));
            // Arguments come back in order as a boxed int and float, and a blob as a byte array.
            Assert.Equal(new object[] { 256, 1f }, messages[0].values);
            Assert.Equal("x", messages[1].values[0]);
            Assert.Equal(new byte[] { 7 }, messages[1].values[1]);
            // A message cut after 10 bytes, and the bundle missing its last 4 bytes, where the
            // 40-byte element has only 36 left, must both throw FormatException.
            Assert.Throws<FormatException>(() => Osc.Parse(first.Take(10).ToArray()));
            Assert.Throws<FormatException>(() => Osc.Parse(packet.Take(packet.Count - 4).ToArray()));
        }

        [Fact]
        public void CutOffsAndSynchroniseFlagsKeepTheirParts()
        {
            using var s = new SceneFixture();
            s.Get<RootMotion.FinalIK.VRIK>("Character").enabled = false; // the body IK would turn the head to the tracking target
            // Messages go straight to OnDataReceived, so every assert can run right after the
            // calls without waiting for frames.
            var receiver = s.Get<EVMC4U.ExternalReceiver>("VMCReceiver");
            // Neck is skipped by name, eye and wrist bones are cut off, and blendshapes and root
            // position are not synchronised; Spine and Chest carry no such setting.
            receiver.skipBones.Add(HumanBodyBones.Neck);
            receiver.EyeBoneSynchronizeCutoff = receiver.WristSynchronizeCutoff = true;
            receiver.BlendShapeSynchronize = receiver.RootPositionSynchronize = false;
            var turn = Quaternion.Euler(0f, 30f, 0f);
            // Transforms the settings should protect; their rotations are recorded before any
            // message.
            var kept = new[] { "Chest/Neck", "Chest/Neck/Head/LeftEye", "Chest/RightShoulder/RightUpperArm/RightLowerArm/RightHand" }.Select(p => s.Find("Character/Hips/Spine/" + p).transform).ToArray();
            var before = kept.Select(t => t.localRotation).ToArray();
            foreach (var bone in new[] { "Neck", "LeftEye", "RightHand", "Spine", "Chest" }) receiver.OnDataReceived(Bone(bone, turn, 5f));
            receiver.OnDataReceived(Bone("Hips", turn, 5f));
            receiver.OnDataReceived(new Message("/VMC/Ext/Root/Pos", "root", 0f, 0f, 1f, turn.x, turn.y, turn.z, turn.w));
            receiver.OnDataReceived(new Message("/VMC/Ext/Blend/Val", "Joy", 1f));
            receiver.OnDataReceived(new Message("/VMC/Ext/Blend/Apply"));
            var hips = s.Find("Character/Hips").transform;
            var spine = s.Find("Character/Hips/Spine").transform;
            Assert.Equal(before, kept.Select(t => t.localRotation));
            Assert.Equal(turn, spine.localRotation);
            Assert.Equal(new Vector3(0f, 0.1f, 0f), spine.localPosition); // bone positions stay without BonePositionSynchronize
            // Hips takes the y of 5 from its bone message, while the Character root keeps position
            // zero but still takes the root rotation.
            Assert.Equal(new Vector3(0f, 5f, 0f), hips.localPosition);
            Assert.Equal(Vector3.zero, s.Find("Character").transform.localPosition);
            Assert.Equal(turn, s.Find("Character").transform.localRotation);
            Assert.Equal(0f, s.Get<VRMBlendShapeProxy>("Character").GetValue(new BlendShapeKey(BlendShapePreset.Joy)));
            // With hips position sync off, a Hips message with y 7 must leave hips.position at the
            // receiver's stored hipsPosition.
            receiver.HipsPositionSynchronize = false;
            receiver.OnDataReceived(Bone("Hips", turn, 7f));
            Assert.Equal(receiver.hipsPosition, hips.position);
        }
    }
}
