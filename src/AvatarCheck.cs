using System.Collections.Generic;
using UnityEngine;
using VRM;

/// <summary>
/// Checks that a model from an avatar file has what the loader and preview rely on: a humanoid
/// animator with head and feet, the VRM meta and the blendshape proxy.
/// </summary>
public static class AvatarCheck
{
    public static bool CheckAvatar(GameObject avatar, out string report)
    {
        var problems = new List<string>();
        if (avatar == null)
        {
            report = "The file holds no avatar.";
            return false;
        }
        Animator animator = avatar.GetComponent<Animator>();
        if (animator == null || !animator.isHuman)
        {
            problems.Add("The avatar has no humanoid Animator.");
        }
        else
        {
            foreach (HumanBodyBones bone in new[] { HumanBodyBones.Hips, HumanBodyBones.Head, HumanBodyBones.LeftFoot, HumanBodyBones.RightFoot })
            {
                if (animator.GetBoneTransform(bone) == null)
                    problems.Add("The humanoid bone " + bone + " is missing.");
            }
        }
        VRMMeta meta = avatar.GetComponent<VRMMeta>();
        if (meta == null || meta.Meta == null)
            problems.Add("The avatar has no VRM meta information.");
        if (avatar.GetComponent<VRMBlendShapeProxy>() == null)
            problems.Add("The avatar has no VRM blendshape proxy.");
        report = string.Join("\n", problems);
        return problems.Count == 0;
    }
}
