using System.Collections.Generic;
using RootMotion.FinalIK;
using UnityEngine;

/// <summary>
/// Drives a loaded model's VRIK and twist relaxers by hand. The loader adds them disabled, so they
/// only move once the model is set up: after wait frames, every frame while runIK is on.
/// </summary>
public class IKRunner : MonoBehaviour
{
    public VRIK ik;
    public int wait = 0;
    public List<TwistRelaxer> twistRelaxers = new List<TwistRelaxer>();
    public bool runIK = true;

    void LateUpdate()
    {
        if (wait > 0)
        {
            wait--;
            return;
        }
        // A model that failed to load leaves destroyed references behind; they are skipped.
        if (!runIK || ik == null || ik.enabled)
            return;
        ik.solver.Update();
        foreach (TwistRelaxer twistRelaxer in twistRelaxers)
        {
            if (twistRelaxer == null)
                continue;
            foreach (TwistSolver twistSolver in twistRelaxer.twistSolvers)
                twistSolver.Relax();
        }
    }
}
