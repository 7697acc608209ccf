/*
 * Controls a VMC receiver that drives the loaded avatar, either alone or mixed with face tracking.
 * UI handlers store a flag and call SetMode, which sets the receiver's synchronization switches
 * and skipped bones and derives keepTracking, keepFeatures and keepIK. They then call
 * CheckEnabled, which uses those results to switch the face tracking driver, look-at, IK runner
 * and this GameObject on or off. An instance may hold a secondary receiver, which gets the same
 * model and is told about port changes. Server restarts wait for Update, which runs once each time
 * enabled is set.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(uOSC.uOscServer))]
[RequireComponent(typeof(EVMC4U.ExternalReceiver))]
public class VMCReceiverManager : MonoBehaviour
{
    private uOSC.uOscServer uServer;
    private EVMC4U.ExternalReceiver externalReceiver;

    public AvatarLoader avatarLoader;
    public OpenSeeVRMDriver vrmDriver;
    public ToggleFaceTracking toggleFaceTracking;
    public HeadIKWeightController headIKWeightController;
    public VMCReceiverManager secondary;
    public IKRunner ikRunner;

    public GameObject Model;

    public Toggle mixAndMatchToggle;

    [Header("Partial tracking")]
    public bool mixAndMatch;
    public bool applyHipsPositions = true;
    public bool applyRootPositions = true;
    public bool applyRootRotations = true;
    public bool enableExpressions;
    public bool expressionDetection;
    public bool applyBonePositions;
    public bool trackFaceFeatures;
    public bool trackBlendshapes = true;
    public bool trackEyeBones = true;
    public bool trackJawBone = true;
    public bool trackNeckHead;
    public bool trackWrists;
    public bool trackFingers;
    public bool trackHandsToShoulders;
    public bool trackSpineChest;
    public bool trackLowerBody;
    public bool sendEarly;

    private Animator modelAnimator;
    private RootMotion.FinalIK.VRIK vrik;

    /// <summary>
    /// True while the UI has VMC switched on for this receiver.
    /// </summary>
    private bool active;
    /// <summary>
    /// Set when the primary took this server's port. BumpPort clears it once the port differs
    /// again.
    /// </summary>
    private bool bumped;
    private VRM.VRMLookAtHead vrmLookAtHead;
    /// <summary>
    /// SetMode computes these and CheckEnabled reads them. They say whether face tracking keeps
    /// running, whether look-at stays enabled, and whether IK keeps running while VMC is active.
    /// </summary>
    private bool keepTracking;
    private bool keepFeatures;
    private bool keepIK;

    /// <summary>
    /// Every setter below follows one pattern: store the flag, rebuild the receiver configuration
    /// with SetMode, then apply it with CheckEnabled. CheckEnabled depends on the keep flags that
    /// SetMode has just computed.
    /// </summary>
    public void SetApplyRootPosition(bool v)
    {
        applyRootPositions = v;

        SetMode();
        CheckEnabled();
    }

    public void SetApplyRootRotation(bool v)
    {
        applyRootRotations = v;

        SetMode();
        CheckEnabled();
    }

    public void SetApplyHipsPosition(bool v)
    {
        applyHipsPositions = v;

        SetMode();
        CheckEnabled();
    }

    public void SetApplyBonePositions(bool v)
    {
        applyBonePositions = v;

        SetMode();
        CheckEnabled();
    }

    public void SetMixAndMatch(bool v)
    {
        mixAndMatch = v;

        SetMode();
        CheckEnabled();
    }

    public void SetEnableExpressions(bool v)
    {
        enableExpressions = v;

        SetMode();
        CheckEnabled();
    }

    public void SetExpressionDetection(bool v)
    {
        expressionDetection = v;

        SetMode();
        CheckEnabled();
    }

    public void SetTrackFaceFeatures(bool v)
    {
        trackFaceFeatures = v;

        SetMode();
        CheckEnabled();
    }

    public void SetTrackBlendshapes(bool v)
    {
        trackBlendshapes = v;

        SetMode();
        CheckEnabled();
    }

    public void SetTrackEyeBones(bool v)
    {
        trackEyeBones = v;

        SetMode();
        CheckEnabled();
    }

    public void SetTrackJawBone(bool v)
    {
        trackJawBone = v;

        SetMode();
        CheckEnabled();
    }

    public void SetTrackNeckHead(bool v)
    {
        trackNeckHead = v;

        SetMode();
        CheckEnabled();
    }

    public void SetTrackFingers(bool v)
    {
        trackFingers = v;

        SetMode();
        CheckEnabled();
    }

    public void SetTrackWrists(bool v)
    {
        trackWrists = v;

        SetMode();
        CheckEnabled();
    }

    public void SetTrackHandsToShoulders(bool v)
    {
        trackHandsToShoulders = v;

        SetMode();
        CheckEnabled();
    }

    public void SetTrackSpineChest(bool v)
    {
        trackSpineChest = v;

        SetMode();
        CheckEnabled();
    }

    public void SetTrackLowerBody(bool v)
    {
        trackLowerBody = v;

        SetMode();
        CheckEnabled();
    }

    public void SetSendEarly(bool v)
    {
        sendEarly = v;

        SetMode();
        CheckEnabled();
    }

    /// <summary>
    /// Set the configuration 
    /// </summary>
    private void SetMode()
    {
        if (externalReceiver == null)
            return;

        // Starts from full synchronization with nothing skipped, so only the checks below remove
        // parts. Clearing skipBones stops entries from an earlier mode from piling up.
        externalReceiver.BlendShapeSynchronize = true;
        externalReceiver.EyeBoneSynchronizeCutoff = false;
        externalReceiver.HandPoseSynchronizeCutoff = false;
        externalReceiver.WristSynchronizeCutoff = false;
        externalReceiver.RootPositionSynchronize = applyRootPositions;
        externalReceiver.RootRotationSynchronize = applyRootRotations;
        externalReceiver.HipsPositionSynchronize = applyHipsPositions;
        externalReceiver.BonePositionSynchronize = applyBonePositions;
        externalReceiver.skipBones.Clear();

        // Expression detection needs face tracking to keep running even when no part is mixed.
        keepTracking = enableExpressions && expressionDetection;
        keepFeatures = false;
        keepIK = false;

        bool needsAll = false;
        // Without a secondary, this receiver drives every part, so mixing is forced on and
        // needsAll flips each track flag in the XOR tests: a part is skipped when its flag is
        // false. With a secondary, a part is skipped when its flag is true. Example: trackNeckHead
        // true skips Head and Neck with a secondary but leaves them to VMC without one.
        if (secondary == null)
        {
            mixAndMatch = true;
            needsAll = true;
        }

        // With mixing off, every part comes from VMC and the keep flags keep their values from
        // above.
        if (!mixAndMatch)
            return;

        // With a secondary, this block runs only when face features are mixed in. Without one, it
        // always runs.
        if (trackFaceFeatures || needsAll)
        {
            if (trackBlendshapes ^ needsAll)
            {
                externalReceiver.BlendShapeSynchronize = false;
            }
            if (trackEyeBones ^ needsAll)
            {
                externalReceiver.EyeBoneSynchronizeCutoff = true;
            }
            if (trackJawBone ^ needsAll)
            {
                externalReceiver.skipBones.Add(HumanBodyBones.Jaw);
            }

            // Unlike the tests above, these flags are not flipped by needsAll, so any checked face
            // part keeps face tracking and look-at running.
            if (trackBlendshapes || trackEyeBones || trackJawBone)
            {
                keepTracking = true;
                keepFeatures = true;
            }
        }

        if (trackNeckHead ^ needsAll)
        {
            externalReceiver.skipBones.Add(HumanBodyBones.Head);
            externalReceiver.skipBones.Add(HumanBodyBones.Neck);

            keepTracking = true;
            keepIK = true;
        }

        if (trackFingers ^ needsAll)
        {
            externalReceiver.HandPoseSynchronizeCutoff = true;
        }

        if (trackWrists ^ needsAll)
        {
            externalReceiver.WristSynchronizeCutoff = true;

            // OpenSeeFace and possibly other applications use the VRIK target bones for hand tracking when the wrist data is considered cutoff.
            keepIK = true;
        }

        if (trackHandsToShoulders ^ needsAll)
        {
            externalReceiver.skipBones.Add(HumanBodyBones.LeftShoulder);
            externalReceiver.skipBones.Add(HumanBodyBones.LeftUpperArm);
            externalReceiver.skipBones.Add(HumanBodyBones.LeftLowerArm);
            externalReceiver.skipBones.Add(HumanBodyBones.RightShoulder);
            externalReceiver.skipBones.Add(HumanBodyBones.RightUpperArm);
            externalReceiver.skipBones.Add(HumanBodyBones.RightLowerArm);

            keepIK = true;
        }

        if (trackSpineChest ^ needsAll)
        {
            externalReceiver.skipBones.Add(HumanBodyBones.Spine);
            externalReceiver.skipBones.Add(HumanBodyBones.Chest);
            externalReceiver.skipBones.Add(HumanBodyBones.UpperChest);

            keepTracking = true;
            keepIK = true;
        }

        // Skipping the lower body also turns off root position, root rotation and hips position
        // sync. This overrides the apply flags set at the top.
        if (trackLowerBody ^ needsAll)
        {
            externalReceiver.skipBones.Add(HumanBodyBones.Hips);
            externalReceiver.skipBones.Add(HumanBodyBones.LeftUpperLeg);
            externalReceiver.skipBones.Add(HumanBodyBones.LeftLowerLeg);
            externalReceiver.skipBones.Add(HumanBodyBones.LeftFoot);
            externalReceiver.skipBones.Add(HumanBodyBones.LeftToes);
            externalReceiver.skipBones.Add(HumanBodyBones.RightUpperLeg);
            externalReceiver.skipBones.Add(HumanBodyBones.RightLowerLeg);
            externalReceiver.skipBones.Add(HumanBodyBones.RightFoot);
            externalReceiver.skipBones.Add(HumanBodyBones.RightToes);

            externalReceiver.RootPositionSynchronize = false;
            externalReceiver.RootRotationSynchronize = false;
            externalReceiver.HipsPositionSynchronize = false;

            keepTracking = true;
            keepIK = true;
        }
    }

    private void Start()
    {
        // The public entry points call Start themselves when uServer is still null, because they
        // can run before Unity has called it.
        uServer = GetComponent<uOSC.uOscServer>();
        externalReceiver = GetComponent<EVMC4U.ExternalReceiver>();
        
        toggleFaceTracking.Start();
    }

    /// <summary>
    /// Called when the model has changed
    /// </summary>
    public void UpdateModel(GameObject model)
    {
        if (uServer == null)
        {
            Start();
        }

        Model = model;
        modelAnimator = model.GetComponent<Animator>();
        vrmLookAtHead = model.GetComponent<VRM.VRMLookAtHead>();
        vrik = model.GetComponent<RootMotion.FinalIK.VRIK>();

        // The receiver applies root position and rotation to the model's own transform and takes
        // the hips position from the avatar loader.
        externalReceiver.Model = model;
        externalReceiver.hipsPosition = avatarLoader.hipsPosition;
        externalReceiver.RootPositionTransform = model.transform;
        externalReceiver.RootRotationTransform = model.transform;

        CheckEnabled();

        // The secondary gets the same model, so both receivers drive one avatar.
        if (secondary != null)
        {
            secondary.UpdateModel(model);
        }
    }

    /// <summary>
    /// Called when the UI has changed the VMC on/off button
    /// </summary>
    public void SetVMCEnabled(bool vmcOn)
    {
        // Turning VMC off while mixing unticks the mix-and-match toggle. This is checked before
        // active is overwritten.
        if (!vmcOn && active && mixAndMatch && mixAndMatchToggle != null)
        {
            mixAndMatchToggle.isOn = false;
        }

        if (uServer == null)
        {
            Start();
        }

        active = vmcOn;

        SetMode();
        CheckEnabled();
    }

    /// <summary>
    /// The primary calls this on its secondary. If the primary takes this server's port, the
    /// running server is stopped and marked bumped. Once the primary moves elsewhere, the mode is
    /// applied again and the server restarts in Update.
    /// </summary>
    protected void BumpPort(int port)
    {
        if (uServer == null)
        {
            Start();
        }

        // The server is stopped only while this receiver is active. bumped is set in either case,
        // so a later port change can bring the server back.
        if (port == uServer.port)
        {
            if (active)
            {
                uServer.OnDisable();
            }
            bumped = true;
        }
        else
        {
            if (bumped)
            {
                bumped = false;
                // Waking the component lets Update restart the server on its current port in the
                // next frame.
                enabled = true;
                SetMode();
                CheckEnabled();
            }
        }
    }

    /// <summary>
    /// Called when the UI has changed the VMC port
    /// </summary>
    public void SetVMCPort(string portStr)
    {
        if (uServer == null)
        {
            Start();
        }

        // Empty, non-numeric or out-of-range input leaves the port unchanged, and CheckEnabled
        // still runs. Example: "0" and "70000" are ignored, while "39540" is applied.
        if(portStr != "")
        {
            if (int.TryParse(portStr, out int port))
            {
                if (port >= 1 && port <= 65535)
                {
                    if (uServer.port != port)
                    {
                        // This component was changed.
                        // Wake up so the server can be restarted. The old port is released at
                        // once, so a secondary bumped from it can take it back.
                        enabled = true;
                        uServer.OnDisable();
                    }

                    // The secondary is told about the new port before it is stored, even when the
                    // port is unchanged. This lets it step aside or take its own port back.
                    if (secondary != null)
                    {
                        secondary.BumpPort(port);
                    }

                    // Only stored here. The server starts on this port when Update calls Restart.
                    uServer.port = port;
                }
            }
        }

        CheckEnabled();
    }

    /// <summary>
    /// Check if this component should run Update()
    /// </summary>
    private void CheckEnabled()
    {
        // Nothing is toggled until both the receiver component and a model exist.
        if (externalReceiver == null)
            return;

        if (Model == null)
        {
            return;
        }

        if (secondary == null)
        {
            // Only Receiver
            gameObject.SetActive(active);
        }
        else
        {
            // Two component setup (mixed mode)
            vrmDriver.skipApply = active && !(trackBlendshapes && trackFaceFeatures);
            // A face part is left to the face tracking driver only when both its flag and
            // trackFaceFeatures are set. Otherwise, while active, the driver skips that part and
            // VMC supplies it. Example: active with trackFaceFeatures on and trackEyeBones off
            // gives skipApplyEyes true.
            vrmDriver.skipApplyEyes = active && !(trackEyeBones && trackFaceFeatures);
            vrmDriver.skipApplyJaw = active && !(trackJawBone && trackFaceFeatures);
            vrmDriver.stillApplyExpressions = active && enableExpressions;
            // Face tracking keeps running when VMC is off, when SetMode found a part that needs
            // it, or when early sending is on.
            toggleFaceTracking.SetEnableVMC(!active || keepTracking || sendEarly);

            if (vrmLookAtHead != null)
            {
                // Look-at stays on only if VMC is off or SetMode kept a face feature.
                vrmLookAtHead.enabled = !active || keepFeatures;
            }

            if (active)
            {
                SetMode();
                gameObject.SetActive(true);
                ikRunner.runIK = keepIK || sendEarly;
            }
            else
            {
                // Switching VMC off hands everything back: the driver and face tracking are
                // re-enabled, IK runs again, and this object is deactivated.
                vrmDriver.gameObject.SetActive(true);
                toggleFaceTracking.SetEnableVMC(true);
                gameObject.SetActive(false);
                ikRunner.runIK = true;
            }
        }
    }

    /// <summary>
    /// Runs only after something sets enabled to true. It restarts the server, which picks up a new
    /// port, then disables itself so the restart happens once.
    /// </summary>
    private void Update()
    {
        uServer.Restart();
        enabled = false;
    }
}
