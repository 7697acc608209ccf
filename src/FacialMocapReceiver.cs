/*
 * Receives face tracking packets over UDP in one of three protocols chosen by mode, parses them
 * and drives the avatar's blendshapes, head IK target and gaze. OnEnable starts a UDP server and a
 * background thread running UpdateMessage, which wraps each datagram in an FMPacket on a
 * concurrent queue. Update on the main thread drains that queue and parses only the newest packet
 * with FacialMocapParser. It also re-sends the stream request when packets stop or the mode needs
 * periodic requests, and pushes the results into OpenSeeVRMDriver and OpenSeeIKTarget. The setters
 * go through ApplyState to enable or disable the component, and the last* fields let Update and
 * OnDisable undo each channel once when it is switched off.
 */
using Glitchers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public class FacialMocapReceiver : MonoBehaviour {
    /// <summary>
    /// Listen port; OnEnable replaces it in mode 2, and EnsureServer overwrites it whenever a
    /// request is sent.
    /// </summary>
    private int port = 49983;
    private uOSC.DotNet.Udp udp_ = new uOSC.DotNet.Udp();
    private uOSC.DotNet.Thread thread_ = new uOSC.DotNet.Thread();
    public OpenSeeVRMDriver vrmDriver;
    public OpenSee.OpenSeeIKTarget ikTarget;
    public HeadIKWeightController headIKWeightController;
    public ToggleFaceTracking toggleFaceTracking;
    public ToggleSyntheticGaze toggleSyntheticGaze;
    public TranslationAdjust translationAdjust;
    public string ip = "";
    public bool ifmEnabled = false;
    public bool setHeadMovement = false;
    public bool setBlendShapes = false;
    public bool setEyes = false;
    public int mode = 0;
    public int vtsPort = 21412;

    /// <summary>
    /// Restarts the UDP server only when it listens on a different port, so repeated requests keep
    /// the same socket. It returns true in every case, so its callers' checks always pass.
    /// </summary>
    private bool EnsureServer(int listenPort) {
        port = listenPort;
        if (udp_.listenPort != listenPort) {
            udp_.StartServer(listenPort);
        }
        return true;
    }

    /// <summary>
    /// Returns false and leaves wantSend set when the socket is not open or the address does not
    /// parse, so Update retries on the next frame. An address that fails to parse is tried again
    /// wrapped in brackets, and non-IPv6 addresses are mapped to IPv6 form before sending.
    /// </summary>
    private bool SendIFacialMocapDataReceiveRequest(string ipAddress) {
        if (udp_.udpClient_ == null) return false;
        if (IPAddress.TryParse(ipAddress, out var address) || IPAddress.TryParse("[" + ipAddress + "]", out address)) {
            if (address.AddressFamily != AddressFamily.InterNetworkV6) address = address.MapToIPv6();
            needRegular = false;
            // Mode 2 asks for data for ten seconds and names the local listen port in the request,
            // so needRegular makes Update repeat the request every second.
            if (mode == 2) {
                needRegular = true;
                if (EnsureServer(port)) {
                    // The ports array carries the current listen port; for example, port 50505
                    // gives "ports":[50505].
                    var msg = System.Text.Encoding.UTF8.GetBytes("{\"messageType\":\"iOSTrackingDataRequest\",\"sentBy\":\"VSeeFace\",\"sendForSeconds\":10,\"ports\":[" + port + "]}");
                    udp_.udpClient_.Send(msg, msg.Length, new IPEndPoint(address, vtsPort));
                }
            } else if (mode == 1) {
                // Modes 1 and 0 move the server back to port 49983 and send a fixed token to a
                // fixed remote port.
                if (EnsureServer(49983)) {
                    var msg = System.Text.Encoding.UTF8.GetBytes("FACEMOTION3D_OtherStreaming");
                    udp_.udpClient_.Send(msg, msg.Length, new IPEndPoint(address, 49993));
                }
            } else {
                if (EnsureServer(49983)) {
                    var msg = System.Text.Encoding.UTF8.GetBytes("iFacialMocap_sahuasouryya9218sauhuiayeta91555dy3719");
                    udp_.udpClient_.Send(msg, msg.Length, new IPEndPoint(address, 49983));
                }
            }
            // lastReq drives the one-second repeat that Update applies in mode 2.
            wantSend = false;
            lastReq = Time.time;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Smoothed gaze values kept across frames for the Lerp in Update; OnDisable zeroes them.
    /// </summary>
    private Vector3 lastEyeL = Vector3.zero;
    private Vector3 lastEyeR = Vector3.zero;
    private FacialMocapParser parser = new FacialMocapParser();
    /// <summary>
    /// Starts negative so the first one-second check in mode 2 counts as overdue.
    /// </summary>
    private float lastReq = -5.0f;

    /// <summary>
    /// Set once the first packet with both head rotation and position arrives; nothing resets it,
    /// so that calibration happens once per component.
    /// </summary>
    private bool gotFirst = false;
    public void Restart() {
        if (running) OnDisable();
        OnEnable();
    }

    /// <summary>
    /// OnDisable returns at once when not running, so this behaves the same as Restart.
    /// </summary>
    public void Reconnect() {
        OnDisable();
        OnEnable();
    }

    /// <summary>
    /// These hold the previous frame's channel settings, so that switching a channel off resets its
    /// outputs exactly once.
    /// </summary>
    private bool lastSetBlendShapes = false;
    private bool lastSetHeadMovement = false;
    private bool lastSetEyes = false;
    private bool running = false;

    private static readonly UdpClient _udpClient = new UdpClient();
    /// <summary>
    /// Setters also call this directly to restart; an active session is torn down first.
    /// </summary>
    public void OnEnable() {
        if (running) OnDisable();
        running = true;
        if (mode == 2) {
            // Mode 2 asks Utility.FindOpenPort for a port, starting the search from 50505.
            port = Utility.FindOpenPort(50505);
        }
        // A stream request is only attempted when an address is configured.
        if (ip != null && ip != "") wantSend = true;
        udp_.StartServer(port);
        thread_.Start(UpdateMessage);
        // Starts the five-second silence timer from the moment of enabling.
        gotLast = Time.time;
        toggleFaceTracking.Start();
        // OpenSee head checking stays on unless head movement comes from this receiver.
        headIKWeightController.checkOpenSee = !setHeadMovement;
    }

    /// <summary>
    /// Only resets the channels that are on now or were on in the last frame. The thread is stopped
    /// before the socket it reads from.
    /// </summary>
    public void OnDisable() {
        if (!running) return;
        thread_.Stop(3000);
        udp_.Stop();
        if (setBlendShapes || lastSetBlendShapes) vrmDriver.SetExternalPerfectSync(null, 0.0f);
        if (setHeadMovement || lastSetHeadMovement) {
            // Detaches the IK target, requests recalibration and zeroes its local pose, the same
            // steps Update takes when head movement is switched off.
            ikTarget.externalTarget = null;
            ikTarget.calibrate = true;
            ikTarget.transform.localPosition = Vector3.zero;
            ikTarget.transform.localRotation = Quaternion.identity;
            headIKWeightController.checkOpenSee = true;
            headIKWeightController.SetAliveSignal();
        }
        if (setEyes || lastSetEyes) SetEyes(Vector3.zero, Vector3.zero);
        vrmDriver.iFacialMocapBlendshapes = false;
        vrmDriver.iFacialMocapMovement = false;
        vrmDriver.iFacialMocapGaze = false;
        vrmDriver.ifmHead = Vector3.zero;
        vrmDriver.ifmLeftEye = Vector2.zero;
        vrmDriver.ifmRightEye = Vector2.zero;
        lastEyeL = Vector3.zero;
        lastEyeR = Vector3.zero;
        lastSetBlendShapes = false;
        lastSetHeadMovement = false;
        lastSetEyes = false;
        running = false;
    }

    /// <summary>
    /// Restarts only when the address actually changes and the component is enabled; OnEnable then
    /// sets wantSend for a non-empty address.
    /// </summary>
    public void SetIP(string ip) {
        bool needRestart = false;
        if (ip != this.ip) needRestart = true;
        this.ip = ip;
        if (needRestart && this.enabled) OnEnable();
    }

    public void SetIFMEnabled(bool enable) {
        ifmEnabled = enable;
        ApplyState();
    }

    public void SetReceiveBlendshapes(bool receive) {
        setBlendShapes = receive;
        ApplyState();
    }

    public void SetReceiveEyes(bool receive) {
        setEyes = receive;
        ApplyState();        
    }

    public void SetReceiveHead(bool receive) {
        setHeadMovement = receive;
        ApplyState();
    }

    /// <summary>
    /// mode is assigned before OnEnable so that the restart picks the new mode's port. When the
    /// component is disabled the value is only stored.
    /// </summary>
    public void SetMode(int newMode) {
        if (this.enabled && mode != newMode) {
            mode = newMode;
            OnEnable();
        }
        mode = newMode;
    }

    public void SetFaceMotion3D(bool enable) {
        // Maps true to 1 and false to 0, so this path never selects mode 2.
        SetMode(enable ? 1 : 0);
    }

    /// <summary>
    /// The component is enabled only when ifmEnabled is set and at least one channel is received.
    /// Changing this.enabled makes Unity call OnEnable or OnDisable.
    /// </summary>
    private void ApplyState() {
        if (ifmEnabled && (setBlendShapes || setEyes || setHeadMovement)) {
            if (!this.enabled) {
                this.enabled = true;
            }
            // Passes true unless all three channels are received; for example, blendshapes and
            // eyes on with head off gives true.
            toggleFaceTracking.SetEnableIFM(!setBlendShapes || !setEyes || !setHeadMovement);
            headIKWeightController.checkOpenSee = !setBlendShapes || !setEyes || !setHeadMovement;
            toggleSyntheticGaze.ifmMode = true;
            translationAdjust.SetIFMMode(setHeadMovement);
        } else {
            if (this.enabled) {
                this.enabled = false;
            }
            headIKWeightController.checkOpenSee = true;
            toggleFaceTracking.SetEnableIFM(true);
            toggleSyntheticGaze.ifmMode = false;
            translationAdjust.SetIFMMode(false);
        }
        RunDisablers();
    }

    /// <summary>
    /// Filled on the first RunDisablers call and then reused, so instances that appear later are
    /// not notified.
    /// </summary>
    private IFMDisabler[] disableTargets = null;
    public void RunDisablers() {
        if (disableTargets == null) disableTargets = FindInterfaces.Find<IFMDisabler>().ToArray();
        foreach (var target in disableTargets) {
            target.Notify(this.enabled, setBlendShapes, setEyes, setHeadMovement, vrmDriver.iFacialMocapHybridLipsync);
        }
    }

    public class FMPacket {
        public string data;
        public double time;
        /// <summary>
        /// The mode at receive time, so packets that are already queued are parsed with the
        /// protocol they arrived in.
        /// </summary>
        public int mode;
    }

    private ConcurrentQueue<FMPacket> packets = new ConcurrentQueue<FMPacket>();

    private void Update() {
        bool hasData = false;
        FMPacket packet;
        parser.mirror = ikTarget.mirrorMotion;
        // Every queued packet is dequeued, but only the one that empties the queue is parsed; with
        // three queued, the first two are dropped.
        while (packets.TryDequeue(out packet)) {
            if (packets.Count < 1) {
                parser.time = packet.time;
                parser.mode = packet.mode;
                parser.SetData(packet.data);
                parser.parse();
                hasData = true;
                gotPacket = true;
            }
        }
        if (gotPacket) {
            gotLast = Time.time;
        }
        gotPacket = false;
        // Requests again after five seconds without packets, or in mode 2 after one second since
        // the last request. Resetting gotLast limits silence-triggered requests to one every five
        // seconds.
        if (Time.time - gotLast > 5.0f || (needRegular && (Time.time - lastReq > 1.0f))) {
            gotLast = Time.time;
            wantSend = true;
        }
        if (wantSend) {
            SendIFacialMocapDataReceiveRequest(ip);
        }
        vrmDriver.iFacialMocapBlendshapes = setBlendShapes;
        vrmDriver.iFacialMocapMovement = setHeadMovement;
        vrmDriver.iFacialMocapGaze = setEyes;
        FacialMocapData data = parser.GetData();
        // A packet reporting no face is treated like no new data, so the last pose is held; so is
        // a malformed packet before any good one.
        hasData = hasData && data != null && data.faceFound;
        if (setBlendShapes) {
            // Blendshapes are only pushed when a frame has new face data; switching the channel
            // off clears them once.
            if (hasData) vrmDriver.SetExternalPerfectSync(data.blendshapes, (float)data.time);
        } else if (lastSetBlendShapes) {
            vrmDriver.SetExternalPerfectSync(null, 0.0f);
        }
        lastSetBlendShapes = setBlendShapes;
        if (setHeadMovement) {
            // While head movement is on, the IK target follows this object's transform, which the
            // lines below move.
            ikTarget.externalTarget = transform;
        } else if (lastSetHeadMovement) {
            ikTarget.externalTarget = null;
            ikTarget.calibrate = true;
            ikTarget.transform.localPosition = Vector3.zero;
            ikTarget.transform.localRotation = Quaternion.identity;
        }
        if (!gotFirst && hasData && data.hasHeadRot && data.hasHeadPos) {
            ikTarget.calibrate = true;
            gotFirst = true;
        }
        lastSetHeadMovement = setHeadMovement;
        if (hasData && data.hasHeadPos) {
            // Scales the tracker position; for example, a headPos of 0.03 becomes 0.1.
            transform.position = data.headPos / 0.3f;
        }
        if (hasData && data.hasHeadRot) {
            transform.eulerAngles = data.headRot;
            vrmDriver.ifmHead = data.headRot;
        }
        if (hasData && (data.hasHeadPos || data.hasHeadRot)) {
            // Tells the weight controller that head data is still arriving.
            headIKWeightController.SetAliveSignal();
        }
        if (setEyes) {
            // Moves part of the way toward the scaled target each frame. With gazeStrength 1, eye
            // x 10 and smoothing 0.5, the target is 4, so x goes from 0 to 2.
            if (data != null && hasData && data.hasEyeL) lastEyeL = Vector3.Lerp(lastEyeL, data.eyeL * vrmDriver.gazeStrength / 2.5f, vrmDriver.gazeSmoothing);
            if (data != null && hasData && data.hasEyeR) lastEyeR = Vector3.Lerp(lastEyeR, data.eyeR * vrmDriver.gazeStrength / 2.5f, vrmDriver.gazeSmoothing);
            SetEyes(lastEyeL, lastEyeR);
        } else if (lastSetEyes) {
            SetEyes(Vector3.zero, Vector3.zero);
        }
        lastSetEyes = setEyes;
    }

    /// <summary>
    /// Only x and y reach the driver; z is dropped.
    /// </summary>
    private void SetEyes(Vector3 eyeL, Vector3 eyeR) {
        vrmDriver.ifmLeftEye = new Vector2(eyeL.x, eyeL.y);
        vrmDriver.ifmRightEye = new Vector2(eyeR.x, eyeR.y);
    }

    /// <summary>
    /// Set by both UpdateMessage and Update, and cleared by Update after refreshing gotLast.
    /// </summary>
    private bool gotPacket = false;

    /// <summary>
    /// Time of the last frame that saw packets; it feeds the five-second resend check.
    /// </summary>
    private float gotLast = 0.0f;

    private bool needRegular = false;

    private bool wantSend = false;

    /// <summary>
    /// Runs on thread_. It drains every pending datagram, decodes it as UTF-8, timestamps it and
    /// enqueues it for Update on the main thread.
    /// </summary>
    private void UpdateMessage() {
        while (udp_.messageCount > 0) {
            byte[] udpData = udp_.Receive();
            FMPacket packet = new FMPacket();
            packet.data = System.Text.Encoding.UTF8.GetString(udpData, 0, udpData.Length);
            packet.time = Utility.GetTimestampDouble();
            packet.mode = mode;
            packets.Enqueue(packet);
            gotPacket = true;
        }
    }

    public class FacialMocapParser : PacketParser {
        /// <summary>
        /// Keys are the normalized names that StoreBlendshape produces, and values are the
        /// uppercase output names. Both JAWLEFT and JAW_L map to JAWLEFT.
        /// </summary>
        private Dictionary<string, string> nameMap = new Dictionary<string, string>() {
            { "BROWINNERUP", "BROWINNERUP" },
            { "BROWDOWN_L", "BROWDOWNLEFT" },
            { "BROWDOWN_R", "BROWDOWNRIGHT" },
            { "BROWOUTERUP_L", "BROWOUTERUPLEFT" },
            { "BROWOUTERUP_R", "BROWOUTERUPRIGHT" },
            { "EYELOOKUP_L", "EYELOOKUPLEFT" },
            { "EYELOOKUP_R", "EYELOOKUPRIGHT" },
            { "EYELOOKDOWN_L", "EYELOOKDOWNLEFT" },
            { "EYELOOKDOWN_R", "EYELOOKDOWNRIGHT" },
            { "EYELOOKIN_L", "EYELOOKINLEFT" },
            { "EYELOOKIN_R", "EYELOOKINRIGHT" },
            { "EYELOOKOUT_L", "EYELOOKOUTLEFT" },
            { "EYELOOKOUT_R", "EYELOOKOUTRIGHT" },
            { "EYEBLINK_L", "EYEBLINKLEFT" },
            { "EYEBLINK_R", "EYEBLINKRIGHT" },
            { "EYESQUINT_R", "EYESQUINTRIGHT" },
            { "EYESQUINT_L", "EYESQUINTLEFT" },
            { "EYEWIDE_L", "EYEWIDELEFT" },
            { "EYEWIDE_R", "EYEWIDERIGHT" },
            { "CHEEKPUFF", "CHEEKPUFF" },
            { "CHEEKSQUINT_L", "CHEEKSQUINTLEFT" },
            { "CHEEKSQUINT_R", "CHEEKSQUINTRIGHT" },
            { "NOSESNEER_L", "NOSESNEERLEFT" },
            { "NOSESNEER_R", "NOSESNEERRIGHT" },
            { "JAWOPEN", "JAWOPEN" },
            { "JAWFORWARD", "JAWFORWARD" },
            { "JAWLEFT", "JAWLEFT" },
            { "JAWRIGHT", "JAWRIGHT" },
            { "JAW_L", "JAWLEFT" },
            { "JAW_R", "JAWRIGHT" },
            { "MOUTHFUNNEL", "MOUTHFUNNEL" },
            { "MOUTHPUCKER", "MOUTHPUCKER" },
            { "MOUTHLEFT", "MOUTHLEFT" },
            { "MOUTHRIGHT", "MOUTHRIGHT" },
            { "MOUTH_L", "MOUTHLEFT" },
            { "MOUTH_R", "MOUTHRIGHT" },
            { "MOUTHROLLUPPER", "MOUTHROLLUPPER" },
            { "MOUTHROLLLOWER", "MOUTHROLLLOWER" },
            { "MOUTHSHRUGUPPER", "MOUTHSHRUGUPPER" },
            { "MOUTHSHRUGLOWER", "MOUTHSHRUGLOWER" },
            { "MOUTHCLOSE", "MOUTHCLOSE" },
            { "MOUTHSMILE_L", "MOUTHSMILELEFT" },
            { "MOUTHSMILE_R", "MOUTHSMILERIGHT" },
            { "MOUTHFROWN_L", "MOUTHFROWNLEFT" },
            { "MOUTHFROWN_R", "MOUTHFROWNRIGHT" },
            { "MOUTHDIMPLE_L", "MOUTHDIMPLELEFT" },
            { "MOUTHDIMPLE_R", "MOUTHDIMPLERIGHT" },
            { "MOUTHUPPERUP_L", "MOUTHUPPERUPLEFT" },
            { "MOUTHUPPERUP_R", "MOUTHUPPERUPRIGHT" },
            { "MOUTHLOWERDOWN_L", "MOUTHLOWERDOWNLEFT" },
            { "MOUTHLOWERDOWN_R", "MOUTHLOWERDOWNRIGHT" },
            { "MOUTHPRESS_L", "MOUTHPRESSLEFT" },
            { "MOUTHPRESS_R", "MOUTHPRESSRIGHT" },
            { "MOUTHSTRETCH_L", "MOUTHSTRETCHLEFT" },
            { "MOUTHSTRETCH_R", "MOUTHSTRETCHRIGHT" },
            { "TONGUEOUT", "TONGUEOUT" },
        };

        /// <summary>
        /// When false, left and right blendshape names are swapped.
        /// </summary>
        public bool mirror = false;

        public int mode = 0;

        /// <summary>
        /// Normalizes a name and converts a 0–100 value to 0–1, applying per-shape dead zones. For
        /// example, "jawLeft" becomes "JAWLEFT", then "JAW_L", and without mirroring "JAW_R", which
        /// stores JAWRIGHT. The method returns true in every case.
        /// </summary>
        private bool StoreBlendshape(Dictionary<string, float> blendshapes, string name, float value) {
            name = name.ToUpper();
            if (name.EndsWith("LEFT")) {
                name = name.Replace("LEFT", "_L");
            }
            if (name.EndsWith("RIGHT")) {
                name = name.Replace("RIGHT", "_R");
            }
            // Names with this prefix are skipped without being stored.
            if (name.StartsWith("FM_")) return true;
            if (!mirror) {
                if (name.EndsWith("_L")) {
                    name = name.Replace("_L", "_R");
                } else if (name.EndsWith("_R")) {
                    name = name.Replace("_R", "_L");
                }
            }
            // Unknown names are skipped. When a name repeats within a packet, the first value is
            // kept.
            if (!nameMap.ContainsKey(name)) return true;
            if (blendshapes.ContainsKey(nameMap[name])) return true;
            value = Mathf.Clamp(value, 0.0f, 100.0f) / 100.0f;
            // Jaw values below 0.04 are zeroed.
            if (nameMap[name] == "JAWOPEN") {
                if (value < 0.04f) {
                    value = 0.0f;
                }
            }
            if (nameMap[name] == "MOUTHFUNNEL" || nameMap[name] == "MOUTHPUCKER") {
                // Subtracts an offset, zeroes anything under 0.075, then rescales. A funnel value
                // of 0.5 becomes 0.36, then about 0.419; a funnel value of 0.2 becomes 0.06 and
                // then 0.
                float shift = 0.1f;
                if (nameMap[name] == "MOUTHFUNNEL") {
                    shift = 0.14f;
                }
                value -= shift;
                if (value < 0.075f) {
                    value = 0.0f;
                }
                value /= 1.0f - shift;
                if (value > 1.0f) {
                    value = 1.0f;
                }
            }
            // Blink values under 0.03 become 0 and values over 0.96 become 1, so the eyes fully
            // open and close.
            if (nameMap[name] == "EYEBLINKLEFT" || nameMap[name] == "EYEBLINKRIGHT") {
                if (value < 0.03f) {
                    value = 0.0f;
                }
            }
            if (nameMap[name] == "EYEBLINKLEFT" || nameMap[name] == "EYEBLINKRIGHT") {
                if (value > 0.96f) {
                    value = 1.0f;
                }
            }
            blendshapes[nameMap[name]] = value;
            return true;
        }

        /// <summary>
        /// Reads one "name-value|" or "name&amp;value|" entry, with an integer value, and stores
        /// it.
        /// </summary>
        private bool GetBlendshape(Dictionary<string, float> blendshapes) {
            string name;
            assure("blendshape name", getStringEquiv('-', '&', out name));
            assureExpectChars("-", "&");
            int value;
            assure("blendshape value", getInt(out value));
            assureExpect("|");
            return StoreBlendshape(blendshapes, name, value);
        }

        public double time = -1;

        private FacialMocapData mocapData;

        /// <summary>
        /// Builds a new FacialMocapData and publishes it only once the whole packet has been read.
        /// </summary>
        private void runParse() {
            FacialMocapData data = new FacialMocapData();
            data.time = this.time;
            data.blendshapes = new Dictionary<string, float>();
            // The VTube Studio packet is JSON; an exception from reading it is passed to assure as
            // false.
            if (mode == 2) { //is VTubeStudio
                try {
                    VTubeStudioRawTrackingData parsed = JsonUtility.FromJson<VTubeStudioRawTrackingData>(packetData);
                    data.faceFound = parsed.FaceFound;
                    data.hasHeadPos = true;
                    data.hasHeadRot = true;
                    data.hasEyeL = true;
                    data.hasEyeR = true;
                    // Swaps the x and y rotation components; for position, x and z are negated and
                    // the result is scaled by 0.02.
                    data.headRot = new Vector3(parsed.Rotation.y, parsed.Rotation.x, parsed.Rotation.z);
                    data.headPos = new Vector3(-parsed.Position.x, parsed.Position.y, -parsed.Position.z) * 0.02f;
                    // Left and right eyes are swapped and their y is negated, matching the text
                    // protocol path below.
                    data.eyeR = parsed.EyeLeft;
                    data.eyeL = parsed.EyeRight;
                    data.eyeL.y *= -1.0f;
                    data.eyeR.y *= -1.0f;
                    foreach (VTubeStudioRawTrackingData.VTSTrackingDataEntry entry in parsed.BlendShapes) {
                        // Multiplied by 100 because StoreBlendshape expects 0–100 values.
                        StoreBlendshape(data.blendshapes, entry.k, entry.v * 100f);
                    }
                    lock (this) {
                        mocapData = data;
                    }
                } catch {
                    assure("VTube Studio tracking data", false);
                }
                return;
            }
            // The text protocol has no face flag, so a parsed packet always counts as a face.
            data.faceFound = true;
            char ch = 'a';
            // Blendshape entries come before the "=" separator.
            while (peek(out ch) && ch != '=') {
                assure("blendshape", GetBlendshape(data.blendshapes));
            }
            assureExpect("=");
            
            data.hasHeadPos = false;
            data.hasHeadRot = false;
            data.hasEyeL = false;
            data.hasEyeR = false;

            char next;
            // After "=", segments end in "|": head# holds rotation and an optional position after
            // a comma, and leftEye#/rightEye# hold eye rotations. Other segments are skipped.
            while (peek(out next)) {
                if (next == 'h') {
                    assureExpect("head#");
                    assure("head rotation", getVector3(out data.headRot));
                    data.hasHeadRot = true;
                    if (peek(out next) && next == ',') {
                        assureExpect(",");
                        assure("head position", getVector3(out data.headPos));
                        data.hasHeadPos = true;
                    }
                    assureExpect("|");
                } else if (next == 'l') {
                    assureExpect("leftEye#");
                    // The left eye is stored in eyeR, with its y negated.
                    assure("leftEye rotation", getVector3(out data.eyeR));
                    data.eyeR.y *= -1.0f;
                    data.hasEyeL = true;
                    assureExpect("|");
                } else if (next == 'r') {
                    assureExpect("rightEye#");
                    assure("rightEye rotation", getVector3(out data.eyeL));
                    data.eyeL.y *= -1.0f;
                    data.hasEyeR = true;
                    assureExpect("|");
                } else {
                    string val;
                    getString('|', out val);
                    assureExpect("|");
                }
            }
            // The lock pairs with GetData so the published object is swapped whole.
            lock (this) {
                mocapData = data;
            }
        }

        public FacialMocapData GetData() {
            lock(this) {
                return mocapData;
            }
        }

        /// <summary>
        /// Rewinds the read position, then parses. Any exception is logged and gives false, leaving
        /// the previous data in place.
        /// </summary>
        public override bool parse() {
            try {
                pos = 0;
                runParse();
                return true;
            } catch (Exception e) {
                Debug.LogError(e);
                return false;
            }
        }
    }
}

/// <summary>
/// Parsed result of one packet; the has* flags mark which pose fields the packet actually supplied.
/// </summary>
public class FacialMocapData {
    public double time = -1;
    public Vector3 headPos = Vector3.zero;
    public Vector3 headRot = Vector3.zero;
    public Vector3 eyeL = Vector3.zero;
    public Vector3 eyeR = Vector3.zero;
    public Dictionary<string, float> blendshapes;
    public bool faceFound;
    public bool hasHeadRot;
    public bool hasHeadPos;
    public bool hasEyeL;
    public bool hasEyeR;
}
