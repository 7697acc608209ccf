using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A component holding a set of named parameters. By default the parameters are the subclass's
/// public bool, int, float and enum fields; they are set and read by name and persisted through
/// VSFConfig under "ClassName.fieldName".
/// </summary>
public abstract class VSeeFaceParameterSet : MonoBehaviour
{
    public virtual void NotifyChange() { }

    public virtual void SetDefaults() { }

    IEnumerable<FieldInfo> Parameters()
    {
        return GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
            .Where(f => f.FieldType == typeof(bool) || f.FieldType == typeof(int) || f.FieldType == typeof(float) || f.FieldType.IsEnum);
    }

    FieldInfo Parameter(string name)
    {
        return Parameters().FirstOrDefault(f => f.Name == name);
    }

    string Key(FieldInfo f) { return GetType().Name + "." + f.Name; }

    static void Assign(object target, FieldInfo f, float v, int i)
    {
        if (f.FieldType == typeof(float)) f.SetValue(target, v);
        else if (f.FieldType == typeof(bool)) f.SetValue(target, i != 0);
        else f.SetValue(target, f.FieldType.IsEnum ? Enum.ToObject(f.FieldType, i) : (object)i);
    }

    static float Read(object target, FieldInfo f)
    {
        object v = f.GetValue(target);
        return v is bool b ? (b ? 1f : 0f) : Convert.ToSingle(v, CultureInfo.InvariantCulture);
    }

    public virtual void SetValue(string name, float f, int i)
    {
        var field = Parameter(name);
        if (field != null) Assign(this, field, f, i);
        NotifyChange();
    }

    public virtual int GetValueI(string name)
    {
        var field = Parameter(name);
        return field == null ? 0 : (int)Read(this, field);
    }

    public virtual float GetValueF(string name)
    {
        var field = Parameter(name);
        return field == null ? 0f : Read(this, field);
    }

    /// <summary>The value SetDefaults gives the parameter; the current values are kept.</summary>
    public virtual float GetDefaultF(string name)
    {
        var field = Parameter(name);
        if (field == null) return 0f;
        var saved = Parameters().ToDictionary(f => f, f => f.GetValue(this));
        SetDefaults();
        float d = Read(this, field);
        foreach (var pair in saved) pair.Key.SetValue(this, pair.Value);
        return d;
    }

    /// <summary>Loads every stored parameter (unparsable ones keep their value) and applies them.</summary>
    public void InitBindings()
    {
        foreach (var f in Parameters())
        {
            string raw = VSFConfig.GetConfig(Key(f), "");
            if (raw != "" && float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
                Assign(this, f, v, (int)v);
        }
        NotifyChange();
    }

    public void SaveBindings()
    {
        foreach (var f in Parameters())
        {
            object v = f.GetValue(this);
            if (v is bool b) VSFConfig.SetConfig(Key(f), b);
            else if (v is float x) VSFConfig.SetConfig(Key(f), x);
            else VSFConfig.SetConfig(Key(f), Convert.ToInt32(v));
        }
    }
}
