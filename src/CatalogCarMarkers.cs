/*
 * Holds two inspector-edited arrays of car ids and answers, by linear search, whether an id
 * appears in the new-car list or in the rebuilt-car list.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CatalogCarMarkers", menuName = "Other/CatalogCarMarkers")]
public class CatalogCarMarkers : ScriptableObject
{
    [Header("Новые машины")]
    [SerializeField] private int[] newCarIds;
    [Header("Переделанные машины")]
    [SerializeField] private int[] rebuiltCarIds;

    public bool IsNewCar(int carId)
    {
        return (System.Array.IndexOf(newCarIds, carId) != -1);
    }

    public bool IsRebuildedCar(int carId)
    {
        return (System.Array.IndexOf(rebuiltCarIds, carId) != -1);
    }
}
