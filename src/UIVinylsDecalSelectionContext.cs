/*
 * Shows vinyl categories and the decals of the selected one, then puts the chosen decal on the car
 * as a layer. OnActivate starts FillCategoriesList, which builds the category list once and picks
 * a starting category. SelectCategory only selects a category and clears m_isCategoryloaded; the
 * next Update fills the vinyl list through TryLoadCategoryWithPeriod. Select either swaps the
 * decal of an existing layer or creates a new layer and aims it from the camera angles. For a new
 * layer it waits until the layer has loaded before pushing UIVinylsEditingContext.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Binding;
using Binding.Base;
using DB.Meta;
using GameOverlay;
using VinylSystem;

public class UIVinylsDecalSelectionContext : BaseBindingBehaviourTarget
{
	private ListProperty m_vinylsList = new ListProperty();
	private ListProperty m_categorysList = new ListProperty();
	private BoolProperty m_showLoadPanel = new BoolProperty();

	private VinylWrapEditor m_vinylEditor;
	private Camera m_camera;

	/// <summary>
	/// Items per column of the vinyl grid. Index i sits in column i / 3 at row i % 3, so left and
	/// right move by 3 and up and down move by 1.
	/// </summary>
	private const int ROWS = 3;
	private const float CATEGORY_LOAD_PERIOD = 0f;
	/// <summary>
	/// Time of the last category selection. With CATEGORY_LOAD_PERIOD at 0, the vinyls load on the
	/// first Update after the selection.
	/// </summary>
	private float m_categorySelectTime;
	/// <summary>
	/// Cleared by each category selection and set once its vinyls are in the list, so the load runs
	/// once per selection.
	/// </summary>
	private bool m_isCategoryloaded;

	private void Awake()
	{
		m_vinylsList.multiSelection = false;
		m_categorysList.multiSelection = false;

		m_categorysList.OnClick += OnClickItem;
		m_vinylsList.OnClick += OnClickItem;
		// The select sound plays only when an item becomes selected, not when it loses selection.
		m_vinylsList.OnSelectionChanged += x =>
		{
			if(x.selected)
				SoundController.Play2DUISound(SoundSample.VinylSelect);
		};
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		m_vinylEditor = VinylSystemKernel.instance.editor;
		// Makes the selected category reload its vinyls on every activation.
		m_isCategoryloaded = false;
		ShowLoadPanel(false);

		// The camera is looked up once and reused by later activations.
		if(m_camera == null)
		{
			m_camera = Camera.main;
		}

		ShowTopPanel(ETopPanelState.Title, string.Empty);
		HideTopPanel();

		owner.Get<UIBottomPanelContext>().BringForwardByDepth();
		// Runs as a coroutine because the category build waits a frame before a category is
		// selected.
		StartCoroutine(FillCategoriesList());
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();

	}

	/// <summary>
	/// Disposes each category's data and empties both lists. The next FillCategoriesList then
	/// rebuilds the categories, because their count is zero.
	/// </summary>
	public void DisposeCategories()
	{
		for(int i = 0; i < m_categorysList.count; ++i)
		{
			VinylCategoryListElementData itr = m_categorysList[i] as VinylCategoryListElementData;
			if(itr != null)
			{
				itr.Dispose();
			}
		}

		m_vinylsList.SelectionAll(false);
		m_vinylsList.Clear();

		m_categorysList.SelectionAll(false);
		m_categorysList.Clear();
	}

	void UpdateBottomHotkeys(int index)
	{
		VinylCategoryListElementData category = m_categorysList.GetByIndex(index) as VinylCategoryListElementData;
		// The confirm hint becomes a buy prompt when the category needs a DLC that is not
		// installed.
		UpdateBottomPanel((category.dlcCode != DLCCode.None && !GameOverlay.Overlay.instance.IsDLCInstalled(category.dlcCode)));
	}

	void UpdateBottomPanel(bool buyBtn = false)
	{
		ShowBottomPanel(new ActionHintData[]
		{
			new ActionHintData { hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = GameInput.ActionType.NavCancelBtnB, action = GoToBack },
			new ActionHintData { hint = buyBtn ? LocalizationKeys.nav_hint_buy.Localized() : LocalizationKeys.nav_hint_select.Localized(), type = GameInput.ActionType.NavSelectBtnA, action = Select }
		});
	}

	/// <summary>
	/// A click on an already selected vinyl confirms it. A click on an unselected category or vinyl
	/// only selects it, and a click on the selected category does nothing.
	/// </summary>
	void OnClickItem(BaseListElementData data)
	{
		if(data.selected)
		{
			if(data is VinylListElementData)
			{		
				Select();
			}
		}
		else
		{
			if(data is VinylCategoryListElementData)
			{
				SelectCategory(m_categorysList.IndexOf(data));
			}
			else if(data is VinylListElementData)
			{
				SelectVinyl(m_vinylsList.IndexOf(data));
			}
		}
	}

	/// <summary>
	/// Replaces the vinyl list and reselects the vinyl whose id matches the layers screen's
	/// selectedRawId. It falls back to index 0 when that id is -1 or not found.
	/// </summary>
	void FillVinylsList(IEnumerable<BaseListElementData> vinyls)
	{
		m_vinylsList.SelectionAll(false);
		m_vinylsList.Clear();

		m_vinylsList.value = vinyls;

		int selectedRawId = owner.Get<UIVinylsEditingLayersContext>().selectedRawId;
		if(selectedRawId == -1)
		{
			SelectVinyl(0);
		}
		else
		{
			int selectedVinylIndex = 0;
			for(int i = 0; i < m_vinylsList.count; i++)
			{
				BaseIdentifiedListElementData listElement = m_vinylsList.GetByIndex(i) as BaseIdentifiedListElementData;
				if(listElement != null && listElement.id == selectedRawId)
				{
					selectedVinylIndex = i;
					break;
				}
			}

			SelectVinyl(selectedVinylIndex);
		}
	}

	IEnumerator FillCategoriesList()
	{
		// Categories are built only when the list is empty, so a later activation keeps the
		// existing list.
		if(m_categorysList.count == 0)
		{
			foreach(VinylCategorysMeta itr in VinylMetaProvider.instance.GetCategorys())
			{
				// Skips categories with no available platform and the entry with id -1.
				if(itr.availablePlatform != AvailablePlatform.None && itr.id != -1)
				{
					m_categorysList.Add(new VinylCategoryListElementData(itr.icon, itr.name, itr.id, itr.dlcCode){sort = itr.sort});
				}
			}

			m_categorysList.Sort();
			// Waits one frame after filling and sorting before a category is chosen.
			yield return null;
		}

		// The starting category is the one holding the decal of the layer being edited. If no
		// layer is being edited, it is the one holding the layers screen's selected raw id,
		// otherwise the first category.
		if(m_vinylEditor.editingLayer != null)
		{
			SelectByRawId(m_vinylEditor.editingLayer.rawId);
		}
		else
		{
			int selectedRawId = owner.Get<UIVinylsEditingLayersContext>().selectedRawId;
			if(selectedRawId >= 0)
			{
				SelectByRawId(selectedRawId);
			}
			else
			{
				// Yielding the enumerator runs CoroutineSelectCategory as a nested coroutine, so
				// UpdateData below runs only after that selection.
				yield return CoroutineSelectCategory(0);
			}
		}
		m_categorysList.ForEach((VinylCategoryListElementData item) => item.UpdateData());
	}

	/// <summary>
	/// Finds the category that owns rawId. If that category is missing from the list, the first one
	/// is used; if it is already selected, only the hints are refreshed; otherwise it is selected
	/// one frame later. When no category owns rawId, nothing changes.
	/// </summary>
	void SelectByRawId(int rawId)
	{
		VinylCategorysMeta vinylCategorysMeta = VinylMetaProvider.instance.meta.GetCategoryByVinylId(rawId);
		if(vinylCategorysMeta != null)
		{
			int index = m_categorysList.IndexOf((BaseIdentifiedListElementData x) => x.id == vinylCategorysMeta.id);
			int selectedIndex = m_categorysList.GetSelectedIndex();

			bool incorrectCategory = index < 0;

			if(selectedIndex != index || incorrectCategory)
			{
				if(incorrectCategory)
					index = 0;

				StartCoroutine(CoroutineSelectCategory(index));
			}
			else
				UpdateBottomHotkeys(selectedIndex);
		}
	}

	IEnumerator CoroutineSelectVinyl(int index)
	{
		yield return null;
		SelectVinyl(index);
	}

	/// <summary>
	/// Delays the selection by one frame.
	/// </summary>
	IEnumerator CoroutineSelectCategory(int index)
	{
		yield return null;
		SelectCategory(index);
	}

	/// <summary>
	/// Out-of-range indexes are ignored, so Next and PrevCategory stop at either end instead of
	/// wrapping. Loading the vinyls is left to Update.
	/// </summary>
	void SelectCategory(int index)
	{
		if(index >= 0 && index < m_categorysList.count)
		{
			m_isCategoryloaded = false;
			ShowLoadPanel(true);

			m_categorySelectTime = Time.unscaledTime;
			m_categorysList.Selection(index, true);
			m_categorysList.ScrollTo(index);
			UpdateBottomHotkeys(index);
		}
	}

	void Update()
	{
		TryLoadCategoryWithPeriod();
	}

	void TryLoadCategoryWithPeriod()
	{
		// Returns until the load period has passed since the last selection, and once the selected
		// category has been loaded.
		if((Time.unscaledTime - m_categorySelectTime) < CATEGORY_LOAD_PERIOD || m_isCategoryloaded)
			return;

		if(m_categorysList == null)
			return;

		VinylCategoryListElementData category = m_categorysList.GetSelected() as VinylCategoryListElementData;
		if(category == null)
			return;

		FillVinylsList(category.GetVinylsElements());
		ShowLoadPanel(false);
		m_isCategoryloaded = true;
	}

	void ShowLoadPanel(bool show)
	{
	}

	/// <summary>
	/// Releases the resources of every category more than two places from current. With current at
	/// 5, indexes 0 to 2 and 8 onward are released.
	/// </summary>
	void UnloadUnneccessaryCategories(int current)
	{
		for(int i = 0; i < m_categorysList.count; i++)
		{
			if(Mathf.Abs(i - current) > 2)
			{
				(m_categorysList.GetByIndex(i) as VinylCategoryListElementData).ReleaseResources();
			}
		}
	}

	/// <summary>
	/// Out-of-range indexes are ignored, so grid moves past either end leave the selection in
	/// place.
	/// </summary>
	void SelectVinyl(int index)
	{
		if(index >= 0 && index < m_vinylsList.count)
		{
			m_vinylsList.Selection(index, true);
			m_vinylsList.ScrollTo(index);
		}
	}

	/// <summary>
	/// Goes back to the layer editor while a layer is being edited, otherwise to the layers list.
	/// </summary>
	void GoToBack()
	{
		Hide();
		if(m_vinylEditor.editingLayer != null)
		{
			owner.Push<UIVinylsEditingContext>();
		}
		else
		{
			owner.Push<UIVinylsEditingLayersContext>();
		}
	}

	void Select()
	{
		if(m_showLoadPanel.value)
			return;
		VinylCategoryListElementData category = m_categorysList.GetSelected() as VinylCategoryListElementData;
		if(category == null)
			return;

		// A category that needs an uninstalled DLC opens the DLC dialog instead of applying the
		// decal.
		if(category.dlcCode != DLCCode.None && !GameOverlay.Overlay.instance.IsDLCInstalled(category.dlcCode))
		{
			UIMessageBox.ShowDLCDialog(LocalizationKeys.no_dlc_vinyl_apply.Localized(), category.dlcCode);
			return;
		}

		VinylListElementData vinyl = m_vinylsList.GetSelected() as VinylListElementData;
		if(vinyl != null)
		{
			UIVinylsEditingLayersContext layersContext = owner.Get<UIVinylsEditingLayersContext>();
			int revertSelectedLayerIndex = layersContext.revertSelectedLayerIndex;

			// With a reverted layer index and mustReplace set, the layer at
			// revertSelectedLayerIndex - 1 gets the chosen decal and the flag is cleared. Control
			// then falls through to the Hide below.
			if(revertSelectedLayerIndex >= 0 && layersContext.mustReplace)
			{
				m_vinylEditor.StartEditLayer(m_vinylEditor.GetLayer(revertSelectedLayerIndex - 1));
				m_vinylEditor.SetRawIdToEditingLayer(vinyl.id);
				layersContext.mustReplace = false;
			}
			else
			{
				// Otherwise a new layer is created and, if revertSelectedLayerIndex is set, moved
				// to that position.
				VinylLayer layer = m_vinylEditor.CreateNewLayer(vinyl.id);

				if(revertSelectedLayerIndex >= 0)
				{
					m_vinylEditor.MoveLayer(layer, revertSelectedLayerIndex);
				}

				// The screen centre moved down by 5% of the height. On 1920x1080 that is (960,
				// 540) + (0, -54) = (960, 486), since screen y grows upward.
				Vector2 position = new Vector2(Screen.width, Screen.height) * 0.5f + Vector2.down * Screen.height * 0.05f;
				Vector3 eulerAngles = m_camera.transform.eulerAngles;

				Vector3 direction = Vector3.zero;
				// The decal faces left when the camera yaw is 225 to 315 degrees, and right when
				// it is 45 to 135, provided the pitch is under 45. Otherwise a pitch over 20 gives
				// a mostly downward direction (forward * 0.1 with y set to -1, then normalised),
				// and any other pitch uses the camera forward. Euler angles run 0 to 360, so a
				// slight upward tilt reads near 360 and also takes the downward branch.
				if(eulerAngles.y > 225f && eulerAngles.y < 315f && eulerAngles.x < 45f)
				{
					direction = Vector3.left;
				}
				else if(eulerAngles.y > 45f && eulerAngles.y < 135f && eulerAngles.x < 45f)
				{
					direction = Vector3.right;
				}
				else if(eulerAngles.x > 20f)
				{
					direction = m_camera.transform.forward * 0.1f;
					direction.y = -1f;
					direction.Normalize();
				}
				else
				{
					direction = m_camera.transform.forward;
				}

				m_vinylEditor.StartEditLayer(layer);
				m_vinylEditor.SetScreenSpacePositionToEditingLayer(m_camera, position);
				m_vinylEditor.SetRotationToEditingLayer(Quaternion.LookRotation(direction));
				m_vinylEditor.ScaleEditingLayer(0.7f, 0, float.MaxValue);

				SoundController.Play2DUISound(SoundSample.VinylCreate, 0.1f, 1f);
				// Closing waits until the new layer has loaded, and the return skips the immediate
				// Hide below.
				TimeController.StartNow(DelayClosureWhileLoadingLayer(layer));
				return;
			}
		}

		Hide();
		owner.Push<UIVinylsEditingContext>();
	}

	/// <summary>
	/// Polls once per frame while the layer is dirty; a null layer closes at once.
	/// </summary>
	IEnumerator DelayClosureWhileLoadingLayer(VinylLayer layer)
	{
		while(layer != null && layer.IsDirty()) 
			yield return null;

		Hide();
		owner.Push<UIVinylsEditingContext>();
	}

	[GameHotkey(GameInput.ActionType.NavNextPage, false, false)]
	public void NextCategory()
	{
		SelectCategory(m_categorysList.GetSelectedIndex() + 1);
	}

	[GameHotkey(GameInput.ActionType.NavPrevPage, false, false)]
	public void PrevCategory()
	{
		SelectCategory(m_categorysList.GetSelectedIndex() - 1);
	}

	[GameHotkey(GameInput.ActionType.NavRight, false, true)]
	void NavRight()
	{
		// Moves one column right. When that overshoots the list, it clamps to the last item and
		// moves only if that item is in another column. With 7 items, index 5 gives 8, clamped to
		// 6; column 2 differs from column 1, so 6 is selected. From index 6 it stays put.
		int currentIndex = m_vinylsList.GetSelectedIndex();
		int moveIndex = currentIndex + ROWS;

		if(moveIndex < m_vinylsList.count)
		{
			SelectVinyl(moveIndex);
		}
		else
		{
			moveIndex = Mathf.Min(moveIndex, m_vinylsList.count - 1);
			// If we in end of the row
			if(moveIndex / ROWS != currentIndex / ROWS)
			{
				SelectVinyl(moveIndex);
			}
		}
	}

	[GameHotkey(GameInput.ActionType.NavLeft, false, true)]
	void NavLeft()
	{
		// Moving left from the first column gives a negative index, which SelectVinyl ignores.
		SelectVinyl(m_vinylsList.GetSelectedIndex() - ROWS);
	}

	[GameHotkey(GameInput.ActionType.NavUp, false, true)]
	void NavUp()
	{
		// Moves up only when not already on the top row of the column.
		if(m_vinylsList.GetSelectedIndex() % ROWS > 0)
		{
			SelectVinyl(m_vinylsList.GetSelectedIndex() - 1);
		}
	}

	[GameHotkey(GameInput.ActionType.NavDown, false, true)]
	void NavDown()
	{
		// Moves down only when not on the bottom row (ROWS - 1). Past the end of the list,
		// SelectVinyl ignores the move.
		if(m_vinylsList.GetSelectedIndex() % ROWS != ROWS -1)
		{
			SelectVinyl(m_vinylsList.GetSelectedIndex() + 1);
		}
	}
}
