/*
 * Row view that copies a BaseListSettingsItem's title, icon, value text, arrow flags and slider
 * position into bindable properties. It turns prev, next and slider input into item calls, each
 * followed by UpdateValue. SetItem also picks a display mode from the item's type, and the slider
 * is locked while a dialog is the top context.
 */
using UnityEngine;
using UnityEngine.UI;
using Binding;
using Binding.Base;

public class BaseSettingsItemController : BaseItemController<BaseListSettingsItem> {
	public Property<Sprite> icon = new SpriteProperty();
	public Property<int> mode = new IntProperty(0);
	public Property<string> title = new StringProperty();
	public Property<string> valueTitle = new StringProperty();
	public Property<bool> canNext = new BoolProperty(false);
	public Property<bool> canPrev = new BoolProperty(false);
	/// <summary>
	/// Assigning here refreshes the bound values, but unlike SetItem it leaves mode and
	/// m_settingsEnabled unchanged.
	/// </summary>
	public BaseListSettingsItem item {
		get{ return m_item; } 
		set {
			m_item = value;
			UpdateValue();
		}
	}

	protected BoolProperty m_settingsEnabled = new BoolProperty(true);

	ContextOwner m_contextOwner;

	[SerializeField] Slider m_slider;

	public Button prevBtn;

	public Button nextBtn;

	#region MonoBehaviour methods

	/// <summary>
	/// Only a current state that is a BaseGameState supplies a context owner; otherwise slider
	/// locking stays off.
	/// </summary>
	protected override void Awake() {
		var gameStates = States.current as BaseGameState;
		if (gameStates != null)
			m_contextOwner = gameStates.contextOwner;
		base.Awake();
	}

	protected override void OnEnable() {
		if (m_contextOwner != null)
			m_contextOwner.onTopContextChanged += HandleSlidersInteractable;
	}

	protected override void Start() {
		base.Start();
		if (prevBtn != null)
			prevBtn.onClick.AddListener(OnClickPrev);
		if (nextBtn != null)
			nextBtn.onClick.AddListener(OnClickNext);
	}

	protected override void OnDisable() {
		if (m_contextOwner != null)
			m_contextOwner.onTopContextChanged -= HandleSlidersInteractable;
	}

	#endregion

	#region Methods

	void HandleSlidersInteractable(BaseContext cntx) {
		if (m_slider == null || m_contextOwner == null) {
			return;
		}
		m_slider.interactable = !(m_contextOwner.topContext is UIBaseDialogContext);
	}

	public override void OnClick() {
		base.OnClick();
	}

	/// <summary>
	/// Types are matched in this order, so other subclasses such as ToggleListSettingsItem get the
	/// generic mode 0. A null item gives mode -1 and returns before UpdateValue, leaving the other
	/// properties at the last item's values.
	/// </summary>
	public override void SetItem(BaseListSettingsItem item) {
		base.SetItem(item);
		if (item is HeaderListSettingsItem) {
			mode.value = 2;
			m_settingsEnabled.value = false;
		} else if (item is SwitchListSettingsItem) {
			mode.value = 0;
			m_settingsEnabled.value = true;
		} else if (item is TrackListSettingsItem) {
			mode.value = 1;
			m_settingsEnabled.value = true;
		} else if (item != null) {
			mode.value = 0;
			m_settingsEnabled.value = true;	
		} else {
			mode.value = -1;
			m_settingsEnabled.value = false;
			return;
		}

		UpdateValue();
	}

	public void UpdateValue() {
		if (m_item == null)
			return;
		valueTitle.value = m_item.GetCurrentValueTitle();
		title.value = m_item.title;
		icon.value = m_item.sprite;
		canNext.value = m_item.canNext;
		canPrev.value = m_item.canPrev;
		if (m_slider != null)
			m_slider.value = m_item.GetTrackValue();
	}

	public void OnClickNext() {
		m_item?.NextValue();
		UpdateValue();
	}

	public void OnClickPrev() {
		m_item?.PrevValue();
		UpdateValue();
	}

	/// <summary>
	/// Pushes the slider position into the item, then UpdateValue writes the item's track value
	/// back to the slider.
	/// </summary>
	public void OnChangedValue() {
		if (m_item != null && m_slider != null)
			m_item.SetTrackValue(m_slider.value);
		UpdateValue();
	}

	#endregion
}
