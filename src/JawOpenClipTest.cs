/*
 * Poses the jaw from a sampled frame of the clip in Update, then writes that rotation back in
 * LateUpdate, after the Animator has run, so the sampled pose is what shows.
 */
using UnityEngine;

public class JawOpenClipTest : MonoBehaviour {
    public AnimationClip clip;
    [Range(0,1)]
    public float time;
    private Quaternion rot;
    private Transform jawBone;

    void Start() {
        Animator animator = GetComponent<Animator>();
        jawBone = animator.GetBoneTransform(HumanBodyBones.Jaw);
    }

    void Update() {
        // The sample time is the time field divided by the clip's frame rate.
        clip.SampleAnimation(gameObject, time/clip.frameRate);
        rot = jawBone.localRotation;
    }
    
    void LateUpdate() {
        jawBone.localRotation = rot;
    }
}
