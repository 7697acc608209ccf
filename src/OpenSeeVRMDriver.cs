/*
 * Drives one VRM face from OpenSee tracking in two stages that share the target fields.
 * RunEarlyUpdates, called by its owner, reads a packet only when its time differs from the last
 * one and turns it into blink, gaze, mouth and brow targets. LateUpdate eases the current weights
 * towards those targets every frame and writes them to the blendshape proxy and the eye bones.
 * Until a first packet arrives, lastTime stays -1 and LateUpdate writes no tracked values. Eye
 * bones keep the rotation first seen as their rest, and gaze is applied on top of it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VRM;

/// <summary>
/// Turns the newest tracking data of one face into the character's blink, gaze, mouth and brow
/// blendshape weights and eye-bone rotations. RunEarlyUpdates reads a new packet into targets;
/// LateUpdate eases towards them and writes them.
/// </summary>
public partial class OpenSeeVRMDriver : MonoBehaviour
{
    public OpenSee.OpenSee openSee;
    public int faceId = 0;
    public VRMBlendShapeProxy vrmBlendShapeProxy;
    public Transform leftEye;
    public Transform rightEye;

    // Blink: an eye openness at or below the closed threshold closes the eye fully, at or above the opened threshold opens it.
    public float eyeClosedThreshold = 0.4f;
    public float eyeOpenedThreshold = 0.825f;
    /// <summary>
    /// Share of the previous weight kept each frame: at 0.75 the blink moves a quarter of the way
    /// to its target per LateUpdate.
    /// </summary>
    public float blinkSmoothing = 0.75f;
    public bool linkBlinks = true;
    /// <summary>
    /// Only matters while linkBlinks is on, since unlinked eyes already move separately.
    /// </summary>
    public bool allowWinking = false;
    public bool autoBlink = false;
    public EyeBlinker eyeBlinker = new EyeBlinker();
    // Looking down: beyond lookDownPitch degrees the eyes are held open by lookDownAdjustment, or auto blinking takes over.
    public bool lookDownCompensation = true;
    public bool autoBlinkLookingDown = false;
    public float lookDownAdjustment = 0.5f;
    public float lookDownPitch = 15f;
    // Gaze: changes smaller than a tenth of the stabilizer are ignored.
    public bool gazeTracking = true;
    /// <summary>Set with model -1, whose 30 points carry no gaze.</summary>
    public bool only30Points;
    /// <summary>
    /// Degrees of eye-bone rotation per gaze unit, and also the blendshape scale as gazeStrength /
    /// 2.5, so the default gives scale 1.
    /// </summary>
    public float gazeStrength = 2.5f;
    public Vector2 gazeFactor = new Vector2(1f, 1f);
    public Vector2 gazeCenter = Vector2.zero;
    /// <summary>
    /// With 0.7 the target only moves when gaze changes by at least 0.07.
    /// </summary>
    public float gazeStabilizer = 0.7f;
    public float gazeSmoothing = 0.6f;
    // Mouth: values below the stabilizers count as closed.
    public float mouthStabilizer = 0.2f;
    public float mouthStabilizerWide = 0.3f;
    public float mouthSmoothing = 0.6f;
    // Brows: (brow height - eyebrowZero) * eyebrowSensitivity, weighted by eyebrowStrength.
    public float eyebrowStrength = 1f;
    public float eyebrowSensitivity = 1f;
    public float eyebrowZero = 0f;

    [Serializable]
    public class EyeBlinker
    {
        public bool smoothBlink = true;
        public float interval = 4f;
        public float duration = 0.2f;
        /// <summary>
        /// Start time of the next blink; -1 means none is scheduled yet.
        /// </summary>
        float next = -1f;
        /// <summary>
        /// Fixed seed, so the blink gaps follow the same sequence every run.
        /// </summary>
        readonly System.Random random = new System.Random(1);

        /// <summary>How closed the eyes are at a time: one blink about every interval seconds.</summary>
        public float Closure(float now)
        {
            // Schedules anew on the first call or once the blink is over; the gap is 0.5 to 1.5
            // intervals, 2 to 6 s with interval 4.
            if (next < 0f || now >= next + duration)
                next = now + interval * (0.5f + (float)random.NextDouble());
            if (now < next)
                return 0f;
            // The sine climbs from 0 to fully closed at half the duration and back to 0.
            return smoothBlink ? Mathf.Sin((now - next) / duration * Mathf.PI) : 1f;
        }
    }

    double lastTime = -1;
    float blinkTargetL, blinkTargetR, blinkL, blinkR;
    bool blinkLinked = true, lookingDown;
    Vector2 gazeTarget, gaze;
    float mouthTarget, wideTarget, mouth, wide, brow;
    /// <summary>
    /// Rotations are rebuilt from this rest every frame, so gaze does not add up from frame to
    /// frame.
    /// </summary>
    readonly Dictionary<Transform, Quaternion> eyeRest = new Dictionary<Transform, Quaternion>();

    float Closure(float open)
    {
        // Thresholds that meet or cross would give a zero or negative range, so this falls back to
        // a hard switch.
        if (eyeOpenedThreshold <= eyeClosedThreshold)
            return open <= eyeClosedThreshold ? 1f : 0f;
        // Example: open 0.6 with the defaults gives (0.825 - 0.6) / 0.425 ≈ 0.53 closed.
        return Mathf.Clamp01((eyeOpenedThreshold - open) / (eyeOpenedThreshold - eyeClosedThreshold));
    }

    static float Stabilize(float value, float stabilizer)
    {
        // Maps stabilizer..1 onto 0..1; 0.5 with stabilizer 0.2 gives 0.375; a stabilizer of 1 or
        // more would divide by zero or less, so it yields 0.
        return stabilizer >= 1f ? 0f : Mathf.Clamp01((value - stabilizer) / (1f - stabilizer));
    }

    public void RunEarlyUpdates()
    {
        var d = openSee != null ? openSee.GetOpenSeeData(faceId) : null;
        // No packet, or the same one again, leaves every target as it was.
        if (d == null || d.time == lastTime)
            return;
        lastTime = d.time;

        // DeltaAngle maps the 0..360 Euler angle to -180..180, so a slight upward tilt of 350
        // becomes -10; positive pitch counts as looking down.
        float pitch = Mathf.DeltaAngle(0f, d.rotation.eulerAngles.x);
        lookingDown = lookDownCompensation && pitch > lookDownPitch;
        // The lift ramps in over 15 degrees past lookDownPitch: at 22.5 degrees with defaults, 0.5
        // × 0.5 = 0.25 is added to both openness values.
        float lift = lookingDown ? lookDownAdjustment * Mathf.Clamp01((pitch - lookDownPitch) / 15f) : 0f;
        blinkTargetL = Closure(d.leftEyeOpen + lift);
        blinkTargetR = Closure(d.rightEyeOpen + lift);
        bool wink = allowWinking && Mathf.Abs(blinkTargetL - blinkTargetR) > 0.5f;
        blinkLinked = linkBlinks && !wink;
        if (blinkLinked)
            blinkTargetL = blinkTargetR = Mathf.Max(blinkTargetL, blinkTargetR);

        Vector2 g = d.gaze - gazeCenter;
        if ((g - gazeTarget).magnitude >= gazeStabilizer * 0.1f)
            gazeTarget = g;

        mouthTarget = Stabilize(d.mouthOpen, mouthStabilizer);
        wideTarget = Stabilize(d.mouthWide, mouthStabilizerWide);
        brow = ((d.eyebrowLeft + d.eyebrowRight) / 2f - eyebrowZero) * eyebrowSensitivity;
    }

    void LateUpdate()
    {
        UpdateExpressions();
        UpdateLipSync();
        bool external = ApplyExternal();
        // In this case nothing further is written this frame, not even eye bones.
        if (external && iFacialMocapGaze) return;
        if (vrmBlendShapeProxy == null || lastTime < 0)
            return;
        if (autoBlink || (lookingDown && autoBlinkLookingDown))
        {
            // Timed blinks replace tracked closure and are written through the combined Blink
            // preset.
            blinkL = blinkR = eyeBlinker.Closure(Time.time);
            blinkLinked = true;
        }
        else
        {
            // Example: from 0 to target 1 with smoothing 0.75 this gives 0.25, then 0.4375.
            blinkL = Mathf.Lerp(blinkL, blinkTargetL, 1f - blinkSmoothing);
            blinkR = Mathf.Lerp(blinkR, blinkTargetR, 1f - blinkSmoothing);
        }
        mouth = Mathf.Lerp(mouth, mouthTarget, 1f - mouthSmoothing);
        wide = Mathf.Lerp(wide, wideTarget, 1f - mouthSmoothing);
        gaze = gazeTracking ? Vector2.Lerp(gaze, gazeTarget, 1f - gazeSmoothing) : Vector2.zero;

        // Skipping blendshapes still rotates the eye bones below.
        if (skipApply || external) goto eyes;
        // Only the combined Blink or the per-eye pair carries weight; the other is written as 0.
        Set(BlendShapePreset.Blink, blinkLinked ? blinkL : 0f);
        Set(BlendShapePreset.Blink_L, blinkLinked ? 0f : blinkL);
        Set(BlendShapePreset.Blink_R, blinkLinked ? 0f : blinkR);
        Set(BlendShapePreset.A, mouth);
        Set(BlendShapePreset.I, wide);
        float s = gazeStrength / 2.5f;
        // Each signed axis splits into two 0..1 shapes: gaze.x 0.3 gives LookRight 0.3 and
        // LookLeft 0.
        Set(BlendShapePreset.LookRight, Mathf.Clamp01(gaze.x * s));
        Set(BlendShapePreset.LookLeft, Mathf.Clamp01(-gaze.x * s));
        Set(BlendShapePreset.LookUp, Mathf.Clamp01(gaze.y * s));
        Set(BlendShapePreset.LookDown, Mathf.Clamp01(-gaze.y * s));
        float eyebrowStrength = this.eyebrowStrength * browFactor;
        // Raised brows feed BrowInnerUp, lowered ones both BrowDown shapes, each looked up by
        // name.
        vrmBlendShapeProxy.AccumulateValue(BlendShapeKey.CreateUnknown("BrowInnerUp"), Mathf.Clamp01(brow) * eyebrowStrength);
        vrmBlendShapeProxy.AccumulateValue(BlendShapeKey.CreateUnknown("BrowDownLeft"), Mathf.Clamp01(-brow) * eyebrowStrength);
        vrmBlendShapeProxy.AccumulateValue(BlendShapeKey.CreateUnknown("BrowDownRight"), Mathf.Clamp01(-brow) * eyebrowStrength);
        vrmBlendShapeProxy.Apply();

        eyes:
        Quaternion look = Quaternion.Euler(-gaze.y * gazeStrength * gazeFactor.y, gaze.x * gazeStrength * gazeFactor.x, 0f);
        foreach (var eye in new[] { leftEye, rightEye })
        {
            if (eye == null)
                continue;
            if (skipApplyEyes) break;
            if (!eyeRest.TryGetValue(eye, out var rest))
                eyeRest[eye] = rest = eye.localRotation;
            // Gaze rotation is applied in the bone's rest frame.
            eye.localRotation = rest * look;
        }
        ApplyExternalEyes();
    }

    void Set(BlendShapePreset preset, float value)
    {
        vrmBlendShapeProxy.AccumulateValue(BlendShapeKey.CreateFromPreset(preset), value * TrackingFactor(preset));
    }
}
