// Stand-in for the paint package's paintable part of a model: it only keeps whether the model is ready to be painted on.
using UnityEngine;

public class DokoDemoPainterPaintable : MonoBehaviour
{
    public bool modelReady;
}
