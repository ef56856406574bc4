using System;
using UnityEngine;

// A favourite paint of the paint screen, kept in the global prefs: the main colour, the colours of the
// specular and duo layers, and the preset slot it sits in.
[Serializable]
public class CarColorFavorite : IEquatable<CarColorFavorite>
{
    public Color colorMain = Color.white;
    public Color colorSpecular = Color.white;
    public Color colorDuo = Color.white;
    public int favoriteColorsIndex = -1;

    public CarColorFavorite()
    {
    }

    public CarColorFavorite(Color colorMain, Color colorSpecular, Color colorDuo)
    {
        this.colorMain = colorMain;
        this.colorSpecular = colorSpecular;
        this.colorDuo = colorDuo;
    }

    public bool Equals(CarColorFavorite other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }
        return favoriteColorsIndex == other.favoriteColorsIndex
               && ColorExtensions.IsColorHexMatch(colorMain, other.colorMain)
               && ColorExtensions.IsColorHexMatch(colorSpecular, other.colorSpecular)
               && ColorExtensions.IsColorHexMatch(colorDuo, other.colorDuo);
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as CarColorFavorite);
    }

    public override int GetHashCode()
    {
        return favoriteColorsIndex ^ ((Color32)colorMain).GetHashCode();
    }
}
