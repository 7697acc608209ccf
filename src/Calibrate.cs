/*
 * A button that trains the expression model, then shows its accuracy, or nothing if the accuracy
 * is not above zero. It also sets QuitCheck.dirty.
 */
using UnityEngine;
using UnityEngine.UI;

public class Calibrate : MonoBehaviour
{
    public OpenSee.OpenSeeExpression openSeeExpression;
    public Text accuracy;

    void Start() {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    void OnClick() {
        if (openSeeExpression == null)
            return;
        openSeeExpression.TrainModel();
        if (openSeeExpression.accuracy > 0.0f)
            accuracy.text = openSeeExpression.accuracy.ToString();
        else
            accuracy.text = "";
        QuitCheck.dirty = true;
    }
}
