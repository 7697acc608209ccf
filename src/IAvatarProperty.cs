/// <summary>
/// A setting that acts on the loaded avatar; the avatar loader initializes and applies every one
/// after loading a model.
/// </summary>
public interface IAvatarProperty
{
    void SettingInit();
    void ApplyChanges();
}
