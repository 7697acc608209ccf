/// <summary>Registers its own hotkeys again whenever the hotkey manager is cleared.</summary>
public interface IHotkeySelfRegistrant
{
    void HotkeyNotifyClear();
}
