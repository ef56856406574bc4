/*
 * Edits the color and material of each sub-layer of the vinyl layer being edited. OnActivate
 * snapshots the layer's colors and material ids so GoToBack can restore them, then selects
 * sub-layer 0, whose current color becomes the origin choice. Tab 0 offers a generated 10 x 21
 * swatch grid plus a row of recent colors, and tab 1 offers the hue, saturation, brightness and
 * alpha sliders. Every choice ends in SelectColor, which writes to the editor at once and
 * refreshes the hex text. Confirm keeps the result and records it among the recent colors.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine;
using Binding;
using DB.Meta;
using VinylSystem;
using Binding.Base;
using ArrayExtension;

public partial class UIVinylsEditingColorContext : BaseBindingBehaviourTarget
{
	public readonly FloatProperty colorH = new FloatProperty(0);
	public readonly FloatProperty colorS = new FloatProperty(0);
	public readonly FloatProperty colorV = new FloatProperty(0);
	public readonly FloatProperty colorA = new FloatProperty(0);

	public readonly ColorProperty colorGradient = new ColorProperty(Color.white);

	public readonly StringProperty layerName = new StringProperty();
	public readonly StringProperty mainHex = new StringProperty();

	public readonly StringProperty firstColor = new StringProperty("Hue");
	public readonly StringProperty secondColor = new StringProperty("Saturation");
	public readonly StringProperty thirdColor = new StringProperty("Brightness");
	public readonly StringProperty alphaColor = new StringProperty("Alpha");

	public readonly Property<int> materialIndex = new IntProperty(0);
	public readonly Property<string> materialSelected = new StringProperty();

	List<VinylColorMeta> m_vinylMaterials = new List<VinylColorMeta>();

	ColorProperty m_originColor = new ColorProperty();
	BoolProperty m_selectedOrigin = new BoolProperty(true);

	/// <summary>
	/// Tab 0 is the swatch grid and tab 1 the sliders.
	/// </summary>
	public bool isGridMode { get { return m_tabIndex.value == 0; } }
	ListProperty m_colorList = new ListProperty();
	/// <summary>
	/// Recent colors, seeded with seven entries in Awake. Confirm keeps the count fixed.
	/// </summary>
	ListProperty m_prevColorList = new ListProperty();
	List<UIColorChangerContext> m_colorSliders = new List<UIColorChangerContext>();

	int m_layerCount = 1;
	private IntProperty m_tabIndex = new IntProperty(0);
	private int m_tabCount = 2;

	/// <summary>
	/// Grid size. A swatch's index is row * 21 + column, filled row by row.
	/// </summary>
	int m_colorGridRows = 10;
	int m_colorGridCols = 21;

	VinylWrapEditor m_vinylsEditor;
	VinylLayer m_vinyl;
	int m_originMaterialIndex = 0;

	/// <summary>
	/// Snapshot taken in OnActivate, which GoToBack compares against and restores.
	/// </summary>
	Color[] m_colorsCopy;
	int[] m_materialPropsCopy;
	int m_colorSliderIndex = 0;

	int m_layerIndex = 0;
	Color m_currentColor = Color.white;

	[DI.Dependency]
	DB.BaseModel m_db;

	/// <summary>
	/// An optional '#' followed by 6 or 8 hex digits. '#FF8000' and 'FF8000FF' pass; 'FF80' fails.
	/// </summary>
	const string HEX_PATTERN = @"^[#]?([A-Fa-f0-9]{6}|[A-Fa-f0-9]{8})$";

	void Awake()
	{
		DI.DependencyInjector.InjectObjectsInto(this);

		// Inactive children are included, so sliders on the hidden tab are found too.
		GetComponentsInChildren(true, m_colorSliders);
		foreach(UIColorChangerContext itr in m_colorSliders)
		{
			itr.AddSmoothSlideTrait(() => itr.slider.value, (float value) =>
			{
				OnHSBColorsChanger();
				itr.slider.value = value;
			});
		}

		m_vinylMaterials = m_db.QueryAll<VinylColorMeta>();

		// Each change to hue, saturation, brightness or alpha rebuilds the color and applies it to
		// the layer.
		colorA.OnValueChanged += OnHSBColorsChanger;
		colorH.OnValueChanged += OnHSBColorsChanger;
		colorS.OnValueChanged += OnHSBColorsChanger;
		colorV.OnValueChanged += OnHSBColorsChanger;

		m_prevColorList.Add(new VinylColorListElementData(Color.red));
		m_prevColorList.Add(new VinylColorListElementData(Color.green));
		m_prevColorList.Add(new VinylColorListElementData(Color.blue));
		m_prevColorList.Add(new VinylColorListElementData(Color.yellow));
		m_prevColorList.Add(new VinylColorListElementData(Color.grey));
		m_prevColorList.Add(new VinylColorListElementData(Color.black));
		m_prevColorList.Add(new VinylColorListElementData(Color.white));

		m_prevColorList.OnSelectionChanged += OnPrevColorSelection;
		m_colorList.OnSelectionChanged += OnColorSelection;

		m_prevColorList.OnClick += OnColorItemClick;
		m_colorList.OnClick += OnColorItemClick;
	}

	private void FillColors()
	{
		// The grid is built once and kept across activations.
		if(m_colorList.count > 0)
			return;

		float halfRows = m_colorGridRows * 0.5f;
		HSBColor hsb = new HSBColor(Color.white);
		for(int i = 0; i < m_colorGridRows; i++)
		{
			for(int j = 0; j < m_colorGridCols; j++)
			{
				// Column 0 is a grey ramp with brightness i / 10, from 0 to 0.9. Other columns
				// spread hue as (j - 1) / 19, from 0 to 1. Saturation is 1 up to row 5 and falls
				// to 0.2 at row 9. Brightness is i / 5, clamped, plus 0.1, so row 2 gives 0.5 and
				// rows 5 onward give 1.1.
				if(j == 0)
				{
					hsb.h = 0;
					hsb.s = 0;
					hsb.b = (float)i / m_colorGridRows;
				}
				else
				{
					hsb.h = (j - 1f) / (m_colorGridCols - 2);
					hsb.s = 1 - Mathf.Clamp01((i - halfRows) / halfRows);
					hsb.b = Mathf.Clamp01(i / halfRows) + 0.1f;
				}
				m_colorList.Add(new VinylColorListElementData(hsb.ToColor()));
			}
		}
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		ShowTopPanel(ETopPanelState.Title, LocalizationKeys.vinyls_editing_title.Localized());
		ShowBottomPanel(new ActionHintData[]
		{
			new ActionHintData { hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = GameInput.ActionType.NavCancelBtnB, action = GoToBack },
			new ActionHintData { hint = LocalizationKeys.confirm.Localized(), type = GameInput.ActionType.NavSelectBtnA, action = Confirm }
		});

		m_vinylsEditor = VinylSystemKernel.instance.editor;
		m_vinyl = m_vinylsEditor.editingLayer;
		m_colorsCopy = m_vinyl.colors.Copy();
		m_materialPropsCopy = m_vinyl.materialProps.Copy();
		m_layerIndex = 0;

		// One sub-layer per entry in the layer's color array.
		m_layerCount = m_vinyl.colors.Length;

		FillColors();
		SelectLayer(m_layerIndex);
	}

	/// <summary>
	/// Clears both list selections and reapplies the sub-layer's original color and material.
	/// </summary>
	public void SetOriginColor()
	{
		m_selectedOrigin.value = true;
		m_prevColorList.SelectionAll(false);
		m_colorList.SelectionAll(false);
		SelectColor(m_originColor.value, m_originMaterialIndex);
	}

	/// <summary>
	/// Setting the four properties fires OnHSBColorsChanger after each one. The color is therefore
	/// applied four times, and the last call, with all four values set, wins.
	/// </summary>
	private void SetPreviwColor(Color color)
	{
		HSBColor hsb = HSBColor.FromColor(color);

		colorA.value = hsb.a;
		colorH.value = hsb.h;
		colorS.value = hsb.s;
		colorV.value = hsb.b;
	}

	void OnHSBColorsChanger()
	{
		HSBColor hsb = new HSBColor(colorH.value, colorS.value, colorV.value, colorA.value);
		colorGradient.value = new HSBColor(colorH.value, 1f, 1f, 1f).ToColor();
		SelectColor(hsb.ToColor(), materialIndex.value);
	}

	public void SelectTab(int index)
	{
		// Switching to the grid clears its selection. Switching to the sliders loads the
		// sub-layer's current color into them and reselects the last slider.
		if(index >= 0 && index < m_tabCount)
		{
			m_tabIndex.value = index;

			if(isGridMode)
			{
				m_colorList.SelectionAll(false);
			}
			else
			{
				SetPreviwColor(m_vinyl.colors[m_layerIndex]);
				SelectColorSlider(m_colorSliderIndex);
			}
		}
	}

	void SelectPrevColor(int index)
	{
		if(index >= 0 && index < m_prevColorList.count)
		{
			m_prevColorList.Selection(index);
			m_colorList.SelectionAll(false);
		}
	}

	void SelectGridColor(int index)
	{
		if(index >= 0 && index < m_colorList.count)
		{
			m_colorList.Selection(index);
			m_prevColorList.SelectionAll(false);
		}
	}

	/// <summary>
	/// Keeps the current material. The hex text is RRGGBBAA, so Color32(255, 128, 0, 255) gives
	/// FF8000FF.
	/// </summary>
	void SelectColor(Color color)
	{
		m_currentColor = color;
		m_vinylsEditor.SetColorToEditingLayer(color, materialIndex.value, m_layerIndex);
		Color32 col = (Color32)color;
		mainHex.value = col.r.ToString("X2")
						+ col.g.ToString("X2")
						+ col.b.ToString("X2")
						+ col.a.ToString("X2");

		UpdateMaterialSelector();
	}

	/// <summary>
	/// Also sets the material. It is used by the origin choice, the recent colors and the slider
	/// changes.
	/// </summary>
	void SelectColor(Color color, int material)
	{
		m_currentColor = color;
		materialIndex.value = material;
		m_vinylsEditor.SetColorToEditingLayer(color, material, m_layerIndex);
		Color32 col = (Color32)color;
		mainHex.value = col.r.ToString("X2")
						+ col.g.ToString("X2")
						+ col.b.ToString("X2")
						+ col.a.ToString("X2");

		UpdateMaterialSelector();
	}

	/// <summary>
	/// Makes the sub-layer's current color and material the origin and applies them. The name shows
	/// 'Layer 2' for index 1, and only when there is more than one sub-layer.
	/// </summary>
	void SelectLayer(int index)
	{
		if(index >= 0 && index < m_layerCount)
		{
			m_layerIndex = index;

			materialIndex.value = m_vinyl.materialProps[m_layerIndex];
			m_originColor.value = m_vinyl.colors[m_layerIndex];
			m_originMaterialIndex = m_vinyl.materialProps[m_layerIndex];
			SetOriginColor();
			if(!isGridMode)
			{
				SetPreviwColor(m_originColor.value);
			}

			layerName.value = m_layerCount > 1 ? $"Layer {m_layerIndex + 1}" : string.Empty;
			UpdateMaterialSelector();
		}
	}

	/// <summary>
	/// Finds the material meta whose id equals materialIndex for the label. With skipSetColor
	/// false, it also reapplies the current color with that material.
	/// </summary>
	private void UpdateMaterialSelector(bool skipSetColor = true)
	{
		materialSelected.value = LocalizationService.Localize(m_vinylMaterials.Find(x => x.id == materialIndex.value).name);

		if(!skipSetColor)
			m_vinylsEditor.SetColorToEditingLayer(m_currentColor, materialIndex.value, m_layerIndex);
	}

	void SelectColorSlider(int index)
	{
		// Only one slider is selected at a time, and that slider takes the left and right keys.
		if(index >= 0 && index < m_colorSliders.Count)
		{
			m_colorSliderIndex = index;

			foreach(UIColorChangerContext itr in m_colorSliders)
			{
				itr.selected.value = false;
			}
			m_colorSliders[m_colorSliderIndex].selected.value = true;
			m_colorSliders[m_colorSliderIndex].StartListenKeys(GameInput.ActionType.NavLeft, GameInput.ActionType.NavRight);
		}
	}

	void OnColorItemClick(BaseListElementData data)
	{
		// A click on an unselected entry selects it in whichever list holds it, and the selection
		// handlers then apply the color.
		if(!data.selected)
		{
			int prevIndex = m_prevColorList.IndexOf(data);
			if(prevIndex >= 0)
				SelectPrevColor(prevIndex);
			else
				SelectGridColor(m_colorList.IndexOf(data));
		}
	}

	void OnPrevColorSelection(BaseListElementData data)
	{
		if(data.selected)
		{
			// Picking any list entry drops the origin choice, which changes where NavDown goes.
			m_selectedOrigin.value = false;
			VinylColorListElementData color = data as VinylColorListElementData;
			SelectColor(color.color, color.material);
		}
	}

	void OnColorSelection(BaseListElementData data)
	{
		if(data.selected)
		{
			m_selectedOrigin.value = false;

			VinylColorListElementData color = data as VinylColorListElementData;
			if(color == null)
				return;
			SelectColor(color.color);
		}
	}

	public void EditHex()
	{
		string mhex = mainHex.value;
		// A valid hex code is fed into the HSB values, which in turn applies it to the layer.
		// Empty or invalid input is dropped.
		UIMessageBox.ShowInputDialog(LocalizationKeys.input_hex_code.Localized(), mhex, null, null, LocalizationKeys.Cancel.Localized(), (x) =>
		{
			if(string.IsNullOrEmpty(x) || !HexValidator(x))
				return;

			SetPreviwColor(UIPaintCustomizationContext.HexToColor(x));
		}, LocalizationKeys.Ok.Localized());
	}

	private bool HexValidator(string hex)
	{
		return Regex.IsMatch(hex, HEX_PATTERN);
	}

	void Confirm()
	{
		// Reads the applied color back from the layer rather than from the UI fields.
		Color previewColor = m_vinyl.colors[m_layerIndex];
		int previewMaterial = m_vinyl.materialProps[m_layerIndex];

		VinylColorListElementData lastColor = m_prevColorList.GetByIndex(0) as VinylColorListElementData;
		// If it differs from the newest recent color, the oldest entry is dropped and this color
		// goes first, so the list keeps its length.
		if(lastColor.color != previewColor || lastColor.material != previewMaterial)
		{
			m_prevColorList.RemoveAt(m_prevColorList.count - 1);
			m_prevColorList.Insert(0, new VinylColorListElementData(previewColor, previewMaterial));
		}

		Hide();
		owner.Push<UIVinylsEditingContext>();
	}

	void GoToBack()
	{
		// Restores the snapshot, with a message and sound, only when the colors or materials
		// differ from it.
		if(!SequenceEqual(m_colorsCopy, m_vinyl.colors) || !SequenceEqual(m_materialPropsCopy, m_vinyl.materialProps))
		{
			GUICommonGodVoice.ShowText(LocalizationKeys.layer_change_discard.Localized());
			SoundController.Play2DUISound(SoundSample.VinylCancel, 0.1f);
			m_vinylsEditor.SetColorsToEditingLayer(m_colorsCopy, m_materialPropsCopy);
		}

		Hide();
		owner.Push<UIVinylsEditingContext>();
	}

	[GameHotkey(GameInput.ActionType.NavDown, false, true)]
	void NavDown()
	{
		if(isGridMode)
		{
			// From the recent row, the position maps onto grid row 0 as 5 + (idx + 1) / 7 * 14,
			// truncated: idx 0 gives 7 and idx 6 gives 19. From the origin it goes to swatch 0;
			// otherwise it moves one row down, and past the last row SelectGridColor ignores the
			// move.
			int idx = m_prevColorList.GetSelectedIndex();
			if(idx >= 0)
			{
				m_prevColorList.Selection(idx, false);
				idx = 5 + (int)((idx + 1f) / m_prevColorList.count * (m_colorGridCols - 7));
				SelectGridColor(idx);
				return;
			}

			if(m_selectedOrigin.value)
			{
				SelectGridColor(0);
				return;
			}

			idx = m_colorList.GetSelectedIndex();

			SelectGridColor(idx + m_colorGridCols);
		}
		else
		{
			SelectColorSlider(m_colorSliderIndex + 1);
		}
	}

	[GameHotkey(GameInput.ActionType.NavUp, false, true)]
	void NavUp()
	{
		if(isGridMode)
		{
			int idx = m_colorList.GetSelectedIndex();
			if(idx >= 0)
			{
				// Below row 0 the cursor moves up one row. In row 0, columns under 7 go to the
				// origin, and the rest map onto the recent row as (idx - 6) / 15 * 7, truncated: 7
				// gives 0 and 20 gives 6.
				if(idx > m_colorGridCols - 1)
				{
					SelectGridColor(idx - m_colorGridCols);
				}
				else
				{
					if(idx < 7)
					{
						SetOriginColor();
					}
					else
					{
						m_colorList.Selection(idx, false);
						idx = (int)((idx - 6f) / (m_colorGridCols - 6f) * m_prevColorList.count);
						SelectPrevColor(idx);
					}
				}
			}
		}
		else
		{
			SelectColorSlider(m_colorSliderIndex - 1);
		}
	}

	[GameHotkey(GameInput.ActionType.NavRight, false, true)]
	void NavRight()
	{
		if(isGridMode)
		{
			int idx = m_colorList.GetSelectedIndex();
			if(idx >= 0)
			{
				// Stops at the last column. With no grid selection, it steps along the recent
				// colors instead.
				if(idx % m_colorGridCols < m_colorGridCols - 1)
				{
					SelectGridColor(idx + 1);
				}
			}
			else
			{
				idx = m_prevColorList.GetSelectedIndex();
				if(idx < m_prevColorList.count)
				{
					m_prevColorList.Selection(idx + 1);
				}
			}
		}
	}

	[GameHotkey(GameInput.ActionType.NavLeft, false, true)]
	void NavLeft()
	{
		if(isGridMode)
		{
			int idx = m_colorList.GetSelectedIndex();
			// Index 0 goes to the recent-color branch; other grid indexes stop at column 0. In the
			// recent row, stepping left from the first entry returns to the origin.
			if(idx > 0)
			{
				if(idx % m_colorGridCols > 0)
				{
					SelectGridColor(idx - 1);
				}
			}
			else
			{
				idx = m_prevColorList.GetSelectedIndex();
				if(idx > 0)
				{
					m_prevColorList.Selection(idx - 1);
				}
				else
				{
					SetOriginColor();
				}
			}
		}
	}

	[GameHotkey(GameInput.ActionType.NavAdditional0BtnX, false, false)]
	public void NavPrevMaterial()
	{
		// Material ids wrap: with 4 materials, 0 goes to 3, and 3 + 1 goes back to 0. Here the
		// index counts list positions, while UpdateMaterialSelector matches it as an id.
		materialIndex.value--;
		if(materialIndex.value < 0)
		{
			materialIndex.value = m_vinylMaterials.Count - 1;
		}
		UpdateMaterialSelector(false);
	}

	[GameHotkey(GameInput.ActionType.NavAdditional1BtnY, false, false)]
	public void NavNextMaterial()
	{
		materialIndex.value++;
		if(materialIndex.value >= m_vinylMaterials.Count)
		{
			materialIndex.value = 0;
		}
		UpdateMaterialSelector(false);
	}

	/// <summary>
	/// SelectLayer ignores out-of-range layer indexes.
	/// </summary>
	public void NavNextLayer()
	{
		SelectLayer(m_layerIndex + 1);
	}

	public void NavPrevLayer()
	{
		SelectLayer(m_layerIndex - 1);
	}

	[GameHotkey(GameInput.ActionType.NavNextPage, false, false)]
	public void NavNextPage()
	{
		// Tabs don't wrap; SelectTab ignores indexes outside 0 to 1.
		SelectTab(m_tabIndex.value + 1);
	}

	[GameHotkey(GameInput.ActionType.NavPrevPage, false, false)]
	public void NavPrevPage()
	{
		SelectTab(m_tabIndex.value - 1);
	}
}
