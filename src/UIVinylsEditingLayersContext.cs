using System;
using System.Collections.Generic;
using Binding;
using Binding.Base;
using DB.Meta;
using DI;
using GameInput;
using UnityEngine;
using VinylSystem;

// The layers of the livery being edited, topmost first, after an "add layer" element: add a layer (the decal
// picker), edit one (UIVinylsEditingContext), change its decal, duplicate, remove, or move it up and down.
// Going back saves the layers to the car's visual settings and its current vinyl preset.
public class UIVinylsEditingLayersContext : BaseBindingBehaviourTarget
{
    public class LayerElementData : BaseListElementData
    {
        public readonly BoolProperty isPlus = new BoolProperty();
        public readonly TextureProperty icon = new TextureProperty();
        public readonly ColorProperty color = new ColorProperty(Color.white);
        public readonly StringProperty number = new StringProperty();

        public VinylLayer layer { get; private set; }

        public LayerElementData(VinylLayer layer, int number)
        {
            this.layer = layer;
            isPlus.value = layer == null;
            this.number.value = layer == null ? string.Empty : number.ToString();
            if (layer != null)
            {
                VinylMeta meta = VinylMetaProvider.instance.meta.GetVinylById(layer.rawId);
                icon.value = meta != null ? VinylMetaProvider.LoadPreviewTexture(meta.texturePath) : null;
                color.value = layer.colors != null && layer.colors.Length > 0 ? layer.colors[0] : Color.white;
            }
        }
    }

    [ContextDependency]
    private GarageCar3dViewContext m_car3dView;

    [Dependency] private GamePrefs m_prefs;
    [Dependency] private CarVisualManager m_carVisualManager;

    private readonly ListProperty m_layersList = new ListProperty();
    private readonly StringProperty m_layersCount = new StringProperty();

    private VinylWrapEditor m_vinylsEditor;
    // the layer to select when the list is filled again
    private VinylLayer m_layerToSelect;
    // the editor's last edited layer when this screen last looked
    private VinylLayer m_lastEditedLayer;

    // the vinyl of the selected layer (-1: the "add layer" element): the decal picker opens on it
    public int selectedRawId { get; private set; } = -1;

    // the livery index of the selected layer plus one (-1: the "add layer" element); a new layer goes there
    public int revertSelectedLayerIndex { get; private set; } = -1;

    // the decal picker replaces the selected layer's decal instead of adding a layer
    public bool mustReplace { get; set; }

    private void Awake()
    {
        m_layersList.multiSelection = false;
        m_layersList.OnSelectionChanged += OnSelectionChanged_LayersList;
        m_layersList.OnClick += OnClick_LayersList;
    }

    protected override void OnActivate()
    {
        base.OnActivate();

        m_vinylsEditor = VinylSystemKernel.instance.editor;
        if (!m_vinylsEditor.isLiveryEditing)
        {
            m_vinylsEditor.StartEditLivery(m_car3dView.GetRaceCar().carModel);
        }

        // coming back from a layer: keep it selected
        m_vinylsEditor.CompleteEditLayer();
        VinylLayer edited = m_vinylsEditor.lastEditedLayer;
        if (edited != m_lastEditedLayer)
        {
            m_lastEditedLayer = edited;
            if (edited != null && m_vinylsEditor.IndexOfLayer(edited) >= 0)
            {
                m_layerToSelect = edited;
            }
        }

        mustReplace = false;
        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.vinyls_editing_title.Localized());
        FillList();
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        HideTopPanel();
    }

    private void FillList()
    {
        m_layersList.SelectionAll(false);
        m_layersList.Clear();
        m_layersList.Add(new LayerElementData(null, 0));

        int count = m_vinylsEditor.layersCount;
        int selectIndex = 0;
        for (int i = count - 1; i >= 0; i--)
        {
            VinylLayer layer = m_vinylsEditor.GetLayer(i);
            m_layersList.Add(new LayerElementData(layer, i + 1));
            if (layer == m_layerToSelect)
            {
                selectIndex = m_layersList.count - 1;
            }
        }

        m_layersCount.value = string.Format("{0} / {1}", count, VinylSystemConfig.config.maxLayersCount);
        m_layersList.Selection(selectIndex, true);
        UpdateSelectionState();
        ShowHints();
    }

    private LayerElementData selectedElement => m_layersList.GetSelected() as LayerElementData;

    private VinylLayer selectedLayer => selectedElement != null ? selectedElement.layer : null;

    private void UpdateSelectionState()
    {
        VinylLayer layer = selectedLayer;
        if (layer == null)
        {
            selectedRawId = -1;
            revertSelectedLayerIndex = -1;
        }
        else
        {
            selectedRawId = layer.rawId;
            revertSelectedLayerIndex = m_vinylsEditor.IndexOfLayer(layer) + 1;
        }
    }

    private void ShowHints()
    {
        var hints = new List<ActionHintData>();
        hints.Add(new ActionHintData { hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = ActionType.NavCancelBtnB, action = GoToBack });

        if (selectedLayer == null)
        {
            hints.Add(new ActionHintData { hint = LocalizationKeys.nav_hint_add_layer.Localized(), type = ActionType.NavSelectBtnA, action = Selection });
        }
        else
        {
            hints.Add(new ActionHintData { hint = LocalizationKeys.nav_hint_select.Localized(), type = ActionType.NavSelectBtnA, action = Selection });
            hints.Add(new ActionHintData { hint = LocalizationKeys.nav_hint_override.Localized(), type = ActionType.NavAdditional0BtnX, action = ReplaceDecal });
            hints.Add(new ActionHintData { hint = LocalizationKeys.nav_hint_dublicate.Localized(), type = ActionType.NavBtnExpand, action = DuplicateLayer });
            hints.Add(new ActionHintData { hint = LocalizationKeys.nav_hint_remove_slot.Localized(), type = ActionType.NavAdditional1BtnY, action = RemoveLayer });
        }

        ShowBottomPanel(hints.ToArray());
    }

    // opens the decal picker for a new layer (above the selected one)
    public void CreateLayer()
    {
        if (m_vinylsEditor == null)
        {
            m_vinylsEditor = VinylSystemKernel.instance.editor;
        }
        if (m_vinylsEditor.IsMaxCountLayers())
        {
            GUICommonGodVoice.ShowText(LocalizationKeys.vinyls_max_layers.Localized(), 3f);
            return;
        }

        m_vinylsEditor.CompleteEditLayer();
        mustReplace = false;
        Hide();
        owner.Push<UIVinylsDecalSelectionContext>();
    }

    private void Selection()
    {
        VinylLayer layer = selectedLayer;
        if (layer == null)
        {
            CreateLayer();
            return;
        }

        m_vinylsEditor.StartEditLayer(layer);
        Hide();
        owner.Push<UIVinylsEditingContext>();
    }

    // the decal picker changes the decal of the selected layer
    private void ReplaceDecal()
    {
        if (selectedLayer == null)
        {
            return;
        }
        m_layerToSelect = selectedLayer;
        mustReplace = true;
        Hide();
        owner.Push<UIVinylsDecalSelectionContext>();
    }

    private void DuplicateLayer()
    {
        VinylLayer layer = selectedLayer;
        if (layer == null)
        {
            return;
        }
        if (m_vinylsEditor.IsMaxCountLayers())
        {
            GUICommonGodVoice.ShowText(LocalizationKeys.vinyls_max_layers.Localized(), 3f);
            return;
        }

        m_vinylsEditor.StartEditLayer(layer);
        m_layerToSelect = m_vinylsEditor.DuplicateEditingLayer();
        m_vinylsEditor.CompleteEditLayer();
        GUICommonGodVoice.ShowText(LocalizationKeys.dublicate_layer.Localized(), 3f);
        FillList();
    }

    private void RemoveLayer()
    {
        VinylLayer layer = selectedLayer;
        if (layer == null)
        {
            return;
        }

        // the layer below takes the selection, or the one above when it was the lowest
        int index = m_vinylsEditor.IndexOfLayer(layer);
        m_vinylsEditor.RemoveLayer(layer);
        m_layerToSelect = m_vinylsEditor.GetLayer(Math.Max(0, index - 1));
        SoundController.Play2DUISound(SoundSample.VinylCancel);
        FillList();
    }

    [GameHotkey(ActionType.NavNextPage)]
    private void MoveLayerUp()
    {
        MoveSelectedLayer(1);
    }

    [GameHotkey(ActionType.NavPrevPage)]
    private void MoveLayerDown()
    {
        MoveSelectedLayer(-1);
    }

    private void MoveSelectedLayer(int offset)
    {
        VinylLayer layer = selectedLayer;
        if (layer == null)
        {
            return;
        }
        int index = m_vinylsEditor.IndexOfLayer(layer) + offset;
        if (index < 0 || index >= m_vinylsEditor.layersCount)
        {
            return;
        }
        m_vinylsEditor.MoveLayer(layer, index);
        m_layerToSelect = layer;
        FillList();
    }

    [GameHotkey(ActionType.NavDown, false, true)]
    private void NextItem()
    {
        m_layersList.Selection(m_layersList.GetSelectedIndex() + 1, true);
    }

    [GameHotkey(ActionType.NavUp, false, true)]
    private void PrevItem()
    {
        m_layersList.Selection(m_layersList.GetSelectedIndex() - 1, true);
    }

    private void OnClick_LayersList(BaseListElementData data)
    {
        if (data.selected)
        {
            Selection();
        }
    }

    private void OnSelectionChanged_LayersList(BaseListElementData data)
    {
        if (!data.selected || m_vinylsEditor == null)
        {
            return;
        }
        LayerElementData element = data as LayerElementData;
        m_layerToSelect = element != null ? element.layer : null;
        UpdateSelectionState();
        ShowHints();
    }

    // saves the layers to the car's visual settings and its vinyl preset, and goes back to the presets
    private void GoToBack()
    {
        int carId = m_prefs.globals.lastCarId;
        CarVisualManager.VisualSettings vs = m_prefs.carSettings.GetVisualForCar(carId);

        List<VinylLayer> layers = m_vinylsEditor.GetLayersCopy();
        m_vinylsEditor.CompleteEditLivery();

        vs.vinylLayers.Clear();
        vs.vinylLayers.AddRange(layers);

        if (vs.vinylPresetId != -1)
        {
            CarVilylsInfo vinylsInfo = m_prefs.carSettings.GetVinylsInfoForCar(carId);
            CarVilylsInfo.VinylPreset preset = vinylsInfo.GetPreset(vs.vinylPresetId);
            if (preset != null)
            {
                preset.layers = new List<VinylLayer>(layers.Count);
                foreach (VinylLayer layer in layers)
                {
                    preset.layers.Add(layer.Copy());
                }
                preset.time = DateTime.Now.ToBinary();
            }
            else
            {
                // its preset is gone: the vinyl screen makes a new one of these layers
                vs.vinylPresetId = -1;
            }
        }

        m_carVisualManager.SaveVisualSettingsForCar(carId, vs);

        m_layerToSelect = null;
        m_lastEditedLayer = null;
        Hide();
        owner.Push<UIVinylsContext>();
    }
}
