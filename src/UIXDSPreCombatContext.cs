/*
 * Drives a car-selection screen. Activation shows the title and Exit/Select hints, brings the car
 * catalog forward (pushing it if inactive) and subscribes to its assignment and selection events.
 * Assignment only records the car id, while selection records it and continues at once. Continue
 * hides this screen, the catalog and both panels, then hands the id to onCarSelected.
 */
using System;
using Binding;
using Binding.Base;
using DI;
using Localization;
using Unity.Mathematics;
using UnityEngine;

[AudioFXBlocker(false)]
public class UIXDSPreCombatContext : BaseBindingBehaviourTarget
{
    /// <summary>
    /// -1 means no car is chosen yet; OnContinueClick does nothing until a catalog event sets it.
    /// </summary>
    private int m_selectedId = -1;
    
    private GamePrefs m_prefs;

    private UICarsCatalogContext m_carsCatalog;

    public Action<int> onCarSelected;

    protected override void OnActivate()
    {
        m_prefs = DependencyInjector.Resolve<GamePrefs>();
        
        base.OnActivate();
        
        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.xds_ui_select_car.Localized());
        ShowBottomPanel(new ActionHintData()
        {
            hint = LocalizationKeys.nav_hint_exit.Localized(),
            type = GameInput.ActionType.NavCancelBtnB,
            action = GotoGarage
        }, new ActionHintData()
        {
            hint = LocalizationKeys.nav_hint_select.Localized(),
            type = GameInput.ActionType.NavSelectBtnA,
            action = OnContinueClick
        });

        m_carsCatalog = owner.Get<UICarsCatalogContext>();
        // Without a catalog no events are subscribed, so Select from the hint panel finds -1 and
        // does nothing.
        if (m_carsCatalog == null)
            return;
        if (!m_carsCatalog.isActive)
            m_carsCatalog = owner.Push<UICarsCatalogContext>();
        m_carsCatalog.BringForwardByDepth();
        m_carsCatalog.onAssignmentAction += OnSelectedCar;
        m_carsCatalog.onSelectionCarAction += OnContinueWithCar;
    }

    /// <summary>
    /// Unsubscribes from the same catalog instance that OnActivate subscribed to, so a later
    /// activation does not double the handlers.
    /// </summary>
    protected override void OnDeactivate()
    {
        if (m_carsCatalog != null)
        {
            m_carsCatalog.onAssignmentAction -= OnSelectedCar;
            m_carsCatalog.onSelectionCarAction -= OnContinueWithCar;
        }

        base.OnDeactivate();
    }

    public void GotoGarage()
    {
        States.Change<GarageGUIState>();
    }
    
    protected override bool OnEscape()
    {
        GotoGarage();
        return true;
    }

    public void OnSelectedCar(CatalogCarUIItem carItem)
    {
        m_selectedId = carItem.carData.carId;
    }

    public void OnContinueWithCar(CatalogCarUIItem carItem)
    {
        OnSelectedCar(carItem);
        OnContinueClick();
    }

    public void OnContinueClick()
    {
        if (m_selectedId == -1)
        {
            return;
        }
      
        Hide();
        m_carsCatalog.Hide();
        HideBottomPanel();
        HideTopPanel();
        
        onCarSelected.SafeCall(m_selectedId);
    }
}
