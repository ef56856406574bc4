/*
 * Drives the free-camera screen: it shows key hints, lets the player drop camera points, and saves
 * them. OnEnable finds the scene's CameraSwitch and its FollowCamera. OnActivate fills the hints
 * from current input bindings and shows a back hint that calls AttachCam on CameraSwitch.instance.
 * It also rebuilds the points saved in GamePrefs. Each point is a camera made by a
 * FreeCamerasManager instance, registered with the FollowCamera and listed in cameraList;
 * OnDeactivate writes the list items back to prefs. Other contexts subscribe so ShowUI and HideUI
 * can hide and restore them around this one.
 */
using System.Collections.Generic;
using PelvaLix;
using DI;
using GameInput;
using PrefsModels;
using UnityEngine;

public class UIFreeCamContext : Binding.Base.BaseBindingBehaviourTarget
{
    /// <summary>
    /// Points closer than this many units to an existing camera count as duplicates and are not
    /// added.
    /// </summary>
    private const float EQUAL_DISTANCE = 0.001f;
        
    public readonly Binding.Base.Property<string> hintMakeCam   = new Binding.Base.Property<string>(null);
    public readonly Binding.Base.Property<string> hintShift     = new Binding.Base.Property<string>("Shift");
    public readonly Binding.Base.Property<string> hintMovement  = new Binding.Base.Property<string>(null);
    public readonly Binding.Base.Property<string> hintView      = new Binding.Base.Property<string>(null);
    public readonly Binding.Base.Property<string> hintHideUI    = new Binding.Base.Property<string>(null);
    [DI.Dependency] private GamePrefs m_prefs;

    private CameraSwitch            m_mainCamera       = null;
    private PelvaLix.FollowCamera        m_cameraFollow     = null;
    [SerializeField]
    private FreeCamerasManager m_camManagerPrefab = null;
    private FreeCamerasManager m_camManagerInstance = null;
    private List<Binding.Base.BaseBindingBehaviourTarget> m_contexts = new List<Binding.Base.BaseBindingBehaviourTarget>();

    public FreeCamerasList cameraList;
    /// <summary>
    /// Number used for the next camera's name and index; it is reset to 0 on each load and only
    /// increases as points are added.
    /// </summary>
    private int m_camIndex = 0;
    
    public CameraSwitch mainCamera       => m_mainCamera;

    void OnEnable()
    {
        m_mainCamera = FindObjectOfType<CameraSwitch>();
        if (m_mainCamera != null)
        {
            m_mainCamera.AttachUI(this);
            m_cameraFollow = m_mainCamera.GetComponent<PelvaLix.FollowCamera>();
        }
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        var input = DependencyInjector.Resolve<InputManager>();
        hintMakeCam.value = "Space";
        hintShift.value = "Shift";
        // Shows the accelerate, brake and turn binds in one parenthesized group.
        hintMovement.value = $"({input.GetActionBinds(ActionType.Accelerate)}, {input.GetActionBinds(ActionType.Brake)}, {input.GetActionBinds(ActionType.Turn)})";
        hintView.value = input.GetActionBinds(ActionType.FreeCamView);
        hintHideUI.value = input.GetActionBinds(ActionType.HideUI);
        ShowBottomPanel(new ActionHintData[]{new ActionHintData() { hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = ActionType.NavCancelBtnB, action = NavCancel }}, null);
        LoadCameraPoints();
    }

    public void LoadCameraPoints()
    {
        m_camIndex = 0;

        if (m_camManagerInstance == null)
        {
            // The manager is created once and reused across activations.
            m_camManagerInstance = Instantiate(m_camManagerPrefab);
        }
        List<PrefsModelCustomCameras.CameraDescriptor> cameras = m_prefs.customCameras.GetCameras();
        // If prefs return null, existing points are kept and the list is only recalculated.
        if (cameras != null)
        {
            ClearCameraPoints();
            foreach (var camera in cameras)
            {
                AddCameraPoint(camera.position, true);
            }
        }
        
        cameraList.RecalcList();
    }

    protected override void OnDeactivate()
    {
        HideBottomPanel();
        m_prefs.customCameras.UpdateCameras(cameraList.items);
        m_camManagerInstance.ClearDeactivatedCameras();
        base.OnDeactivate();
    }

    private void FixedUpdate()
    {
        InputManager input = GameInput.InputManager.instance;
        // While the UI is hidden, the cancel action is polled here to bring it back.
        if (KeepAliveManager.isUIHidden) 
        {
            if (input.IsActionPressed(ActionType.NavCancelBtnB))
            {
                KeepAliveManager.ToggleUIInRaceMode();
            }
        }
    }

    public void SubscribeContextUI(Binding.Base.BaseBindingBehaviourTarget context)
    {
        m_contexts.Add(context);
    }

    public void ShowUI()
    {
        if (!owner.Get<UIFreeCamContext>().isActive)
        {
            owner.Add<UIFreeCamContext>();
        }
        foreach(var context in m_contexts)
        {
            context.Hide();
        }
    }

    public void HideUI()
    {
        if (owner.Get<UIFreeCamContext>().isActive)
        {
            owner.Hide<UIFreeCamContext>();
        }
        foreach(var context in m_contexts)
        {
            if (!context.isActive)
            {
                // Any subscribed context that is inactive, such as one hidden by ShowUI, is
                // brought back by adding its type to its own owner.
                context.owner.Add(context.GetType());
            }
        }
    }

    public void HideAndAttach()
    {
        if (m_mainCamera != null)
        {
            m_mainCamera.AttachCam();           
        }
    }

    public void AddCameraPoint(Vector3 position,bool recalcList = true)
    {
        if (m_mainCamera == null)
        {
            return;
        }
        if (IsPositionDuplicatesInExistingCameras(position))
        {
            return;
        }
        
        var instance = m_camManagerInstance.InitCamera(position);
 
        // Names count from 1 while the index counts from 0: with m_camIndex 2, the item is
        // Camera_3 with index 2.
        string shortCamName = "Camera_" + (m_camIndex + 1);
        var item = new FreeCamItemViewModel (this, shortCamName, m_camIndex, instance.transform.position, instance.transform);
        // The FollowCamera must know the point's transform; RemoveCameraPoint and
        // ClearCameraPoints remove it there again.
        m_cameraFollow.AddCustomCameraPoint(item.transformCamera);
        cameraList.AddItem(item,false);
        cameraList.RecalcList();
        
        m_camIndex++;
    }

    private bool IsPositionDuplicatesInExistingCameras(Vector3 position)
    {
        for (int i = 0; i < cameraList.GetCount(); ++i)
        {
            // Compares against current camera transforms, so a moved camera is checked at its new
            // place.
            var cameraEquals = cameraList[i].transformCamera.position;

            if (ApproximatelyEqual(position, cameraEquals))
            {
                return true;
            }
        }

        return false;
    }
    
    private bool ApproximatelyEqual(Vector3 p1, Vector3 p2)
    {
        if (Vector3.Distance(p1, p2) < EQUAL_DISTANCE)
        {
            return true;
        }
        
        return false;
    }

    public void AddCameraPoint(bool recalcList = true)
    {
        if (m_mainCamera == null)
        {
            return;
        }

        // Drops a point at the main camera's current position, subject to the same duplicate
        // check.
        AddCameraPoint(m_mainCamera.transform.position, recalcList);
    }

    public void RemoveCameraPoint(FreeCamItemViewModel item)
    {
        m_cameraFollow.RemoveCustomCameraPoint(item.transformCamera);
        // Destroys by the index the item was created with, then removes the item from the list by
        // its current position.
        m_camManagerInstance.DestroyByIndex(item.index);
        cameraList.RemoveItem(cameraList.IndexOf(item), true);
    }

    public void RemoveCameraPoint()
    {
        // Unlike the overload taking an item, this only removes the selected entry from
        // cameraList.
        cameraList.RemoveItem(cameraList.selectedIndex, true);
    }

    public void ClearCameraPoints()
    {
        cameraList.Clear();
        m_cameraFollow.ClearCustomCameraPoints();
    }

    public void OnClick(FreeCamItemViewModel item)
    {
        
    }

    public void NavCancel()
    {
        CameraSwitch.instance.AttachCam();
    }
}
