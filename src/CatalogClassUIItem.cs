/*
 * Header for one car class in the catalog. SetItem shows it, keeps the class data and asks the
 * catalog context for the class label, gradient sprite and colour. It also holds the car tile
 * template that GetCarUITemplate hands out.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Binding.Base;
using Binding;
using UnityEngine.ResourceManagement.AsyncOperations;

public class CatalogClassUIItem : BaseBindingBehaviourTarget
{
    public Property<string> classCar = new StringProperty();
    public Property<Sprite> gradientClass = new SpriteProperty();
    public Property<Color> colorClass = new ColorProperty();

    public RectTransform rectTransform;
    [SerializeField] private CatalogCarUIItem m_carItemTemplate;

    private UICarsCatalogContext.CatalogData m_classData;

    public UICarsCatalogContext.CatalogData classData { get { return m_classData; } }

    private void OnEnable() {
        // Keeps the car tile template hidden each time this header is enabled.
        m_carItemTemplate.gameObject.SetActive(false);
    }

    public void SetItem(UICarsCatalogContext.CatalogData data, UICarsCatalogContext context) {
        gameObject.SetActive(true);

        m_classData = data;
        classCar.value = context.FormatClassCar(data.classId);
        gradientClass.value = context.GetClassGradient(data.classId);
        colorClass.value = context.GetClassColor(data.classId);
    }

    public CatalogCarUIItem GetCarUITemplate() {
        return m_carItemTemplate;
    }
}
