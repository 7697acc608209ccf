/*
 * Resets all calibration data after a Win32 yes/no warning box confirms it. Every expression the
 * OpenSeeExpression reports has its data cleared in turn, then the model is retrained with no
 * current expression. The configured model file is emptied and SaveCurrent loses its path, so
 * quick-save stays disabled until a new save-as. The unsaved-changes flag is cleared as well.
 */
using OpenSee;
using UnityEngine;
using UnityEngine.UI;

public class Reset : MonoBehaviour
{
    public OpenSeeExpression openSeeExpression;
    public SaveCurrent saveCurrent;
    public Button saveCurrentButton;

    /// <summary>
    /// Win32 MessageBox style flags, combined with OR below, and the return code for Yes.
    /// </summary>
    private const uint MB_YESNO = 0x00000004;
    private const uint MB_ICONWARNING = 0x00000030;
    private const uint MB_TASKMODAL = 0x00002000;
    private const int IDYES = 6;

    void Start()
    {
        Button button = GetComponent<Button>();
        button.onClick.AddListener(OnClick);
    }

    void OnClick()
    {
        int res = QuitCheck.MessageBox(QuitCheck.GetActiveWindow(), "Do you really want to reset your current calibration data? Unsaved data will be lost.", "Confirm reset", MB_YESNO | MB_TASKMODAL | MB_ICONWARNING);

        // Any answer other than Yes, including closing the box, leaves everything untouched.
        if (res != IDYES)
            return;

        foreach(string expression in openSeeExpression.GetExpressions())
        {
            // Each expression is made the calibration expression before ClearExpression is called
            // on it.
            openSeeExpression.calibrationExpression = expression;
            openSeeExpression.ClearExpression();
        }
        openSeeExpression.expression = "";
        openSeeExpression.TrainModel();

        VSFConfig.SetConfig("ModelFile", "");

        saveCurrent.path = "";
        saveCurrentButton.interactable = false;
        QuitCheck.dirty = false;
    }
}
