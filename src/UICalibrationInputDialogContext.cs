/*
 * Drives a dialog that calibrates one analog axis of a controller bind. SetBindData stores the
 * binds context and the list item. From then on, Update reads the raw axis every frame, widens the
 * stored min and max while calibration mode is on, writes the scaled values into the item's bind,
 * and UpdateBindData copies them into the properties the UI binds to. Min and max can also be
 * typed in by hand, but only while calibration mode is off. The bottom panel's third hint changes
 * its label with the mode. While the dialog is active, losing the binds context's controller
 * cancels it.
 */
using Binding;
using Binding.Base;

[GameHotkeyBlocker]
public class UICalibrationInputDialogContext : BaseBindingBehaviourTarget
{
	/// <summary>
	/// The initializer runs when the component is created, so it captures whatever InputManager
	/// instance exists at that moment.
	/// </summary>
	public GameInput.InputManager input { get; } = GameInput.InputManager.instance;

	/// <summary>
	/// These properties mirror the bind's values for display and are written only by
	/// UpdateBindData.
	/// </summary>
	public Property<string> titleElement = new StringProperty();
	public Property<bool> calibrationMode = new BoolProperty(false);
	public Property<bool> invert = new BoolProperty();
	public Property<float> min = new FloatProperty();
	public Property<float> max = new FloatProperty();
	public Property<float> currentValue = new FloatProperty();
	public Property<float> currentNormalizedValue = new FloatProperty();

	private UIInputBindsSettingsContext m_bindsContext;

	/// <summary>
	/// Null until SetBindData runs; Update and UpdateBindData do nothing while it, its bind or its
	/// axis is missing.
	/// </summary>
	private InputSettingsListItem m_itemCalibration;

	/// <summary>
	/// Invoked through SafeCall on each deactivation.
	/// </summary>
	public System.Action onDeactivate;

	protected override void OnActivate()
	{
		base.OnActivate();

		UpdateBottomPanel();
		m_bottomPanelContext.BringForwardByDepth();

		Rewired.ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
	}

	protected override void OnDeactivate()
	{
		// The handler is removed first, so a disconnect arriving after the dialog closes reaches
		// nothing here.
		Rewired.ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
		onDeactivate.SafeCall();
		base.OnDeactivate();
	}

	private void OnControllerDisconnected(Rewired.ControllerStatusChangedEventArgs args)
	{
		// Depends on SetBindData having set m_bindsContext before any controller disconnects.
		if (m_bindsContext.controller.id == args.controllerId)
		{
			NavCancel();
		}
	}

	private void Update()
	{
		if (m_itemCalibration?.bind?.elementAxis != null)
		{
			var bind = m_itemCalibration?.bind;
			var elementAxis = bind.elementAxis;
			float value = elementAxis.GetRAWValueAsFloat();
			bind.setPropsMode = true;
			bind.invert = elementAxis.invert;
			// Axis values are shown scaled by 1000, so a raw 0.5 appears as 500; the scaled value
			// then goes through MathTools.Round with a 0.1 step and half-up rounding.
			bind.currentAxis = MathTools.Round(value * 1000f, 0.1f, MathTools.RoundMode.HalfUp);
			if (bind.calibrationMode)
			{
				// Calibration only widens the range: a stored min of -0.8 with a reading of -0.9
				// becomes -0.9, while a reading of -0.5 leaves it at -0.8.
				elementAxis.minValue = UnityEngine.Mathf.Min(elementAxis.minValue, value);
				elementAxis.maxValue = UnityEngine.Mathf.Max(elementAxis.maxValue, value);
			}

			bind.minAxis = MathTools.Round(elementAxis.minValue * 1000f, 0.1f, MathTools.RoundMode.HalfUp);
			bind.maxAxis = MathTools.Round(elementAxis.maxValue * 1000f, 0.1f, MathTools.RoundMode.HalfUp);

			bind.currentNormalizedAxis = elementAxis.GetCurvedValue(bind.action);
			bind.setPropsMode = false;

			// Pushes the fresh values to the bound properties every frame.
			UpdateBindData();
		}
	}

	private void UpdateBottomPanel()
	{
		var hints = new System.Collections.Generic.List<ActionHintData>();
		hints.AddRange(new[]
		{
			new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = GameInput.ActionType.NavCancelBtnB,
				action = NavCancel
			},
			new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_input_settings_calibration_inversion.Localized(),
				type = GameInput.ActionType.NavAdditional1BtnY, action = NavInversion
			}
		});

		// The label follows the current mode, and SwitchCalibration rebuilds the panel so the
		// label flips with it.
		hints.Add(calibrationMode.value
			? new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_input_settings_calibration_end.Localized(),
				type = GameInput.ActionType.NavAdditional0BtnX, action = SwitchCalibration
			}
			: new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_input_settings_calibration_begin.Localized(),
				type = GameInput.ActionType.NavAdditional0BtnX, action = SwitchCalibration
			});
		ShowBottomPanel(hints.ToArray());
	}

	public void ShowMinDialog()
	{
		// Typed limits are refused while calibrating, because Update would keep widening over them
		// each frame.
		if (calibrationMode.value)
		{
			GUICommonGodVoice.ShowText(LocalizationKeys.input_settings_calibration_warning.Localized());
		}
		else
		{
			var bind = m_itemCalibration?.bind;
			UIMessageBox.ShowInputDialog(
				LocalizationKeys.input_settings_input_min_value_text.Localized(), bind.minAxis.ToString(), null,
				UnityEngine.UI.InputField.ContentType.IntegerNumber, () => { },
				LocalizationKeys.Cancel.Localized(), number =>
				{
					// The typed number is in display units; dividing by 1000 on the next line
					// stores 250 as 0.25 on the axis.
					bind.minAxis = System.Convert.ToSingle(number);
					m_itemCalibration.bind.elementAxis.minValue = bind.minAxis * 0.001f;
					UpdateBindData();
				},
				LocalizationKeys.Ok.Localized());
		}
	}

	public void ShowMaxDialog()
	{
		if (calibrationMode.value)
		{
			GUICommonGodVoice.ShowText(LocalizationKeys.input_settings_calibration_warning.Localized());
		}
		else
		{
			var bind = m_itemCalibration?.bind;
			UIMessageBox.ShowInputDialog(
				LocalizationKeys.input_settings_input_max_value_text.Localized(), bind.maxAxis.ToString(), null,
				UnityEngine.UI.InputField.ContentType.IntegerNumber, () => { },
				LocalizationKeys.Cancel.Localized(), number =>
				{
					bind.maxAxis = System.Convert.ToSingle(number);
					m_itemCalibration.bind.elementAxis.maxValue = bind.maxAxis * 0.001f;
					UpdateBindData();
				},
				LocalizationKeys.Ok.Localized());
		}
	}

	public void SetBindData(UIInputBindsSettingsContext context, InputSettingsListItem item)
	{
		m_bindsContext = context;
		m_itemCalibration = item;
		// Refreshes at once so the title and values appear before the first Update.
		UpdateBindData();
	}

	private void UpdateBindData()
	{
		if (m_itemCalibration?.bind?.elementAxis != null)
		{
			var bind = m_itemCalibration?.bind;
			ApplyTitleLocalization(bind.baseElement.elementId);
			calibrationMode.value = bind.calibrationMode;
			invert.value = bind.invert;
			min.value = bind.minAxis;
			max.value = bind.maxAxis;
			currentValue.value = bind.currentAxis;
			currentNormalizedValue.value = bind.currentNormalizedAxis;
		}
	}

	private void ApplyTitleLocalization(string bindName)
	{
		if (string.IsNullOrEmpty(bindName))
		{
			return;
		}

		// Builds the lookup key from the element name, so "Left Stick" becomes "bind_left_stick";
		// if that key is missing, the raw name is shown as the title.
		string keyTitle = $"bind_{bindName.Replace(' ', '_').ToLower()}";

		if (LocalizationService.IsKeyExist(keyTitle))
		{
			bindName = new LocalizationKeys.Key(keyTitle).Localized();
		}

		titleElement.value = bindName;
	}

	public void SwitchCalibration()
	{
		if (m_itemCalibration?.bind != null)
		{
			// After the item's Calibration call, both the properties and the bottom panel are
			// refreshed so the hint label matches bind.calibrationMode.
			m_itemCalibration.Calibration();
			UpdateBindData();
			UpdateBottomPanel();
		}
	}

	public void NavCancel()
	{
		// Leaves calibration mode before hiding, so the dialog never closes with calibration still
		// on.
		if (calibrationMode.value)
		{
			SwitchCalibration();
		}

		Hide();
	}

	public void NavInversion()
	{
		if (m_itemCalibration != null)
		{
			var bind = m_itemCalibration.bind;
			bind.invert = !bind.invert;
			// Keeps the bind's flag and the axis's flag in step; the invert property catches up on
			// the next Update.
			bind.elementAxis.invert = bind.invert;
		}
	}
}
