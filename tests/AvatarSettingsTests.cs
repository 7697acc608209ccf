using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using OpenSee;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using VRM;
using VSeeFace;
using Xunit;

namespace Tests
{
    public class AvatarSettingsTests
    {
        static SceneFixture Open(string settings = "")
        {
            var s = new SceneFixture(false);
            File.WriteAllText(Path.Combine(s.DataPath, "settings.ini"), "TutorialDone=1\n" + settings);
            s.Restart();
            s.OpenSettings();
            return s;
        }

        /// <summary>Runs frames, giving the receive thread time, until the condition holds.</summary>
        static bool Until(SceneFixture s, Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++) { System.Threading.Thread.Sleep(5); s.Frames(1); }
            return condition();
        }

        static float Weight(SceneFixture s, BlendShapePreset preset) => s.Get<VRMBlendShapeProxy>("Character").GetValue(BlendShapeKey.CreateFromPreset(preset));

        static void Press(SceneFixture s, params string[] keys)
        {
            s.Run(keys.Select(k => "hold " + k).ToArray());
            s.Frames(3);
            s.Run(keys.Select(k => "release " + k).ToArray());
        }

        [Fact]
        public void IPhoneTrackingAsksForDataAndDrivesFaceHeadAndEyes()
        {
            using var s = Open();
            using var fm3d = new UdpClient(new IPEndPoint(IPAddress.Loopback, 49993)) { Client = { ReceiveTimeout = 3000 } };
            using var vts = new UdpClient(new IPEndPoint(IPAddress.Loopback, 21412)) { Client = { ReceiveTimeout = 3000 } };
            const string P = "Canvas/Settings/Tracking/IPhone/";
            s.Run("set Canvas/Settings/General/IFacialMocapMode 1", "click Canvas/Settings/Tabs/Tracking", "set " + P + "IP 127.0.0.1", "set " + P + "On on");
            var from = new IPEndPoint(IPAddress.Any, 0);
            Assert.Equal("FACEMOTION3D_OtherStreaming", Encoding.UTF8.GetString(fm3d.Receive(ref from)));
            void Send(UdpClient peer, string text) { var b = Encoding.UTF8.GetBytes(text); peer.Send(b, b.Length, from); }

            // Eyes ease towards each packet's angles, so a few packets in a row.
            for (int i = 0; i < 10; i++)
            {
                Send(fm3d, "FM_x-3|jawOpen-60|eyeBlink_R-99|=head#10.0,20.0,5.0,0.03,0.06,0.09|leftEye#5.0,10.0,0.0|rightEye#6.0,12.0,0.0|");
                Assert.True(Until(s, () => s.Get<OpenSeeVRMDriver>("Driver").ifmLeftEye.x > 6f * (1f - Mathf.Pow(0.4f, i + 1)) - 1e-3f));
            }
            Assert.Equal(0.6f, Weight(s, BlendShapePreset.A));
            Assert.Equal(1f, Weight(s, BlendShapePreset.Blink_L));
            var ik = s.Get<OpenSeeIKTarget>("IKTargetWrapper/IKTarget");
            Assert.True(Vector3.Distance(ik.transform.localRotation.eulerAngles, new Vector3(10, 20, 5)) < 0.01f);
            Assert.True(Vector3.Distance(s.Find("Character/Hips/Spine/Chest/Neck/Head/LeftEye").transform.localEulerAngles, new Vector3(6, 348, 0)) < 0.05f);

            Send(fm3d, "jawOpen-xx|");
            s.Frames(5);
            Assert.Equal(0.6f, Weight(s, BlendShapePreset.A), 2);

            s.Run("click Canvas/Settings/Tabs/General", "set Canvas/Settings/General/IFacialMocapMode 2", "click Canvas/Settings/Tabs/Tracking");
            var request = Encoding.UTF8.GetString(vts.Receive(ref from));
            Assert.Contains("\"iOSTrackingDataRequest\"", request);
            from.Port = int.Parse(Regex.Match(request, @"""ports"":\[(\d+)\]").Groups[1].Value);
            Send(vts, "{\"FaceFound\":true,\"Rotation\":{\"x\":1,\"y\":2,\"z\":3},\"Position\":{\"x\":3,\"y\":6,\"z\":9},\"EyeLeft\":{},\"EyeRight\":{},\"BlendShapes\":[{\"k\":\"JawOpen\",\"v\":0.2}]}");
            Assert.True(Until(s, () => Math.Abs(Weight(s, BlendShapePreset.A) - 0.2f) < 0.01f));
            Assert.True(Vector3.Distance(s.Find("FacialMocap").transform.position, new Vector3(-0.2f, 0.4f, -0.6f)) < 1e-4f);

            s.Run("set " + P + "On off");
            Assert.Equal(0f, Weight(s, BlendShapePreset.A));
            Assert.Null(ik.externalTarget);
            Assert.Contains("IFMEnabled=0", s.Settings);
        }

        [Fact]
        public void SyntheticGazeLooksAtTargetOrCameraAndIsSaved()
        {
            using var s = Open();
            s.Run("click Canvas/Settings/Tabs/Avatar", "set Canvas/Settings/Avatar/SyntheticGaze on");
            var look = s.Get<VRMLookAtHead>("Character");
            Assert.True(look.enabled);
            Assert.Equal("LookTarget", look.Target.name);
            Assert.True(Quaternion.Angle(s.Find("Character/Hips/Spine/Chest/Neck/Head/LeftEye").transform.localRotation, Quaternion.identity) > 1f);
            Assert.Contains("SyntheticGaze=1", s.Settings);
            s.Run("set Canvas/Settings/Avatar/GazeType 1");
            Assert.Equal("MainCamera", look.Target.name);
            s.Run("set Canvas/Settings/Avatar/SyntheticGaze off");
            Assert.False(look.enabled);
            Assert.Contains("SyntheticGaze=0", s.Settings);

            s.Get<OpenSeeVRMDriver>("Driver").only30Points = true;
            s.Get<ToggleSyntheticGaze>("Canvas/Settings/Avatar/SyntheticGaze").SettingInit();
            Assert.True(look.enabled);
            Assert.False(s.Get<OpenSeeVRMDriver>("Driver").gazeTracking);
        }
    }
}
