/// <summary>
/// Told by the iPhone face-tracking receiver whenever its state changes: whether it runs, and
/// which of blendshapes, eyes and head it takes over, and whether hybrid lip sync is on.
/// </summary>
public interface IFMDisabler
{
    void Notify(bool enabled, bool blendshapes, bool eyes, bool head, bool hybridLipsync);
}
