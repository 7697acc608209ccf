/*
 * Builds an avatar's expression list from its VRM blend shape clips. Each chosen clip becomes an
 * expression whose settings are read from config keys formed by a prefix plus its trigger, and its
 * hotkey is registered. The list is then ordered with the standard triggers first and the rest
 * alphabetical, handed to the driver, and mirrored by one instantiated config object per
 * expression. Clips whose upper-cased name is in the skip list of eye, brow, cheek, nose, jaw,
 * mouth and viseme shapes never become expressions.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using VRM;
using UnityEngine;

public class ExpressionSetup : MonoBehaviour
{
    public OpenSeeVRMDriver openSeeVRMDriver;
    public HotkeyManager hotkeyManager;
    public Transform configContainer;
    public GameObject configPrefab;
    /// <summary>
    /// Holds upper-case names, which are compared against upper-cased clip names.
    /// </summary>
    HashSet<string> skipList;
    VRMBlendShapeProxy vrmBlendShapeProxy;

    /// <summary>
    /// Starts from defaults and lets each config key override one setting. An empty config value
    /// keeps the default.
    /// </summary>
    private OpenSeeVRMDriver.OpenSeeVRMExpression SetupExpression(BlendShapePreset preset, string blendShapeName, string trigger)
    {
        OpenSeeVRMDriver.OpenSeeVRMExpression expression;
        bool additive = true;
        float eyebrow = 1.0f;
        bool allowMouth = true;
        bool allowBlink = true;
        int hotkeyKey = -1;
        bool hotkeyShift = false;
        bool hotkeyControl = false;
        bool hotkeyAlt = false;
        bool isToggle = true;
        float transition = 120;
        // Config keys and the resulting trigger use the sanitised name. For example, "MY FACE"
        // becomes "MY_FACE".
        trigger = Regex.Replace(trigger, "[= ;#]", "_");
        Dictionary<string,int> defaultHotkeys = new Dictionary<string, int>
        {
            {"neutral", 112},
            {"fun", 113},
            {"angry", 114},
            {"joy", 115},
            {"sorrow", 116},
            {"surprise", 117}
        };
        // The six standard triggers get a Ctrl+Shift hotkey and default to non-additive. Other
        // triggers default to additive with no hotkey.
        if (defaultHotkeys.ContainsKey(trigger))
        {
            hotkeyKey = defaultHotkeys[trigger];
            hotkeyShift = true;
            hotkeyControl = true;
            hotkeyAlt = false;
            additive = false;
        }
        string additiveStr = VSFConfig.GetConfig("Additive" + trigger, "");
        // Neutral always stays non-additive. For other triggers, any value except "1", such as
        // "0", means non-additive.
        if (additiveStr != "" && preset != BlendShapePreset.Neutral) // ignore for Neutral
        {
            additive = additiveStr == "1";
        }
        string blink = VSFConfig.GetConfig("Blink" + trigger, "");
        if (blink != "")
        {
            allowBlink = blink == "1";
        }
        string eyebrowStr = VSFConfig.GetConfig("Eyebrow" + trigger, "");
        if (eyebrowStr != "")
        {
            // Any value other than "1" turns eyebrow influence fully off.
            if (eyebrowStr == "1")
                eyebrow = 1.0f;
            else
                eyebrow = 0.0f;
        }
        string mouth = VSFConfig.GetConfig("Mouth" + trigger, "");
        if (mouth != "")
        {
            allowMouth = mouth == "1";
        }
        string transitionStr = VSFConfig.GetConfig("Transition" + trigger, "");
        float transitionResult;
        // The value must parse and lie in 0 to 20000. Otherwise the default of 120 stays.
        if (transitionStr != "" && Utility.ParseFloat(transitionStr, out transitionResult) && transitionResult >= 0f && transitionResult <= 20000f)
        {
            transition = transitionResult;
        }
        string toggleStr = VSFConfig.GetConfig("IsToggle" + trigger, "");
        if (toggleStr != "")
        {
            isToggle = toggleStr == "1";
        }
        string hotkeySerialized = VSFConfig.GetConfig("Hotkey" + trigger, "");
        int hotkey;
        // A negative stored value removes even a default hotkey. An unparsable value, or one
        // IsGoodKey rejects, keeps the current hotkey.
        if (hotkeySerialized != "" && int.TryParse(hotkeySerialized, out hotkey))
        {
            if (hotkey < 0)
            {
                hotkeyKey = -1;
            }
            else if (hotkeyManager.IsGoodKey(hotkey))
            {
                hotkeyManager.FromHotkey(hotkey, out hotkeyKey, out hotkeyShift, out hotkeyControl, out hotkeyAlt);
            }
        }
        // Unknown-preset clips are identified by blend shape name, and the other presets by preset
        // value. Neutral gets a weight of 50 instead of 1.
        if (preset == BlendShapePreset.Unknown)
            expression = new OpenSeeVRMDriver.OpenSeeVRMExpression(trigger, blendShapeName, additive, 1f, 1f, eyebrow, allowMouth, allowBlink, hotkeyKey, hotkeyShift, hotkeyControl, hotkeyAlt, isToggle, 1.0f, transition);
        else
        {
            float weight = 1f;
            if (preset == BlendShapePreset.Neutral)
                weight = 50f;
            expression = new OpenSeeVRMDriver.OpenSeeVRMExpression(trigger, preset, additive, 1f, 1f, eyebrow, allowMouth, allowBlink, hotkeyKey, hotkeyShift, hotkeyControl, hotkeyAlt, isToggle, weight, transition);
        }
        // Registration happens after construction so the manager holds the final expression
        // object.
        if (hotkeyManager.IsGoodKey(hotkeyKey))
            hotkeyManager.Register(expression, hotkeyKey, hotkeyShift, hotkeyControl, hotkeyAlt);
        return expression;
    }

    public void SetupExpressions(GameObject avatar)
    {
        // Hotkeys are cleared first because every SetupExpression call registers again.
        hotkeyManager.Clear();
        // Surprise has no entry here, so it can only come from Unknown clips named SURPRISED or
        // SURPRISE.
        Dictionary<BlendShapePreset, string> presetToTrigger = new Dictionary<BlendShapePreset, string>
        {
            {BlendShapePreset.Neutral, "neutral"},
            {BlendShapePreset.Fun, "fun"},
            {BlendShapePreset.Angry, "angry"},
            {BlendShapePreset.Joy, "joy"},
            {BlendShapePreset.Sorrow, "sorrow"},
        };
        HashSet<string> seen = new HashSet<string>();
        vrmBlendShapeProxy = avatar.GetComponent<VRMBlendShapeProxy>();
        // Returns before the driver's expressions or the config list are replaced.
        if (vrmBlendShapeProxy == null || vrmBlendShapeProxy.BlendShapeAvatar == null)
        {
            QuitCheck.MessageBox(QuitCheck.GetActiveWindow(), "The model is missing a 'VRM Blend Shape Proxy' component or no 'Blend Shape Avatar' is assigned. Expressions and face animation will not work correctly.", "Error", 0x10 | 0x2000);
            return;
        }
        List<BlendShapeClip> clips = vrmBlendShapeProxy.BlendShapeAvatar.Clips;
        // Computed before the loop so that a SURPRISE clip takes the "surprise" trigger only when
        // no SURPRISED clip exists anywhere in the list, whatever the clip order.
        bool hasSurprised = clips.Exists(c => c != null && c.Preset == BlendShapePreset.Unknown && c.BlendShapeName.ToUpper() == "SURPRISED");
        List<OpenSeeVRMDriver.OpenSeeVRMExpression> expressions = new List<OpenSeeVRMDriver.OpenSeeVRMExpression>();
        // Neutral is always added, with an empty blend shape name, even if the model has no
        // Neutral clip. Marking it seen stops a Neutral clip from adding it twice.
        expressions.Add(SetupExpression(BlendShapePreset.Neutral, "", "neutral"));
        seen.Add("neutral");
        // add preset expressions
        foreach (BlendShapeClip clip in clips)
        {
            if (clip == null)
                continue;
            if (presetToTrigger.ContainsKey(clip.Preset))
            {
                string trigger = presetToTrigger[clip.Preset];
                // Only the first clip of each preset is used.
                if (!seen.Contains(trigger))
                {
                    expressions.Add(SetupExpression(clip.Preset, clip.BlendShapeName, trigger));
                    seen.Add(trigger);
                }
            }
            else if (clip.Preset == BlendShapePreset.Unknown && clip.BlendShapeName.ToUpper() == "SURPRISED")
            {
                if (!seen.Contains("surprise"))
                {
                    expressions.Add(SetupExpression(BlendShapePreset.Unknown, clip.BlendShapeName, "surprise"));
                    seen.Add("surprise");
                }
            }
            else if (clip.Preset == BlendShapePreset.Unknown && !seen.Contains(clip.BlendShapeName.ToUpper()) && !skipList.Contains(clip.BlendShapeName.ToUpper()))
            {
                // Example: a clip "Surprise" with no SURPRISED clip gets the trigger "surprise"
                // but is marked seen as "SURPRISE". A clip "Wink" gets "WINK".
                expressions.Add(SetupExpression(BlendShapePreset.Unknown, clip.BlendShapeName, clip.BlendShapeName.ToUpper() == "SURPRISE" && !hasSurprised ? "surprise" : clip.BlendShapeName.ToUpper()));
                seen.Add(clip.BlendShapeName.ToUpper());
            }
        }
        // sort nicely
        Dictionary<string, OpenSeeVRMDriver.OpenSeeVRMExpression> expressionsDict = new Dictionary<string, OpenSeeVRMDriver.OpenSeeVRMExpression>();
        foreach (OpenSeeVRMDriver.OpenSeeVRMExpression expression in expressions)
        {
            // A clip named SURPRISE with no SURPRISED clip is set up (and its settings read) as
            // lower-case surprise already, so it sorts with the standard expressions.
            if (expression.trigger.ToUpper() == "SURPRISE" && seen.Contains("SURPRISE") && !seen.Contains("surprise"))
                expression.trigger = "surprise";//present ARKit SURPRISE expression as surprise instead
            // Keys are the final triggers, and Dictionary.Add throws if two expressions share one.
            expressionsDict.Add(expression.trigger, expression);
        }
        // The seen set and the list are reused to record which triggers have already been placed
        // in the final order.
        seen.Clear();
        expressions.Clear();
        // Standard triggers come first in this fixed order, skipping any the avatar lacks.
        foreach (string trigger in new string[]{"neutral", "fun", "angry", "joy", "sorrow", "surprise"})
        {
            if (expressionsDict.ContainsKey(trigger))
            {
                expressions.Add(expressionsDict[trigger]);
                seen.Add(trigger);
            }
        }
        List<OpenSeeVRMDriver.OpenSeeVRMExpression> expressionRemainder = new List<OpenSeeVRMDriver.OpenSeeVRMExpression>();
        foreach (KeyValuePair<string,OpenSeeVRMDriver.OpenSeeVRMExpression> kvp in expressionsDict)
        {
            if (!seen.Contains(kvp.Key))
            {
                seen.Add(kvp.Key);
                expressionRemainder.Add(kvp.Value);
            }
        }
        // The remaining triggers sort by string.CompareTo, which is culture-sensitive.
        expressionRemainder.Sort((x,y) => x.trigger.CompareTo(y.trigger));
        expressions.AddRange(expressionRemainder);
        // The map is rebuilt only after the new array is assigned.
        openSeeVRMDriver.expressions = expressions.ToArray();
        openSeeVRMDriver.InitExpressionMap();

        foreach (Transform child in configContainer)
        {
            // Destroy takes effect at the end of the frame, so DetachChildren removes the old
            // objects from the container right away and leaves only the new ones.
            Destroy(child.gameObject);
        }
        configContainer.DetachChildren();
        foreach (OpenSeeVRMDriver.OpenSeeVRMExpression expression in expressions)
        {
            // The prefab must carry an ExpressionName component, because GetComponent would
            // otherwise return null here.
            GameObject expressionObject = Instantiate(configPrefab, configContainer);
            ExpressionName expressionConfig = expressionObject.GetComponent<ExpressionName>();
            expressionConfig.expression = expression.trigger;
            expressionConfig.openSeeVRMDriver = openSeeVRMDriver;
            expressionConfig.hotkeyManager = hotkeyManager;
        }
    }

    /// <summary>
    /// Entries must be upper case to match the ToUpper comparisons in SetupExpressions.
    /// </summary>
    public ExpressionSetup()
    {
        skipList = new HashSet<string>();
        skipList.Add("BROWINNERUP");
        skipList.Add("BROWDOWNLEFT");
        skipList.Add("BROWDOWNRIGHT");
        skipList.Add("BROWOUTERUPLEFT");
        skipList.Add("BROWOUTERUPRIGHT");
        skipList.Add("BLINK");
        skipList.Add("BLINK_L");
        skipList.Add("BLINK_R");
        skipList.Add("EYELOOKUPLEFT");
        skipList.Add("EYELOOKUPRIGHT");
        skipList.Add("EYELOOKDOWNLEFT");
        skipList.Add("EYELOOKDOWNRIGHT");
        skipList.Add("EYELOOKINLEFT");
        skipList.Add("EYELOOKINRIGHT");
        skipList.Add("EYELOOKOUTLEFT");
        skipList.Add("EYELOOKOUTRIGHT");
        skipList.Add("EYEBLINKLEFT");
        skipList.Add("EYEBLINKRIGHT");
        skipList.Add("EYESQUINTRIGHT");
        skipList.Add("EYESQUINTLEFT");
        skipList.Add("EYEWIDELEFT");
        skipList.Add("EYEWIDERIGHT");
        skipList.Add("CHEEKSQUINTLEFT");
        skipList.Add("CHEEKSQUINTRIGHT");
        skipList.Add("NOSESNEERLEFT");
        skipList.Add("NOSESNEERRIGHT");
        skipList.Add("A");
        skipList.Add("I");
        skipList.Add("U");
        skipList.Add("E");
        skipList.Add("O");
        skipList.Add("SIL");
        skipList.Add("CH");
        skipList.Add("DD");
        skipList.Add("FF");
        skipList.Add("KK");
        skipList.Add("NN");
        skipList.Add("PP");
        skipList.Add("RR");
        skipList.Add("SS");
        skipList.Add("TH");
        skipList.Add("JAWOPEN");
        skipList.Add("JAWFORWARD");
        skipList.Add("JAWLEFT");
        skipList.Add("JAWRIGHT");
        skipList.Add("MOUTHFUNNEL");
        skipList.Add("MOUTHPUCKER");
        skipList.Add("MOUTHLEFT");
        skipList.Add("MOUTHRIGHT");
        skipList.Add("MOUTHROLLUPPER");
        skipList.Add("MOUTHROLLLOWER");
        skipList.Add("MOUTHSHRUGUPPER");
        skipList.Add("MOUTHSHRUGLOWER");
        skipList.Add("MOUTHCLOSE");
        skipList.Add("MOUTHSMILELEFT");
        skipList.Add("MOUTHSMILERIGHT");
        skipList.Add("MOUTHFROWNLEFT");
        skipList.Add("MOUTHFROWNRIGHT");
        skipList.Add("MOUTHDIMPLELEFT");
        skipList.Add("MOUTHDIMPLERIGHT");
        skipList.Add("MOUTHUPPERUPLEFT");
        skipList.Add("MOUTHUPPERUPRIGHT");
        skipList.Add("MOUTHLOWERDOWNLEFT");
        skipList.Add("MOUTHLOWERDOWNRIGHT");
        skipList.Add("MOUTHPRESSLEFT");
        skipList.Add("MOUTHPRESSRIGHT");
        skipList.Add("MOUTHSTRETCHLEFT");
        skipList.Add("MOUTHSTRETCHRIGHT");
    }
}
