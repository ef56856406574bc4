using System.Xml.Serialization;

// An int shader property of a material description (car parts XML, smoke colours): set with Material.SetInt.
public class ShaderParameterInt : ShaderParameter
{
    [XmlAttribute]
    public int value;
}
