/*
 * Runs the design menu over the garage's 3D car view. On activation it shows the back and select
 * hints, turns camera zoom on, and enables paint whenever the car view exists, and vinyls if the
 * loaded car also supports them. GoToPaint and GoVinyls open their screens only when their flag is
 * set, and otherwise show a three-second message. Zoom is turned off again on deactivation.
 */
using Binding;
using Binding.Base;
using DI;
using UnityEngine;

[AudioFXBlocker(false)]
public class UIDesignMenuContext : BaseBindingBehaviourTarget
{
	[ContextDependency]
	private GarageCar3dViewContext m_car3dView;

	private BoolProperty m_vinylsSupport = new BoolProperty(false);

	private BoolProperty m_paintSupport = new BoolProperty(false);

	protected override void OnActivate()
	{
		base.OnActivate();
		ShowTopPanel(ETopPanelState.Title, LocalizationKeys.design_title.Localized());
		ShowBottomPanel(new ActionHintData[2]
		{
			new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_goto_back.Localized(),
				type = GameInput.ActionType.NavCancelBtnB,
				action = GoToBack
			},
			new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_select.Localized(),
				type = GameInput.ActionType.NavSelectBtnA,
				action = Selection
			}
		});
		// Both flags start false on every activation, so without a car view neither paint nor
		// vinyls can be opened.
		m_vinylsSupport.value = false;
		m_paintSupport.value = false;
		if ((bool)m_car3dView)
		{
			m_car3dView.Set3DModelVisible(visible: true);
			RaceCar raceCar = m_car3dView.GetRaceCar();
			if ((bool)raceCar)
			{
				m_vinylsSupport.value = !raceCar.vinylsNotSupport;
			}
			m_paintSupport.value = true;
		}
		if (CameraRotation.instance != null)
		{
			CameraRotation.instance.useZoom = true;
		}
	}

	protected override void OnDeactivate()
	{
		if (CameraRotation.instance != null)
		{
			CameraRotation.instance.useZoom = false;
		}
		HideTopPanel();
	}

	private void GoToBack()
	{
		Hide();
		// Back returns to the garage screen, not to the previous stack entry.
		owner.Push<UIGarageContext>();
	}

	private void Selection()
	{
		SubmitCurrentSelected();
	}

	public void GoToPaint()
	{
		if (m_paintSupport.value)
		{
			Hide();
			owner.Push<UIPaintCustomizationContext>();
		}
		else
		{
			GUICommonGodVoice.ShowText(LocalizationKeys.paint_not_support.Localized(), 3f);
		}
	}

	public void GoVinyls()
	{
		if (m_vinylsSupport.value)
		{
			Hide();
			owner.Push<UIVinylsContext>();
		}
		else
		{
			GUICommonGodVoice.ShowText(LocalizationKeys.vinyls_not_support.Localized(), 3f);
		}
	}

	public void GoChevrons()
	{
	}
}
