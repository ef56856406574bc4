/*
 * Base data for a settings list row shown by BaseSettingsItemController. Subclasses hold the real
 * value and override the value, slider and arrow methods. The base versions only raise
 * onChangedValue, so overrides change their state first, then call base, and set canNext and
 * canPrev to show which arrows work.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BaseListSettingsItem : BaseListItem {
	public string title;
	public string description;
	public Sprite sprite;
	public Button prevBtn;
	public Button nextBtn;
	public bool expanded;
	public bool canNext { get; protected set; }
	public bool canPrev { get; protected set; }

	public Action onClick;
	public Action onDefaultValue;
	public Action onChangedValue;

	protected IListView<BaseListSettingsItem> m_list;

	//Get current value as string
	public virtual string GetCurrentValueTitle() {
		return "N/A";
	}

	//Get current value for slider
	public virtual float GetTrackValue() {
		return 0f;
	}

	public override void OnClick() {
		base.OnClick();
		onClick.SafeCall();
	}

	public virtual void NextValue() {
		onChangedValue.SafeCall();
	}

	public virtual void PrevValue() {
		onChangedValue.SafeCall();
	}

	public virtual void OnChangeValue() {
		onChangedValue.SafeCall();
	}

	public virtual float GetMin() {
		return 0f;
	}

	public virtual float GetMax() {
		return 0f;
	}

	public virtual void SetTrackValue(float newValue) {
	}

	public virtual void SelectedMoveLeft() {
		PrevValue();
	}

	public virtual void SelectedMoveRight() {
		NextValue();
	}

	/// <summary>
	/// The default handler runs before the change notification, so change listeners see what it
	/// set.
	/// </summary>
	public virtual void ResetToDefault() {
		onDefaultValue.SafeCall();
		OnChangeValue();
	}

	public virtual void StoreInitialValue() {
	}
	public virtual void ReturnToInitialValue() {
	}
}
