/*
 * Defines shader parameters that can be written to and read from XML, each one a named value taken
 * from a Unity Material. The XmlInclude attributes tell XmlSerializer about the Int, Float and
 * Color subclasses, so they can be handled through the abstract base.
 */
using System.Xml.Serialization;
using UnityEngine;
using DB.XML;

[XmlInclude(typeof(ShaderParameterInt))]
[XmlInclude(typeof(ShaderParameterFloat))]
[XmlInclude(typeof(ShaderParameterColor))]
public abstract class ShaderParameter
{
    [XmlAttribute]
    public string name;

    /// <summary>
    /// Exposes the protected Object.MemberwiseClone publicly, which gives a shallow copy.
    /// </summary>
    public new object MemberwiseClone() { return base.MemberwiseClone(); }

    /// <summary>
    /// T selects which Material getter is used, and the parameter name is both the shader property
    /// read and the stored name.
    /// </summary>
    public static ShaderParameter CreateFromMaterial<T>(Material mat, string paramName)
    {
        ShaderParameter sp = null;
        if (typeof(T) == typeof(ShaderParameterInt))
        {
            sp = new ShaderParameterInt{ value = mat.GetInt(paramName)};
        }
        else if (typeof(T) == typeof(ShaderParameterFloat))
        {
            sp = new ShaderParameterFloat{ value = mat.GetFloat(paramName)};
        }
        else if (typeof(T) == typeof(ShaderParameterColor))
        {
            sp = new ShaderParameterColor{ value = (Color32) mat.GetColor(paramName)};
        }
        else
        {
            GameLog.Print(AlertLevel.Error, nameof(CarVisualManager), "Unsupported ShaderParameter's type: " + typeof(T).Name); 
        }

        sp.name = paramName;
        return sp;
    }
}

public class ShaderParameterColor : ShaderParameter
{
    /// <summary>
    /// The Color32 itself is not serialized. It travels as the string attribute "value" through
    /// xmlColor below.
    /// </summary>
    [XmlIgnore]
    public Color32 value;
    
    [XmlAttribute("value")]
    public string xmlColor
    {
        get { return XmlTools.ColorToString(value); }
        // When ParseColor returns no color, GetValueOrDefault stores the default Color32, with all
        // channels 0.
        set { this.value = XmlTools.ParseColor(value).GetValueOrDefault(); }
    }
}
