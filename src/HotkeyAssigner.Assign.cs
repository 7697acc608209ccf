/*
 * Clicking the field arms listening and records which keys are already down, so Update only takes
 * keys that go down after the click. A fresh Escape clears the hotkey, and a fresh good key is
 * packed with the modifiers held at that moment. Assign stores the value, decodes it into the
 * expression found through Holder and registers it again with the manager. The manager only fires
 * that hotkey itself when no holder is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The hotkey field of an expression row: a click makes it take the next key pressed, with the
/// modifiers held then; Escape clears the hotkey. The packed hotkey is saved under
/// Hotkey&lt;trigger&gt; (-1 for none) and registered again.
/// </summary>
public partial class HotkeyAssigner : IPointerClickHandler
{
    public ExpressionName expressionName;
    public Text label;
    /// <summary>Another keeper of the expression (the Leap toggle's actions), which registers its own hotkeys.</summary>
    public MonoBehaviour holder;
    bool listening;
    readonly bool[] wasDown = new bool[256];

    void Start()
    {
        ShowHotkey();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        listening = true;
        // Without this snapshot, a key held while clicking would count as a press at once. It only
        // counts after it is released and pressed again.
        for (int key = 0; key < 256; key++)
            wasDown[key] = HotkeyManager.IsDown(key);
        label.text = "...";
    }

    void Update()
    {
        if (!listening)
            return;
        for (int key = 1; key < 256; key++)
        {
            bool down = HotkeyManager.IsDown(key);
            // A press is an up-to-down change since the last poll. This is also why the snapshot
            // above matters.
            bool pressed = down && !wasDown[key];
            wasDown[key] = down;
            if (!pressed)
                continue;
            // A fresh key that is neither Escape nor good, such as a mouse button or a lone
            // modifier, is skipped, and listening goes on.
            if (key == 0x1B)
                Assign(-1);
            else if (expressionName.hotkeyManager.IsGoodKey(key))
                Assign(HotkeyManager.ToHotkey(key, HotkeyManager.IsDown(0x10), HotkeyManager.IsDown(0x11), HotkeyManager.IsDown(0x12)));
            // Assign has ended listening, so a second key that went down in the same frame is not
            // taken as well.
            if (!listening)
                return;
        }
    }

    void Assign(int packed)
    {
        listening = false;
        VSFConfig.SetConfig("Hotkey" + expressionName.expression, packed);
        var expression = Holder.GetExpression(expressionName.expression);
        if (expression != null)
        {
            // With packed -1 the hotkey stays -1, and Register then only removes the old entry,
            // because -1 is not a good key.
            expression.hotkey = -1;
            if (packed >= 0)
                expressionName.hotkeyManager.FromHotkey(packed, out expression.hotkey, out expression.shiftKey, out expression.ctrlKey, out expression.altKey);
            // A set holder watches the key itself, so the manager gets trigger false for it.
            expressionName.hotkeyManager.Register(expression, expression.hotkey, expression.shiftKey, expression.ctrlKey, expression.altKey, holder == null);
        }
        ShowHotkey();
    }

    IExpressionHolder Holder { get { return holder as IExpressionHolder ?? expressionName.openSeeVRMDriver; } }

    void ShowHotkey()
    {
        var expression = expressionName != null ? Holder.GetExpression(expressionName.expression) : null;
        if (label == null || expression == null)
            return;
        // For example, a packed 0x341 decodes to key 0x41 with Shift and Ctrl set, and the label
        // shows "Ctrl+Shift+A".
        label.text = expression.hotkey < 0 ? "None" : (expression.ctrlKey ? "Ctrl+" : "") + (expression.shiftKey ? "Shift+" : "") + (expression.altKey ? "Alt+" : "") + KeyName(expression.hotkey);
    }

    static string KeyName(int key)
    {
        if ((key >= 0x30 && key <= 0x39) || (key >= 0x41 && key <= 0x5A))
            return ((char)key).ToString();
        // Codes 0x70 to 0x87 become F1 to F24. For example, 0x70 - 0x6F gives F1.
        if (key >= 0x70 && key <= 0x87)
            return "F" + (key - 0x6F);
        if (key >= 0x60 && key <= 0x69)
            return "Num" + (key - 0x60);
        // Any other code is shown in hex. For example, 0x20 becomes "0x20".
        return "0x" + key.ToString("X2");
    }
}
