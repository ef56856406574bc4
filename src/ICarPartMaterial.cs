using System;
using CarModelSystem;

// The customisation of a car part's material: the car model hands its parts to it when they are loaded
// (ApplyCustomize) and when one of their paints changes (ApplyColor); Dispose frees what it made.
public interface ICarPartMaterial : IDisposable
{
    void ApplyCustomize(ICarPart part);

    void ApplyColor(ICarPart part, CarPaintColor color, TireStickerIndex index);
}
