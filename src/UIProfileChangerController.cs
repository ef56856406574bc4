/*
 * Manages saved free-camera points and the list that shows them. Each FreeCamItemViewModel holds a
 * title, index and Transform. Clicking a point moves the context's main camera there, aims it at
 * the car and selects that row, and SelfRemove deletes the point and re-applies the list.
 * FreeCamItemView shows the title and passes clicks and removal on to its item.
 */
using Binding;
using Binding.Base;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FreeCamItemViewModel : BaseListItem
{
    public int index;
    public string title = "";
    private UIFreeCamContext m_context;

    public Vector3 position;
    public Transform transformCamera;

    public FreeCamItemViewModel(UIFreeCamContext context, string titleCamera, int indexCamera, Vector3 pos,
        Transform transform)
    {
        m_context = context;
        title = titleCamera;
        index = indexCamera;
        position = pos;
        transformCamera = transform;
    }

    /// <summary>
    /// Uses the stored Transform's position, not the position field. The camera then turns to face
    /// the car's pelvaLix transform.
    /// </summary>
    public void MoveToPoint()
    {
        if (m_context == null) return;
        m_context.mainCamera.transform.position = transformCamera.position;
        m_context.mainCamera.transform.LookAt(m_context.mainCamera.GetCar().pelvaLix.transform);
    }

    public override void OnClick()
    {
        MoveToPoint();
        m_context.cameraList.selectedIndex = m_context.cameraList.IndexOf(this);
    }

    public void SelfRemove()
    {
        if (m_context == null) return;
        m_context.RemoveCameraPoint(this);
        // The point is removed first, and then ApplyChangeList updates the displayed list.
        m_context.cameraList.ApplyChangeList();
    }
}

public class FreeCamItemView : BaseItemController<FreeCamItemViewModel>
{
    public Property<string> title = new StringProperty();

    /// <summary>
    /// The title is copied before the base binding runs. A null item keeps the previous title.
    /// </summary>
    public override void SetItem(FreeCamItemViewModel newItem)
    {
        if (newItem != null)
        {
            this.title.value = newItem.title;
        }

        base.SetItem(newItem);
    }

    public override void OnClick()
    {
        m_item?.OnClick();
    }

    public void SelfRemove()
    {
        m_item?.SelfRemove();
    }
}

public class FreeCamerasList : ListView<FreeCamItemViewModel, FreeCamItemView>
{
}
