// A part of a car model (a body part, a rim, a tyre...) that a part material can customise.
public interface ICarPart
{
    // the customisation material of the part (tyre textures, sticker colours); null when the part has none
    ICarPartMaterial material { get; set; }
}
