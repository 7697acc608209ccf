/*
 * Sets up Leap Motion hand tracking from saved settings, applies them to the hand controller, the
 * tracker transform and the Leap provider, and saves them again after changes settle. Start or any
 * early caller runs SettingInit once: it loads the config, then Initialize hands the model's VRIK
 * to the hand controller and calls NotifyChange. NotifyChange is the single apply step that every
 * setter and SetValue ends with. It picks the parent bone and mode from position, clamps invalid
 * values and turns the euler offsets into the accumulated internalRotation. It also marks the
 * state changed, so FixedUpdate writes the config once no change has come for 61 ticks.
 */
using System.Linq;
using Leap;
using Leap.Unity;
using RootMotion.FinalIK;
using UnityEngine;

/// <summary>
/// Motion tracking source for Leap Motion hand tracking camera. Also manages the hand models, see FinalIKOrionLeapHandController.
/// </summary>
public class LeapMotionSetup : VSeeFaceParameterSet, ISettingInit
{
    [TooltipAttribute("A value of 0 is HMD A, 1 is HMD B, 2 is desktop and 3 is screen top.")]
    public LMMode mode = LMMode.Desktop;
    /// <summary>
    /// The order is significant: NotifyChange indexes its pose and optimization arrays with
    /// (int)mode and treats any value up to HMDB as a head-mounted mode. NotifyChange always
    /// recomputes mode from position, so a mode set directly is replaced on the next apply.
    /// </summary>
    public enum LMMode
    {
        HMDA,
        HMDB,
        Desktop,
        ScreenTop
    }

    public Animator animator;
    public Transform trackerBase;
    public FinalIKOrionLeapHandController handController;
    public ReferenceTarget referenceTarget;
    public LeapServiceProvider leapProvider;

    public Transform trackingComponents;
    public Transform gizmoPos;
    public Transform gizmoRot;

    [TooltipAttribute("A value of 0 is table, 1 is chest, 2 is head, 3 is screen top.")]
    public LMPosition position;
    /// <summary>
    /// Saved, loaded and set as the underlying int, so the member order is the stored format:
    /// Desktop is 0 and ScreenTop is 4. Ints outside that range are reset to Desktop in
    /// NotifyChange.
    /// </summary>
    public enum LMPosition
    {
        Desktop,
        Chest,
        HMD,
        ChestFixed,
        ScreenTop
    }

    /// <summary>
    /// Applied as the uniform localScale of trackerBase while it sits under trackingComponents.
    /// </summary>
    public float scale = 1f;
    /// <summary>
    /// NotifyChange accepts 0 to 1. Any other value resets both this field and the controller to
    /// 0.5.
    /// </summary>
    public float smoothing = 0.5f;
    /// <summary>
    /// Values outside 0 to 1 are replaced by 0, both here and on the hand controller.
    /// </summary>
    public float confidenceThreshold = 0.85f;
    [TooltipAttribute("A value of 0 means the hand are not swapped, 1 means they are swapped.")]
    public int swap = 0;
    /// <summary>
    /// Added to the base offset of the chosen mode. Its x is negated when the hand controller
    /// mirrors.
    /// </summary>
    public Vector3 trackerPosition = Vector3.zero;
    /// <summary>
    /// Euler degrees from the settings. NotifyChange applies only their change since lastEuler, as
    /// extra turns on internalRotation.
    /// </summary>
    public Vector3 trackerRotation = Vector3.zero;
    /// <summary>
    /// The trackerRotation value that was last applied, which the next NotifyChange subtracts from
    /// the current one.
    /// </summary>
    private Vector3 lastEuler = Vector3.zero;
    /// <summary>
    /// The rotation that accumulates tracker turns. It can also be set whole through
    /// SetTrackerRotation or loaded from stored quaternion components.
    /// </summary>
    private Quaternion internalRotation;

    /// <summary>
    /// NotifyChange passes these three periods to the controller with 0.0001 added, so a setting of
    /// 0 arrives as 0.0001.
    /// </summary>
    public float transitionIn = 0.4f;
    public float transitionOut = 1.25f;
    public float grace = 0.25f;

    public bool rangeLimit = true;
    public float maximumRange = 0.5f;

    /// <summary>
    /// Stays false until the first SettingInit finishes. While false, OnValidate does nothing and
    /// NotifyChange always applies the controller policies.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Set by every NotifyChange. FixedUpdate uses it with count to delay the save until changes
    /// stop.
    /// </summary>
    private bool changed;
    private bool settingInitDone;
    private int count;

    /// <summary>
    /// Unparents the hand model from our model so it does not get re-centered next VRIK initialization.
    /// </summary>
    public void Unparent()
    {
        // worldPositionStays is true, so the hand model keeps its current world pose when it
        // leaves the hierarchy.
        trackerBase.SetParent(null, true);
    }

    /// <summary>
    /// Callback for when any of the LeapMotion options get changed, apply them.
    /// </summary>
    public override void NotifyChange()
    {
        // Loads the config first if nothing has yet, so an early SetValue cannot be overwritten
        // later by stored values. After the first run it returns at once.
        SettingInit();

        VRIK vrIK = animator.gameObject.GetComponent<VRIK>();

        // Cleared before the branches so that only the Chest and HMD positions switch reference
        // following back on.
        handController.reference = null;
        referenceTarget.enabled = false;
        
        // choose mode type and call the respective initialization
        if (position == LMPosition.Chest)
        {
            // Falls back from UpperChest to Chest to Spine, because a humanoid rig may leave the
            // first bones unmapped, and GetBoneTransform returns null for those.
            Transform chestBone = animator.GetBoneTransform(HumanBodyBones.UpperChest);
            if (chestBone == null)
                chestBone = animator.GetBoneTransform(HumanBodyBones.Chest);
            if (chestBone == null)
                chestBone = animator.GetBoneTransform(HumanBodyBones.Spine);
            if (chestBone == null)
                position = LMPosition.Desktop; // no bone to parent to, automatic fallback to desktop

            // Scaling under trackingComponents and then reparenting with worldPositionStays keeps
            // the same world size on the bone, whatever the bone's own scale.
            trackerBase.SetParent(trackingComponents, true);
            trackerBase.localScale = new Vector3(scale, scale, scale);
            trackerBase.SetParent(chestBone, true);

            handController.reference = referenceTarget.transform;
            referenceTarget.enabled = true;
            referenceTarget.target = chestBone;

            // The Chest position sets this to 0; the HMD and all other positions set it to 1.
            if (vrIK != null)
                vrIK.solver.spine.rotateChestByHands = 0;

            mode = LMMode.HMDB;
        }
        else if (position == LMPosition.HMD)
        {
            Transform headBone = animator.GetBoneTransform(HumanBodyBones.Head);
            if (headBone == null)
                position = LMPosition.Desktop; // no bone to parent to, automatic fallback to desktop

            trackerBase.SetParent(trackingComponents, true);
            trackerBase.localScale = new Vector3(scale, scale, scale);
            trackerBase.SetParent(headBone, true);

            if (vrIK != null)
                vrIK.solver.spine.rotateChestByHands = 1;

            mode = LMMode.HMDB;

            handController.reference = referenceTarget.transform;
            referenceTarget.enabled = true;
            referenceTarget.target = headBone;
        }
        // This is a separate if, not an else, so a Chest or HMD position that fell back to Desktop
        // above also passes through here. That puts the tracker back under trackingComponents and
        // replaces the mode with Desktop.
        if (position != LMPosition.Chest && position != LMPosition.HMD)
        {
            trackerBase.SetParent(trackingComponents, true);
            trackerBase.localScale = new Vector3(scale, scale, scale);

            if (position < 0 || position > LMPosition.ScreenTop)
                position = LMPosition.Desktop; // fallback
            if (vrIK != null)
                vrIK.solver.spine.rotateChestByHands = 1;

            mode = LMMode.Desktop;
            if (position == LMPosition.ScreenTop)
                mode = LMMode.ScreenTop;
            else if (position == LMPosition.ChestFixed)
                mode = LMMode.HMDB;

        }

        // Example: a threshold of 1.2 is stored and applied as 0. A threshold of 0.85 is passed
        // through unchanged.
        if (confidenceThreshold >= 0f && confidenceThreshold <= 1f)
            handController.confidenceThreshold = confidenceThreshold;
        else
        {
            handController.confidenceThreshold = 0f;
            confidenceThreshold = 0f;
        }

        // Only 1 swaps the hands. Any other value, such as 2, is normalized to 0 so the stored
        // value stays valid.
        if (swap == 1)
            handController.swap = true;
        else
        {
            handController.swap = false;
            swap = 0;
        }

        handController.gracePeriod = grace + 0.0001f;
        handController.lerpPeriodIn = transitionIn + 0.0001f;
        handController.lerpPeriodOut = transitionOut + 0.0001f;
        handController.rangeLimit = rangeLimit;
        handController.maximumRange = maximumRange;

        // align with physical hands
        TestHandFactory.TestHandPose[] poses = { TestHandFactory.TestHandPose.HeadMountedA, TestHandFactory.TestHandPose.HeadMountedB, TestHandFactory.TestHandPose.DesktopModeA, TestHandFactory.TestHandPose.ScreenTop };
        // The pose is captured before it is overwritten, so the check below can tell whether this
        // apply changes the pose.
        var currentPose = leapProvider.editTimePose;
        // Parallel to poses and indexed the same way. For example ScreenTop (3) selects the
        // ScreenTop pose and Screentop optimization, and both HMD modes select HMD optimization.
        LeapServiceProvider.TrackingOptimizationMode[] modes = { LeapServiceProvider.TrackingOptimizationMode.HMD, LeapServiceProvider.TrackingOptimizationMode.HMD, LeapServiceProvider.TrackingOptimizationMode.Desktop, LeapServiceProvider.TrackingOptimizationMode.Screentop };
        if(mode >= 0 && mode <= LMMode.ScreenTop)
        {
            leapProvider.editTimePose = poses[(int)mode];
            leapProvider._trackingOptimization = modes[(int)mode];
        }
        else
        {
            mode = LMMode.Desktop;
            leapProvider.editTimePose = poses[(int)mode];
            leapProvider._trackingOptimization = modes[(int)mode];
        }

        Controller controller = leapProvider.GetLeapController();
        // Policies are sent on the first apply, and afterwards only when the pose changes. Because
        // each mode has its own pose, that means on any mode change. Every branch requests
        // background frames and clears the default policy, and they differ only in the optimize
        // flags.
        if(controller != null && (!initialized || currentPose != leapProvider.editTimePose))
        {
            if(mode == LMMode.ScreenTop)
            {
                controller.SetPolicy(Controller.PolicyFlag.POLICY_BACKGROUND_FRAMES);
                controller.ClearPolicy(Controller.PolicyFlag.POLICY_DEFAULT);
                controller.SetPolicy(Controller.PolicyFlag.POLICY_OPTIMIZE_SCREENTOP);
                controller.ClearPolicy(Controller.PolicyFlag.POLICY_OPTIMIZE_HMD);
            }
            else if(mode == LMMode.Desktop)
            {
                controller.SetPolicy(Controller.PolicyFlag.POLICY_BACKGROUND_FRAMES);
                controller.ClearPolicy(Controller.PolicyFlag.POLICY_DEFAULT);

                controller.ClearPolicy(Controller.PolicyFlag.POLICY_OPTIMIZE_SCREENTOP);
                controller.ClearPolicy(Controller.PolicyFlag.POLICY_OPTIMIZE_HMD);
            }
            else if(mode <= LMMode.HMDB)
            {
                // Reached for HMDA and HMDB, because Desktop and ScreenTop are handled above.
                controller.SetPolicy(Controller.PolicyFlag.POLICY_BACKGROUND_FRAMES);
                controller.ClearPolicy(Controller.PolicyFlag.POLICY_DEFAULT);

                controller.ClearPolicy(Controller.PolicyFlag.POLICY_OPTIMIZE_SCREENTOP);
                controller.SetPolicy(Controller.PolicyFlag.POLICY_OPTIMIZE_HMD);
            }
        }

        if (smoothing >= 0f && smoothing <= 1f)
            handController.smoothing = smoothing;
        else
        {
            handController.smoothing = 0.5f;
            smoothing = 0.5f;
        }

        // set local transform
        var trackingPosition = Vector3.zero;
        var trackingRotation = Quaternion.identity;

        // Covers HMDA and HMDB only. Desktop keeps the zero position and identity rotation set
        // above.
        if (mode <= LMMode.HMDB)
        {
            // hand transform for desktop and hmd mode
            trackingPosition = new Vector3(0f, 0f, -0.25f);
            trackingRotation = Quaternion.AngleAxis(180f, Vector3.up) * Quaternion.AngleAxis(90f, Vector3.left);
        }

        // set hand transform for screen top mode, needs offsets relative to keyboard
        if (mode == LMMode.ScreenTop)
        {
            // The rotations are multiplied on the right, so each later turn is about the axes
            // already rotated by the turns before it.
            trackingPosition = new Vector3(0f, 0.45f, 0.25f);
            trackingRotation = Quaternion.AngleAxis(90f, Vector3.left);
            trackingRotation *= Quaternion.AngleAxis(180f, Vector3.up);
            trackingRotation *= Quaternion.AngleAxis(-60f, Vector3.left);
        }

        // offset hand transform by tracker transform
        if(handController.applyMirror)
        {
            // x has to be mirrored because offsets are based on the front hand view
            var pos = new Vector3(-trackerPosition.x, trackerPosition.y, trackerPosition.z);

            // Example in an HMD mode with trackerPosition (0.1, 1.15, 0.3): the result is (0, 0,
            // -0.25) + (-0.1, 1.15, 0.3) = (-0.1, 1.15, 0.05).
            trackerBase.localPosition = trackingPosition + pos;
        }
        else
            trackerBase.localPosition = trackingPosition + trackerPosition;

        // euler values turned back to zero reset the internal quaternion; otherwise changes of the euler
        // values are appended to it, so a stored or gizmo rotation is kept
        if (lastEuler != Vector3.zero && Mathf.Abs(trackerRotation.x) < 0.0001 && Mathf.Abs(trackerRotation.y) < 0.0001 && Mathf.Abs(trackerRotation.z) < 0.0001)
        {
            // Reached only when all euler values went from non-zero back to near zero. If they
            // were already zero, the branch below runs and finds no difference, so a loaded or
            // gizmo rotation survives.
            internalRotation = Quaternion.identity;
            // Snaps residues below 0.0001 to exact zero, so the stored values and lastEuler start
            // clean.
            trackerRotation = Vector3.zero;
        }
        else
        {
            // if the euler angle is different we want to rotate around it's increase resp. decrease
            if(Mathf.Abs(trackerRotation.z - lastEuler.z) > 0.0001)
                internalRotation *= Quaternion.AngleAxis((trackerRotation.z - lastEuler.z), Vector3.forward);
            // Example: lastEuler (0, 30, 0) and a new y of 45 append a 15 degree turn about up.
            // Changes to z, then x, then y are appended in that order.
            if(Mathf.Abs(trackerRotation.x - lastEuler.x) > 0.0001)
                internalRotation *= Quaternion.AngleAxis((trackerRotation.x - lastEuler.x), Vector3.left);
            if(Mathf.Abs(trackerRotation.y - lastEuler.y) > 0.0001)
                internalRotation *= Quaternion.AngleAxis((trackerRotation.y - lastEuler.y), Vector3.up);
        }

        // After this, a repeated call with unchanged values appends nothing, so NotifyChange can
        // run any number of times without drift.
        lastEuler = trackerRotation;
        // Repeated multiplication slowly drifts from unit length, so the quaternion is
        // renormalized before each use.
        internalRotation = internalRotation.normalized; // needed for float consitency

        // rotate our world transform by the tracker transform which is rotated by our internal offset quaternion this time
        trackerBase.localRotation = trackingRotation * internalRotation;

        // Restarts the save countdown, so a run of rapid changes is written to the config only
        // once.
        changed = true;
        count = 0;
    }

    /// <summary>
    /// Called by VSeeFace on model load to forcefully reinitialize the hand component.
    /// </summary>
    public void Initialize()
    {
        // SettingInit itself calls Initialize on its first run, and its guard flag ends that
        // recursion.
        SettingInit();

        VRIK vrIK = animator.gameObject.GetComponent<VRIK>();

        // Receives null when the model has no VRIK. NotifyChange then skips its VRIK tweaks but
        // still reparents onto the new model's bones.
        handController.vrIK = vrIK;
        handController.Initialize();

        NotifyChange();
    }

    /// <summary>
    /// Set our tracked tracker internal quaternion rotation.
    /// </summary>
    public void SetTrackerRotation(Quaternion rot)
    {
        // trackerRotation still equals lastEuler, so NotifyChange appends nothing and uses this
        // rotation as given.
        internalRotation = rot;

        NotifyChange();
    }

    /// <summary>
    /// Set our tracked tracker world position.
    /// </summary>
    public void SetTrackerPosition(Vector3 pos)
    {
        // Stored without the x negation that SetValue applies to posX.
        trackerPosition = pos;

        NotifyChange();
    }

    /// <summary>
    /// Set IParameterSet option from question value in VSeeConfigCategory.
    /// </summary>
    public override void SetValue(string name, float f, int i)
    {
        // Unknown names change nothing but still reapply all settings.
        switch (name)
        {
            case "mode":
                // NotifyChange replaces this from position, so this setting does not last on its
                // own.
                mode = (LMMode)i;
                break;
            case "position":
                position = (LMPosition)i;
                break;
            case "swap":
                swap = i;
                break;
            case "scale":
                scale = f;
                break;
            case "threshold":
                confidenceThreshold = f;
                break;
            case "smoothing":
                smoothing = f;
                break;
            case "posX":
                // Stored negated, and GetValueF negates it back, so the UI value round-trips. With
                // mirroring on, a UI value of 0.1 reaches localPosition as +0.1.
                trackerPosition.x = -1f * f;
                break;
            case "posY":
                trackerPosition.y = f;
                break;
            case "posZ":
                trackerPosition.z = f;
                break;
            case "rotX":
                trackerRotation.x = f;
                break;
            case "rotY":
                trackerRotation.y = f;
                break;
            case "rotZ":
                trackerRotation.z = f;
                break;
            case "transitionIn":
                transitionIn = f;
                break;
            case "transitionOut":
                transitionOut = f;
                break;
            case "grace":
                grace = f;
                break;
            case "rangeLimit":
                // Any value other than 1 turns the range limit off.
                rangeLimit = (i == 1);
                break;
            case "maximumRange":
                maximumRange = f;
                break;
        }
        NotifyChange();
    }

    /// <summary>
    /// Get IParameterSet option from question value in VSeeConfigCategory.
    /// </summary>
    public override int GetValueI(string name)
    {
        switch (name)
        {
            case "mode":
                return (int)mode;
            case "position":
                return (int)position;
            case "swap":
                return swap;
            case "rangeLimit":
                return (rangeLimit) ? 1 : 0;
            default:
                // Returned for names that have no integer value here.
                return -1;
        }
    }

    /// <summary>
    /// GetDefaultF default from our IParameterSet option from question value in VSeeConfigCategory.
    /// </summary>
    public override float GetDefaultF(string name)
    {
        switch (name)
        {
            case "scale":
                // These match the fallback strings in SettingInit, such as 1.15 for posY and 0.3
                // for posZ.
                return 1.0f;
            case "threshold":
                return 0.85f;
            case "smoothing":
                return 0.5f;
            case "posX":
                return 0.0f;
            case "posY":
                return 1.15f;
            case "posZ":
                return 0.3f;
            case "rotX":
                return 0.0f;
            case "rotY":
                return 0.0f;
            case "rotZ":
                return 0.0f;
            case "transitionIn":
                return 0.4f;
            case "transitionOut":
                return 1.25f;
            case "grace":
                return 0.25f;
            case "maximumRange":
                return 0.5f;
        }
        // Returned for names that have no float value here.
        return -1f;
    }

    /// <summary>
    /// Get value from our IParameterSet option from question value in VSeeConfigCategory.
    /// </summary>
    public override float GetValueF(string name)
    {
        switch (name)
        {
            case "scale":
                return scale;
            case "threshold":
                return confidenceThreshold;
            case "smoothing":
                return smoothing;
            case "posX":
                return -1f * trackerPosition.x;
            case "posY":
                return trackerPosition.y;
            case "posZ":
                return trackerPosition.z;
            case "rotX":
                return trackerRotation.x;
            case "rotY":
                return trackerRotation.y;
            case "rotZ":
                return trackerRotation.z;
            case "transitionIn":
                return transitionIn;
            case "transitionOut":
                return transitionOut;
            case "grace":
                return grace;
            case "maximumRange":
                return maximumRange;
        }
        return -1f;
    }

    /// <summary>
    /// SetDefaults for all our VSFCategory parameters.
    /// </summary>
    public override void SetDefaults()
    {

    }

    void Start()
    {
        // Does nothing if an earlier SettingInit, NotifyChange or FixedUpdate call already loaded
        // the settings.
        SettingInit();
    }

    /// <summary>
    /// Delayed setting init from saved config file.
    /// </summary>
    public void SettingInit()
    {
        // this function fetches config values before initializing them and loading models
        if (settingInitDone)
            return;
        // Set before Initialize runs below, because Initialize calls NotifyChange, which calls
        // this method again; the flag makes that call return at once.
        settingInitDone = true;

        string lmMode = VSFConfig.GetConfig("LeapMotionMode", "2");
        string lmPosition = VSFConfig.GetConfig("LeapMotionPosition", "0");
        string lmSwap = VSFConfig.GetConfig("LeapMotionSwap", "0");
        string lmScale = VSFConfig.GetConfig("LeapMotionScale", "1");
        string lmConfidenceThreshold = VSFConfig.GetConfig("LeapMotionConfidenceThreshold", "0.85");
        string lmSmoothing = VSFConfig.GetConfig("LeapMotionSmoothing", "0.5");
        string lmOffsetX = VSFConfig.GetConfig("LeapMotionOffsetX", "0");
        string lmOffsetY = VSFConfig.GetConfig("LeapMotionOffsetY", "1.15");
        string lmOffsetZ = VSFConfig.GetConfig("LeapMotionOffsetZ", "0.3");
        string lmRotationX = VSFConfig.GetConfig("LeapMotionRotationX", "0");
        string lmRotationY = VSFConfig.GetConfig("LeapMotionRotationY", "0");
        string lmRotationZ = VSFConfig.GetConfig("LeapMotionRotationZ", "0");
        // These keys default to empty, so without saved components the rotation comes from the
        // euler angles alone.
        string lmInternalRotationX = VSFConfig.GetConfig("LeapMotionInternalRotationX", "");
        string lmInternalRotationY = VSFConfig.GetConfig("LeapMotionInternalRotationY", "");
        string lmInternalRotationZ = VSFConfig.GetConfig("LeapMotionInternalRotationZ", "");
        string lmInternalRotationW = VSFConfig.GetConfig("LeapMotionInternalRotationW", "");
        string lmTransitionIn = VSFConfig.GetConfig("LeapMotionTransitionIn", "0.4");
        string lmTransitionOut = VSFConfig.GetConfig("LeapMotionTransitionOut", "1.25");
        string lmGrace = VSFConfig.GetConfig("LeapMotionGrace", "0.25");
        string lmRangeLimit = VSFConfig.GetConfig("LeapMotionRangeLimit", "1");
        string lmMaximumRange = VSFConfig.GetConfig("LeapMotionMaximumRange", "0.5");

        int v;
        // An empty or unparsable entry leaves the field at its inspector value. The same holds for
        // every entry below.
        if (lmMode != "" && int.TryParse(lmMode, out v))
        {
            mode = (LMMode)v;
        }

        if (lmPosition != "" && int.TryParse(lmPosition, out v))
        {
            position = (LMPosition)v;
        }

        if (lmSwap != "" && int.TryParse(lmSwap, out v))
        {
            swap = v;
        }

        float fv;

        if (lmScale != "" && Utility.ParseFloat(lmScale, out fv))
        {
            scale = fv;
        }

        if (lmConfidenceThreshold != "" && Utility.ParseFloat(lmConfidenceThreshold, out fv))
        {
            confidenceThreshold = fv;
        }

        if (lmSmoothing != "" && Utility.ParseFloat(lmSmoothing, out fv))
        {
            smoothing = fv;
        }

        if (lmOffsetX != "" && Utility.ParseFloat(lmOffsetX, out fv))
        {
            trackerPosition.x = fv;
        }

        if (lmOffsetY != "" && Utility.ParseFloat(lmOffsetY, out fv))
        {
            trackerPosition.y = fv;
        }

        if (lmOffsetZ != "" && Utility.ParseFloat(lmOffsetZ, out fv))
        {
            trackerPosition.z = fv;
        }

        if (lmRotationX != "" && Utility.ParseFloat(lmRotationX, out fv))
        {
            trackerRotation.x = fv;
        }

        if (lmRotationY != "" && Utility.ParseFloat(lmRotationY, out fv))
        {
            trackerRotation.y = fv;
        }

        if (lmRotationZ != "" && Utility.ParseFloat(lmRotationZ, out fv))
        {
            trackerRotation.z = fv;
        }

        if (lmTransitionIn != "" && Utility.ParseFloat(lmTransitionIn, out fv))
        {
            transitionIn = fv;
        }

        if (lmTransitionOut != "" && Utility.ParseFloat(lmTransitionOut, out fv))
        {
            transitionOut = fv;
        }

        if (lmGrace != "" && Utility.ParseFloat(lmGrace, out fv))
        {
            grace = fv;
        }

        // Only the exact string "1" enables the limit; an empty or other value disables it.
        if (lmRangeLimit == "1")
        {
            rangeLimit = true;
        }
        else
        {
            rangeLimit = false;
        }

        if (lmMaximumRange != "" && Utility.ParseFloat(lmMaximumRange, out fv))
        {
            maximumRange = fv;
        }

        // set the initial internal (world) rotation from the stored euler angles
        lastEuler = trackerRotation;
        // Built in y, x, z order, like the increments in NotifyChange. Each stored component below
        // then replaces its counterpart, so a fully saved quaternion is restored as it was,
        // including turns that the euler values do not show.
        internalRotation = Quaternion.AngleAxis(trackerRotation.y, Vector3.up) * Quaternion.AngleAxis(trackerRotation.x, Vector3.left) * Quaternion.AngleAxis(trackerRotation.z, Vector3.forward);
        if (lmInternalRotationX != "" && Utility.ParseFloat(lmInternalRotationX, out fv))
        {
            internalRotation.x = fv;
        }
        if (lmInternalRotationY != "" && Utility.ParseFloat(lmInternalRotationY, out fv))
        {
            internalRotation.y = fv;
        }
        if (lmInternalRotationZ != "" && Utility.ParseFloat(lmInternalRotationZ, out fv))
        {
            internalRotation.z = fv;
        }
        if (lmInternalRotationW != "" && Utility.ParseFloat(lmInternalRotationW, out fv))
        {
            internalRotation.w = fv;
        }

        // NotifyChange runs here while initialized is still false, which forces the first policy
        // setup.
        Initialize();
        initialized = true;
    }

    /// <summary>
    /// Save changes to VSeeFaceConfig.
    /// </summary>
    void FixedUpdate()
    {
        if (!changed)
            return;

        // Makes sure the settings are loaded before anything could be saved over them.
        SettingInit();

        // count is reset to 0 by each NotifyChange, so the save runs on the 62nd fixed update
        // after the last change.
        if(count > 60)
        {
            VSFConfig.SetConfig("LeapMotionMode", (int)mode);
            VSFConfig.SetConfig("LeapMotionPosition", (int)position);
            VSFConfig.SetConfig("LeapMotionSwap", swap);
            VSFConfig.SetConfig("LeapMotionScale", scale);
            VSFConfig.SetConfig("LeapMotionConfidenceThreshold", confidenceThreshold);
            VSFConfig.SetConfig("LeapMotionSmoothing", smoothing);
            VSFConfig.SetConfig("LeapMotionOffset", trackerPosition);
            VSFConfig.SetConfig("LeapMotionRotation", trackerRotation);
            VSFConfig.SetConfig("LeapMotionInternalRotation", internalRotation);
            VSFConfig.SetConfig("LeapMotionTransitionIn", transitionIn);
            VSFConfig.SetConfig("LeapMotionTransitionOut", transitionOut);
            VSFConfig.SetConfig("LeapMotionGrace", grace);
            VSFConfig.SetConfig("LeapMotionRangeLimit", rangeLimit);
            VSFConfig.SetConfig("LeapMotionMaximumRange", maximumRange);

            changed = false;
        }
        else
        {
            count += 1;
        }
    }

    /// <summary>
    /// Update our hand manager in editor mode when options are changed in the editor.
    /// </summary>
    void OnValidate()
    {
        // Before the first SettingInit, the config has not been read, so applying inspector edits
        // would overwrite what is loaded later.
        if (!initialized)
            return;
        NotifyChange();
    }
}
