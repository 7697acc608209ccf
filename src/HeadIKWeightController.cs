using UnityEngine;

/// <summary>
/// Keeps the head IK weight of the loaded avatar up while some tracking source is alive: the face
/// tracker's packets (while checkOpenSee) or the alive signals of other receivers. When none has
/// been seen for timeout seconds the weight falls back to 0 over fadeTime, so the head returns to
/// its animated pose, and it rises again as soon as a source is back.
/// </summary>
public class HeadIKWeightController : MonoBehaviour
{
    public OpenSee.OpenSee openSee;
    public AvatarLoader avatarLoader;
    public bool checkOpenSee = true;
    public float timeout = 1f;
    public float fadeTime = 0.5f;
    public float weight = 1f;

    float lastAlive = float.NegativeInfinity;
    int lastPackets;

    public void SetAliveSignal()
    {
        lastAlive = Time.time;
    }

    void Update()
    {
        if (checkOpenSee && openSee != null && openSee.receivedPackets != lastPackets)
            SetAliveSignal();
        lastPackets = openSee != null ? openSee.receivedPackets : 0;
        float target = Time.time - lastAlive <= timeout ? 1f : 0f;
        weight = Mathf.MoveTowards(weight, target, fadeTime > 0f ? Time.deltaTime / fadeTime : 1f);
        if (avatarLoader != null && avatarLoader.vrik != null)
        {
            avatarLoader.vrik.solver.spine.positionWeight = weight;
            avatarLoader.vrik.solver.spine.rotationWeight = weight;
        }
    }
}
