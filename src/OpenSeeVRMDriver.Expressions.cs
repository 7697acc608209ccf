/*
 * UpdateExpressions picks one current non-additive expression each frame: the hotkey toggle by
 * default, replaced by any held non-toggle one, and that by a detected one that maps to a
 * non-additive expression. Every expression's level moves towards 1 when active and 0 otherwise,
 * and only moving or raised levels are accumulated on the blendshape proxy. The same levels set
 * the blink, mouth and brow factors that TrackingFactor returns. InitExpressionMap must run
 * whenever expressions changes, since GetExpression reads its map; it also resets the fade levels,
 * the toggled additive set and the hotkey choice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VRM;

/// <summary>
/// Expressions: one non-additive expression at a time (from detection when it finds a known one,
/// else the one switched on by hotkey), additive ones on top. Each fades in and out over its
/// transition time (ms) through the blendshape proxy; its blink, mouth and eyebrow flags scale how
/// much tracking still moves those.
/// </summary>
public partial class OpenSeeVRMDriver : IExpressionHolder
{
    public OpenSeeVRMExpression[] expressions = new OpenSeeVRMExpression[0];
    public OpenSee.OpenSeeExpression openSeeExpression;
    public bool hotkeys = true;
    /// <summary>Each expression's weight this frame, rebuilt every frame.</summary>
    public Dictionary<BlendShapeKey, float> enabledExpressions = new Dictionary<BlendShapeKey, float>();

    Dictionary<string, OpenSeeVRMExpression> expressionMap = new Dictionary<string, OpenSeeVRMExpression>();
    /// <summary>
    /// The last fade level of each expression, from 0 to 1; an expression not yet in it counts as
    /// 0.
    /// </summary>
    readonly Dictionary<OpenSeeVRMExpression, float> levels = new Dictionary<OpenSeeVRMExpression, float>();
    /// <summary>
    /// Additive toggle expressions currently switched on by hotkey.
    /// </summary>
    readonly HashSet<OpenSeeVRMExpression> additiveOn = new HashSet<OpenSeeVRMExpression>();
    /// <summary>
    /// The non-additive toggle expression chosen by hotkey, or null when none is.
    /// </summary>
    OpenSeeVRMExpression hotkeyExpression;
    /// <summary>
    /// 1 leaves that part of tracking at full strength, 0 stops it; reset to 1 and rebuilt in each
    /// UpdateExpressions.
    /// </summary>
    float blinkFactor = 1f, mouthFactor = 1f, browFactor = 1f;

    [Serializable]
    public class OpenSeeVRMExpression
    {
        public string trigger;
        public BlendShapeKey blendShapeKey;
        public bool additive;
        public float errorWeight, customWeight;
        public float eyebrowWeight;
        public bool enableVisemes, enableBlinking;
        public int hotkey;
        public bool shiftKey, ctrlKey, altKey;
        public bool toggle;
        public float weight;
        public float transitionTime;
        /// <summary>Set while the hotkey is held.</summary>
        public bool triggered;

        public OpenSeeVRMExpression(string trigger, string blendShapeName, bool additive, float errorWeight, float customWeight, float eyebrowWeight, bool enableVisemes, bool enableBlinking, int hotkey, bool shiftKey, bool ctrlKey, bool altKey, bool toggle, float weight, float transitionTime)
            : this(trigger, BlendShapePreset.Unknown, additive, errorWeight, customWeight, eyebrowWeight, enableVisemes, enableBlinking, hotkey, shiftKey, ctrlKey, altKey, toggle, weight, transitionTime)
        {
            blendShapeKey = BlendShapeKey.CreateUnknown(blendShapeName);
        }

        public OpenSeeVRMExpression(string trigger, BlendShapePreset preset, bool additive, float errorWeight, float customWeight, float eyebrowWeight, bool enableVisemes, bool enableBlinking, int hotkey, bool shiftKey, bool ctrlKey, bool altKey, bool toggle, float weight, float transitionTime)
        {
            this.trigger = trigger;
            blendShapeKey = BlendShapeKey.CreateFromPreset(preset);
            this.additive = additive;
            this.errorWeight = errorWeight;
            this.customWeight = customWeight;
            this.eyebrowWeight = eyebrowWeight;
            this.enableVisemes = enableVisemes;
            this.enableBlinking = enableBlinking;
            this.hotkey = hotkey;
            this.shiftKey = shiftKey;
            this.ctrlKey = ctrlKey;
            this.altKey = altKey;
            this.toggle = toggle;
            this.weight = weight;
            this.transitionTime = transitionTime;
        }
    }

    public void InitExpressionMap()
    {
        expressionMap = new Dictionary<string, OpenSeeVRMExpression>();
        // With duplicate triggers the later expression in the array wins.
        foreach (var expression in expressions)
            expressionMap[expression.trigger] = expression;
        levels.Clear();
        additiveOn.Clear();
        hotkeyExpression = null;
    }

    public OpenSeeVRMExpression GetExpression(string trigger)
    {
        return trigger != null && expressionMap.TryGetValue(trigger, out var expression) ? expression : null;
    }

    /// <summary>A hotkey press: a toggle expression switches on or off; a non-additive one replaces the current one.</summary>
    public void TriggerExpression(OpenSeeVRMExpression expression)
    {
        // Non-toggle expressions act only through triggered while their key is held, so a press
        // changes nothing here.
        if (!expression.toggle)
            return;
        // Remove returns false when it was off, so the Add runs then; each press flips the state.
        if (expression.additive && !additiveOn.Remove(expression))
            additiveOn.Add(expression);
        else if (!expression.additive)
            hotkeyExpression = hotkeyExpression == expression ? null : expression;
    }

    bool IsActive(OpenSeeVRMExpression expression, OpenSeeVRMExpression current)
    {
        if (expression.additive)
            return additiveOn.Contains(expression) || (!expression.toggle && expression.triggered);
        return expression == current;
    }

    /// <summary>Fades the expressions, accumulates their weights on the proxy and sets the tracking factors.</summary>
    void UpdateExpressions()
    {
        if (vrmBlendShapeProxy == null)
            return;
        if (skipApply && !stillApplyExpressions)
            return;
        OpenSeeVRMExpression current = hotkeyExpression;
        // A later held expression in the array wins over earlier ones and over the hotkey choice.
        foreach (var expression in expressions)
            if (!expression.additive && !expression.toggle && expression.triggered)
                current = expression;
        if (openSeeExpression != null && openSeeExpression.enabled)
        {
            var detected = GetExpression(openSeeExpression.expression);
            // A detected additive expression is ignored, so detection never changes the additive
            // ones.
            if (detected != null && !detected.additive)
                current = detected;
        }
        blinkFactor = mouthFactor = browFactor = 1f;
        bool applied = false;
        enabledExpressions.Clear();
        foreach (var expression in expressions)
        {
            levels.TryGetValue(expression, out float old);
            // With transitionTime 250 and deltaTime 0.02 s, step is 0.08, so a full fade takes
            // about 12.5 frames or 0.25 s; zero or negative times give step 1, an instant switch.
            float step = expression.transitionTime > 0f ? Time.deltaTime * 1000f / expression.transitionTime : 1f;
            float level = Mathf.MoveTowards(old, IsActive(expression, current) ? 1f : 0f, step);
            levels[expression] = level;
            // Resting expressions leave the proxy to other sources (such as a VMC receiver).
            if (level > 0f || old > 0f)
            {
                vrmBlendShapeProxy.AccumulateValue(expression.blendShapeKey, level);
                applied = true;
            }
            // Several expressions on one key report the highest of their levels.
            enabledExpressions[expression.blendShapeKey] = Mathf.Max(level, enabledExpressions.TryGetValue(expression.blendShapeKey, out float w) ? w : 0f);
            // Two expressions at level 0.5 that both disable blinking leave blink tracking at
            // 0.25.
            if (!expression.enableBlinking)
                blinkFactor *= 1f - level;
            if (!expression.enableVisemes)
                mouthFactor *= 1f - level;
            // At level 1, eyebrowWeight 1 leaves the brows fully tracked, 0 stops them, 0.5 halves
            // them.
            browFactor *= 1f - level * (1f - expression.eyebrowWeight);
        }
        // Apply happens here only while lastTime is negative; otherwise the accumulated values are
        // left unapplied by this method.
        if (applied && lastTime < 0)
            vrmBlendShapeProxy.Apply();
    }

    float TrackingFactor(BlendShapePreset preset)
    {
        if (preset == BlendShapePreset.Blink || preset == BlendShapePreset.Blink_L || preset == BlendShapePreset.Blink_R)
            return blinkFactor;
        return preset == BlendShapePreset.A || preset == BlendShapePreset.I ? mouthFactor : 1f;
    }
}
