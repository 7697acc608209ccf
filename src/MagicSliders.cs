/*
 * Gives sliders a shared value display while they are dragged and a double-click reset to their
 * default value. ApplyMagic registers a slider once, records its default and attaches a hidden
 * pointer handler. All state is static, so the display set in Start serves every slider, and
 * display calls made before Start do nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MagicSliders : MonoBehaviour
{
    public SliderDisplay sliderDisplay;
    static Dictionary<Slider, float> defaultValues = new Dictionary<Slider, float>();
    static SliderDisplay display = null;

    static Slider lastClickSlider = null;
    static float lastClickTime = -100;

    static bool StoreDefaultValue(Slider slider)
    {
        // A slider without a defaults provider gets an error log and no reset or pointer handler.
        IDefaultableFloat defaultable = slider.GetComponent<IDefaultableFloat>();
        if(defaultable == null) {
            Debug.LogError("Not found on "+Utility.GetGameObjectPath(slider.transform));
            return false;
        }
        defaultValues[slider] = defaultable.GetDefault();
        return true;
    }

    public static void SetDisplay (bool active)
    {
        if(display == null) return;
        display.SetActive(active);
    }
    public static void UpdateSliderDisplay (Slider slider)
    {
        if(display == null) return;
        display.UpdateDisplay(slider);
    }

    public static void CheckDoubleClick(Slider slider)
    {
        // Example: releases at 10.0 s and 10.4 s on the same slider reset it, since 10.0 < 10.4 ≤
        // 10.5. Two releases in the same frame share one Time.time and do not count. Clearing
        // lastClickSlider makes a third quick release start a new pair.
        if(lastClickSlider == slider && lastClickTime < Time.time && (lastClickTime + 0.5f) >= Time.time)
        {
            if( ! defaultValues.ContainsKey(slider))
            {
                if( ! StoreDefaultValue(slider)) return;
            }
            slider.value = defaultValues[slider];
            lastClickSlider = null;
            return;
        }
        lastClickSlider = slider;
        lastClickTime = Time.time;
    }

	public static void ApplyMagic(Slider slider)
	{
        if(defaultValues.ContainsKey(slider)) return;
        slider.onValueChanged.AddListener((float n) => UpdateSliderDisplay(slider));
        if(StoreDefaultValue(slider))
        {
            var magic = slider.gameObject.AddComponent<MagicSliderEvent>();
            magic.slider = slider;
            // The handler is hidden from the inspector and never saved, so it exists only at
            // runtime.
            magic.hideFlags = HideFlags.HideInInspector | HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
        }
	}

    public class MagicSliderEvent : MonoBehaviour , IPointerUpHandler, IEventSystemHandler, IPointerDownHandler
    {
        public Slider slider;

        public void OnPointerDown(PointerEventData eventData)
        {
            MagicSliders.UpdateSliderDisplay(slider);
            MagicSliders.SetDisplay(true);
        }
        public void OnPointerUp(PointerEventData eventData)
        {
            MagicSliders.CheckDoubleClick(slider);
            MagicSliders.SetDisplay(false);
        }


    }

    public static void Initialize()
    {
        var all = Glitchers.FindInterfaces.Find<Slider>();
        foreach(Slider slider in all)
        {
            ApplyMagic(slider);
        }
    }

    void Start()
    {
        display = sliderDisplay;
    }
}
