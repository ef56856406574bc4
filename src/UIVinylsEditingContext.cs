/*
 * Provides the UI screen for editing one vinyl layer, driving the shared VinylWrapEditor from
 * gamepad, keyboard and mouse input. On activation it resolves the camera, editor and input
 * singletons, snapshots the editing layer, and binds preview, symmetry and group-mask data for the
 * view. While the editor reports livery and layer editing, Update turns held actions into rotate,
 * scale and move calls with an eased speed ramp, then keeps the on-screen selector over the layer.
 * A toggle switches between a normal mode and an add-controls mode that gives the same buttons
 * different jobs. Confirm and cancel both complete editing, destroy the preview material and push
 * the layers list context; cancel first restores the snapshot if the layer changed.
 */
using Binding;
using Binding.Base;
using DB.Meta;
using GameInput;
using Rewired;
using Utils.VinylLayerExtensions;
using VinylSystem;
using UnityEngine;

public class UIVinylsEditingContext : BaseBindingBehaviourTarget
{
    // bind
    private SpriteProperty m_categoryIcon = new SpriteProperty();
    private TextureProperty m_icon = new TextureProperty();
    private MaterialProperty m_previewMaterial = new MaterialProperty();
    private StringProperty m_position = new StringProperty();
    private StringProperty m_angle = new StringProperty();
    private StringProperty m_scale = new StringProperty();
    /// <summary>
    /// Chooses the button mapping in RefreshHint, NavBtnExpand, NavAdditional0BtnX, the D-pad
    /// handlers and NavScaleLayer.
    /// </summary>
    private BoolProperty m_isAddControllsMode = new BoolProperty(false);
    private BoolProperty m_isSymmetry = new BoolProperty(false);
    /// <summary>
    /// 0 means body only, 1 glass only, 2 both; see UpdateGroupMaskButtons for when it is left
    /// unchanged.
    /// </summary>
    private IntProperty m_groupMaskState = new IntProperty();

    /// <summary>
    /// NavScaleLayer clamps each scale axis to at least MIN_SCALE; MAX_SCALE leaves the top
    /// effectively unbounded.
    /// </summary>
    const float MIN_SCALE = 0.09f;
    const float MAX_SCALE = float.MaxValue;

    public bool isAddControllsMode
    {
        get => m_isAddControllsMode.value;
        set => m_isAddControllsMode.value = value;
    }

    private VinylWrapEditor m_vinylsEditor;
    private InputManager m_inputManager;
    private CameraRotation m_cameraRotation;

    /// <summary>
    /// Ramp time for held input: grows by Time.deltaTime each frame, is clamped to 0.1..1, and is
    /// squared into the acceleration factor; it is reset to 0 on a frame with no rotate, scale or
    /// move input.
    /// </summary>
    private float m_accelerateInput;
    /// <summary>
    /// Per-second multipliers that UpdateNavLayer and NavScaleLayer combine with the acceleration
    /// factor and Time.deltaTime.
    /// </summary>
    private float m_speedMove = 150;
    private float m_speedScale = 2f;
    private float m_speedRotate = 180;

    private Camera m_camera;
    private Camera m_uiCamera;
    /// <summary>
    /// Marker that RefreshStats moves to the layer's screen position every edited frame.
    /// </summary>
    [SerializeField]
    private RectTransform m_selector;
    /// <summary>
    /// Snapshot of the layer taken in OnActivate; NavCancelBtnB compares against it and restores
    /// from it.
    /// </summary>
    private VinylLayer m_copyLayer;

    void Awake()
    {
        // Pushes any change of the bound symmetry flag to the editing layer; m_vinylsEditor is
        // only assigned in OnActivate, so the value must not change before activation.
        m_isSymmetry.OnValueChanged += () =>
        {
            m_vinylsEditor.SetSymmetryToEditingLayer(m_isSymmetry.value);
        };
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        if (m_camera == null)
            m_camera = Camera.main;
        if (m_uiCamera == null)
        {
            var canvas = GetComponentInParent<Canvas>();
            // ScreenPointToLocalPointInRectangle needs a null camera for overlay canvases and the
            // canvas camera otherwise.
            m_uiCamera = (canvas.renderMode == RenderMode.ScreenSpaceOverlay) ? null : canvas.worldCamera;
        }
        if (m_vinylsEditor == null)
            m_vinylsEditor = VinylSystemKernel.instance.editor;
        if (m_inputManager == null)
            m_inputManager = InputManager.instance;
        if (m_cameraRotation == null)
            m_cameraRotation = CameraRotation.instance;

        // Reset before RefreshHint so the normal-mode hints are shown on every activation.
        isAddControllsMode = false;

        RefreshHint();
        // Taken before any input can change the layer, so cancel can return to the state the
        // screen opened with.
        m_copyLayer = m_vinylsEditor.editingLayer.Copy();
        m_isSymmetry.value = m_copyLayer.isSymmetry;
        UpdateGroupMaskButtons();
        FillLayer();
        // Enabled for this screen's lifetime and cleared again in OnDeactivate.
        m_inputManager.ignoreDuplicateActions = true;
    }

    protected override void OnDeactivate()
    {
        m_inputManager.ignoreDuplicateActions = false;
        base.OnDeactivate();
        isAddControllsMode = false;
    }

    private void RefreshHint()
    {
        // Title and bottom hints depend on the mode: B cancels or leaves add-controls mode, Expand
        // edits colors or resets the camera, X adds a layer or duplicates, A always confirms.
        ShowTopPanel(ETopPanelState.Title, isAddControllsMode ? (LocalizationKeys.vinyls_editing_title.Localized() + " | " + LocalizationKeys.nav_add_controlls.Localized()) : LocalizationKeys.vinyls_editing_title.Localized());

        var hints = new System.Collections.Generic.List<ActionHintData>();
        if (!isAddControllsMode)
        {
            hints.Add(new ActionHintData() { hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = ActionType.NavCancelBtnB, action = NavCancelBtnB });
            hints.Add(new ActionHintData() { hint = LocalizationKeys.nav_add_controlls.Localized(), type = ActionType.NavAdditionalPrevBtnL2, action = ToggleAddControllerMode });
            // Same guard as NavBtnExpand, so the color hint only appears when that action can act.
            if (m_vinylsEditor.editingLayer.colors.Length > 0)
            {
                hints.Add(new ActionHintData() { hint = LocalizationKeys.nav_hint_edit_color.Localized(), type = ActionType.NavBtnExpand, action = NavBtnExpand });
            }
            hints.Add(new ActionHintData() { hint = LocalizationKeys.nav_hint_add_layer.Localized(), type = ActionType.NavAdditional0BtnX, action = NavAdditional0BtnX });
        }
        else
        {
            hints.Add(new ActionHintData() { hint = LocalizationKeys.car_profile_parameter_revert.Localized(), type = ActionType.NavCancelBtnB, action = NavCancelBtnB });
            hints.Add(new ActionHintData() { hint = LocalizationKeys.nav_hint_reset_camera.Localized(), type = ActionType.NavBtnExpand, action = NavBtnExpand });
            hints.Add(new ActionHintData() { hint = LocalizationKeys.nav_hint_dublicate.Localized(), type = ActionType.NavAdditional0BtnX, action = NavAdditional0BtnX });
        }
        hints.Add(new ActionHintData() { hint = LocalizationKeys.confirm.Localized(), type = ActionType.NavSelectBtnA, action = Confirm });
        ShowBottomPanel(hints.ToArray());
    }

    private void FillLayer()
    {
        // Looks up the vinyl and its category by rawId to fill the preview texture, tinted
        // material and category icon; a null category just leaves the previous icon.
        var layer = m_vinylsEditor.editingLayer;
        if (layer != null)
        {
            var vinyl = Singleton<VinylMetaProvider>.instance.meta.GetVinylById(layer.rawId);
            m_icon.value = VinylMetaProvider.LoadPreviewTexture(vinyl.texturePath);
            // A new material is created on each fill; CompleteEdititing destroys it.
            m_previewMaterial.value = VinylSystemKernel.CreatePreviewMaterial();
            VinylSystemKernel.SetupPreviewMaterial(m_previewMaterial.value, layer.colors);
            var category = Singleton<VinylMetaProvider>.instance.meta.GetCategoryByVinylId(layer.rawId);
            if (category != null)
                m_categoryIcon.value = VinylMetaProvider.LoadCategorySprite(category.icon);
        }
    }

    private void CompleteEdititing()
    {
        // Unity object truth test, so an unset or already destroyed material is skipped.
        if (m_previewMaterial.value)
            Destroy(m_previewMaterial.value);
        m_vinylsEditor.CompleteEditLayer();
    }

    public void Confirm()
    {
        CompleteEdititing();
        Hide();
        owner.Push<UIVinylsEditingLayersContext>();
    }

    public void NavCancelBtnB()
    {
        // In add-controls mode B only returns to normal mode and leaves the layer as it is.
        if (isAddControllsMode)
        {
            ToggleAddControllerMode();
            return;
        }

        if (!m_vinylsEditor.editingLayer.LayerEquals(m_copyLayer))
        {
            // Hands the editor a fresh copy, so m_copyLayer itself never becomes the editing
            // layer.
            m_vinylsEditor.ReplaceEditingLayer(m_copyLayer.Copy());
            GUICommonGodVoice.ShowText(LocalizationKeys.layer_change_discard.Localized(), 3f);
            SoundController.Play2DUISound(SoundSample.VinylCancel);
        }

        CompleteEdititing();
        this.Hide();
        this.owner.Push<UIVinylsEditingLayersContext>();
    }

    public void NavBtnExpand()
    {
        if (isAddControllsMode)
        {
            // Turns the camera to face the layer over 0.2 seconds.
            var rot = m_vinylsEditor.GetWorldSpaceRotationOfEditingLayer();
            m_cameraRotation.RotateToPosition(rot, 0.2f);
        }
        else if (m_vinylsEditor.editingLayer.colors.Length > 0)
        {
            this.Hide();
            this.owner.Push<UIVinylsEditingColorContext>();
        }
    }

    public void NavAdditional0BtnX()
    {
        if (isAddControllsMode)
        {
            // Duplication respects the layer limit, then editing moves to the new duplicate.
            if (m_vinylsEditor.IsMaxCountLayers())
            {
                GUICommonGodVoice.ShowText(LocalizationKeys.vinyls_max_layers.Localized(), 3f);
                return;
            }
            m_vinylsEditor.StartEditLayer(m_vinylsEditor.DuplicateEditingLayer());

            GUICommonGodVoice.ShowText(LocalizationKeys.dublicate_layer.Localized(), 3f);
        }
        else
        {
            CreateLayer();
        }
    }

    public void CreateLayer()
    {
        if (m_vinylsEditor.IsMaxCountLayers())
        {
            GUICommonGodVoice.ShowText(LocalizationKeys.vinyls_max_layers.Localized(), 3f);
            return;
        }

        this.Hide();
        // Leaves this screen and lets the layers context start layer creation.
        this.owner.Push<UIVinylsEditingLayersContext>().CreateLayer();
    }

    public void NavDPadRight()
    {
        // In add-controls mode the D-pad scales instead, so flipping is limited to normal mode.
        if (!isAddControllsMode)
        {
            // The first argument selects the axis: false goes with the vertical flag here, true
            // with the horizontal flag in NavDPadLeft.
            m_vinylsEditor.SetFlipToEditingLayer(false, !m_vinylsEditor.editingLayer.isVerticalFlip);
            GUICommonGodVoice.ShowText(LocalizationKeys.flip_layer.Localized(), 3f);
        }
    }

    public void NavDPadLeft()
    {
        if (!isAddControllsMode)
        {
            m_vinylsEditor.SetFlipToEditingLayer(true, !m_vinylsEditor.editingLayer.isHorizontalFlip);
            GUICommonGodVoice.ShowText(LocalizationKeys.flip_layer.Localized(), 3f);
        }
    }

    public void ToggleSymmetryLayer()
    {
        m_vinylsEditor.SetSymmetryToEditingLayer(!m_vinylsEditor.editingLayer.isSymmetry);
        // Reads the flag back from the layer so the bound value matches what the editor applied.
        m_isSymmetry.value = m_vinylsEditor.editingLayer.isSymmetry;
        GUICommonGodVoice.ShowText(m_isSymmetry.value ? LocalizationKeys.layer_symmetry_on.Localized() : LocalizationKeys.layer_symmetry_off.Localized(), 3f);
    }

    public void GroupMaskButtonClickHandler()
    {
        var groupMask = m_vinylsEditor.editingLayer.groupMask;
        // Cycles the mask body, glass, all: 1 becomes 2, 2 has bit 2 set and becomes -1, -1
        // becomes 1; 0 also restarts at 1, and 3 becomes -1.
        if (groupMask == 0 || groupMask == -1)
            groupMask = 1;
        else if ((groupMask & 2) == 2)
            groupMask = -1;
        else
            groupMask <<= 1;
        m_vinylsEditor.SetGroupMaskToEditingLayer(groupMask);
        UpdateGroupMaskButtons();
        string hint = string.Empty;
        // Depends on UpdateGroupMaskButtons having just refreshed the state; any other state
        // leaves the hint empty.
        switch (m_groupMaskState.value)
        {
            case 0:
                hint = LocalizationKeys.layer_groupmask_body.Localized();
                break;
            case 1:
                hint = LocalizationKeys.layer_groupmask_glass.Localized();
                break;
            case 2:
                hint = LocalizationKeys.layer_groupmask_all.Localized();
                break;
        }
        GUICommonGodVoice.ShowText(hint, 3f);
    }

    void ToggleAddControllerMode()
    {
        isAddControllsMode = !isAddControllsMode;
        RefreshHint();
    }

    void Update()
    {
        // Input is only processed while the editor is in both livery and layer editing.
        if (m_vinylsEditor.isLiveryEditing && m_vinylsEditor.isLayerEditing)
            UpdateNavLayer();
    }

    void RefreshStats()
    {
        if (m_vinylsEditor.editingLayer == null)
            return;

        // Converts the layer's screen point into the selector parent's local space using the UI
        // camera resolved in OnActivate.
        var screenPos = m_vinylsEditor.GetScreenSpacePositionOfEditingLayer(m_camera);
        Vector2 localPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(m_selector.parent as RectTransform,
                screenPos,
                m_uiCamera,
                out localPos);
        m_selector.anchoredPosition = localPos;
    }

    /// <summary>
    /// Returns true when a scale was applied, so UpdateNavLayer keeps the speed ramp going; checks
    /// run in order and only the first held direction counts.
    /// </summary>
    bool NavScaleLayer(float coefSpeed)
    {
        var direction = Vector2.zero;

        if (m_inputManager.IsActionHold(ActionType.NavDPadDown))
        {
            // Normal mode scales both axes together with up and down; add-controls mode scales
            // only y with up and down and only x with right and left.
            direction = isAddControllsMode ? Vector2.down : (Vector2.one * -1f);
        }
        else if (m_inputManager.IsActionHold(ActionType.NavDPadUp))
        {
            direction = isAddControllsMode ? Vector2.up : Vector2.one;
        }
        else if (m_inputManager.IsActionHold(ActionType.NavDPadRight) && isAddControllsMode)
        {
            direction = Vector2.right;
        }
        else if (m_inputManager.IsActionHold(ActionType.NavDPadLeft) && isAddControllsMode)
        {
            direction = Vector2.left;
        }

        if (direction != Vector2.zero)
        {
            // Example: acceleration 1 and a frame of 0.02 s give a 0.04 change per frame.
            var scaleDelta = direction * coefSpeed * Time.deltaTime * m_speedScale;
            var scale = m_vinylsEditor.editingLayer.scale;

            if (scale.x + scaleDelta.x > MAX_SCALE)
                scaleDelta.x = MAX_SCALE - scale.x;

            // Clamps so the result lands on MIN_SCALE: scale.x 0.1 with delta -0.05 becomes delta
            // -0.01, ending at 0.09.
            if (scale.x + scaleDelta.x < MIN_SCALE)
                scaleDelta.x = MIN_SCALE - scale.x;

            if (scale.y + scaleDelta.y > MAX_SCALE)
                scaleDelta.y = MAX_SCALE - scale.y;

            if (scale.y + scaleDelta.y < MIN_SCALE)
                scaleDelta.y = MIN_SCALE - scale.y;

            m_vinylsEditor.ScaleEditingLayer(scaleDelta, MIN_SCALE, MAX_SCALE, true);
            return true;
        }

        return false;
    }

    void UpdateNavLayer()
    {
        // Entering add-controls mode goes through the L2 hint action, but its hint list has no L2
        // entry, so leaving is handled here.
        if (isAddControllsMode && m_inputManager.IsActionPressed(ActionType.NavAdditionalPrevBtnL2))
            ToggleAddControllerMode();

        // Example: after 0.5 s of held input the ramp is 0.5 and acceleration 0.25; after a reset
        // the clamp restarts it at 0.1, or 0.01 acceleration.
        m_accelerateInput = Mathf.Clamp(m_accelerateInput + Time.deltaTime, 0.1f, 1f);
        var acceleration = Mathf.Pow(m_accelerateInput, 2);
        var freeze = false;
        // Rotation takes priority; scaling is only tried when neither page button is held, and
        // freeze is set only when none of them acted.
        if (m_inputManager.IsActionHold(ActionType.NavNextPage))
        {
            m_vinylsEditor.RotateEditingLayer(-m_speedRotate * acceleration * Time.deltaTime);
        }
        else if (m_inputManager.IsActionHold(ActionType.NavPrevPage))
        {
            m_vinylsEditor.RotateEditingLayer(m_speedRotate * acceleration * Time.deltaTime);
        }
        else if (!NavScaleLayer(acceleration))
        {
            freeze = true;
        }

        // Holding the right mouse button places the layer under the pointer and aligns it with the
        // camera each frame; this path does not clear freeze.
        if (Input.GetMouseButton(1))
        {
            var pos = UnityExtensions.GetFirstTouchOrMousePosition();
            m_vinylsEditor.SetScreenSpacePositionToEditingLayer(m_camera, pos);
            RotateLayerFromCamera();
        }
        else
        {
            var moveDir = Vector2.zero;
            // A joystick reads its first 2D axis; otherwise digital directions sum into a vector
            // that is not normalized, so diagonals give (1,1).
            if (ReInput.controllers.GetLastActiveControllerType() == ControllerType.Joystick)
            {
                moveDir = ReInput.controllers.GetLastActiveController<Joystick>().GetAxis2D(0);
            }
            else
            {
                if (m_inputManager.IsActionHold(ActionType.NavRight))
                    moveDir.x++;
                if (m_inputManager.IsActionHold(ActionType.NavLeft))
                    moveDir.x--;
                if (m_inputManager.IsActionHold(ActionType.NavUp))
                    moveDir.y++;
                if (m_inputManager.IsActionHold(ActionType.NavDown))
                    moveDir.y--;
            }

            if (moveDir.sqrMagnitude > 0)
            {
                var pos = m_vinylsEditor.GetScreenSpacePositionOfEditingLayer(m_camera);
                // Moves in screen space: 150 × acceleration × deltaTime, so at full speed and
                // 0.016 s that is 2.4 units per frame.
                pos += moveDir * acceleration * Time.deltaTime * m_speedMove;

                m_vinylsEditor.SetScreenSpacePositionToEditingLayer(m_camera, pos);

                freeze = false;
            }
        }

        // Holding R2 keeps re-aligning the layer to the camera rotation.
        if (m_inputManager.IsActionHold(ActionType.NavAdditionalNextBtnR2))
        {
            RotateLayerFromCamera();
        }

        if (freeze)
        {
            m_accelerateInput = 0;
        }

        // Runs every edited frame so the selector follows moves, rotations and camera changes.
        RefreshStats();
    }

    public void RotateLayerFromCamera()
    {
        m_vinylsEditor.SetRotationToEditingLayer(m_camera.transform.rotation);
    }

    private void UpdateGroupMaskButtons()
    {
        // Leaves m_groupMaskState unchanged when neither group is enabled.
        var bodyEnabled = m_vinylsEditor.editingLayer.IsGroupEnabled(0);
        var glassEnabled = m_vinylsEditor.editingLayer.IsGroupEnabled(1);
        if (bodyEnabled && !glassEnabled)
            m_groupMaskState.value = 0;
        else if (!bodyEnabled && glassEnabled)
            m_groupMaskState.value = 1;
        else if (bodyEnabled && glassEnabled)
            m_groupMaskState.value = 2;
    }
}
