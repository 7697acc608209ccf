/*
 * Resizes its own RectTransform each frame so its height equals the summed heights of its active
 * children plus the layout group's spacing between them; the width stays as it is.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdjustVerticalLayoutSize : MonoBehaviour {
    public bool allowNoHeight;
    private RectTransform rect;
    private VerticalLayoutGroup layout;

    void Start() {
        rect = GetComponent<RectTransform>();
        layout = GetComponent<VerticalLayoutGroup>();
        UpdateSize();
    }
    /// <summary>
    /// Example: active children of height 20, 30 and 40 with spacing 5 give 20+5+30+5+40 = 100.
    /// Spacing is added only between counted children, and inactive children are skipped.
    /// </summary>
    public void UpdateSize() {
        float y = 0;
        bool first = true;
        // Lets UpdateSize run before Start by fetching the components on demand.
        if (rect == null) {
            Start();
        }
        for (int i = 0; i < rect.childCount; i++) {
            Transform child = rect.transform.GetChild(i);
            if (child.gameObject.activeSelf) {
                if (!first) {
                    y += layout.spacing;
                }
                first = false;
                RectTransform childRect = child.gameObject.GetComponent<RectTransform>();
                y += childRect.rect.height;
            }
        }
        // Unless allowNoHeight is set, a near-zero total leaves the previous size in place.
        if (!allowNoHeight && y < 0.1f) {
            return;
        }
        rect.sizeDelta = new Vector2(rect.rect.width, y);
    }
    void Update() {
        UpdateSize();
    }
}
