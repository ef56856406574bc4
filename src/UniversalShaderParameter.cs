/*
 * Flattens the typed shader parameters into one Unity-serializable class, made of a type tag plus
 * one field per value kind. InitFrom copies a Float, Color or Int parameter into the matching
 * field, and GetTypedShaderParameter rebuilds the typed object from the tag.
 */
using System;
using XmlShaderParameter = ShaderParameter;

[Serializable]
public class UniversalShaderParameter : ShaderParameter
{
    public ValueType valueType;
    
    public float    floatValue;
    public UnityEngine.Color colorValue;
    public int      intValue;

    public enum ValueType { Unknown, Float, Color,  Int, };

    /// <summary>
    /// Only the three typed subclasses are recognised. Anything else, including another
    /// UniversalShaderParameter, becomes Unknown. A null input sets Unknown and leaves name and the
    /// value fields as they were.
    /// </summary>
    public void InitFrom(XmlShaderParameter parameter)
    {
        if (parameter == null)
        {
            valueType = ValueType.Unknown;
            return;
        }

        name = parameter.name;
        valueType = GetValueType(parameter);
        
        switch (valueType)
        {
            case ValueType.Float:
                floatValue = (parameter as ShaderParameterFloat).value;
                break;
            case ValueType.Color:
                colorValue = (parameter as ShaderParameterColor).value;
                break;
            case ValueType.Int:
                intValue = (parameter as ShaderParameterInt).value;
                break;
        }
    }
    
    /// <summary>
    /// An Unknown tag returns null. A color goes back through Color32, so each channel is rounded
    /// to 8 bits on the way out.
    /// </summary>
    public XmlShaderParameter GetTypedShaderParameter()
    {
        switch (valueType)
        {
            case ValueType.Float:
                return new ShaderParameterFloat { name = name, value = floatValue };
            case ValueType.Color:
                return new ShaderParameterColor { name = name, value = colorValue };
            case ValueType.Int:
                return new ShaderParameterInt {name = name, value = intValue};
            default:
                return null;
        }
    }

    private ValueType GetValueType(ShaderParameter parameter)
    {
        if (parameter is ShaderParameterFloat)
            return ValueType.Float;
        
        if (parameter is ShaderParameterColor)
            return ValueType.Color;

        if (parameter is ShaderParameterInt)
            return ValueType.Int;
        
        return ValueType.Unknown;
    }
}
