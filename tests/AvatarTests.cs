/*
 * Integration tests for the avatar list and model loading on the start screen, driven through
 * SceneFixture. Model files are written with VrmFiles and added through dialogs, whose answers are
 * queued ahead with PlayerConsole.Feed. The tests check the loaded model, the scene objects that
 * follow it, saved settings and restoring after Restart. They also cover the VMC sender and
 * receiver over loopback UDP, camera presets, the Start button's conditions and hub models. Many
 * steps poll frames in bounded loops, because loading runs across frames.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRM;
using Xunit;
using Tracker = FaceTracker.Program;

namespace Tests
{
    public class AvatarTests
    {
        const string Avatars = "Canvas/StartScreen/Avatars/";

        /// <summary>A start after the tutorial, with the restore done and the avatar list shown.</summary>
        static SceneFixture Ready(string settings = "")
        {
            // The 40 frames let the start-up restore finish and the avatar list appear before a
            // test acts.
            var s = new SceneFixture(settings);
            s.Frames(40);
            return s;
        }

        static string Vrm(SceneFixture s, string file, string title)
        {
            var path = Path.Combine(s.DataPath, file);
            // Only the title is set, so other metadata such as the author comes from VrmFiles'
            // defaults.
            File.WriteAllBytes(path, new VrmFiles { Title = title }.Build());
            return path;
        }

        static string Answer(SceneFixture s, string line, params string[] answers)
        {
            // Answers are queued before the command runs, so the dialogs it opens read them in
            // order.
            foreach (var a in answers) PlayerConsole.Feed(a);
            return s.Run(line);
        }

        /// <summary>
        /// The one extra frame lets the new list entry appear before it is selected.
        /// </summary>
        static void Add(SceneFixture s, string path) { Answer(s, "click " + Avatars + "Add", path); s.Frames(1); }
        static string Title(GameObject model) { return model.GetComponent<VRMMeta>().Meta.Title; }
        static AvatarLoader Loader(SceneFixture s) { return s.Get<AvatarLoader>("AvatarLoader"); }

        static void Load(SceneFixture s, string entry)
        {
            s.Run("click " + Avatars + "List/" + entry, "click " + Avatars + "Load");
            // The 6 frames give the loader time to swap models.
            s.Frames(6);
        }

        [Fact]
        public void AddSelectRemoveAndTheListSurvivesARestart()
        {
            using var s = Ready();
            var a = Vrm(s, "a.vrm", "Alpha");
            Add(s, a);
            Add(s, Vrm(s, "b.vrm", "Beta"));
            // List entries are named after the file, while their Name label shows the model's
            // title.
            Assert.Equal("Beta", s.Get<TextMeshProUGUI>(Avatars + "List/b.vrm/Name").text);
            s.Run("click " + Avatars + "List/b.vrm");
            Assert.Equal("Beta", s.Get<TextMeshProUGUI>(Avatars + "Info/Title").text);
            Assert.Equal("Tester", s.Get<TextMeshProUGUI>(Avatars + "Info/Author").text);
            Assert.NotEqual("", s.Get<TextMeshProUGUI>(Avatars + "Info/License").text);
            s.Run("click " + Avatars + "List/a.vrm");
            Assert.Equal("Alpha", s.Get<TextMeshProUGUI>(Avatars + "Info/Title").text);
            s.Run("click " + Avatars + "Remove");
            // Removing the selected entry clears the info panel. After a restart, only b.vrm is in
            // the list.
            Assert.Equal("", s.Get<TextMeshProUGUI>(Avatars + "Info/Title").text);

            s.Restart();
            s.Frames(40);
            Assert.Null(s.Find(Avatars + "List/a.vrm"));
            Assert.NotNull(s.Find(Avatars + "List/b.vrm"));
        }

        [Fact]
        public void LoadingReplacesThePlaceholderAndABrokenFileFallsBack()
        {
            using var s = Ready();
            Add(s, Vrm(s, "a.vrm", "Alpha"));
            Add(s, Vrm(s, "b.vrm", "Beta"));
            var anchor = s.Find("CameraAnchor").transform;
            Vector3 startAnchor = anchor.position;
            float startScale = s.Find("TrackingSpace").transform.localScale.x;
            Load(s, "a.vrm");
            var loader = Loader(s);
            // The placeholder Character is deactivated once a real model loads.
            Assert.False(s.Find("Character").activeSelf);
            Assert.Equal("Alpha", Title(loader.avatar));
            Assert.Equal(Vector3.zero, loader.avatar.transform.position);
            var head = loader.avatarAnimator.GetBoneTransform(HumanBodyBones.Head);
            // The tracking space is scaled by head height / 1.32, so a model with a head at 1.32
            // would keep a scale of 1.
            Assert.Equal(head.position.y / 1.32f, s.Find("TrackingSpace").transform.localScale.x, 3);
            Assert.NotEqual(startAnchor, anchor.position);
            // The IK wrapper moves to the new model's head, and the camera anchor moves away from
            // its start position.
            Assert.Equal(head.position, s.Find("IKTargetWrapper").transform.position);
            s.OpenSettings("Expressions");
            // The expression rows are rebuilt from the new model's clips, so its Smirk clip shows
            // up in the tree dump.
            Assert.Contains("smirk", s.Run("tree Canvas/Settings/Expressions/Rows").ToLowerInvariant());

            // The VMC sender sends the new model.
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Binding to port 0 gets a free port from the OS. The 5 s timeout makes a missing
                // send fail instead of hang.
                listener.Client.ReceiveTimeout = 5000;
                s.OpenSettings("Avatar");
                s.Run("set Canvas/Settings/Avatar/VMCSender/Port " + ((IPEndPoint)listener.Client.LocalEndPoint).Port, "set Canvas/Settings/Avatar/VMCSender/Send on");
                IPEndPoint from = null;
                var sent = uOSC.Osc.Parse(listener.Receive(ref from));
                Assert.Contains(sent, m => m.address == "/VMC/Ext/Blend/Val" && (string)m.values[0] == "Smirk");
                // The root entry carries the name "root" and a position at the origin, which
                // matches the model placed at zero.
                Assert.Equal(new object[] { "root", 0f, 0f, 0f }, sent.Single(m => m.address == "/VMC/Ext/Root/Pos").values.Take(4));
                s.Run("set Canvas/Settings/Avatar/VMCSender/Send off");
            }

            // Tracking: the face moves the new model's blendshapes and head.
            for (int i = 0; i < 30; i++) s.Track(yaw: i < 5 ? 0 : 20, left: 0.05f, right: 0.05f);
            Assert.True(loader.avatar.GetComponent<VRMBlendShapeProxy>().GetValue(BlendShapeKey.CreateFromPreset(BlendShapePreset.Blink)) > 0.9f);
            Assert.InRange(Mathf.DeltaAngle(0, head.eulerAngles.y), 10f, 30f);

            Load(s, "b.vrm");
            Assert.Equal("Beta", Title(loader.avatar));
            // Exactly one model stays under AvatarContainer, so the previous model was removed.
            Assert.Single(Object.FindObjectsOfType<VRMMeta>().Where(m => m.transform.parent == s.Find("AvatarContainer").transform));

            var broken = Path.Combine(s.DataPath, "broken.vrm");
            File.WriteAllText(broken, "not a model");
            s.Run("click " + Avatars + "List/Default"); // no list entry selected: the box still shows
            // The broken path answers the file dialog, and "ok" answers the error box that
            // follows.
            Answer(s, "click " + Avatars + "LoadFile", broken, "ok");
            // Loading fails across frames, so the test polls until the placeholder shows again,
            // waiting at most 300 × 10 ms.
            for (int i = 0; i < 300 && !s.Find("Character").activeSelf; i++) { Thread.Sleep(10); s.Frames(1); }
            Assert.True(s.Find("Character").activeSelf);
            // The == null check uses Unity's equality, which is true for a destroyed object as
            // well as a real null.
            Assert.True(loader.avatar == null);
            // A failed load restores the camera anchor and tracking scale that were in place
            // before any model was loaded.
            Assert.Equal(startAnchor, anchor.position);
            Assert.Equal(startScale, s.Find("TrackingSpace").transform.localScale.x, 3);
            Assert.Contains("Loading VRM avatar failed", s.Output.ToString());

            // A .vsfavatar file is a bundle holding the same model.
            File.Copy(Path.Combine(s.DataPath, "a.vrm"), Path.Combine(s.DataPath, "c.vsfavatar"));
            // "ok" answers the message box shown when a .vsfavatar file is added.
            Answer(s, "click " + Avatars + "Add", Path.Combine(s.DataPath, "c.vsfavatar"), "ok");
            s.Frames(1);
            Assert.Contains("message box: VSFAvatar file\n  A .vsfavatar file is an avatar bundle", s.Output.ToString());
            Load(s, "c.vsfavatar");
            Assert.Equal("Alpha", Title(loader.avatar));
            Assert.False(s.Find("Character").activeSelf);

            // A bundle kept for its video player is unloaded when the next file loads, so it loads again; a file's model gives up its resources then.
            void LoadFile(string path, string title)
            {
                PlayerConsole.Feed(path);
                s.Run("click " + Avatars + "LoadFile");
                // Polls until the loaded model has the wanted title, waiting at most 300 × 10 ms.
                // The assert then reports the placeholder if nothing loaded.
                for (int i = 0; i < 300 && (loader.avatar == null || Title(loader.avatar) != title); i++) { Thread.Sleep(10); s.Frames(1); }
                Assert.Equal(title, loader.avatar == null ? "the placeholder" : Title(loader.avatar));
            }
            // This bundle's first node carries a VideoPlayer component, so the loader keeps the
            // bundle while the model is in use.
            var video = new VrmFiles { Title = "Video", Edit = j => j["nodes"][0]["extras"] = System.Text.Json.Nodes.JsonNode.Parse("{\"components\":[{\"type\":\"UnityEngine.Video.VideoPlayer\"}]}") }.Write(s.DataPath, "v.vsfavatar");
            LoadFile(video, "Video");
            LoadFile(Path.Combine(s.DataPath, "b.vrm"), "Beta");
            // The resources of b.vrm's model are gathered now, so they can be checked after the
            // next load.
            var resources = loader.avatar.GetComponent<UniGLTF.RuntimeGltfInstance>().Resources.ConvertAll(r => r.Item2);
            Assert.NotEmpty(resources);
            // Should the reload fail, its error box is answered, so the test fails rather than waits.
            int shown = s.Output.ToString().Length;
            // The background thread checks every 10 ms, up to 500 times, and feeds "ok" once for
            // the first new message box. Exceptions from reading the output while it is being
            // written are ignored.
            new Thread(() => { for (int i = 0; i < 500; i++, Thread.Sleep(10)) try { if (s.Output.ToString().IndexOf("message box", shown) >= 0) { PlayerConsole.Feed("ok"); return; } } catch (System.Exception) { } }) { IsBackground = true }.Start();
            LoadFile(video, "Video");
            // Loading the bundle again must destroy every resource of b.vrm's model, so each one
            // now compares equal to null.
            Assert.All(resources, r => Assert.True(r == null));
        }

        [Fact]
        public void StartUpRestoresTheSavedChoices()
        {
            using var s = Ready();
            var b = Vrm(s, "b.vrm", "Beta");
            Add(s, b);
            // The settings file is overwritten after the model is added, so only these values and
            // the saved list feed the restart.
            File.WriteAllText(Path.Combine(s.DataPath, "settings.ini"), "TutorialDone=1\nAvatarFile=" + b + "\nFacetrackerPath=/opt/ft\nIP=127.0.0.2\nPort=12000\nAutoBlink=1\nGazeStrength=3.5\nMicrophone=" + Microphone.devices[0] + "\n");
            s.Restart();
            s.Frames(40);
            Assert.Equal("Beta", s.Get<TextMeshProUGUI>(Avatars + "Info/Title").text);
            Assert.Equal(b, AvatarSelect.selectedAvatar.filename);
            Assert.Equal("/opt/ft", s.Get<OpenSee.OpenSeeLauncher>("Tracker").exePath);
            Assert.Equal("127.0.0.2", s.Get<InputField>("Canvas/StartScreen/IP").text);
            Assert.Equal("12000", s.Get<InputField>("Canvas/StartScreen/Port").text);
            Assert.True(s.Get<Toggle>("Canvas/Settings/Tracking/AutoBlink").isOn);
            Assert.Equal(3.5f, s.Get<OpenSeeVRMDriver>("Driver").gazeStrength);
            var mic = s.Get<Dropdown>("Canvas/StartScreen/Microphone");
            // The dropdown lists the first microphone device at index 1, and the saved name
            // selects it there. The driver gets the same device name.
            Assert.Equal(1, mic.value);
            Assert.Equal(Microphone.devices[0], mic.options[1].text);
            Assert.Equal(Microphone.devices[0], s.Get<OpenSeeVRMDriver>("Driver").microphone);
        }

        [Fact]
        public void StartNeedsACameraAndAnAvatarAndLoadsTheAvatar()
        {
            using var s = Ready();
            Add(s, Vrm(s, "a.vrm", "Alpha"));
            Add(s, Vrm(s, "b.vrm", "Beta"));
            var start = s.Get<Button>("Canvas/StartScreen/Start");
            // Start stays disabled and a hint is shown until both a camera and an avatar are
            // chosen.
            Assert.False(start.interactable);
            Assert.True(s.Find("Canvas/StartScreen/Hints/NoCamera").activeSelf);
            s.Run("set Canvas/StartScreen/Camera 1");
            Assert.True(start.interactable);
            // Removing the selected entry clears the selection, so Start is disabled again until
            // another entry is picked.
            s.Run("click " + Avatars + "List/b.vrm", "click " + Avatars + "Remove");
            Assert.False(start.interactable);
            Assert.True(s.Find("Canvas/StartScreen/Hints/NoAvatar").activeSelf);
            s.Run("click " + Avatars + "List/a.vrm");
            Assert.True(start.interactable);
            s.Run("click Canvas/StartScreen/Start");
            s.Frames(6);
            Assert.True(s.Find("Canvas/Main").activeSelf);
            s.Run("click Canvas/Main/OpenSettings");
            Assert.True(s.Find("Canvas/Settings").activeSelf);
            Assert.Equal("Alpha", Title(Loader(s).avatar));
            // Starting saves the chosen avatar's full path as AvatarFile.
            Assert.Contains("AvatarFile=" + Path.Combine(s.DataPath, "a.vrm"), s.Settings);
        }

        [Fact]
        public void AHubModelNeedsItsConditionsConfirmedAndLoadsOnStart()
        {
            using var s = Ready();
            var dir = Directory.CreateDirectory(Path.Combine(s.DataPath, "VRoidHub")).FullName;
            new VrmFiles { Title = "Alice" }.Write(dir, "alice.vrm");
            s.Run("click Canvas/VRoidHub/Login/Login");
            // The login step writes a code into the oauth/authorize file in the hub folder.
            // Entering that code and connecting fetches the model list.
            s.Run("set Canvas/VRoidHub/Login/Code/Input " + File.ReadAllText(Path.Combine(dir, "oauth", "authorize")), "click Canvas/VRoidHub/Login/Connect");
            // Waits for the hub model entry to appear, at most 300 × 10 ms.
            for (int i = 0; i < 300 && s.Find("Canvas/VRoidHub/Models/List/alice") == null; i++) { Thread.Sleep(10); s.Frames(1); }
            s.Run("set Canvas/StartScreen/Camera 1", "click Canvas/VRoidHub/Models/List/alice");
            var start = s.Get<Button>("Canvas/StartScreen/Start");
            // A hub model blocks both Start and Load until its conditions are confirmed.
            Assert.False(start.interactable);
            Assert.False(s.Get<Button>(Avatars + "Load").interactable);
            s.Run("click Canvas/VRoidHub/Conditions/Confirm");
            Assert.True(start.interactable);
            // A file whose model has an expression the hub model lacks goes first: its rows go when the hub model comes.
            var file = new VrmFiles { Custom = { "Wink" } }.Write(s.DataPath);
            PlayerConsole.Feed(file);
            s.Run("click " + Avatars + "LoadFile");
            for (int i = 0; i < 300 && Loader(s).avatar == null; i++) { Thread.Sleep(10); s.Frames(1); }
            Assert.Contains("AvatarFile=" + file, s.Settings);
            s.Run("click Canvas/StartScreen/Start");
            // Start loads the confirmed hub model over the file's model, and the log must then
            // hold no exception.
            for (int i = 0; i < 300 && Title(Loader(s).avatar) != "Alice"; i++) { Thread.Sleep(10); s.Frames(1); }
            Assert.Equal("Alice", Title(Loader(s).avatar));
            Assert.False(s.Find("Character").activeSelf);
            Assert.DoesNotContain("Exception", File.ReadAllText(Path.Combine(s.DataPath, "Player.log")));
        }

        [Fact]
        public void CameraPresetsSwitchRecordAndClear()
        {
            using var s = Ready();
            s.OpenSettings("Camera");
            const string preset = "Canvas/Settings/Camera/View/CameraPreset";
            s.Run("set " + preset + " 1");
            // Preset 1 moves the camera anchor to a height of 1.43 and saves CloseCamera=1. Record
            // is shown only for custom presets.
            Assert.Equal(1.43f, s.Find("CameraAnchor").transform.position.y, 3);
            Assert.Contains("CloseCamera=1", s.Settings);
            Assert.False(s.Find("Canvas/Settings/Camera/View/Record").activeSelf);
            s.Run("set " + preset + " 3");
            s.Run("click Canvas/Settings/Camera/View/Record");
            // Recording under preset 3 writes numbered keys, CustomCamera1PosX, and no key without
            // a number.
            Assert.Contains("CustomCamera1PosX=", s.Settings);
            Assert.DoesNotContain("CustomCameraPosX", s.Settings);
            s.Run("click Canvas/Settings/Camera/View/Clear");
            // Clear keeps the key but leaves its value empty. After a restart, preset 3 is still
            // selected.
            Assert.Contains("CustomCamera1PosX=\n", s.Settings);
            s.Restart();
            Assert.Equal(3, s.Get<Dropdown>(preset).value);
        }

        [Fact]
        public void VMCMovesBonesAndExpressionsAndTheTrackTogglesCutParts()
        {
            using var s = Ready();
            s.OpenSettings("Avatar");
            const string vmc = "Canvas/Settings/Avatar/VMCReceiver/";
            int port;
            // Binding to port 0 and closing the socket again leaves a port number that is likely
            // free for the receiver.
            using (var free = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) port = ((IPEndPoint)free.Client.LocalEndPoint).Port;
            s.Run("set " + vmc + "Port " + port, "set " + vmc + "Receive on");
            s.Frames(2);
            var neck = s.Find("Character/Hips/Spine/Chest/Neck").transform;
            var spine = s.Find("Character/Hips/Spine").transform;
            var turn = Quaternion.Euler(0, 40, 0);
            var proxy = s.Get<VRMBlendShapeProxy>("Character");
            float joy = 0f;
            // Each call sends one bundle holding a bone pose, a Joy value 0.25 higher than the
            // last, and an apply message. It then polls until the proxy shows that Joy value, so
            // the bone data of the same bundle has arrived too.
            void Osc(string bone)
            {
                using var udp = new UdpClient();
                var bundle = new uOSC.Bundle();
                bundle.Add(new uOSC.Message("/VMC/Ext/Bone/Pos", bone, 0f, 0.1f, 0f, turn.x, turn.y, turn.z, turn.w));
                bundle.Add(new uOSC.Message("/VMC/Ext/Blend/Val", "Joy", joy += 0.25f));
                bundle.Add(new uOSC.Message("/VMC/Ext/Blend/Apply"));
                var data = bundle.ToBytes();
                udp.Send(data, data.Length, "127.0.0.1", port);
                for (int i = 0; i < 300 && proxy.GetValue(BlendShapeKey.CreateFromPreset(BlendShapePreset.Joy)) != joy; i++) { Thread.Sleep(5); s.Frames(1); }
            }
            Osc("Neck");
            // The bone pose sets the neck's local rotation, so its yaw reads 40.
            Assert.Equal(40f, neck.localEulerAngles.y, 1);
            Assert.Equal(0.25f, proxy.GetValue(BlendShapeKey.CreateFromPreset(BlendShapePreset.Joy)));

            // With MixAndMatch and TrackNeckHead on, neck and head are left to tracking: the reset
            // neck stays at 0 while the spine still takes the 40° turn.
            s.Run("set " + vmc + "MixAndMatch on", "set " + vmc + "TrackNeckHead on");
            neck.localRotation = Quaternion.identity;
            Osc("Neck");
            Osc("Spine");
            Assert.Equal(0f, neck.localEulerAngles.y, 1);
            Assert.Equal(40f, spine.localEulerAngles.y, 1);
            Assert.Contains(HumanBodyBones.Head, s.Get<EVMC4U.ExternalReceiver>("VMCReceiver").skipBones);

            // The second receiver stops while the first takes its port and listens again once the first moves on.
            int port2;
            using (var free = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) port2 = ((IPEndPoint)free.Client.LocalEndPoint).Port;
            // The first receiver is moved onto port2 after the second receiver has started there,
            // so the second one must give the port up.
            s.Run("set " + vmc + "Port2 " + port2, "set " + vmc + "Receive2 on", "set " + vmc + "Port " + port2);
            s.Frames(2);
            s.Run("set " + vmc + "Port " + port);
            s.Frames(2);
            // Once the first receiver moves back, the second one listens on port2 again, so
            // binding that port fails.
            Assert.Throws<SocketException>(() => new UdpClient(new IPEndPoint(IPAddress.Loopback, port2)));
        }
    }
}
