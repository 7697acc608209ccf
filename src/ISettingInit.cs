/// <summary>
/// A setting control that restores its stored value; TriggerInits runs every one once on the first
/// frame, closed panels included.
/// </summary>
public interface ISettingInit
{
    void SettingInit();
}
