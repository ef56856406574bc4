using System.Xml.Serialization;

// A float shader property of a material description (car parts XML, smoke colours): set with Material.SetFloat.
public class ShaderParameterFloat : ShaderParameter
{
    [XmlAttribute]
    public float value;
}
