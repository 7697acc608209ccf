/*
 * Loads humanoid avatars from VRM glTF files, VSFAvatar asset bundles, the preview pane or a VRoid
 * source, and swaps them in for the built-in default model held in cecil. The load methods record
 * the showing model as oldAvatar, store the caller's callback, release the previous glTF context
 * and asset bundle, then funnel into SetupAvatar. SetupAvatar sizes tracking space and camera
 * framing to the model, attaches VRIK and twist relaxers, rewires the driver components and
 * reports success through CallLoadCallback. Exceptions on the way land in FailedLoad, which
 * restores the default model with the positions, pose and foot spacing captured in Start and
 * reports failure through the same callback. A null avatar field means the default model is
 * showing, and SetupAvatar reapplies the cached offscreen, shade, hips-lock and wind settings to
 * each new model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.XR;
using VRM;
using VRMShaders;
using WindForVRM;
using UnityEngine.Video;
using Leap;
using System.Collections.Concurrent;
using UniGLTF;
using VSeeFace;

public class AvatarLoader : MonoBehaviour
{
    /// <summary>
    /// Built-in default model: hidden while a loaded avatar is shown, reactivated by FailedLoad,
    /// and the model that Start and FailedLoad measure and wire up.
    /// </summary>
    public GameObject cecil;
    public GameObject modelCredits;
    public Transform trackingSpace;
    public AvatarPreview avatarPreview;
    public Transform ikTargetWrapper;
    public Transform openSeeIKTarget;
    public Transform avatarContainer;
    public LeapMotionSetup leapMotionSetup;
    public ReflectionProbe reflectionProbe;
    public OpenSeeVRMDriver openSeeVRMDriver;
    public ExpressionSetup expressionSetup;
    public Transform cameraAnchor;
    public Transform cam;
    public Transform lookOverdrive;
    public MouseCamera mouseCamera;
    public CameraManager cameraManager;
    public FocalLengthAdjust focalLengthAdjust;
    public LoadVRMButton loadVRMButton;
    public VRoidAvatarLoading vroidAvatarLoading;
    public ArmAngleAdjust armAngleAdjust;
    public VMCSendData vmcSendData;
    public VMCReceiverManager vmcReceiverManager;

    /// <summary>
    /// The loaded model, or null while cecil is showing; SetWind points it at cecil only for the
    /// length of its call.
    /// </summary>
    public GameObject avatar;
    /// <summary>
    /// avatarAnimator and vrik always refer to the active model, cecil or the loaded one; the
    /// skeleton, locomotion and hips-lock methods work through them.
    /// </summary>
    public Animator avatarAnimator;
    public VRIK vrik;
    public IKRunner ikRunner;

    /// <summary>
    /// Read by SetupCamera: 1 selects the close framing, 0 the far framing, and 2 or more a custom
    /// camera slot numbered cameraMode - 2.
    /// </summary>
    public int cameraMode = 0;
    public bool disableCredits = false;

    public bool locomotion = false;
    public bool lockPelvis = true;
    /// <summary>
    /// Remembers the mode last applied, so SetLocomotion() can skip work when locomotion has not
    /// changed.
    /// </summary>
    public bool lastLocomotion = false;

    public Transform jaw;
    public AnimationClip jawAnimation;
    public AvatarMask jawMask;

    /// <summary>
    /// Bundle backing the current VSFAvatar or preview-taken avatar; each load unloads the previous
    /// one before replacing it. Being static, it is shared by every AvatarLoader.
    /// </summary>
    public static AssetBundle assetBundle;
    private WindForVRM.VRMWind vrmWind;
    private bool useWind = false;
    private float windAngle = 0f;
    private bool vroidShade = false;
    /// <summary>
    /// The cecil* values are captured once in Start and copied back by FailedLoad; the unprefixed
    /// ones track the active model.
    /// </summary>
    private float cecilFootDistance = 0f;
    private float footDistance = 0f;
    private Vector3 cameraAnchorPos;
    private Vector3 cameraPos;
    private Vector3 ikTargetPos;
    private Vector3 cecilAvatarPos = Vector3.zero;
    private Vector3 cecilHipsPos = Vector3.zero;
    private Vector3 avatarPos = Vector3.zero;
    private Vector3 hipsPos = Vector3.zero;
    /// <summary>
    /// Maps each mapped bone Transform of the active model to its stored local rotation; cecilPose
    /// keeps the default model's map for failure recovery.
    /// </summary>
    private Dictionary<Transform, Quaternion> cecilPose;
    private Dictionary<Transform, Quaternion> pose;
    /// <summary>
    /// Filled in Start; ApplyChanges is called on each entry after every load or failure.
    /// </summary>
    private List<IAvatarProperty> avatarProperties = null;
    /// <summary>
    /// Created in Start; ApplyHipsLock does nothing until it exists.
    /// </summary>
    private GameObject pelvisTarget;
    /// <summary>
    /// glTF instance owning the loaded VRM's resources; the next load disposes it. A VSFAvatar load
    /// sets it to null.
    /// </summary>
    RuntimeGltfInstance context = null;
    /// <summary>
    /// Set by the load methods and cleared by CallLoadCallback after its single invocation.
    /// </summary>
    System.Action<bool, Exception> loadCallback = null;
    /// <summary>
    /// Model showing when a load began; SetupAvatar destroys it once the replacement is being set
    /// up.
    /// </summary>
    GameObject oldAvatar;
    /// <summary>
    /// Set only by LoadVRMBytes when parsing or importing throws.
    /// </summary>
    Exception loadingException = null;

    /// <summary>
    /// Copied onto every SkinnedMeshRenderer of a loaded model by SetUpdateOffscreen.
    /// </summary>
    public bool updateOffscreen = true;
    /// <summary>
    /// Assigned to each loaded model's Animator in SetupAvatar.
    /// </summary>
    public RuntimeAnimatorController animatorController;
    /// <summary>
    /// Rest hips position of the active model: recorded as-is for cecil, or after zeroing X and Z
    /// for a loaded model.
    /// </summary>
    public Vector3 hipsPosition
    {
        get
        {
            return hipsPos;
        }
    }

    public Quaternion jawRotation = Quaternion.identity;

    /// <summary>
    /// Cached wind settings; SetWind replays them onto each newly added VRMWind.
    /// </summary>
    private bool windSkipChest = true;
    private float windStrength = 1f;
    private float windTimeFactor = 1f;

    // Start is called before the first frame update
    void Start()
    {
        // Starting camera and IK target positions are captured before anything moves them;
        // FailedLoad writes them back.
        cameraAnchorPos = cameraAnchor.position;
        cameraPos = cam.localPosition;
        ikTargetPos = ikTargetWrapper.position;
        avatarAnimator = cecil.GetComponent<Animator>();
        // With baseY 0 the head-height branch of AdjustTrackingSpace applies.
        AdjustTrackingSpace(0f, 0f);
        openSeeVRMDriver.vrmBlendShapeProxy = cecil.GetComponent<VRMBlendShapeProxy>();
        cecilFootDistance = GetFootDistance(avatarAnimator);
        footDistance = cecilFootDistance;
        vrik = cecil.GetComponent<VRIK>();
        cecilAvatarPos = cecil.transform.position;
        cecilHipsPos = avatarAnimator.GetBoneTransform(HumanBodyBones.Hips).position;
        avatarPos = cecilAvatarPos;
        hipsPos = cecilHipsPos;
        // Fixed look offset for cecil; SetupAvatar derives it from the eye bones of loaded models
        // and FailedLoad puts this value back.
        lookOverdrive.localPosition = new Vector3(0f, 0.491f, 0f);
        // The initial call applies IK weights and makes StoreSkeleton record cecil's rest pose
        // into pose, which the next line keeps as cecilPose.
        SetLocomotion(true);
        cecilPose = pose;
        expressionSetup.SetupExpressions(cecil);
        vmcSendData.UpdateModel(cecil);
        vmcReceiverManager.UpdateModel(cecil);
        // Created once and reused for every model; ApplyHipsLock moves it to hipsPos.
        pelvisTarget = new GameObject();
        pelvisTarget.name = "Pelvis Target";

        // Properties initialise once here; later loads and failures only call ApplyChanges.
        avatarProperties = Glitchers.FindInterfaces.Find<IAvatarProperty>();
        foreach (var property in avatarProperties)
        {
            property.SettingInit();
            property.ApplyChanges();
        }
        
        SetUpdateOffscreen();
        // Runs after SetLocomotion so the hips-lock pelvis weights override the ones SetLocomotion
        // set.
        ApplyHipsLock();

        // enabled doubles as a busy flag. LoadAvatar and LoadAvatarFromPreview return at once
        // while it is true; loads finish within the call, so the component stays off.
        enabled = false;
    }

    /// <summary>
    /// Scales tracking space uniformly by head height relative to 1.32. Normally the head bone's
    /// current world Y is used: a head at 1.65 gives scale 1.25. When baseY is below -0.25 the
    /// supplied height is used instead, so height 1.2 gives about 0.91. It reads avatarAnimator,
    /// which must already point at the model being measured.
    /// </summary>
    public void AdjustTrackingSpace(float height, float baseY)
    {
        float scale = avatarAnimator.GetBoneTransform(HumanBodyBones.Head).position.y / 1.32f;
        if (baseY < -0.25f)
        {
            scale = height / 1.32f;
        }
        trackingSpace.localScale = new Vector3(scale, scale, scale);
    }

    /// <summary>
    /// Places the camera rig from cameraMode and the posClose/posFar fields: mode 1 uses the close
    /// height and distance, every other mode the far ones, and the anchor is turned 180 degrees
    /// about Y. Modes 2 and up then load custom slot cameraMode - 2, so mode 3 loads slot 1, and
    /// reset the mouse camera once more; modes 0 and 1 call LoadCustom(false, 0).
    /// </summary>
    public void SetupCamera()
    {
        if (cameraMode == 1)
        {
            cameraAnchor.position = new Vector3(0, posCloseY, 0);
        }
        else
        {
            cameraAnchor.position = new Vector3(0, posFarY, 0);
        }
        mouseCamera.Reset();
        cameraAnchor.rotation = Quaternion.AngleAxis(180f, Vector3.up);
        if (cameraMode == 1)
        {
            cam.localPosition = new Vector3(0, 0, posCloseZ);
        }
        else
        {
            cam.localPosition = new Vector3(0, 0, posFarZ);
        }
        mouseCamera.Initialize();
        focalLengthAdjust.UpdateFocalLength();
        if (cameraMode > 1)
        {
            mouseCamera.LoadCustom(true, cameraMode - 2);
            mouseCamera.Reset();
        }
        else
        {
            mouseCamera.LoadCustom(false, 0);
        }
    }

    /// <summary>
    /// Puts the active model back into the pose captured by StoreSkeleton: root rotation cleared,
    /// root and hips moved to avatarPos and hipsPos, then each mapped bone's local rotation
    /// restored. pose must have been stored for this same model, because every bone Transform is
    /// looked up as a key. The solver is reset both before and after the bones move.
    /// </summary>
    public void ResetSkeleton()
    {
        vrik.solver.Reset();
        avatarAnimator.transform.localRotation = Quaternion.identity;
        avatarAnimator.transform.position = avatarPos;
        avatarAnimator.GetBoneTransform(HumanBodyBones.Hips).position = hipsPos;
        foreach (HumanBodyBones bone in Enum.GetValues(typeof(HumanBodyBones)))
        {
            // LastBone marks the end of the enum rather than a bone, so it is skipped.
            if (bone == HumanBodyBones.LastBone)
            {
                continue;
            }
            Transform boneTransform = avatarAnimator.GetBoneTransform(bone);
            if (boneTransform != null)
            {
                boneTransform.localRotation = pose[boneTransform];
            }
        }
        vrik.solver.Reset();
    }

    public void StoreSkeleton()
    {
        // A fresh dictionary on each call, so bones of a previous model are never carried over;
        // bones the rig leaves unmapped come back null and are left out.
        pose = new Dictionary<Transform, Quaternion>();
        foreach (HumanBodyBones bone in Enum.GetValues(typeof(HumanBodyBones)))
        {
            if (bone == HumanBodyBones.LastBone)
            {
                continue;
            }
            Transform boneTransform = avatarAnimator.GetBoneTransform(bone);
            if (boneTransform != null)
            {
                pose.Add(boneTransform, boneTransform.localRotation);
            }
        }
    }

    /// <summary>
    /// Absolute spread of the feet along world X: feet at x = -0.1 and 0.12 give 0.22. Both foot
    /// bones must be mapped.
    /// </summary>
    private float GetFootDistance(Animator avatarAnimator)
    {
        Transform leftFoot = avatarAnimator.GetBoneTransform(HumanBodyBones.LeftFoot);
        return Mathf.Abs(avatarAnimator.GetBoneTransform(HumanBodyBones.RightFoot).position.x - leftFoot.position.x);
    }

    /// <summary>
    /// Switches VRIK between procedural stepping and planted legs. Non-initial calls return early
    /// when locomotion has not changed since the last call. Leg targets get zero weight in both
    /// modes; the stepping mode zeroes maintainPelvisPosition, while the other sets it to 1 when
    /// lockPelvis is on. The first call for a model records the pose with StoreSkeleton; later
    /// calls snap back to it with ResetSkeleton.
    /// </summary>
    public void SetLocomotion(bool initial)
    {
        if (!initial && locomotion == lastLocomotion)
        {
            return;
        }
        lastLocomotion = locomotion;
        if (locomotion)
        {
            vrik.solver.spine.pelvisPositionWeight = 0f;
            vrik.solver.spine.maintainPelvisPosition = 0f;
            vrik.solver.locomotion.weight = 1f;
            vrik.solver.leftLeg.positionWeight = 0f;
            vrik.solver.leftLeg.rotationWeight = 0f;
            vrik.solver.rightLeg.positionWeight = 0f;
            vrik.solver.rightLeg.rotationWeight = 0f;
        }
        else
        {
            vrik.solver.spine.pelvisPositionWeight = 0f;
            vrik.solver.locomotion.weight = 0f;
            vrik.solver.leftLeg.positionWeight = 0f;
            vrik.solver.leftLeg.rotationWeight = 0f;
            vrik.solver.rightLeg.positionWeight = 0f;
            vrik.solver.rightLeg.rotationWeight = 0f;
            if (lockPelvis)
            {
                vrik.solver.spine.maintainPelvisPosition = 1f;
            }
            else
            {
                vrik.solver.spine.maintainPelvisPosition = 0f;
            }
        }
        // Step threshold is twice the foot spread: feet 0.2 apart give a threshold of 0.4.
        vrik.solver.locomotion.footDistance = footDistance;
        vrik.solver.locomotion.stepThreshold = footDistance * 2f;
        if (initial)
        {
            StoreSkeleton();
        }
        else
        {
            ResetSkeleton();
        }
    }

    /// <summary>
    /// Applies a changed locomotion setting to the already stored pose; same as
    /// SetLocomotion(false).
    /// </summary>
    public void SetLocomotion()
    {
        SetLocomotion(false);
    }

    /// <summary>
    /// Reports a load outcome once: the callback is cleared after it runs, so a later report cannot
    /// reach it again. On success and failure alike it sets the hand controller skip count to 5 and
    /// clears the busy mark on the load button.
    /// </summary>
    private void CallLoadCallback(bool result, Exception e)
    {
        if (loadCallback != null)
        {
            loadCallback(result, e);
        }
        loadCallback = null;
        leapMotionSetup.handController.skip = 5;
        loadVRMButton.MarkBusy(false);
    }

    /// <summary>
    /// Falls back to cecil after any load error: the partial avatar is destroyed, cecil
    /// reactivated, the Start-time camera and IK positions and default framing values restored, and
    /// the IK, expression, tracking, wind and VMC wiring pointed back at cecil. pose must be
    /// swapped back to cecilPose before SetLocomotion, because ResetSkeleton looks up cecil's bone
    /// Transforms in it. The callback receives false and the exception.
    /// </summary>
    private void FailedLoad(Exception e)
    {
        enabled = false;
        Debug.LogError(e);
        leapMotionSetup.Unparent();
        if (avatar != null)
        {
            Destroy(avatar);
            avatar = null;
        }
        if (cecil != null)
        {
            cecil.SetActive(true);
        }
        modelCredits.SetActive(!disableCredits);
        cameraAnchor.position = cameraAnchorPos;
        cam.localPosition = cameraPos;
        ikTargetWrapper.position = ikTargetPos;
        openSeeVRMDriver.leftEye = null;
        openSeeVRMDriver.rightEye = null;
        openSeeVRMDriver.vrmBlendShapeProxy = cecil.GetComponent<VRMBlendShapeProxy>();
        openSeeVRMDriver.gazeFactor = new Vector2(1f, 1f);
        // Same values as the field initialisers at the end of the class.
        posCloseY = 1.43f;
        posFarY = 1.383f;
        posCloseZ = -1.4f;
        posFarZ = -1.54f;
        SetupCamera();
        avatarAnimator = cecil.GetComponent<Animator>();
        AdjustTrackingSpace(0f, 0f);
        avatarContainer.position = Vector3.zero;
        vrik = cecil.GetComponent<VRIK>();
        footDistance = cecilFootDistance;
        avatarPos = cecilAvatarPos;
        hipsPos = cecilHipsPos;
        lookOverdrive.localPosition = new Vector3(0f, 0.491f, 0f);
        pose = cecilPose;
        SetLocomotion();
        expressionSetup.SetupExpressions(cecil);
        focalLengthAdjust.UpdateFocalLength();
        ikRunner.wait = 1;
        SetUpdateOffscreen();
        SetVRoidShade(vroidShade);
        ApplyHipsLock();
        leapMotionSetup.animator = avatarAnimator;
        // Leap Motion errors are ignored here so the rest of the recovery and the failure callback
        // still run.
        try
        {
            leapMotionSetup.Initialize();
        }
        catch
        {
        }
        foreach (var property in avatarProperties)
        {
            property.ApplyChanges();
        }
        SetWind(useWind);
        vmcSendData.UpdateModel(cecil);
        vmcReceiverManager.UpdateModel(cecil);
        CallLoadCallback(false, e);
    }

    /// <summary>
    /// Makes the model in avatar the active one. The old model is destroyed and cecil hidden first;
    /// the model is measured before it is parented and shifted by the floor offset; camera framing
    /// comes from the eye and head bones; VRIK is configured before SetLocomotion(true) stores the
    /// rest pose; offscreen, shade, hips-lock, property and wind settings are reapplied last so
    /// they override earlier defaults. Exceptions propagate to the caller, whose catch runs
    /// FailedLoad.
    /// </summary>
    private void SetupAvatar()
    {
        leapMotionSetup.Unparent();
        if (oldAvatar != null)
        {
            Destroy(oldAvatar);
        }
        if (cecil != null)
        {
            cecil.SetActive(false);
        }

        VSF_Configuration vsfConfig = avatar.GetComponent<VSF_Configuration>();
        if (vsfConfig != null)
        {
            // A VSF_Configuration on the model can switch off the scene's reflection probe;
            // without one the probe stays on.
            reflectionProbe.gameObject.SetActive(!vsfConfig.disableDefaultReflectionProbe);
        }
        else
        {
            reflectionProbe.gameObject.SetActive(true);
        }

        // AdjustTrackingSpace and GetFootDistance below read this animator, so it is switched
        // first.
        avatarAnimator = avatar.GetComponent<Animator>();

        float floorOffset = 0;
        // Calculate avatar height here
        float height = Utility.GetAvatarHeight(avatar, out floorOffset, false);

        // Adjust tracking space
        AdjustTrackingSpace(height, floorOffset);
        

        footDistance = GetFootDistance(avatarAnimator);
        avatar.transform.SetParent(avatarContainer, false);
        // The container moves by the negated floor offset: an offset of -0.05 raises the model by
        // 0.05.
        avatarContainer.position = new Vector3(0f, -floorOffset, 0f);
        avatarPos = avatar.transform.position;
        Transform hips = avatarAnimator.GetBoneTransform(HumanBodyBones.Hips);
        hipsPos = hips.position;
        // Hips are centred on X and Z but keep their height; this adjusted value is what
        // ResetSkeleton, ApplyHipsLock and hipsPosition use.
        hipsPos.x = 0f;
        hipsPos.z = 0f;
        hips.position = hipsPos;
        avatarAnimator.runtimeAnimatorController = animatorController;
        armAngleAdjust.ApplyChanges(avatarAnimator);
        // A zero-length update evaluates the new controller at once, before bones are read and the
        // pose is stored below.
        avatarAnimator.Update(0f);

        Transform leftLowerLeg = avatarAnimator.GetBoneTransform(HumanBodyBones.LeftLowerLeg);
        Transform rightLowerLeg = avatarAnimator.GetBoneTransform(HumanBodyBones.RightLowerLeg);
        // A 10-degree X bend on both knees, set before SetLocomotion(true), becomes part of the
        // stored rest pose that ResetSkeleton restores.
        leftLowerLeg.localEulerAngles = new Vector3(10f, 0f, 0f);
        rightLowerLeg.localEulerAngles = new Vector3(10f, 0f, 0f);
        
        Transform lefteye_transform = avatarAnimator.GetBoneTransform(HumanBodyBones.LeftEye);
        Transform righteye_transform = avatarAnimator.GetBoneTransform(HumanBodyBones.RightEye);
        Transform head_transform = avatarAnimator.GetBoneTransform(HumanBodyBones.Head);
        Vector3 eyeCenter = new Vector3(0, 0, 0);
        float posCloseY_, posFarY_;
        if (lefteye_transform != null && righteye_transform != null)
        {
            eyeCenter.y = (lefteye_transform.position.y + righteye_transform.position.y) / 2;
            lookOverdrive.localPosition = new Vector3(0f, eyeCenter.y - head_transform.position.y, 0f);
            // With eyes at 1.50 and head at 1.40, lookOverdrive sits 0.10 up, the close height is
            // about 1.533 and the far height 1.36.
            posCloseY = eyeCenter.y + ((eyeCenter.y - head_transform.position.y) / 3);
            posFarY = eyeCenter.y - ((eyeCenter.y - head_transform.position.y) * 1.4f);
            posCloseY_ = posCloseY;
            posFarY_ = posFarY;
        }
        else
        {
            // Without both eye bones, both heights sit 0.1 above the head, and the camera
            // distances below are computed from the model height instead.
            eyeCenter.y = head_transform.position.y + 0.1f;
            lookOverdrive.localPosition = new Vector3(0f, 0.25f, 0f);
            posCloseY = eyeCenter.y;
            posFarY = eyeCenter.y;
            posCloseY_ = height;
            posFarY_ = height;
        }
        // Distance grows with height: close height 1.533 gives posCloseZ about -1.23, far height
        // 1.36 gives posFarZ about -1.45.
        posCloseZ = -1.2f * (2*posCloseY_/3);
        posFarZ = -1.6f * (2*posFarY_/3);
        SetupCamera();
        
        if (head_transform != null)
        {
            ikTargetWrapper.position = head_transform.position;
        }
        if (lefteye_transform != null)
        {
            openSeeVRMDriver.leftEye = lefteye_transform;
        }
        if (righteye_transform != null)
        {
            openSeeVRMDriver.rightEye = righteye_transform;
        }
        openSeeVRMDriver.vrmBlendShapeProxy = avatar.GetComponent<VRMBlendShapeProxy>();
        // Gaze factors 5 and 10 are kept when at least one eye exists; only with neither eye does
        // it fall back to 1 and 1, as for cecil.
        openSeeVRMDriver.gazeFactor = new Vector2(5f, 10f);
        if (righteye_transform == null && lefteye_transform == null)
        {
            openSeeVRMDriver.gazeFactor = new Vector2(1f, 1f);
        }
        // Each model gets its own VRIK, left disabled and handed to ikRunner with a wait of 5,
        // against 1 in FailedLoad; arm targets get zero weight.
        vrik = avatar.AddComponent(typeof(VRIK)) as VRIK;
        ikRunner.ik = vrik;
        ikRunner.wait = 5;
        vrik.enabled = false;
        vrik.AutoDetectReferences();
        vrik.solver.plantFeet = true;
        vrik.solver.spine.headTarget = openSeeIKTarget;
        vrik.solver.leftArm.positionWeight = 0f;
        vrik.solver.leftArm.rotationWeight  = 0f;
        vrik.solver.rightArm.positionWeight = 0f;
        vrik.solver.rightArm.rotationWeight  = 0f;
        // The initial call stores this model's knee-bent rest pose.
        SetLocomotion(true);
        expressionSetup.SetupExpressions(avatar);
        TwistRelaxer[] twistRelaxers = avatar.GetComponentsInChildren<TwistRelaxer>(true);
        // Clearing drops relaxers of the previous model; the model's own relaxers are disabled,
        // started by hand and registered with ikRunner.
        ikRunner.twistRelaxers.Clear();
        foreach (TwistRelaxer twistRelaxer in twistRelaxers)
        {
            twistRelaxer.enabled = false;
            twistRelaxer.Start();
            ikRunner.twistRelaxers.Add(twistRelaxer);
        }
        leapMotionSetup.animator = avatarAnimator;
        try
        {
            leapMotionSetup.Initialize();
        }
        catch (Exception e)
        {
            Debug.LogError("Leap Motion failure: " + e);
        }
        VRMHumanoidDescription vrmd = avatar.GetComponent<VRMHumanoidDescription>();
        if (vrmd == null)
        {
            // By this point most setup is done; the caller's catch sends this to FailedLoad, which
            // destroys the model and restores cecil.
            throw new ArgumentException("The model is missing a 'VRM Humanoid Description' component or no 'Avatar Description' is assigned.");
        }
        Transform leftUpperArm = avatarAnimator.GetBoneTransform(HumanBodyBones.LeftUpperArm);
        Transform leftLowerArm = avatarAnimator.GetBoneTransform(HumanBodyBones.LeftLowerArm);
        Transform leftHand = avatarAnimator.GetBoneTransform(HumanBodyBones.LeftHand);
        // Unless VSF_Configuration opts out, the lower arm gets an added TwistRelaxer with one
        // solver between upper arm and hand; its 0.5 weight is replaced by the description's
        // upperArmTwist. Like the model's own relaxers, it stays disabled and is registered with
        // ikRunner.
        if (vsfConfig == null || !vsfConfig.disableAutomaticTwistRelaxers)
        {
            TwistRelaxer twistRelaxer = leftLowerArm.gameObject.AddComponent<TwistRelaxer>();
            twistRelaxer.ik = vrik;
            twistRelaxer.twistSolvers = new TwistSolver[1];
            twistRelaxer.twistSolvers[0] = new TwistSolver();
            twistRelaxer.twistSolvers[0].transform = leftLowerArm;
            twistRelaxer.twistSolvers[0].parent = leftUpperArm;
            twistRelaxer.twistSolvers[0].children = new Transform[] { leftHand };
            twistRelaxer.twistSolvers[0].parentChildCrossfade = 1f;
            twistRelaxer.twistSolvers[0].weight = 0.5f;
            twistRelaxer.enabled = false;
            if (vrmd != null)
            {
                twistRelaxer.twistSolvers[0].weight = vrmd.Description.upperArmTwist;
            }
            twistRelaxer.twistSolvers[0].twistAngleOffset = 0f;
            twistRelaxer.Start();
            ikRunner.twistRelaxers.Add(twistRelaxer);
        }
        else
        {
            Debug.Log("Skipped adding automatic twist relaxers.");
        }
        // A hand bone without children gets explicit wrist-to-palm and palm-to-thumb axes; the
        // right hand below uses +X where this uses -X.
        if (leftHand != null && leftHand.childCount == 0)
        {
            vrik.solver.leftArm.wristToPalmAxis = new Vector3(-1f, 0f, 0f);
            vrik.solver.leftArm.palmToThumbAxis = new Vector3(0f, 0f, 1f);
        }
        Transform rightUpperArm = avatarAnimator.GetBoneTransform(HumanBodyBones.RightUpperArm);
        Transform rightLowerArm = avatarAnimator.GetBoneTransform(HumanBodyBones.RightLowerArm);
        Transform rightHand = avatarAnimator.GetBoneTransform(HumanBodyBones.RightHand);
        if (vsfConfig == null || !vsfConfig.disableAutomaticTwistRelaxers)
        {
            TwistRelaxer twistRelaxer2 = rightLowerArm.gameObject.AddComponent<TwistRelaxer>();
            twistRelaxer2.ik = vrik;
            twistRelaxer2.twistSolvers = new TwistSolver[1];
            twistRelaxer2.twistSolvers[0] = new TwistSolver();
            twistRelaxer2.twistSolvers[0].transform = rightLowerArm;
            twistRelaxer2.twistSolvers[0].parent = rightUpperArm;
            twistRelaxer2.twistSolvers[0].children = new Transform[] { rightHand };
            twistRelaxer2.twistSolvers[0].parentChildCrossfade = 1f;
            twistRelaxer2.twistSolvers[0].weight = 0.5f;
            twistRelaxer2.enabled = false;
            if (vrmd != null)
            {
                twistRelaxer2.twistSolvers[0].weight = vrmd.Description.upperArmTwist;
            }
            twistRelaxer2.twistSolvers[0].twistAngleOffset = 0f;
            twistRelaxer2.Start();
            ikRunner.twistRelaxers.Add(twistRelaxer2);
        }
        if (rightHand != null && rightHand.childCount == 0)
        {
            vrik.solver.rightArm.wristToPalmAxis = new Vector3(1f, 0f, 0f);
            vrik.solver.rightArm.palmToThumbAxis = new Vector3(0f, 0f, 1f);
        }
        
        foreach (VRMSpringBone springBone in avatar.GetComponentsInChildren<VRMSpringBone>(true))
        {
            // Every spring bone, active or not, is switched to LateUpdate.
            springBone.m_updateType = VRMSpringBone.SpringBoneUpdateType.LateUpdate;
        }
        foreach (VSF_Static vsfStatic in avatar.GetComponentsInChildren<VSF_Static>(true))
        {
            vsfStatic.Start();
        }
        // Painter components are flagged ready only after the rig, IK and relaxers are in place.
        foreach (DokoDemoPainterPaintable paintable in avatar.GetComponentsInChildren<DokoDemoPainterPaintable>(true))
        {
            paintable.modelReady = true;
        }
        
        SetUpdateOffscreen();
        SetVRoidShade(vroidShade);
        ApplyHipsLock();
        focalLengthAdjust.UpdateFocalLength();
        // Each avatar property reapplies its current setting to the new model.
        foreach (var property in avatarProperties)
        {
            property.ApplyChanges();
        }
        SetWind(useWind);
        vmcSendData.UpdateModel(avatar);
        vmcReceiverManager.UpdateModel(avatar);
        // CustomAnimations is added fresh to each model and given the jaw clip and mask held by
        // this component.
        CustomAnimations customAnimations = avatar.AddComponent<CustomAnimations>();
        customAnimations.vrmDriver = openSeeVRMDriver;
        customAnimations.jawAnimation = jawAnimation;
        customAnimations.jawMask = jawMask;

        // The camera manager is reinitialised for the new model, and any VSF_MainCamera inside the
        // model is linked to it.
        cameraManager.Reinitialize();
        foreach (var mainCamera in avatar.GetComponentsInChildren<VSF_MainCamera>(true))
        {
            mainCamera.cameraManager = cameraManager;
        }

        CallLoadCallback(true, null);
    }

    /// <summary>
    /// Rebases the model's override controller onto animatorController: each existing override
    /// whose original clip name matches a clip in animatorController is re-keyed to that clip, then
    /// the base controller is swapped and the matched overrides applied. Overrides with no matching
    /// name are dropped. The active controller must be an AnimatorOverrideController. The override
    /// count is logged before and after.
    /// </summary>
    private void ApplyAnimationOverride()
    {
        var aoc = avatarAnimator.runtimeAnimatorController as AnimatorOverrideController;
        Debug.Log(aoc.overridesCount);
        var overridesO = new List<KeyValuePair<AnimationClip, AnimationClip>>();
        aoc.GetOverrides(overridesO);
        List< KeyValuePair<AnimationClip, AnimationClip>> overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();
        AnimationClip[] clips = animatorController.animationClips;

        foreach (var ovrd in overridesO)
        {
            AnimationClip ac = clips.FirstOrDefault(c => c.name == ovrd.Key.name);
            if (ac != null)
            {
                overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(ac, ovrd.Value));
            }
        }

        aoc.runtimeAnimatorController = animatorController;
        aoc.ApplyOverrides(overrides);
        Debug.Log(aoc.overridesCount);
    }

    public void SetHipsLock(bool value)
    {
        lockPelvis = value;
        ApplyHipsLock();
    }

    /// <summary>
    /// Does nothing until Start has created pelvisTarget and a VRIK exists. Moves the shared target
    /// to hipsPos and sets the pelvis weights: locked uses position 1, rotation 0.691 and maintain
    /// 0.2; unlocked zeroes all three.
    /// </summary>
    public void ApplyHipsLock()
    {
        if (pelvisTarget == null || vrik == null)
        {
            return;
        }
        pelvisTarget.transform.position = hipsPos;
        vrik.solver.spine.pelvisTarget = pelvisTarget.transform;
        if (lockPelvis)
        {
            vrik.solver.spine.pelvisPositionWeight = 1f;
            vrik.solver.spine.pelvisRotationWeight = 0.691f;
            vrik.solver.spine.maintainPelvisPosition = 0.2f;
        }
        else
        {
            vrik.solver.spine.pelvisPositionWeight = 0f;
            vrik.solver.spine.pelvisRotationWeight = 0f;
            vrik.solver.spine.maintainPelvisPosition = 0f;
        }
    }

    /// <summary>
    /// Sets the global shader float _VRoidShade to 1 or 0, seen by every shader reading that
    /// property; the cached value is reapplied after loads and failures.
    /// </summary>
    public void SetVRoidShade(bool v)
    {
        vroidShade = v;
        float shade = 0f;
        if (v)
        {
            shade = 1f;
        }
        Shader.SetGlobalFloat("_VRoidShade", shade);
    }

    /// <summary>
    /// Only a loaded model is touched; while cecil shows, this returns at once.
    /// </summary>
    public void SetUpdateOffscreen()
    {
        if (avatar == null)
        {
            return;
        }
        foreach (SkinnedMeshRenderer renderer in avatar.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            renderer.updateWhenOffscreen = updateOffscreen;
        }
    }

    /// <summary>
    /// Each wind setter caches its value and applies it at once if a VRMWind exists; SetWind
    /// replays the cached values onto a newly added component.
    /// </summary>
    public void SetWindSkipChest(bool skipChest)
    {
        windSkipChest = skipChest;
        if (vrmWind != null)
        {
            vrmWind.SkipChest = skipChest;
        }
    }


    public void SetWindStrength(float strength)
    {
        windStrength = strength;
        if (vrmWind != null)
        {
            vrmWind.StrengthFactor = strength;
        }
    }

    public void SetWindTimeFactor(float factor)
    {
        windTimeFactor = factor;
        if (vrmWind != null)
        {
            vrmWind.TimeFactor = factor;
        }
    }


    /// <summary>
    /// Rotates world +X about the up axis: 0 gives wind along +X, 90 gives (0, 0, -1).
    /// </summary>
    public void SetWindAngle(float angle)
    {
        windAngle = angle;
        if (vrmWind != null)
        {
            vrmWind.WindBaseOrientation = Quaternion.AngleAxis(windAngle, Vector3.up) * Vector3.right;
        }
    }

    /// <summary>
    /// Adds or removes VRMWind on the active model. When nothing is loaded, avatar points at cecil
    /// for the call and is reset to null at the end, keeping the null-means-default rule. Turning
    /// wind on when a VRMWind already exists keeps that component and does not replay the cached
    /// settings.
    /// </summary>
    public void SetWind(bool wind)
    {
        useWind = wind;
        if (avatar == null)
        {
            avatar = cecil;
        }
        vrmWind = avatar.GetComponent<WindForVRM.VRMWind>();
        if (wind)
        {
            if (vrmWind == null)
            {
                vrmWind = avatar.AddComponent<WindForVRM.VRMWind>();
                vrmWind.LoadVrm(avatar.transform);
                vrmWind.EnableWind = true;
                SetWindSkipChest(windSkipChest);
                SetWindStrength(windStrength);
                SetWindAngle(windAngle);
                SetWindTimeFactor(windTimeFactor);
            }
        }
        else
        {
            if (vrmWind != null)
            {
                vrmWind.EnableWind = false;
                Destroy(vrmWind);
                vrmWind = null;
            }
        }
        if (avatar == cecil)
        {
            avatar = null;
        }
    }

    /// <summary>
    /// Parses a glTF binary file into VRM data and imports it in one call; both are disposed once
    /// CompleteLoad returns. Parse or import errors are kept in loadingException and sent to
    /// FailedLoad, while setup errors are caught inside CompleteLoad.
    /// </summary>
    private void LoadVRMBytes(string filename)
    {
        try
        {
            using (var gltfData = new GlbFileParser(filename).Parse())
            using (var importer = new VRM.VRMImporterContext(new VRMData(gltfData)))
            {
                leapMotionSetup.handController.skip = 5;
                CompleteLoad(importer.Load());
            }
        }
        catch (Exception e)
        {
            loadingException = e;
            FailedLoad(loadingException);
        }
    }

    /// <summary>
    /// The imported instance becomes the context, so the next load disposes it; its meshes are
    /// shown and setup runs, with setup errors sent to FailedLoad.
    /// </summary>
    private void CompleteLoad(RuntimeGltfInstance instance)
    {
        try
        {
            context = instance;
            avatar = instance.Root;
            instance.EnableUpdateWhenOffscreen();
            instance.ShowMeshes();
            SetupAvatar();
        }
        catch (Exception ex)
        {
            FailedLoad(ex);
        }
    }

    /// <summary>
    /// Moves the preview's model into the scene instead of reloading it from disk. It returns at
    /// once while the component is enabled, and with only the busy mark cleared when there is no
    /// preview, in which case the callback is never invoked.
    /// </summary>
    public void LoadAvatarFromPreview(Action<bool, Exception> callback)
    {
        GameObject previewAvatar = avatarPreview.GetPreviewAvatar();
        if (enabled)
        {
            return;
        }
        if (previewAvatar == null)
        {
            loadVRMButton.MarkBusy(false);
            return;
        }
        loadVRMButton.MarkBusy(true);
        leapMotionSetup.handController.skip = 5;
        try
        {
            oldAvatar = avatar;
            modelCredits.SetActive(false);
            loadCallback = callback;
            if (context != null)
            {
                context.Dispose();
            }
            if (assetBundle != null)
            {
                assetBundle.Unload(false);
            }
            Resources.UnloadUnusedAssets();
            // Spring bones on the preview are reset before it is copied.
            SpringBoneReset springBoneReset = previewAvatar.GetComponent<SpringBoneReset>();
            if (springBoneReset != null)
            {
                springBoneReset.Reset();
            }
            // When the preview came from glTF, its context is cloned and the clone becomes the
            // tracked context, with its root as the avatar; otherwise the preview GameObject
            // itself is cloned.
            context = avatarPreview.GrabPreviewContext();
            if (context != null)
            {
                RuntimeGltfInstance copyContext = Instantiate(context);
                context.TransferOwnership((key, o) =>
                {
                });
                context = copyContext;
                avatar = context.Root;
            }
            else
            {
                avatar = Instantiate(previewAvatar);
            }
            // The bundle reference moves from the preview to this loader, so the next load here
            // unloads it.
            assetBundle = avatarPreview.assetBundle;
            avatarPreview.assetBundle = null;
            // Detached with its world position kept; SetupAvatar reparents it under
            // avatarContainer.
            avatar.transform.SetParent(null, true);
            Utility.SetLayerRecursively(avatar, LayerMask.GetMask("Default"));
            SetupAvatar();
        }
        catch (Exception ex)
        {
            FailedLoad(ex);
        }
    }

    /// <summary>
    /// Starts a VRoid load; CompletedVRoidAvatar finishes it from a task and reports through the
    /// callback stored here. Without a selected avatar, only the busy mark is cleared.
    /// </summary>
    public void LoadVRoidAvatar(Action<bool, Exception> callback)
    {
        if (VRoidAvatarSelect.selectedAvatar == null)
        {
            loadVRMButton.MarkBusy(false);
            return;
        }
        loadVRMButton.MarkBusy(true);
        leapMotionSetup.handController.skip = 5;
        try
        {
            oldAvatar = avatar;
            modelCredits.SetActive(false);
            loadCallback = callback;
            vroidAvatarLoading.LoadVRoid();
        }
        catch (Exception ex)
        {
            FailedLoad(ex);
        }
    }

    /// <summary>
    /// A faulted or cancelled task throws from Result, which the catch turns into FailedLoad. The
    /// model's RuntimeGltfInstance, if present, becomes the context for the next load to dispose.
    /// </summary>
    public void CompletedVRoidAvatar(Task<GameObject> task)
    {
        try
        {
            if (context != null)
            {
                context.Dispose();
            }
            if (assetBundle != null)
            {
                assetBundle.Unload(false);
                assetBundle = null;
            }
            Resources.UnloadUnusedAssets();
            avatar = task.Result;
            context = avatar.GetComponent<RuntimeGltfInstance>();
            SetupAvatar();
        }
        catch (Exception ex)
        {
            FailedLoad(ex);
        }
    }

    /// <summary>
    /// Loads a model from disk by extension: names ending in .vsfavatar, in any letter case, go
    /// through an asset bundle, and all others are read as a VRM glTF binary. Success and failure
    /// both end in CallLoadCallback, through SetupAvatar or FailedLoad.
    /// </summary>
    public void LoadAvatar(string filename, Action<bool, Exception> callback)
    {
        if (enabled)
        {
            return;
        }
        loadVRMButton.MarkBusy(true);
        leapMotionSetup.handController.skip = 5;
        try
        {
            oldAvatar = avatar;
            modelCredits.SetActive(false);
            loadCallback = callback;
            if (context != null)
            {
                context.Dispose();
            }
            if (assetBundle != null)
            {
                assetBundle.Unload(false);
                assetBundle = null;
            }
            Resources.UnloadUnusedAssets();

            if (filename.ToLower().EndsWith(".vsfavatar") && CheckAllowVSFAvatar())
            {
                if (AvatarPreview.instance.assetBundle != null && AvatarPreview.instance.assetBundle.name == filename)
                {
                    // Special case rescue - speed up avatar loading when we can take the preview avatar instead.
                    LoadAvatarFromPreview(callback);
                    return;
                }

                // The bundle is named after its path, the same value the preview check above
                // compares against.
                assetBundle = AssetBundle.LoadFromFile(filename);
                assetBundle.name = filename;
                // The bundle must hold a GameObject asset named VSFAvatar, which AvatarCheck then
                // validates.
                GameObject avatarAssetObject = assetBundle.LoadAsset<GameObject>("VSFAvatar");
                string avatarCheckReport;
                if (!AvatarCheck.CheckAvatar(avatarAssetObject, out avatarCheckReport))
                {
                    // Fully unload the rejected bundle so a later load of the same file does not conflict with leftover objects.
                    assetBundle.Unload(true);
                    assetBundle = null;
                    throw new InvalidDataException(avatarCheckReport);
                }
                // A VSFAvatar has no glTF instance, so no context is left for the next load to
                // dispose.
                context = null;
                avatar = Instantiate(avatarAssetObject);
                MaybeUnloadBundle(avatar, ref assetBundle);
                Utility.SetLayerRecursively(avatar, LayerMask.GetMask("Default"));
                SetupAvatar();
            }
            else
            {
                LoadVRMBytes(filename);
            }
        }
        catch (Exception e)
        {
            // On any error the bundle is fully unloaded, ignoring failures of that unload, before
            // the fallback runs.
            try
            {
                if (assetBundle != null)
                {
                    assetBundle.Unload(true);
                }
            }
            catch { }
            FailedLoad(e);
        }
    }

    /// <summary>
    /// Releases the bundle once the avatar is instantiated, keeping the loaded objects through
    /// Unload(false) and clearing the caller's reference through ref. A model holding any
    /// VideoPlayer, active or not, keeps its bundle loaded.
    /// </summary>
    public static void MaybeUnloadBundle(GameObject avatar, ref AssetBundle bundle)
    {
        if (avatar.GetComponentsInChildren<UnityEngine.Video.VideoPlayer>(true).Length > 0)
        {
            // Note: This is insufficient to stop a second avatar from playing audio or video,
            // but it's better than just letting both avatars break.
            return;
        }
        bundle.Unload(false);
        bundle = null;
    }

    /// <summary>
    /// Shows a one-time notice the first time a VSFAvatar is opened; the flag is saved before the
    /// message box appears. Always returns true.
    /// </summary>
    public static bool CheckAllowVSFAvatar()
    {
        if (!VSFConfig.GetConfig("VSFAvatarNotice", false))
        {
            VSFConfig.SetConfig("VSFAvatarNotice", true);
            QuitCheck.MessageBox(QuitCheck.GetActiveWindow(), Localizer.localizer.Get("VSFAvatarOneTimeNotice"), Localizer.localizer.Get("VSFAvatarOneTimeNoticeTitle"), 0x00002000 | 0x00000040);
        }
        return true;
    }

    /// <summary>
    /// The first filter accepts both .vrm and .vsfavatar and the second any file; LoadAvatar picks
    /// the loader by extension.
    /// </summary>
    public static ShellFileDialogs.Filter[] GetFileFilter()
    {
        return new ShellFileDialogs.Filter[] {
            new ShellFileDialogs.Filter("VRM avatars", new string[]{"vrm", "vsfavatar"}),
            new ShellFileDialogs.Filter("All files", new string[]{"*"})};
    }

    /// <summary>
    /// Default framing for cecil; FailedLoad restores these same values, and SetupAvatar recomputes
    /// them for each loaded model.
    /// </summary>
    float posCloseY = 1.43f;
    float posFarY = 1.383f;
    float posCloseZ = -1.4f;
    float posFarZ = -1.54f;
}
