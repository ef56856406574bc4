/*
 * Drives the vinyl preset screen, which lists up to MaxSlotsCount saved vinyl presets for the
 * current car plus a leading empty plus slot while there is room. On activation it drops presets
 * without layers, switches the camera into zoomable vinyl mode and fills the list. Selecting a row
 * applies that preset's layers to the car and saves them as the car's visual settings. Opening the
 * plus slot clears the car's vinyls before moving to layer editing. After each fill, a coroutine
 * renders a small preview per preset by swapping its layers onto the car model temporarily, and
 * caches the textures by preset id.
 */
using Binding;
using CarSystems.Runtime;
using CarVisualSystem.VinylSystem;
using DI;

using DB;
using DB.Meta;
using GameInput;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using VinylSystem;

public class UIVinylsContext : Binding.Base.BaseBindingBehaviourTarget
{
    [ContextDependency]
    GarageCar3dViewContext m_car3dView;

    ListProperty m_presetsList = new ListProperty();
    StringProperty m_slotsCount = new StringProperty();

    CameraRotation m_cameraRotation;
    /// <summary>
    /// Garage camera distance, saved on entering vinyl zoom and restored on leaving.
    /// </summary>
    float m_cameraLastDistance;

    VinylWrapEditor m_vinylsEditor;

    /// <summary>
    /// Preview size in pixels, used for both the render target and the copied texture.
    /// </summary>
    [SerializeField] Vector2Int m_textureSize = new Vector2Int(220, 124);
    /// <summary>
    /// Preview textures keyed by preset id. The cache is cleared when the car changes, and the
    /// applied preset's entry is dropped on each refill so it is rendered again.
    /// </summary>
    Dictionary<int, Texture> m_cachePreview = new Dictionary<int, Texture>();

    [Dependency] GamePrefs m_prefs;
    [Dependency] CarVisualManager m_carVisualManager;

    void Awake()
    {
        m_presetsList.OnSelectionChanged += OnSelectionChanged_PresetsList;
        m_presetsList.OnClick += OnClick_PresetsList;
    }

    const float CAMERA_ZOOM_MIN_IN_VINYLS = 2f;
    const float CAMERA_ZOOM_MIN_IN_GARAGE = 4f;
    public const int MaxSlotsCount = 10;
    Coroutine m_renderPreviewCoroutine;
    /// <summary>
    /// Both the handle and the enumerator are kept so OnDeactivate can stop the coroutine and
    /// dispose the enumerator. Disposing runs RenderPreview's finally block, which restores the
    /// car's layers and the input lock.
    /// </summary>
    IEnumerator m_renderPreviewRoutine;
    protected override void OnActivate()
    {
        base.OnActivate();
        if (m_cameraRotation == null)
            m_cameraRotation = CameraRotation.instance;
        if (m_vinylsEditor == null)
            m_vinylsEditor = VinylSystemKernel.instance.editor;

        // Presets without layers are dropped before the list is built.
        RemoveEmptySlots();
        SetActiveGarageCamera(false);
        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.vinyls_title.Localized());
        m_car3dView.Set3DModelVisible(true);
        FillList();
        ShowHints();
    }

    protected override void OnDeactivate()
    {
        if (m_renderPreviewCoroutine != null)
        {
            StopCoroutine(m_renderPreviewCoroutine);
            (m_renderPreviewRoutine as IDisposable)?.Dispose();
            m_renderPreviewCoroutine = null;
        }
        HideTopPanel();
    }
    void ShowHints()
    {

        List<ActionHintData> hintDatas = new List<ActionHintData>();

        hintDatas.Add(new ActionHintData()
        {
            hint = LocalizationKeys.nav_hint_goto_back.Localized(),
            type = ActionType.NavCancelBtnB,
            action = GoToBack
        });

        hintDatas.Add(new ActionHintData()
        {
            hint = LocalizationKeys.nav_hint_select.Localized(),
            type = ActionType.NavSelectBtnA,
            action = Selection
        });

        VinylPresetElementData selectedData = m_presetsList.GetSelected() as VinylPresetElementData;

        if (selectedData != null && !selectedData.isPlus.value)
        {
            hintDatas.Add(new ActionHintData()
            {
                hint = LocalizationKeys.nav_hint_remove_slot.Localized(),
                type = ActionType.NavAdditional1BtnY,
                action = RemoveSlot
            });
        }

        ShowBottomPanel(hintDatas.ToArray());
    }

    int m_lastCarId = -1;
    public void FillList(bool force = false)
    {
        int currentCarId = m_prefs.globals.lastCarId;
        CarVisualManager.VisualSettings vs = m_prefs.carSettings.GetVisualForCar(currentCarId);
        CarVilylsInfo vinylsInfo = m_prefs.carSettings.GetVinylsInfoForCar(currentCarId);

        var list = vinylsInfo.GetPresetsList();

        // Layers on the car that belong to no preset, because no preset id is set or no presets
        // exist, are saved as a new preset so they stay selectable.
        if (vs.vinylLayers.Count > 0)
        {
            if (vs.vinylPresetId == -1 || (list.Count == 0))
            {
                CarVilylsInfo.VinylPreset preset = vinylsInfo.CreatePreset();
                vinylsInfo.AddPreset(preset);
                preset.layers.Clear();
                preset.layers.AddRange(vs.vinylLayers);
                vs.vinylPresetId = preset.id;
                m_carVisualManager.SaveVisualSettingsForCar(currentCarId, vs);
                list = vinylsInfo.GetPresetsList();
            }
        }

        // Sorted by descending id, so the highest id comes first.
        list.Sort((x1, x2) => x2.id.CompareTo(x1.id));

        // A car with no applied preset gets the first preset in sorted order.
        if (vs.vinylPresetId == -1 && list.Count > 0)
            ApplyPreset(list[0]);

        bool resetElements = false;
        // Example: 3 presets give 4 rows with the plus slot at index 0; 10 presets give 10 rows
        // and no plus slot.
        bool canAddPreset = list.Count < MaxSlotsCount;
        int maxLength = list.Count + (canAddPreset ? 1 : 0);
        bool countChanged = m_presetsList.count != maxLength;
        // Rows are rebuilt on force, on a car change or when the row count differs; otherwise the
        // existing rows are reused.
        if (force || m_lastCarId != currentCarId || countChanged)
        {
            m_presetsList.Clear();
            for (int i = 0; i < list.Count; i++)
                m_presetsList.Add(new VinylPresetElementData(list[i]));

            if (canAddPreset)
                m_presetsList.Insert(0, new VinylPresetElementData(null));
        }
        else if (canAddPreset)
        {
            m_presetsList.ForEach<VinylPresetElementData>((p) => p.Refresh());
        }
        else
        {
            // At full capacity there is no plus row, so row i is rebound directly to sorted preset
            // i.
            for (int i = 0; i < MaxSlotsCount; i++)
                m_presetsList.GetByIndex<VinylPresetElementData>(i).Init(list[i]);
        }

        // If the applied preset is not in the list, the first row is selected, which is the plus
        // slot while there is room.
        int index = m_presetsList.IndexOf<VinylPresetElementData>(x => x.preset != null &&
            x.preset.id == vs.vinylPresetId);

        if (index != -1)
        {
            m_presetsList.Selection(index);
        }
        else
        {
            m_presetsList.Selection(0);
        }

        m_slotsCount.value = string.Format("{0} / {1}", list.Count, MaxSlotsCount);

        if (m_lastCarId != currentCarId)
            m_cachePreview.Clear();
        else if (index >= 0)
            m_cachePreview.Remove(vs.vinylPresetId);

        m_renderPreviewRoutine = RenderPreview();
        m_renderPreviewCoroutine = StartCoroutine(m_renderPreviewRoutine);

        m_lastCarId = currentCarId;
    }

    void SetActiveGarageCamera(bool active)
    {
        // The distance is saved only while zoom is off, that is in garage mode, so a call made
        // while already in vinyl mode does not overwrite it with a zoomed distance.
        if (!m_cameraRotation.useZoom)
            m_cameraLastDistance = m_cameraRotation.distanceFromCenter;

        m_cameraRotation.distanceFromCenterMin = !active ? CAMERA_ZOOM_MIN_IN_VINYLS : CAMERA_ZOOM_MIN_IN_GARAGE;
        m_cameraRotation.useZoom = !active;
        m_cameraRotation.canIdle = active;

        if (active)
        {
            m_cameraRotation.SetDistanceFromCenter(m_cameraLastDistance);
            m_cameraRotation.SetIdle();
        }
        else m_cameraRotation.Stop();
    }

    void ClearPreset()
    {
        int currentCarId = m_prefs.globals.lastCarId;
        CarVisualManager.VisualSettings vs = m_prefs.carSettings.GetVisualForCar(currentCarId);
        // The settings are saved before the live model is touched; an editor exception is logged
        // and not rethrown.
        vs.vinylPresetId = -1;
        vs.vinylLayers.Clear();
        m_carVisualManager.SaveVisualSettingsForCar(currentCarId, vs);

        try
        {
            m_vinylsEditor.StartEditLivery(m_car3dView.GetRaceCar().carModel);
            m_vinylsEditor.RemoveAllLayers();
            m_vinylsEditor.CompleteEditLivery();
        }
        catch (Exception ex)
        {
            GameLog.Print(AlertLevel.Error, "System", ex.ToString());
        }
    }

    void GoToBack()
    {
        // Decal categories are disposed of before leaving the vinyl screens.
        UIVinylsDecalSelectionContext decalsCtx = owner.Get<UIVinylsDecalSelectionContext>();
        if (decalsCtx != null)
            decalsCtx.DisposeCategories();

        SetActiveGarageCamera(true);
        Hide();
        owner.Push<UIDesignMenuContext>();
    }

    void Selection()
    {
        // Choosing the plus slot clears the car's vinyls before the editing screen opens.
        if ((m_presetsList.GetSelected() as VinylPresetElementData).isPlus.value)
            ClearPreset();
        Hide();
        owner.Push<UIVinylsEditingLayersContext>();
    }

    [GameHotkey(ActionType.NavDown)]
    void NextItem()
    {
        m_presetsList.Selection(m_presetsList.GetSelectedIndex() + 1);
    }

    [GameHotkey(ActionType.NavUp)]
    void PrevItem()
    {
        m_presetsList.Selection(m_presetsList.GetSelectedIndex() - 1);
    }

    void RemoveSlot()
    {
        // The index is captured when the question is asked, and the confirm callback removes that
        // index.
        int selectedIndex = m_presetsList.GetSelectedIndex();
        if (!(m_presetsList.GetByIndex(selectedIndex) as VinylPresetElementData).isPlus.value)
        {
            UIMessageBox.ShowQuestion(LocalizationKeys.window_caption_remove_slot.Localized(),
                                      () =>
                                      { },
                                      LocalizationKeys.Cancel.Localized(),
                                      () => RemoveSlot(selectedIndex),
                                      LocalizationKeys.Yes.Localized());
        }
    }

    void RemoveSlot(int selectedIndex)
    {
        VinylPresetElementData preset = m_presetsList.GetByIndex(selectedIndex) as VinylPresetElementData;

        m_presetsList.Remove(preset);

        int carId = m_prefs.globals.lastCarId;
        CarVisualManager.VisualSettings vs = m_prefs.carSettings.GetVisualForCar(carId);
        CarVilylsInfo vinylsInfo = m_prefs.carSettings.GetVinylsInfoForCar(carId);

        vinylsInfo.RemovePreset(preset.preset);

        List<CarVilylsInfo.VinylPreset> presets = vinylsInfo.GetPresetsList();
        // Dropping from full to one below frees a slot, so the plus row is put back at the top.
        if (presets.Count == MaxSlotsCount - 1)
            m_presetsList.Insert(0, new VinylPresetElementData(null));

        m_slotsCount.value = string.Format("{0} / {1}", presets.Count, MaxSlotsCount);

        // Example: in a full list, removing row 0 inserts the plus row at 0, so index 1 selects
        // the next preset. Removing the last row selects the new last row.
        if (selectedIndex == 0)
            selectedIndex++;
        else if (selectedIndex == m_presetsList.count)
            selectedIndex--;

        // The applied vinyls are cleared first; the selection that follows applies the newly
        // selected preset if that row has one.
        ClearPreset();
        m_presetsList.Selection(selectedIndex);
    }

    void OnClick_PresetsList(BaseListElementData obj)
    {
        // Clicking an unselected row only selects it; clicking the selected row opens it.
        if (!obj.selected)
        {
            m_presetsList.Selection(m_presetsList.IndexOf(obj));
            return;
        }

        Selection();
    }

    void OnSelectionChanged_PresetsList(BaseListElementData obj)
    {
        if (obj.selected)
        {
            // Scrolling waits one frame, via Corutine_ScrollTo.
            StartCoroutine(Corutine_ScrollTo(m_presetsList.IndexOf(obj)));

            VinylPresetElementData preset = obj as VinylPresetElementData;

            if (preset.preset != null)
                ApplyPreset(preset.preset);

            ShowHints();
        }
    }

    IEnumerator Corutine_ScrollTo(int index)
    {
        yield return null;
        m_presetsList.ScrollTo(index);
    }

    void ApplyPreset(CarVilylsInfo.VinylPreset preset)
    {
        int carId = m_prefs.globals.lastCarId;
        CarVisualManager.VisualSettings vs = m_prefs.carSettings.GetVisualForCar(carId);

        // Nothing happens if the preset is already applied. Otherwise the live livery is rebuilt
        // from the preset, and its layers are copied into the car's saved settings.
        if (preset.id != vs.vinylPresetId)
        {
            m_vinylsEditor.StartEditLivery(m_car3dView.GetRaceCar().carModel);
            m_vinylsEditor.ReplaceAllLayers(preset.layers);
            m_vinylsEditor.CompleteEditLivery();

            vs.vinylPresetId = preset.id;
            vs.vinylLayers.Clear();
            vs.vinylLayers.AddRange(preset.layers);
            m_carVisualManager.SaveVisualSettingsForCar(carId, vs);
        }
    }

    IEnumerator RenderPreview()
    {
        // One row or fewer means only the plus slot is present, so there is nothing to render.
        if (m_presetsList.count <= 1)
            yield break;

        yield return WaitBakeVinyls();

        CarModelSystem.CarModel carModel = m_car3dView.GetRaceCar().carModel;

        int carId = m_prefs.globals.lastCarId;
        CarVisualManager.VisualSettings vs = m_prefs.carSettings.GetVisualForCar(carId);

        UnityEngine.Camera previewCamera = Singleton<CustomCameraPresets>.instance.vinylPreviewCamera;
        int lastPresetId = vs.vinylPresetId;
        bool lockIsSetted = false;
        // The value from before the loop is restored in finally, even when the coroutine is
        // stopped or disposed mid-run.
        bool initialAsyncLoading = VinylSystemConfig.config.asyncLoading;
        try
        {

            for (int i = 0; i < m_presetsList.count; i++)
            {
                VinylPresetElementData data = m_presetsList.GetByIndex<VinylPresetElementData>(i);
                if (data.preset != null)
                {
                    if (m_cachePreview.TryGetValue(data.preset.id, out Texture texture))
                    {
                        data.m_preview.value = texture;
                    }
                    else
                    {

                        bool oldAsyncLoading = VinylSystemConfig.config.asyncLoading;
                        VinylSystemConfig.config.asyncLoading = true;

                        // The applied preset is already on the model and is captured as it is. Any
                        // other preset is swapped in temporarily, and input is locked once for the
                        // whole run.
                        bool isCurrentPresset = data.preset.id == vs.vinylPresetId;
                        if (!isCurrentPresset)
                        {
                            if (!lockIsSetted) 
                            { 
                                lockIsSetted = true;
                                UILockInputContext.SetLock(owner);
                            }
                            
                            m_vinylsEditor.StartEditLivery(carModel);
                            m_vinylsEditor.ReplaceAllLayers(data.preset.layers);
                            lastPresetId = data.preset.id;
                        }

                        // The capture waits until the model has finished loading the swapped
                        // layers.
                        while (carModel.IsLoading())
                        {
                            yield return null;
                        }

                        previewCamera.gameObject.SetActive(true);
                        Texture2D previewTexture = RenderPreviewToTexture(previewCamera);
                        previewCamera.gameObject.SetActive(false);

                        data.m_preview.value = previewTexture;
                        m_cachePreview[data.preset.id] = previewTexture;

                        if (!isCurrentPresset) 
                        { 
                            // The car's own layers go back on after each capture.
                            m_vinylsEditor.ReplaceAllLayers(vs.vinylLayers);

                            m_vinylsEditor.CompleteEditLivery();
                        }
                        VinylSystemConfig.config.asyncLoading = oldAsyncLoading;

                        yield return null;
                    }
                }
            }
        }
        finally
        {
            VinylSystemConfig.config.asyncLoading = initialAsyncLoading;
            // If the last swapped-in preset differs from the applied one, which also happens when
            // the run stops mid-swap, the car's own layers are put back on the livery.
            if (lastPresetId != vs.vinylPresetId)
            {
                carModel.livery.ReplaceLayers(vs.vinylLayers, false);
                m_vinylsEditor.CompleteEditLivery();
            }
            if (lockIsSetted)
                UILockInputContext.DisableLock();
        }
        // Reached only when the loop completes normally.
        m_renderPreviewCoroutine = null;
    }

    Texture2D RenderPreviewToTexture(UnityEngine.Camera renderCamera)
    {
        // A temporary target with a 16-bit depth buffer is used; it is released once its pixels
        // have been copied into the RGB24 texture that is returned.
        RenderTexture renderTexture = RenderTexture.GetTemporary(m_textureSize.x, m_textureSize.y, 16, RenderTextureFormat.Default);
        renderCamera.targetTexture = renderTexture;
        renderCamera.Render();

        Texture2D screenShot = new Texture2D(m_textureSize.x, m_textureSize.y, TextureFormat.RGB24, false);

        // The active render target is saved and restored around ReadPixels, which reads from
        // whichever target is active.
        RenderTexture currentRenderTexture = RenderTexture.active;
        RenderTexture.active = renderTexture;

        screenShot.ReadPixels(new Rect(0, 0, m_textureSize.x, m_textureSize.y), 0, 0);
        screenShot.Apply();

        RenderTexture.active = currentRenderTexture;
        renderCamera.targetTexture = null;
        RenderTexture.ReleaseTemporary(renderTexture);

        return screenShot;
    }

    IEnumerator WaitBakeVinyls()
    {
        // Waits at least one frame, then until the race car exists and its livery is ready.
        do { yield return null; } while (m_car3dView.GetRaceCar() == null || !m_car3dView.GetRaceCar().IsLiveryReady);
    }

    void RemoveEmptySlots()
    {
        int carId = m_prefs.globals.lastCarId;
        CarVilylsInfo vinylsInfo = m_prefs.carSettings.GetVinylsInfoForCar(carId);

        foreach (var preset in vinylsInfo.GetPresetsList())
        {
            if (preset != null && preset.layers.Count <= 0)
                vinylsInfo.RemovePreset(preset);
        }
    }
}

/// <summary>
/// List row for one preset, or for the plus slot when preset is null.
/// </summary>
public class VinylPresetElementData : BaseListElementData
{
    public CarVilylsInfo.VinylPreset preset { get; private set; }
    public BoolProperty isPlus = new BoolProperty();
    StringProperty m_index = new StringProperty();
    public TextureProperty m_preview = new TextureProperty();

    public VinylPresetElementData(CarVilylsInfo.VinylPreset preset)
    {
        Init(preset);
    }

    public void Init(CarVilylsInfo.VinylPreset preset)
    {
        this.preset = preset;
        Refresh();
    }

    public void Refresh()
    {
        // The label shows the preset's stored time, decoded from DateTime binary form; a plus row
        // keeps its earlier label.
        if (preset != null)
            m_index.value = System.DateTime.FromBinary(preset.time).ToString();

        isPlus.value = preset == null;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Only a RenderTexture preview is released here.
        RenderTexture renderTexture = m_preview.value as RenderTexture;
        if (renderTexture != null)
            RenderTexture.ReleaseTemporary(renderTexture);
    }
}
