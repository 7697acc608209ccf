/// <summary>
/// What the VMC receiver takes over from the driver while it mixes received and local tracking.
/// </summary>
public partial class OpenSeeVRMDriver
{
    /// <summary>The received blendshapes win: the driver writes none.</summary>
    public bool skipApply;
    /// <summary>The received eye bones win: the driver leaves the eyes alone.</summary>
    public bool skipApplyEyes;
    public bool skipApplyJaw;
    /// <summary>Expressions stay applied while the blendshapes are received.</summary>
    public bool stillApplyExpressions;
}
