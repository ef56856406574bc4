/*
 * Runs the garage body-customization screen. It builds a category list, then group and part lists,
 * from the car part database, shows the highlighted part on the 3D car, and when the player leaves
 * it commits, sells or reverts the changes. Two copies of the car's visual settings are kept:
 * m_previewSettings follows whatever is shown, and m_currentSettings holds what has been mounted
 * and is what gets saved. NavigateCategory, FillBodyPartList and the Navigation handlers move the
 * selection indices across the two UI lists, while PreviewCarPart, MountCarPart and
 * ConstructBuyList carry data from the preview copy to the current one. OnActivate must run first,
 * because it loads prefs, the car and both settings copies; OnDeactivate writes back the committed
 * parts or restores the visuals captured on entry.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Binding;
using Binding.Base;
using Customization;
using CarProfile;
using DB;
using GameInput;
using UI.Unlock;
using GameOverlay;
using UI.Unlock.Items;
using UnityEngine.Assertions;
using Action = System.Action;

[AudioFXBlocker(false)]
public class UIBodyCustomizationContext : BaseBindingBehaviourTarget
{
    /// <summary>
    /// Chosen by FillBodyPartList from the opened category; PreviewCarPart, FillLockedState,
    /// GetInstalledPart and GetInstalledPartIndex each branch on it.
    /// </summary>
    public enum CustomizeMode
    {
        Part,
        Wheels,
        Tires,
    }

    /// <summary>
    /// Tells the directional hotkeys and NavigationSubmit whether they act on the category list or
    /// on the part list.
    /// </summary>
    public enum NavigationMode
    {
        Categories,
        Parts,
    }

    /// <summary>
    /// Which axle a wheel or tire change targets. It is stored as an int in wheelMode, and
    /// ToggleWheelMode cycles the raw values 0 to 2, so the order of these members matters.
    /// </summary>
    public enum WheelMode
    {
        Forward,
        Rear,
        All
    }

    /// <summary>
    /// Gives parts of one vendor that lack a description revision labels such as "V2", so that they
    /// can be told apart and sorted. FillBodyPartList creates a fresh instance for each fill and
    /// feeds it every non-wheel part.
    /// </summary>
    private class PartVendorsList
    {
        private class PartVendor
        {
            public string name;
            /// <summary>
            /// Next revision number to hand out for this vendor; it starts at 1 when the vendor is
            /// first seen.
            /// </summary>
            public int revision;
            public BodyPartItem firstPart;
            /// <summary>
            /// True once a part of this vendor with no description has been seen, starting with the
            /// first part itself.
            /// </summary>
            public bool isEmptyDescriptionAdded;
        }

        private readonly List<PartVendor> m_vendors = new List<PartVendor>();

        /// <summary>
        /// Trace for vendor "stock" where every part has an empty description: the first part
        /// creates the entry (revision 1, flag true); the second relabels the first as "V1", bumps
        /// revision to 2, takes "V2" and bumps to 3; the third takes "V3". If the first part had a
        /// description instead, the second undescribed part stays blank and only sets the flag, and
        /// the third becomes "V2".
        /// </summary>
        public void AddVendor(BodyPartItem partItem)
        {
            var part = partItem.part;

            // Mod parts keep the vendor they were given; other parts with an empty vendor are
            // grouped under STOCK_VENDOR.
            if (!partItem.isModPart)
            {
                if (part.vendor == "")
                    part.vendor = STOCK_VENDOR;
            }

            foreach (var v in m_vendors)
            {
                if (v.name == part.vendor)
                {
                    if (string.IsNullOrEmpty(part.description))
                    {
                        // The first part is labelled "V1" retroactively, and only while it still
                        // has no description, so this happens at most once per vendor.
                        if (string.IsNullOrEmpty(v.firstPart.part.description))
                        {
                            v.firstPart.part.description = GetRevisionString(1);
                            ++v.revision;
                        }
                        // The first undescribed follower of a part that had its own description
                        // stays blank; later followers get numbered labels.
                        if (v.isEmptyDescriptionAdded)
                            part.description = GetRevisionString(v.revision);
                        v.isEmptyDescriptionAdded = true;
                        ++v.revision;
                    }
                    return;
                }
            }

            // A vendor's first part is only recorded. Its description is changed later, if ever,
            // when another undescribed part of the same vendor arrives.
            m_vendors.Add(new PartVendor()
            {
                name = part.vendor, revision = 1, firstPart = partItem,
                isEmptyDescriptionAdded = string.IsNullOrEmpty(part.description)
            });
        }

        /// <summary>
        /// Positive numbers give "V" plus the number, zero gives "Empty", and negatives give an
        /// empty string. AddVendor only passes values of 1 or more.
        /// </summary>
        private static string GetRevisionString(int revision)
        {
            if (revision > 0) return string.Format("V{0}", revision);
            if (revision == 0) return "Empty";
            return string.Empty;
        }

        /// <summary>
        /// Sort order used within one vendor: null or empty descriptions come first, "Tune" comes
        /// after every other non-empty text, and the rest use ordinal order. For example, ("",
        /// "V1") gives 0 - 1 = -1, and ("Tune", "V1") gives 1 - 0 = 1.
        /// </summary>
        public static int CompareDescriptions(string desc0, string desc1)
        {
            if (string.IsNullOrEmpty(desc0) || string.IsNullOrEmpty(desc1))
                return (string.IsNullOrEmpty(desc0) ? 0 : 1) - (string.IsNullOrEmpty(desc1) ? 0 : 1);
            if (desc0 == "Tune" || desc1 == "Tune")
                return (desc0 == "Tune" ? 1 : 0) - (desc1 == "Tune" ? 1 : 0);
            return string.Compare(desc0, desc1, StringComparison.Ordinal);
        }
    }
    
    [SerializeField]
    private BodyPartsList m_partsList;
    [SerializeField]
    private BodyCategoriesList m_categoriesList;
    [SerializeField]
    private VendorSpritesAsset m_vendorsAsset;

    /// <summary>
    /// Starts as All, so a fresh screen changes both axles at once.
    /// </summary>
    public readonly Property<int> wheelMode = new IntProperty((int)WheelMode.All);
    /// <summary>
    /// Int mirror of customizeMode for bindings; it is written only by the customizeMode setter.
    /// </summary>
    public readonly Property<int> customizeModeProperty = new IntProperty();

    public readonly Property<bool> useKitWheels = new BoolProperty();
    /// <summary>
    /// True when the preview settings carry kit front or rear wheels. Every change rebuilds the
    /// bottom hint panel.
    /// </summary>
    public readonly Property<bool> useKitWheelsVisible = new BoolProperty();

    public readonly Property<bool> isDiskResizable = new BoolProperty();
    /// <summary>
    /// Front and rear captions hold wheel sizes in original units. Each change calls
    /// OnWheelSizeChange, which turns both back into phases.
    /// </summary>
    public readonly Property<float> frontSizeCaption = new FloatProperty();
    public readonly Property<float> rearSizeCaption = new FloatProperty();

    public readonly Property<bool> isPartsMode = new BoolProperty(false);
    public readonly Property<int> cost = new IntProperty(0);
    public readonly Property<string> DLCName = new StringProperty();
    public readonly Property<bool> BuyDLC = new BoolProperty();

    /// <summary>
    /// Their ranges are set from the wheel size changers in OnActivate; the Next/Prev methods step
    /// them by 1.
    /// </summary>
    public Slider frontSlider;
    public Slider rearSlider;

    /// <summary>
    /// Text read from pid.txt beside a local external part's prefab; "0" is handled separately from
    /// numeric package ids.
    /// </summary>
    private string m_externalPartID = "";

    [ContextDependency]
    private GarageCar3dViewContext m_car3dView;

    [DI.Dependency]
    private DB.BaseModel m_db;
    [DI.Dependency]
    private CarVisualManager m_carVisualManager;
    [DI.Dependency]
    private PlayerCarFactory m_carFactory;
    
    /// <summary>
    /// m_categories and m_parts mirror the contents of the two UI lists, so m_categoryIndexSelected
    /// and m_partIndexSelected index both the list and its UI.
    /// </summary>
    private List<BodyCategoryItem> m_categories = new List<BodyCategoryItem>();
    private List<BasePartItem> m_parts = new List<BasePartItem>();
    /// <summary>
    /// Reused by UpdateBottomPanel so that the hint list is not reallocated on each rebuild.
    /// </summary>
    private readonly List<ActionHintData> m_bottomHintsCache = new List<ActionHintData>();
    /// <summary>
    /// Apply flags queued by non-instant ApplyPreviewSettings calls. DoApplyPreviewSettingsIfAny
    /// merges and clears them.
    /// </summary>
    private readonly List<CarVisualManager.CustomizationFlags> m_applyVSCommandsBuffer = new List<CarVisualManager.CustomizationFlags>();
    private CameraRotation m_cameraRotation;
    /// <summary>
    /// Set when the selected part comes from a local package whose pid.txt holds "0" or a package
    /// the UGC check reports as the player's own.
    /// </summary>
    private BasePartItem m_externalPart;
    private CustomizeMode m_customizeMode = CustomizeMode.Part;
    /// <summary>
    /// A locked DLC part whose buy prompt is on screen. Update polls for that DLC's install and
    /// then refreshes its lock state.
    /// </summary>
    private BasePartItem m_lastTrackedDLCItem;
    /// <summary>
    /// Last withBuy value given to UpdateBottomPanel, so that the kit-wheels visibility handler can
    /// rebuild the same panel.
    /// </summary>
    private bool useBuyButton = false;
    private RaceCar m_car;
    /// <summary>
    /// When set, Update drives the car's pelvaLix.brake with a sine wave.
    /// </summary>
    private bool m_shineStops;
    /// <summary>
    /// False until OnActivate has finished setup, so that wheel size caption changes made during
    /// setup do not write to the profile.
    /// </summary>
    private bool m_isActivated;

    /// <summary>
    /// Keeps customizeModeProperty in step with the mode for bindings.
    /// </summary>
    public CustomizeMode customizeMode
    {
        get { return m_customizeMode; }
        set
        {
            m_customizeMode = value;
            customizeModeProperty.value = (int) value;
        }
    }

    public GamePrefs prefs
    {
        get;
        private set;
    }
    private NavigationMode m_navMode;
    private int m_carId;
    /// <summary>
    /// -1 means no part is selected; the selectedPart getter returns null in that case.
    /// </summary>
    private int m_partIndexSelected = -1;
    /// <summary>
    /// Settings as currently shown on the car, including unbought parts.
    /// </summary>
    private CarVisualManager.VisualSettings m_previewSettings;
    /// <summary>
    /// Settings that have been mounted. SaveCurrentVisualSettings persists this copy.
    /// </summary>
    private CarVisualManager.VisualSettings m_currentSettings;
    private Customization.CarPartDatabase.SlotScheme m_slotScheme;
    private DB.Meta.ShopInfo m_shopInfo;
    private DB.Meta.PlayerCar m_playerCar;
    private ProfilesInfo.Profile m_currentProfile;
    /// <summary>
    /// Snapshot restored onto the car when leaving without buying; it is refreshed by
    /// SaveCurrentVisualSettings.
    /// </summary>
    private CarVisualManager.VisualSettings m_currentVisuals;
    /// <summary>
    /// Dyno controllers for disc diameter. Both stay null when the car's profile lacks them.
    /// </summary>
    private CarProfileController m_frontWheelSize;
    private CarProfileController m_rearWheelSize;

    private int m_categoryIndexSelected = 0;
    /// <summary>
    /// Last category opened that was not final. Its target is the part type used for group and part
    /// lookups and for the wheel special cases.
    /// </summary>
    private BodyCategoryItem m_targetedCategory;

    public BodyCategoryItem selectedCategory
    {
        // Indexes without a range check, so it relies on m_categoryIndexSelected being kept within
        // m_categories.
        get { return m_categories[m_categoryIndexSelected]; }
    }

    public BasePartItem selectedPart
    {
        get
        {
            // Returns null both for an empty list and for the -1 "no selection" index.
            if (m_parts.Count > 0 && m_partIndexSelected >= 0)
                return m_parts[m_partIndexSelected];
            return null;
        }
    }

    public bool shineStops
    {
        get { return m_shineStops; }
        // Turning this off resets the brake value to 0, so the car is not left partway through the
        // oscillation set by Update.
        set
        {
            m_shineStops = value;
            if (!value)
                m_car3dView.GetRaceCar().pelvaLix.brake = 0f;
        }
    }

    /// <summary>
    /// These names are used both to find the dyno controllers and as keys in the profile's
    /// controllers dictionary.
    /// </summary>
    private const string FRONT_DISC_DIAM = "front_disc_diam";
    private const string REAR_DISC_DIAM = "rear_disc_diam";
    private const string MODDED_PART_VENDOR = "moddedpart";
    private const string EMPTY_PART_VENDOR = "";
    private const string STOCK_VENDOR = "stock";
    private const string DLC_VENDOR = "dlc";

    private void Awake()
    {
        // Kit wheel availability changes the set of hints, so the panel is rebuilt with the last
        // buy flag.
        useKitWheelsVisible.OnValueChanged += () => { UpdateBottomPanel(useBuyButton); };
        frontSizeCaption.OnValueChanged += OnWheelSizeChange;
        rearSizeCaption.OnValueChanged += OnWheelSizeChange;
    }

    protected override void OnActivate()
    {
        base.OnActivate();

        if(m_car3dView != null)
            m_car3dView.Set3DModelVisible(true);

        // The camera always starts at the Garage preset; Update returns to it when the player
        // moves the camera by hand.
        CustomCameraPresets.instance.CameraTo(CustomizationCameraPreset.Garage);

        m_cameraRotation = CameraRotation.instance;

        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.customization_body.Localized());
        
        UpdateBottomPanel(false);
        BringForwardByDepth();

        prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        // Without prefs or the database nothing below can load, so the screen stays in its shell
        // state and m_isActivated remains false.
        if(prefs == null || m_db == null)
            return;

        m_carId = prefs.globals.lastCarId;
        m_playerCar = m_db.GetById<DB.Meta.PlayerCar>(m_carId);
        m_shopInfo = m_db.GetById<DB.Meta.ShopInfo>(m_carId);

        // Preview and current start as separate copies of the saved visuals, so previewing can
        // never touch the saved state until something is mounted.
        var visual = prefs.carSettings.GetVisualForCar(m_carId);
        m_previewSettings = visual.Copy();
        m_currentSettings = visual.Copy();

        m_car = m_car3dView.GetRaceCar();
        
        var controllers = m_car.profileMetaInfo.dynoInfo.controllers;
        m_currentProfile = prefs.carSettings.GetProfileInfo(m_car.profileMetaInfo.id);
        // A third copy that OnDeactivate and the "No" button restore onto the car.
        m_currentVisuals = prefs.carSettings.GetVisualForCar(m_carId).Copy();

        m_frontWheelSize = null;
        m_rearWheelSize = null;
        
        // When a name appears more than once, the last matching controller wins.
        foreach (var controller in controllers)
        {
            if (controller.name == FRONT_DISC_DIAM)
            {
                m_frontWheelSize = controller;
            }
            
            if (controller.name == REAR_DISC_DIAM)
            {
                m_rearWheelSize = controller;
            }
        }

        // Resizing needs both controllers present and enabled; otherwise the captions are left
        // untouched and OnWheelSizeChange does nothing.
        isDiskResizable.value = m_frontWheelSize != null && m_rearWheelSize != null
            && m_frontWheelSize.enabled && m_rearWheelSize.enabled;

        if (isDiskResizable.value)
        {
            float frontSize, rearSize;
            // Uses the size saved in the player's profile, or falls back to the phase of the
            // changer's default value.
            if (!m_currentProfile.controllers.TryGetValue(FRONT_DISC_DIAM, out frontSize))
            {
                frontSize =
                    m_frontWheelSize.changers[0].EvaluatePhase(m_frontWheelSize.changers[0].defaultValue);
            }
            
            if (!m_currentProfile.controllers.TryGetValue(REAR_DISC_DIAM, out rearSize))
            {
                rearSize =
                    m_rearWheelSize.changers[0].EvaluatePhase(m_rearWheelSize.changers[0].defaultValue);
            }

            // Slider ranges come from the first and last changer values; lists with fewer than two
            // values leave the slider as it is.
            SettingsSlider(frontSlider, m_frontWheelSize.changers[0].values);
            SettingsSlider(rearSlider, m_rearWheelSize.changers[0].values);

            // These assignments fire OnWheelSizeChange, but m_isActivated is still false here, so
            // no write-back happens during setup.
            rearSizeCaption.value =
                m_rearWheelSize.changers[0].EvaluateOriginalValue(rearSize);
            frontSizeCaption.value =
                m_frontWheelSize.changers[0].EvaluateOriginalValue(frontSize);
        }
        
        // Called with false on entry; OnDeactivate calls it with true, but only when disks are
        // resizable.
        m_car3dView.SetGarageCarStatePhysAndHoldPosition(false, true);
        SetUseKitWheels(m_previewSettings.useKitWheels);
        useKitWheelsVisible.value = m_previewSettings.kitFrontWheels != 0 || m_previewSettings.kitRearWheels != 0;
        // Clears leftovers from the previous session before the category list is rebuilt.
        ClearBodyPartList();
        ClearPartsSelection();

        // A null item builds the top-level category list.
        NavigateCategory(null);

        // hide dlc message if we haven't select any parts
        DLCName.value = "";
        BuyDLC.value = false;
        
        // The brake flashes from entry until the screen is deactivated.
        shineStops = true;
        m_navMode = NavigationMode.Categories;

        // Must be set before SelectCurrentCategory, because caption changes and wheel resizing
        // check this flag.
        m_isActivated = true;
        SelectCurrentCategory();
    }

    private void Update()
    {
        // Polls for the DLC to finish installing while its prompt is shown; once installed, the
        // part's lock and price are refreshed and tracking stops.
        if (m_lastTrackedDLCItem != null && !string.IsNullOrEmpty(DLCName.value)
            && Overlay.instance.IsDLCInstalled(m_lastTrackedDLCItem.part.DLCCode))
        {
            FillLockedState(m_lastTrackedDLCItem, 0);
            UpdateCarPartBuyState(m_lastTrackedDLCItem);
            m_lastTrackedDLCItem = null;
        }

        // Time.time * 5 makes the brake swing between -1 and 1 about every 1.26 seconds.
        if (m_shineStops && m_car != null)
            m_car.pelvaLix.brake = Mathf.Sin(Time.time * 5f);

        UpdateLists();

        var presets = CustomCameraPresets.instance;
        // The manual camera checks only apply when the camera has left the Garage preset.
        if (presets != null && presets.currentPreset.stateType != CustomizationCameraPreset.Garage
            && m_cameraRotation != null)
        {
            Vector2 axis;
            // Any non-zero input on 2D axis 1 of the last active joystick sends the camera back to
            // Garage.
            if (InputManager.instance.IsLastActiveJoystickAxis2D(1, out axis) && axis != Vector2.zero)
                presets.CameraTo(CustomizationCameraPreset.Garage);

            // Touches or left-button presses over UI elements are ignored, so list taps do not
            // reset the camera.
            if (!UIUtils.IsPointerOverGameObject())
            {
                if (Input.touchCount > 0 || Input.GetMouseButton(0))
                {
                    if (!m_cameraRotation.skipToRotateByMouse)
                        presets.CameraTo(CustomizationCameraPreset.Garage);
                }
            }
        }
    }

    private void UpdateLists()
    {
        // Both lists are refreshed every frame.
        m_categoriesList.UpdateList();
        m_partsList.UpdateList();
    }
    
    private void SettingsSlider(Slider slider, List<float> values)
    {
        // Requires at least two values; a null slider is skipped.
        if(slider && values.Count > 1)
        {
            slider.minValue = values[0];
            slider.maxValue = values[values.Count - 1];
        }
    }

    public void NextFrontWheelSize()
    {
        // Steps by one slider unit. Slider clamps to its range, and the resulting caption change
        // is written back through bindings not shown in this class.
        frontSlider.value = frontSlider.value + 1;
    }

    public void PrevFrontWheelSize()
    {
        frontSlider.value = frontSlider.value - 1;
    }

    public void NextRearWheelSize()
    {
        rearSlider.value = rearSlider.value + 1;
    }

    public void PrevRearWheelSize()
    {
        rearSlider.value = rearSlider.value - 1;
    }

    private void ClearCategoryList()
    {
        // Skips clearing when both the data list and the UI list are already empty.
        if(m_categories.Count == 0 && m_categoriesList.GetCount() == 0)
            return;

       m_categories.Clear();
       m_categoriesList.Clear();
    }

    /// <summary>
    /// Navigation Level "CAR > {CATEGORY} > {GROUP} > {PARTS}"
    /// Навигация по категориям Level "Машина > {Категория} > {Группа} > {Детали}"
    /// </summary>
    public void NavigateCategory(BodyCategoryItem item)
    {
        // Any DLC prompt from a previously viewed part is cleared on each navigation.
        if (!string.IsNullOrEmpty(DLCName.value))
        {
            DLCName.value = string.Empty;
            BuyDLC.value = false;
        }

        // The slot scheme is rebuilt from the preview parts on every navigation, so categories and
        // groups reflect what is previewed, not what was saved.
        m_slotScheme = new Customization.CarPartDatabase.SlotScheme(m_carId, m_previewSettings.parts);
        if (item == null)
        {
            isPartsMode.value = false;

            ClearCategoryList();
            var categories = Customization.CarPartDatabase.GetCategories(m_slotScheme);
            foreach (var category in categories)
            {
                // Wheels are hidden when the current settings lock wheel changes; interior is
                // never listed.
                if (category == "wheel" && m_currentSettings.lockChangeWheels)
                    continue;

                if (category == "interior")
                    continue;

                var instance = InstantiateCategory(category, GetSpriteName(category));
                instance.finalTarget = false;
                instance.title = LocalizationKeys.car_castomize_category_caption.FormatLocalized(category);
            }

            // Tires are not a database category, so they are always appended last.
            var tiresItem = InstantiateCategory("tires", GetSpriteName("tires"));
            tiresItem.finalTarget = false;
            tiresItem.title = LocalizationKeys.car_customize_tires.Localized();

            // Selection is deferred to a coroutine; see CheckAndSelectCategory.
            if (m_categories.Count > 0)
                TimeController.StartNow(CheckAndSelectCategory());

            m_categoriesList.RecalcList();
        }
        else
        {
            // target - ключ типа категории детали
            if (item.finalTarget == false)
            {
                m_targetedCategory = item;
                // An empty target marks the back entry, which returns to the top-level list.
                if (string.IsNullOrEmpty(item.target))
                {
                    ClearBodyPartList();
                    NavigateCategory(null);
                    SelectCurrentCategory();
                    return;
                }

                // If a category has exactly one group, or is tires, the group list is skipped and
                // its parts are opened directly.
                var groups = Customization.CarPartDatabase.GetGroups(m_carId, item.target);
                // If group only has one member, i.e sideblades or different types of the same wheel
				// сразу отображаем детали одной группы
                if (groups.Count == 1 || item.target == "tires")
                {
                    // For tires the category key itself is passed as the final target, since tires
                    // have no database groups.
                    var partCategory = new BodyCategoryItem(this, item.target == "tires" ? item.target : groups[0], "");
                    partCategory.finalTarget = true;
                    NavigateCategory(partCategory);
                    return;
                }

                ClearCategoryList();

                // The back entry sits at index 0 of the group list, so group i appears at list
                // index i + 1, while groupId keeps i.
                InstantiateCategory("", "_back").finalTarget = false;
                for (int i = 0; i < groups.Count; ++i)
                {
                    var group = groups[i];
                    
                    var instance = InstantiateCategory(group, GetSpriteName(item.target) + "_group");
                    instance.title = group;
                    instance.finalTarget = true;
                    // groupId is the index into the database group list; FillLockedState passes it
                    // to GetWheelPrice.
                    instance.groupId = i;
                }
                m_categoriesList.RecalcList();
                m_categoriesList.ScrollTo(0);

                // Only does work for wheels: it jumps straight into the group that holds the
                // fitted wheel.
                OnSelectWheelCategory();
            }
            else
            {
                FillBodyPartList(item);
            }
        }
    }

    private void OnSelectWheelCategory()
    {
        // Reached from NavigateCategory only for multi-group categories that are not tires, and
        // from ToggleUseKitWheels.
        var actualTargetedCategory = m_targetedCategory.target;

        if (actualTargetedCategory != "wheel") // this works because tires don't have this method called
            return;

        List<string> availableGroups = Customization.CarPartDatabase.GetGroups(m_carId, actualTargetedCategory);
        string targetName = string.Empty;

        // Looks at the rear wheel only in Rear mode; Forward and All use the front wheel. Kit
        // wheel ids replace these while kit wheels are in use.
        var isRearWheelMode = this.wheelMode.value == (int)WheelMode.Rear;
        var wheelId = isRearWheelMode ? m_previewSettings.rearWheels : m_previewSettings.frontWheels;
        if (this.useKitWheels.value)
        {
            wheelId = isRearWheelMode ? m_previewSettings.kitRearWheels : m_previewSettings.kitFrontWheels;
        }
        // Id 0 means no wheel is stored, and the car's default wheel is assumed.
        TrySetDefaultWheelId(ref wheelId);
        
        // Scans the groups in order, and the first group containing the wheel id wins.
        for (int i = 0; i < availableGroups.Count; i++)
        {
            var actualParts = Customization.CarPartDatabase.GetParts(m_slotScheme, m_targetedCategory.target, availableGroups[i]);
            bool foundItem = false;

            for (int j = 0; j < actualParts.Count; j++)
            {
                if (actualParts[j].id != wheelId)
                    continue;
                
                targetName = availableGroups[i];
                foundItem = true;
                break;
            }

            if (foundItem)
                break;
        }

        // When no group holds the wheel, index 1 is chosen, which is the first group after the
        // back entry.
        if (string.IsNullOrEmpty(targetName))
        {
            m_categoryIndexSelected = 1;
            m_categoriesList.selectedIndex = m_categoryIndexSelected;
        }
        else
        {
            SelectCategory(m_categories.Find(cat => cat.target == targetName));
        }
        
        // Opens the selected group, which fills the part list through the final-target branch.
        NavigateCategory(m_categoriesList.GetSelectedItem());
    }

    private void TrySetDefaultWheelId(ref int wheelId)
    {
        // Changes only a zero id; any other id is kept even if it is not in the database.
        if (wheelId == 0)
            wheelId = m_car.metaInfo.defaultWheelId;
    }

    private IEnumerator CheckAndSelectCategory()
    {
        // When the remembered index is valid, one frame is waited before selecting it; otherwise
        // the first category is selected at once.
        if (m_categoryIndexSelected >= 0 && m_categoryIndexSelected < m_categories.Count)
        {
            yield return null;

            SelectCategory(m_categories[m_categoryIndexSelected]);
        }
        else
        {
            SelectCategory(m_categories[0]);
        }

        var scrollRect = m_categoriesList.scrollRect;
        if (scrollRect)
        {
            // Converts the index into a scroll fraction; for example, index 2 of 5 items scrolls
            // to 2/4 = 0.5.
            scrollRect.horizontalNormalizedPosition = (float)m_categoryIndexSelected / (m_categoriesList.items.Count - 1);
        }
    }

    private BodyCategoryItem InstantiateCategory(string category, string sprite)
    {
        // Adds the item to both the data list and the UI list, keeping their indices equal.
        var item = new BodyCategoryItem(this, category, sprite);
        m_categories.Add(item);
        m_categoriesList.AddItem(item, false);
        return item;
    }

    private void ClearBodyPartList()
    {
        // As with categories, clearing is skipped when both lists are already empty.
        if(m_parts.Count == 0 && m_partsList.GetCount() == 0)
            return;

        m_partsList.Clear();
        m_parts.Clear();
    }

    private void FillBodyPartList(BodyCategoryItem data)
    {
        if(m_partsList == null)
            return;

        // Restarts the brake flashing whenever a part list opens.
        shineStops = true;

        ClearBodyPartList();
        isPartsMode.value = true;
        
        // The tire list is built from the tire logo enum rather than the database: a blank tire
        // first, then one entry per logo other than None.
        if (data.target == "tires")
        {
            customizeMode = CustomizeMode.Tires;
            var firstTireItem = new TirePartItem(this, new CarVisualManager.TireVisualSettings
            {
                logo = CarVisualManager.TireLogos.None,
                stripes = CarVisualManager.TireLogoStripes.None,
                visibleLogo = 0,
                visibleStripes = 0
            });

            m_parts.Add(firstTireItem);
            TakePartShot(firstTireItem, "part_tires");

            // Enum.GetValues returns the logos in value order, which fixes the tire list order.
            var tireLogos = (CarVisualManager.TireLogos[])Enum.GetValues(typeof(CarVisualManager.TireLogos));
            foreach(CarVisualManager.TireLogos it in tireLogos)
            {
                if (it != CarVisualManager.TireLogos.None)
                {
                    var tireItem = new TirePartItem(this, new CarVisualManager.TireVisualSettings
                    {
                        logo = it,
                        stripes = CarVisualManager.TireLogoStripes.None,
                        visibleLogo = 1,
                        visibleStripes = 1,
                    });

                    m_parts.Add(tireItem);
                    TakePartShot(tireItem, "part_tires");
                }
            }
            m_partsList.AddRange(m_parts, false);
        }
        else
        {
            // The mode follows the targeted category, not the group being opened.
            customizeMode = m_targetedCategory.target == "wheel" ? CustomizeMode.Wheels : CustomizeMode.Part;
            // Its prefab is used as the icon for database entries with id 0.
            var defaultPartItem = Customization.CarPartDatabase.GetPartById(m_car3dView.selectedCarData.defaultWheelId);
            var partsSource = Customization.CarPartDatabase.GetParts(m_slotScheme, m_targetedCategory.target, data.target);
            var vendorsList = new PartVendorsList();

            foreach (var source in partsSource)
            {
                // Parts the car factory rejects for this car are skipped.
                if(!m_carFactory.SpecialCarCanApplyPart(m_carId, source))
                    continue;

                // Wheel id 0 has no real rim, so it is never listed in wheel mode.
                if (customizeMode == CustomizeMode.Wheels && source.id == 0)
                    continue;

                bool isModPart = false;
                // part is mod
                if (source.packetid > 0)
                {
                    // A part with a packet id is listed only if its package is local or installed;
                    // it is then tagged as a mod part, and all others are dropped.
                    if (CarPartDatabase.externalDatabases[source.packetid].isLocal
                        || Overlay.instance.IsContentInstalled(source.packetid))
                    {
                        isModPart = true;
                        source.vendor = MODDED_PART_VENDOR;
                    }
                    else continue;
                }

                var instance = new BodyPartItem(this, source, isModPart);
                // DLC parts without a vendor are grouped under DLC_VENDOR, except runtime DLC.
                // This runs before AddVendor, so they are not renamed to stock.
                if (instance.part.DLCCode != DLCCode.None && instance.part.DLCCode != DLCCode.RuntimeDLC
                                                          && string.IsNullOrEmpty(instance.part.vendor))
                    instance.part.vendor = DLC_VENDOR;
                m_parts.Add(instance);

                // Wheels skip revision labelling.
                if (customizeMode != CustomizeMode.Wheels)
                    vendorsList.AddVendor(instance);
                
                // Only sets an icon or vendor sprite. Parts with id 0 use the default wheel's
                // prefab.
                TakePartShot(instance, source.id != 0 ? source.prefab : defaultPartItem.prefab);

                // For wheels, groupId decides the shop price.
                FillLockedState(instance, data.groupId);
            }

            // Vendors missing from the sprite asset sort last, then by the asset's sortId, and
            // finally by CompareDescriptions.
            m_parts.Sort((p0, p1) =>
            {
                var vendor0 = m_vendorsAsset.Find(p0.part.vendor);
                var vendor1 = m_vendorsAsset.Find(p1.part.vendor);

                if (vendor0 == null || vendor1 == null) return (vendor0 == null ? 1 : 0) - (vendor1 == null ? 1 : 0);

                if (vendor0.sortId > vendor1.sortId) return 1;
                if (vendor0.sortId < vendor1.sortId) return -1;

                return PartVendorsList.CompareDescriptions(p0.part.description, p1.part.description);
            });

            m_partsList.AddRange(m_parts, false);
        }

        // The installed part is selected and scrolled into view, with index 0 as the fallback.
        m_partIndexSelected = GetInstalledPartIndex();

        SelectionPart(m_partIndexSelected);
        m_navMode = NavigationMode.Parts;
        m_partsList.RecalcList();
        m_partsList.ScrollTo(m_partIndexSelected);
        // Shows the cost or DLC prompt for the initially selected entry.
        UpdateCarPartBuyState(m_partsList.GetSelectedItem());
        Canvas.ForceUpdateCanvases();
    }

    private void EnsureCategorySelection(string currentTarget)
    {
        // Called with the target captured before a preview; restores that category's highlight,
        // since a preview can rebuild the category list.
        if (string.IsNullOrEmpty(currentTarget))
            return;
        
        for (int i = 0; i < m_categoriesList.GetCount(); ++i)
        {
            if (m_categoriesList[i]?.target == currentTarget)
            {
                m_categoriesList.selectedIndex = i;
                m_categoryIndexSelected = i;
                break;
            }
        }
    }

    public void OnSelectBodyPart(BasePartItem item)
    {
        if (m_navMode != NavigationMode.Parts)
            m_navMode = NavigationMode.Parts;

        // Captured before PreviewCarPart, because previewing a body part rebuilds the category
        // list.
        var currentTarget = m_categoriesList.GetSelectedItem()?.target;

        PreviewCarPart(item);
        // Tires cost nothing to switch, so they are committed and saved at once, with all other
        // list entries deselected by hand.
        if (item is TirePartItem)
        {
            for (int i = 0; i < m_partsList.GetCount(); ++i)
            {
                if (m_partsList[i] == item)
                {
                    m_partsList.selectedIndex = i;
                    m_partIndexSelected = i;
                }
                m_partsList[i].selected = false;
            }

            item.selected = true;
            UpdateBottomPanel(item.locked);
            SaveCurrentVisualTiresParts();
            SaveCurrentVisualSettings();
            EnsureCategorySelection(currentTarget);

            return;
        }

        SelectionPart(item);
        UpdateBottomPanel(item.locked);
        m_externalPart = null;
        // For parts from a local package, pid.txt in the prefab's folder decides whether the part
        // counts as the player's own.
        if (item.part.external)
        {
            var packID = item.part.packetid;


            if (CarPartDatabase.externalDatabases[packID].isLocal)
            {
                // Get folder path
                string f = Path.GetDirectoryName(item.part.prefab);

                m_externalPartID = "";
                // Without pid.txt, m_externalPart stays null and the id stays empty.
                if (File.Exists(f + Path.DirectorySeparatorChar + "pid.txt"))
                {
                    m_externalPartID = File.ReadAllText(f + Path.DirectorySeparatorChar + "pid.txt");
                    // "0" marks the part as the player's own at once; any other text is parsed as
                    // a package id and checked with the UGC service.
                    if (m_externalPartID == "0")
                    {
                        m_externalPart = item;
                    }
                    else
                    {
                        // The result arrives in a callback, so m_externalPart may still be null
                        // right after this method returns.
                        Overlay.instance.UGC.IsMyCarPackage(ulong.Parse(m_externalPartID), (isMy) =>
                        {
                            if (isMy)
                            {
                                m_externalPart = item;
                            }
                        });
                    }
                }
            }
        }

        EnsureCategorySelection(currentTarget);
    }

    public void OnApplyBodyPart(BasePartItem item)
    {
        // A locked part is shown first so the player sees what they are buying, then the buy
        // dialog opens.
        if (item.locked)
        {
            PreviewCarPart(item);
            DoBuyCarPart(item);
            return;
        }
        
        // An unlocked part is mounted directly, which also saves.
        MountCarPart(item);
    }

    private bool TryToApplyParts()
    {
        bool result = true;
        // Any previewed part that belongs to an uninstalled DLC, or is still locked, makes the
        // commit fail.
        foreach (int id in m_previewSettings.parts)
        {
            CarPart part = CarPartDatabase.GetPartById(id);
            if (part.DLCCode != DLCCode.None && !Overlay.instance.IsDLCInstalled(part.DLCCode))
            {
                result = false;
                break;
            }

            if (IsCarPartLocked(part))
            {
                result = false;
                break;
            }
        }

        CarPart frontWheels = CarPartDatabase.GetPartById(m_previewSettings.frontWheels);
        CarPart rearWheels = CarPartDatabase.GetPartById(m_previewSettings.rearWheels);
        // Locked wheels also fail the commit, but wheels are never copied here; MountCarPart
        // already writes them.
        if (IsCarPartLocked(frontWheels) || IsCarPartLocked(rearWheels))
        {
            result = false;
        }

        // Tires are copied whether or not the commit succeeds.
        m_currentSettings.frontTire = m_previewSettings.frontTire;
        m_currentSettings.rearTire = m_previewSettings.rearTire;

        // On success the preview part list replaces the current one and is saved; OnDeactivate
        // restores the entry visuals when this returns false.
        if (result)
        {
            m_currentSettings.parts.Clear();
            foreach (int id in m_previewSettings.parts)
                m_currentSettings.parts.Add(id);
            
            SaveCurrentVisualSettings();
        }
        
        return result;
    }

    /// <summary>
    /// Every entry is priced in coins.
    /// </summary>
    public CarPartUnlockItem MakeCarPartUnlockData(int partId, int price, WheelMode mode)
    {
        return new CarPartUnlockItem
        {
            cost = new UnlockCost(price, ECurrencyType.Coins),
            id = partId,
            wheelMode = mode,
        };
    }

    public List<BaseUnlockItem> ConstructBuyList()
    {
        var buyList = new List<BaseUnlockItem>();
        List<string> wheelGroups = null;
        int frontWheelId = m_previewSettings.frontWheels;
        int rearWheelId = m_previewSettings.rearWheels;
        // In All mode, mounting one axle also sets the other in the current settings, so the
        // preview refill in MountCarPart does not restore the old id.
        bool isForceMountWheels = this.wheelMode.value == (int)WheelMode.All;

        CarPart cp = CarPartDatabase.GetPartById(frontWheelId);
        bool locked = IsCarPartLocked(cp);
        // A wheel enters the list when it differs from the mounted one or is still locked.
        if (m_currentSettings.frontWheels != frontWheelId || locked)
        {
            if (locked)
            {
                wheelGroups = wheelGroups ?? CarPartDatabase.GetGroups(m_playerCar.id, "wheel");
                int price = m_shopInfo.GetWheelPrice(wheelGroups.IndexOf(cp.group));
                // A locked front wheel that also sits on the rear is sold once with WheelMode.All.
                // For example, front and rear both id 5, in group index 2, give one entry priced
                // at GetWheelPrice(2).
                buyList.Add(MakeCarPartUnlockData(frontWheelId, price, frontWheelId == m_previewSettings.rearWheels
                    ? WheelMode.All
                    : WheelMode.Forward));
            }
            else
            {
                if (isForceMountWheels)
                    m_currentSettings.rearWheels = frontWheelId;
                // Unlocked wheels are mounted with instant false, so their visual updates are
                // queued and applied together below.
                MountCarPart(frontWheelId, WheelMode.Forward, instant: false);
            }
        }

        cp = CarPartDatabase.GetPartById(rearWheelId);
        locked = IsCarPartLocked(cp);
        if (m_currentSettings.rearWheels != rearWheelId || locked)
        {
            if (locked)
            {
                // A locked rear wheel matching the front is skipped, because the front entry
                // already covers it with All.
                if (rearWheelId != m_previewSettings.frontWheels)
                {
                    wheelGroups = wheelGroups ?? CarPartDatabase.GetGroups(m_playerCar.id, "wheel");
                    int price = m_shopInfo.GetWheelPrice(wheelGroups.IndexOf(cp.group));
                    buyList.Add(MakeCarPartUnlockData(rearWheelId, price, WheelMode.Rear));
                }
            }
            else
            {
                if (isForceMountWheels)
                    m_currentSettings.frontWheels = rearWheelId;
                MountCarPart(rearWheelId, WheelMode.Rear, instant: false);
            }
        }

        // Applies the queued wheel updates in one call.
        DoApplyPreviewSettingsIfAny();

        if (m_currentSettings.useKitWheels != m_previewSettings.useKitWheels)
        {
            m_currentSettings.useKitWheels = m_previewSettings.useKitWheels;
            SaveCurrentVisualSettings();
        }

        // Every locked non-DLC preview part is added at its own price. DLC parts are skipped here,
        // because their unlocking goes through the DLC store.
        foreach (int partId in m_previewSettings.parts)
        {
            cp = CarPartDatabase.GetPartById(partId);

            if (cp.DLCCode != DLCCode.None)
                continue;

            if (IsCarPartLocked(cp))
            {
                int price = cp.price;
                buyList.Add(MakeCarPartUnlockData(partId, price, WheelMode.Rear));
            }
        }

        return buyList;
    }
    
    public void OnWheelSizeChange()
    {
        // Does nothing during OnActivate setup or when disks cannot be resized; otherwise both
        // axles are written, even if only one caption changed.
        if (m_isActivated && isDiskResizable.value)
        {
            m_currentProfile.controllers[FRONT_DISC_DIAM] = m_frontWheelSize.changers[0].EvaluatePhase(frontSizeCaption.value);
            m_currentProfile.controllers[REAR_DISC_DIAM] = m_rearWheelSize.changers[0].EvaluatePhase(rearSizeCaption.value);
            m_car3dView.ApplyWheelSizeUpdate(m_currentProfile);
        }
    }
    
    public void ClearCategoriesSelection()
    {
        // -1 leaves no category highlighted; m_categoryIndexSelected is not changed.
        m_categoriesList.selectedIndex = -1;
    }

    public void SelectCategory(BodyCategoryItem category)
    {
        // Items not present in m_categories leave the selection unchanged.
        for (int i = 0; i < m_categories.Count; ++i)
        {
            if (m_categories[i] == category)
            {
                m_categoryIndexSelected = i;
                m_categoriesList.selectedIndex = i;
                break;
            }
        }
    }
    
    private void ClearPartsSelection()
    {
        // Clears the selected flag on every item, then sets the index to -1.
        if (m_parts.Count > 0)
            foreach (var p in m_parts)
                p.selected = false;

        SelectionPart(-1);
    }

    /// <summary>
    /// Покупка детали
    /// </summary>
    private void DoBuyCarPart(BasePartItem partContainer)
    {
        // If the part's DLC is missing, the player is sent to the DLC store page instead of a coin
        // purchase.
        if (partContainer.part.DLCCode != DLCCode.None && !GameOverlay.Overlay.instance.IsDLCInstalled(partContainer.part.DLCCode))
        {
            GameOverlay.Overlay.instance.ShowBuyDLCPage(partContainer.part.DLCCode);
            return;
        }

        var data = new List<DialogButtonData>
        {
            new DialogButtonData
            {
                action = () =>
                {
                    // The coin check runs when the button is pressed, not when the dialog opens.
                    if (prefs.money.coins < partContainer.price)
                    {
                        GUICommonGodVoice.ShowText(LocalizationKeys.not_enough_money.Localized());
                        return;
                    }

                    // The item and its list entry are marked unlocked before the transaction runs.
                    partContainer.locked = false;

                    var container = m_partsList.GetController(m_partIndexSelected);
                    if (container != null)
                        container.locked.value = false;

                    TransactionManager tm = DI.DependencyInjector.Resolve<TransactionManager>();
                    ECurrencyType currency = ECurrencyType.Coins;
                    // On success the part is mounted and saved, its cost prompt cleared, and
                    // achievements rechecked; the analytics call is made only outside the editor.
                    if (tm.TryToPerformUnlockTransaction(TransactionManager.UnlockType.CarPart, 
                                                         partContainer.part.id, partContainer.price, currency))
                    {
                        MountCarPart(partContainer);
                        UpdateCarPartBuyState(partContainer);
                        prefs.locks.ApplyStylishDriftAchievements();
                        if (!Application.isEditor)
                        {
                            var part = partContainer.part;
                            AnalyticsService.LogUnlockCustomizationItem(part.type, part.id);
                        }
                    }

                    // The panel follows the item's locked flag as it stands after the purchase
                    // attempt.
                    UpdateBottomPanel(partContainer.locked);
                }, text = LocalizationKeys.ShopBuy.Localized()
            },
            new DialogButtonData
            {
                action = () =>
                {
                }, text = LocalizationKeys.Cancel.Localized()
            }
        };

        // The Cancel action, which is the last button, is passed as the dialog's second argument.
        UIMessageBox.ShowDialog(LocalizationKeys.message_buy.LocalizedFormat(UIUtils.DigitsWithSeparate(partContainer.price)),
                                        data.Last()?.action, data.ToArray());
    }

    protected override void OnDeactivate()
    {
        // Cleared first so that no wheel size changes reach the profile during teardown, and a
        // pending return coroutine is forgotten.
        m_isActivated = false;
        m_waitLoadingCarEndReturn = null;

        CustomCameraPresets.instance.CameraTo(CustomizationCameraPreset.Garage);
        
        // Puts back the physics state only when it was relevant on entry.
        if (isDiskResizable.value)
        {
            m_car3dView.SetGarageCarStatePhysAndHoldPosition(true, true);
        }
        
        // Commits the previewed parts when none is locked or missing DLC; otherwise the car is
        // reset to the visuals recorded on entry or at the last save.
        if (!TryToApplyParts())
            m_car3dView.ApplyCustomization(CarVisualManager.CustomizationFlags.All, m_currentVisuals);

        // Cleared before base teardown; OnPartsDeactivate reaches the car through m_car3dView
        // instead.
        m_car = null;
        base.OnDeactivate();
        OnPartsDeactivate();

        // Releases resources loaded under the customization label.
        ResourcesWrapper.UnloadResources("customization");
    }

    /// <summary>
    /// Отключение машины при деактивации экрана
    /// </summary>
    private void OnPartsDeactivate()
    {
        // Also resets the brake value through the shineStops setter.
        shineStops = false;
    }
    
    /// <summary>
    /// Заполняем состояния деталей (куплена/не куплена)
    /// </summary>
    private void FillLockedState(BasePartItem partContainer, int groupId)
    {
        // Price 0 for every part when no shop info exists for this car. For wheels the price comes
        // from the group index, for other parts from the part itself.
        partContainer.locked = IsCarPartLocked(partContainer.part);
        if (m_shopInfo == null)
        {
            partContainer.price = 0;
        }
        else
        {
            int price = customizeMode == CustomizeMode.Wheels ? m_shopInfo.GetWheelPrice(groupId) : partContainer.part.price;
            partContainer.price = price;
        }
        // A missing DLC forces the locked state even when the lock check says unlocked.
        if (partContainer.part.DLCCode != DLCCode.None && !GameOverlay.Overlay.instance.IsDLCInstalled(partContainer.part.DLCCode))
        {
            partContainer.locked = true;
        }
    }

    private void SetSettingsTire(ref CarVisualManager.TireVisualSettings tireVisualSettings, TirePartItem tirePart)
    {
        // Keeps the tread grip of the slot being replaced, so changing logos never changes grip.
        var gripType = tireVisualSettings.ProtectorGrip;
        tireVisualSettings = tirePart.presetSettings.Copy();
        tireVisualSettings.ProtectorGrip = gripType;
    }

    /// <summary>
    /// Проверяем, куплена ли деталь
    /// </summary>
    private bool IsCarPartLocked(CarPart part)
    {
        // A part counts as unlocked when it is free, has id 0, is the player car's default wheel,
        // or the player's lock state reports it open. For example, a part priced 500 with id 12 is
        // locked only when the lock state for (carId, 12) is true.
        bool unlock = part.price == 0
                      || part.id == 0
                      || m_playerCar.defaultWheelId == part.id
                      || !prefs.locks.GetCarPartLockState(m_carId, part.id);
        return !unlock;
    }

    /// <summary>
    /// Применяем тюнинг для машины
    /// </summary>
    private void PreviewCarPart(BasePartItem partContainer)
    {
        if (partContainer == null)
            return;

        // Skips work when the item is already fitted. For tires GetInstalledPart returns null, so
        // a tire is always reapplied.
        if(GetInstalledPart() == partContainer )
            return;

        var tirePart = partContainer as TirePartItem;
        if (tirePart != null)
        {
            // Tires change only the preview copy and are applied with the tire call, without
            // flags.
            switch ((WheelMode) wheelMode.value)
            {
                case WheelMode.Forward:
                    SetSettingsTire(ref m_previewSettings.frontTire, tirePart);
                    break;
                case WheelMode.Rear:
                    SetSettingsTire(ref m_previewSettings.rearTire, tirePart);
                    break;
                case WheelMode.All:
                    SetSettingsTire(ref m_previewSettings.frontTire, tirePart);
                    SetSettingsTire(ref m_previewSettings.rearTire, tirePart);
                    break;
            }
            m_carVisualManager.ApplyAllTires(m_car, m_previewSettings);

            return;
        }

        var data = partContainer.part;

        if (data == null)
            return;

        switch (m_customizeMode)
        {
            case CustomizeMode.Part:
            {
                // Equipping through the slot scheme, then rewriting the preview part list from it,
                // keeps the list in step with the scheme's slots.
                m_slotScheme.Equip(data.id);

                m_slotScheme.ToPartList(m_previewSettings.parts);
                // The slot scheme decides which categories exist, so the category list is rebuilt
                // with the current index kept.
                UpdatePartsNavigation(keepSelection: true);
                break;
            }
            case CustomizeMode.Wheels:
                // Choosing a regular wheel turns kit wheels off in the preview.
                SetUseKitWheels(false);
                switch ((WheelMode)wheelMode.value)
                {
                    case WheelMode.Forward:
                        m_previewSettings.frontWheels = data.id;
                        break;
                    case WheelMode.Rear:
                        m_previewSettings.rearWheels = data.id;
                        break;
                    case WheelMode.All:
                        m_previewSettings.frontWheels = data.id;
                        m_previewSettings.rearWheels = data.id;
                        break;
                }
                break;
            case CustomizeMode.Tires:
                // Tire items return above, so reaching this case with Tires mode means a non-tire
                // item.
                throw new Exception("Call PreviewCarPart for tires");
        }

        // Wheel mode and part mode apply with different fixed flag masks.
        CarVisualManager.CustomizationFlags flags =  (CarVisualManager.CustomizationFlags)(customizeMode == CustomizeMode.Wheels ? 0x10000000000 : 0xffdfffffff);
        ApplyPreviewSettings(flags);
        UpdateCarPartBuyState(partContainer);
        // Kit wheel availability is rechecked, since an equipped part may change it.
        useKitWheelsVisible.value = m_previewSettings.kitFrontWheels != 0 || m_previewSettings.kitRearWheels != 0;
    }

    private void UpdateCarPartBuyState(BasePartItem partContainer)
    {
        // Tracking is reset each time and set again only for a locked DLC part.
        m_lastTrackedDLCItem = null;
        string DLCName = "";
        if (partContainer != null && IsCarPartLocked(partContainer.part))
        {
            this.cost.value = partContainer.price;
            
            // Whether the part is locked or not, a DLC part names its DLC; the cost is shown only
            // while the part is locked.
            if (partContainer.part.DLCCode != DLCCode.None)
            {
                DLCName = GameOverlay.Overlay.instance.GetDLCName(partContainer.part.DLCCode);
                if (partContainer.locked)
                {
                    m_lastTrackedDLCItem = partContainer;
                }
            }
        }
        else
        {
            this.cost.value = 0;
            if (partContainer != null && partContainer.part.DLCCode != DLCCode.None)
            {
                DLCName = GameOverlay.Overlay.instance.GetDLCName(partContainer.part.DLCCode);
            }
        }

        // The DLC name is non-empty only when partContainer is set, so the install check is
        // reached only then; the buy prompt appears only for an uninstalled DLC.
        BuyDLC.value = !string.IsNullOrEmpty(DLCName) && !Overlay.instance.IsDLCInstalled(partContainer.part.DLCCode);
        this.DLCName.value = DLCName;
    }

    private void TakePartShot(BasePartItem partUI, string prefab)
    {
        // An item keeps its first icon, so tire items reuse theirs on later fills.
        if (partUI.icon != null)
            return;

        // A vendor sprite found in the asset replaces the prefab icon, and in that case the icon
        // stays null.
        if (!string.IsNullOrEmpty(partUI.part.vendor) && m_vendorsAsset != null)
        {
            var vendorDesc = m_vendorsAsset.Find(partUI.part.vendor);
            if (vendorDesc != null)
            {
                partUI.asset = vendorDesc.sprite;
                if (partUI.asset != null)
                    return;
            }
        }

        // Otherwise the icon is the prefab name passed in, for example "part_tires" for every tire
        // item.
        partUI.icon = prefab;
    }

    /// <summary>
    /// Обработчик выбора детали из списка
    /// </summary>
    private void MountCarPart(BasePartItem partItem)
    {
        // Items without part data are ignored, as are items already fitted.
        if(partItem?.part == null)
            return;

        if(GetInstalledPart() == partItem)
            return;

        // Tires are applied as in PreviewCarPart and are not saved here; OnSelectBodyPart saves
        // them.
        if (partItem is TirePartItem tirePart)
        {
                switch ((WheelMode) wheelMode.value)
            {
                case WheelMode.Forward:
                    SetSettingsTire(ref m_previewSettings.frontTire, tirePart);
                    break;
                case WheelMode.Rear:
                    SetSettingsTire(ref m_previewSettings.rearTire, tirePart);
                    break;
                case WheelMode.All:
                    SetSettingsTire(ref m_previewSettings.frontTire, tirePart);
                    SetSettingsTire(ref m_previewSettings.rearTire, tirePart);
                    break;
            }
            m_carVisualManager.ApplyAllTires(m_car, m_previewSettings);

            return;
        }

        var data = partItem.part;

        if (data == null)
            return;
        
        // The current wheelMode decides which axle a wheel goes to.
        MountCarPart(data.id, (WheelMode)wheelMode.value);
    }

    private void MountCarPart(int id, WheelMode wheelMode, bool ignoreForceParts = false, bool instant = true)
    {
        var partData = CarPartDatabase.GetPartById(id);
        // The part type picks the path: wheels are written to both copies per axle, and other
        // parts go through the slot scheme.
        bool type = partData.type == "wheel";
        if(type)
        {
            SetUseKitWheels(false);
            switch (wheelMode)
            {
                case WheelMode.Forward:
                    m_currentSettings.frontWheels = id;
                    m_previewSettings.frontWheels = m_currentSettings.frontWheels;
                    break;
                case WheelMode.Rear:
                    m_currentSettings.rearWheels = id;
                    m_previewSettings.rearWheels = m_currentSettings.rearWheels;
                    break;
                case WheelMode.All:
                    m_currentSettings.frontWheels = id;
                    m_currentSettings.rearWheels = id;
					m_previewSettings.frontWheels = m_currentSettings.frontWheels;
                    m_previewSettings.rearWheels = m_currentSettings.rearWheels;
                    break;
            }
        }
        else
        {
            // ignoreForceParts is passed on to Equip; only EquipItems sets it to true.
            m_slotScheme.Equip(id, ignoreForceParts);

            m_slotScheme.ToPartList(m_previewSettings.parts);
        }

        #region prev settings refill
        // The preview wheels always end equal to the current ones, so mounting a body part drops
        // any unbought wheel preview.
        m_previewSettings.frontWheels = m_currentSettings.frontWheels;
        m_previewSettings.rearWheels = m_currentSettings.rearWheels;
        #endregion prev settings refill

        // Non-wheel parts use the wider mask and wheels the narrow one, matching PreviewCarPart.
        CarVisualManager.CustomizationFlags flags =
            (CarVisualManager.CustomizationFlags)(!type ? 0xffdfffffff : 0x10000000000);
        ApplyPreviewSettings(flags, instant);
        // Tires and kit wheel settings are committed with every mount.
        m_currentSettings.frontTire = m_previewSettings.frontTire;
        m_currentSettings.rearTire = m_previewSettings.rearTire;

        useKitWheelsVisible.value = m_previewSettings.kitFrontWheels != 0 || m_previewSettings.kitRearWheels != 0;
        m_currentSettings.kitFrontWheels = m_previewSettings.kitFrontWheels;
        m_currentSettings.kitRearWheels = m_previewSettings.kitRearWheels;
        m_currentSettings.useKitWheels = m_previewSettings.useKitWheels;

        // Persists the current copy and updates the restore snapshot.
        SaveCurrentVisualSettings();
    }

    private void UpdatePartsNavigation(bool keepSelection = false)
    {
        int index = m_categoryIndexSelected;
        // Rebuilding resets the category index through the coroutine, so keepSelection puts the
        // old index back straight away.
        NavigateCategory(null);

        if (keepSelection)
        {
            m_categoryIndexSelected = index;
            m_categoriesList.selectedIndex = index;
        }
    }

    private void ApplyPreviewSettings(CarVisualManager.CustomizationFlags applyFlags, bool instant = true)
    {
        // Instant calls go straight to the 3D view. Others are queued and run together by
        // DoApplyPreviewSettingsIfAny.
        if (instant)
        {
            if (m_car3dView)
            {
                m_car3dView.ApplyCustomization(applyFlags, m_previewSettings);
            }
        }
        else
        {
            m_applyVSCommandsBuffer.Add(applyFlags);
        }
    }
    
    private void DoApplyPreviewSettingsIfAny()
    {
        if(m_applyVSCommandsBuffer.Count == 0 || m_car3dView == null)
            return;
        
        CarVisualManager.CustomizationFlags flags = CarVisualManager.CustomizationFlags.None;
        // Buffered flags are combined with OR. For example, two queued wheel mounts turn into a
        // single ApplyCustomization call with the union of their flags.
        for (int i = 0; i < m_applyVSCommandsBuffer.Count; ++i)
        {
            flags |= m_applyVSCommandsBuffer[i];
        }

        m_car3dView.ApplyCustomization(flags, m_previewSettings);
        m_applyVSCommandsBuffer.Clear();
    }

    private void SaveCurrentVisualSettings()
    {
        // Also makes the saved state the one restored when the player later declines a purchase.
        m_currentVisuals = m_currentSettings;
        m_carVisualManager.SaveVisualSettingsForCar(m_carId, m_currentSettings);
    }
    
    private void SaveCurrentVisualTiresParts()
    {
        // Only copies tires into the current settings; the caller saves.
        m_currentSettings.frontTire = m_previewSettings.frontTire;
        m_currentSettings.rearTire = m_previewSettings.rearTire;
    }

    private void SetUseKitWheels(bool value)
    {
        // Keeps the bound property and the preview flag equal.
        useKitWheels.value = value;
        m_previewSettings.useKitWheels = value;
    }

    private void UpdateBottomPanel(bool withBuy)
    {
        m_bottomHintsCache.Clear();
        useBuyButton = withBuy;
        
        // With withBuy the Buy hint follows Back; the kit-wheels toggle and Select are appended in
        // either case.
        if (withBuy)
        {
            m_bottomHintsCache.AddRange(new[]
                                        {
                                            new ActionHintData
                                            {
                                                hint = LocalizationKeys.nav_hint_goto_back.Localized(),
                                                type = ActionType.NavCancelBtnB,
                                                action = GoToBack
                                            },
                                            new ActionHintData
                                            {
                                                hint = LocalizationKeys.ShopBuy.Localized(),
                                                type = ActionType.NavAdditional0BtnX,
                                                action = BuySelectedPart
                                            },
                                        });
        }
        else
        {
            var newHint = new ActionHintData
            {
                hint   = LocalizationKeys.nav_hint_goto_back.Localized(),
                type   = ActionType.NavCancelBtnB,
                action = GoToBack,
            };
            m_bottomHintsCache.Add(newHint);
        }

        // The kit toggle is offered only when kit wheels exist and wheel changes are not locked.
        if (useKitWheelsVisible.value && !m_previewSettings.lockChangeWheels)
        {
            m_bottomHintsCache.Add(new ActionHintData
            {
                hint = LocalizationKeys.kit_wheels_customize.Localized(),
                type = ActionType.NavBtnExpand,
                action = ToggleUseKitWheels
            });
        }

        m_bottomHintsCache.Add(new ActionHintData
        {
            hint = LocalizationKeys.nav_hint_select.Localized(),
            type = ActionType.NavSelectBtnA,
            action = NavigationSubmit
        });

        ShowBottomPanel(m_bottomHintsCache);
    }

    public void ToggleUseKitWheels()
    {
        // Applies all flags, then reselects the wheel group so the list opens where the kit or
        // regular wheel lives.
        SetUseKitWheels(!useKitWheels.value);
        ApplyPreviewSettings(CarVisualManager.CustomizationFlags.All);
        OnSelectWheelCategory();
    }
    
    private int GetInstalledPartIndex()
    {
        // No targeted category means no part list yet, so index 0 is returned.
        if(string.IsNullOrEmpty(m_targetedCategory?.target))
            return 0;

        switch (customizeMode)
        {
            case CustomizeMode.Part:
            {
                for (int i = 0; i < m_parts.Count; i++)
                {
                    var part = m_parts[i];
                    // Returns the first listed part found in the preview parts; with the vendor
                    // sort, the earliest fitted part wins.
                    if (m_previewSettings.parts.Contains(part.part.id))
                        return i;
                }
                break;
            }
            case CustomizeMode.Wheels:
            {
                for (int i = 0; i < m_parts.Count; i++)
                {
                    var part = m_parts[i];

                    // Rear mode reads the rear wheel, and Forward and All read the front; kit ids
                    // replace these while kit wheels are on, and 0 becomes the default wheel.
                    var wheelId = wheelMode.value == (int) WheelMode.Rear
                                      ? m_previewSettings.rearWheels
                                      : m_previewSettings.frontWheels;

                    if (this.useKitWheels.value)
                    {
                        wheelId = wheelMode.value == (int) WheelMode.Rear
                                      ? m_previewSettings.kitRearWheels
                                      : m_previewSettings.kitFrontWheels;
                    }

                    TrySetDefaultWheelId(ref wheelId);
                    
                    if (part.part.id == wheelId)
                        return i;
                }

                // Falls back to index 0 when the fitted wheel is not listed.
                return 0;
            }
            case CustomizeMode.Tires:
            {
                for (int i = 0; i < m_parts.Count; i++)
                {
                    // Tires match on logo and stripes only; visibility flags and grip are ignored.
                    CarVisualManager.TireVisualSettings tireSetting = (m_parts[i] as TirePartItem).presetSettings;

                    var sourceTire = wheelMode.value == (int) WheelMode.Rear
                        ? m_previewSettings.rearTire
                        : m_previewSettings.frontTire;
                    
                    if (tireSetting.logo == sourceTire.logo &&
                        tireSetting.stripes == sourceTire.stripes)
                        return i;
                }
                break;
            }
        }

        return 0;
    }

    private BasePartItem GetInstalledPart()
    {
        // Returns null when no category is targeted, so preview and mount never skip then.
        if(string.IsNullOrEmpty(m_targetedCategory?.target))
            return null;

        switch (customizeMode)
        {
            case CustomizeMode.Part:
            {
                foreach (var part in m_parts)
                {
                    if (m_previewSettings.parts.Contains(part.part.id))
                        return part;
                }
                break;
            }
            case CustomizeMode.Wheels:
            {
                foreach (var part in m_parts)
                {
                    switch ((WheelMode) wheelMode.value)
                    {
                        case WheelMode.Forward:
                        {
                            if (part.part.id == m_previewSettings.frontWheels)
                                return part;
                            break;
                        }
                        case WheelMode.Rear:
                        {
                            if (part.part.id == m_previewSettings.rearWheels)
                                return part;
                            break;
                        }
                        // In All mode a wheel counts as fitted only when it sits on both axles.
                        case WheelMode.All:
                        {
                            if (part.part.id == m_previewSettings.frontWheels
                                && part.part.id == m_previewSettings.rearWheels)
                                return part;
                            break;
                        }
                    }
                }

                break;
            }
            // Tires are never reported as fitted, so selecting one always reapplies it.
            case CustomizeMode.Tires:
            {
                return null;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }

        return null;
    }

    #region Navigation

    [GameHotkey(ActionType.NavUp, false)]
    public void NavigationUp()
    {
        // Up leaves the part list and clears its selection; in the category list it does nothing.
        switch (m_navMode)
        {
            case NavigationMode.Categories: break;
            case NavigationMode.Parts:
                m_navMode = NavigationMode.Categories;
                ClearPartsSelection();
                break;
        }
    }

    [GameHotkey(ActionType.NavDown, false)]
    public void NavigationDown()
    {
        // With no parts loaded, Down cannot enter a part list.
        if(m_parts.Count == 0)
        {
            m_navMode = NavigationMode.Categories;
            return;
        }

        switch (m_navMode)
        {
            case NavigationMode.Categories:
            {
                // Opens the highlighted category and switches to parts mode.
                selectedCategory?.OnClick();
                m_navMode = NavigationMode.Parts;
            }
                break;
            case NavigationMode.Parts: break;
        }
    }

    public void SelectionPart(BasePartItem part)
    {
        // Falls back to index 0 when the part is not in the list.
        int index = 0;
        for (int i = 0; i < m_parts.Count; ++i)
        {
            if (m_parts[i] == part)
            {
                index = i;
                break;
            }
        }
        SelectionPart(index);
    }

    public void SelectionPart(int index)
    {
        // Sets the UI index and the stored index together without applying anything.
        m_partsList.selectedIndex = index;
        m_partIndexSelected = index;
    }

    [GameHotkey(ActionType.NavRight, false, true)]
    public void NavigationRight()
    {
        switch (m_navMode)
        {
            case NavigationMode.Categories:

                // Moving right stops at the last item instead of wrapping; an out-of-range index,
                // or a list of one, resets to 0.
                if(m_categoryIndexSelected >= 0 && m_categoryIndexSelected < m_categories.Count
                    && m_categories.Count > 1)
                {
                    m_categoryIndexSelected++;
                    if(m_categoryIndexSelected >= m_categories.Count)
                    {
                        m_categoryIndexSelected = m_categories.Count - 1;
                    }
                }
                else
                {
                    m_categoryIndexSelected = 0;
                }

                m_categoriesList.selectedIndex = m_categoryIndexSelected;
                break;

            case NavigationMode.Parts:

                SelectionPart(m_partIndexSelected);

                // Trace for 5 parts: index 4 goes to 5, which is clamped back to 4; index 1 moves
                // to 2.
                if(m_partIndexSelected >= 0 && m_partIndexSelected < m_parts.Count
                    && m_parts.Count > 1)
                {
                    m_partIndexSelected++;
                    if(m_partIndexSelected >= m_parts.Count)
                    {
                        m_partIndexSelected = m_parts.Count - 1;
                    }
                }
                else
                {
                    m_partIndexSelected = 0;
                }

                // With a single part the index becomes 0, but neither the selection nor the panel
                // is updated.
                if(m_partIndexSelected >= 0 && m_partIndexSelected < m_parts.Count
                    && m_parts.Count > 1)
                {
                    SelectionPart(m_partIndexSelected);
                    UpdateBottomPanel(m_parts[m_partIndexSelected].locked);
                }
                break;
        }
    }

    [GameHotkey(ActionType.NavLeft, false, true)]
    public void NavigationLeft()
    {
        switch (m_navMode)
        {
            case NavigationMode.Categories:

                // Moving left stops at index 0 instead of wrapping.
                if(m_categoryIndexSelected >= 0 && m_categoryIndexSelected < m_categories.Count
                    && m_categories.Count > 1)
                {
                    m_categoryIndexSelected--;
                    if(m_categoryIndexSelected < 0)
                    {
                        m_categoryIndexSelected = 0;
                    }
                }
                else
                {
                    m_categoryIndexSelected = 0;
                }

                m_categoriesList.selectedIndex = m_categoryIndexSelected;
                break;

            case NavigationMode.Parts:

                if(m_partIndexSelected >= 0 && m_partIndexSelected < m_parts.Count
                    && m_parts.Count > 1)
                {
                    m_partIndexSelected--;
                    if(m_partIndexSelected < 0)
                    {
                        m_partIndexSelected = 0;
                    }
                }
                else
                {
                    m_partIndexSelected = 0;
                }

                if(m_partIndexSelected >= 0 && m_partIndexSelected < m_parts.Count
                    && m_parts.Count > 1)
                {
                    SelectionPart(m_partIndexSelected);
                    UpdateBottomPanel(m_parts[m_partIndexSelected].locked);
                }
                break;
        }
    }

    public void NavigationSubmit()
    {
        switch (m_navMode)
        {
            case NavigationMode.Categories:
                SelectCurrentCategory();
                break;

            case NavigationMode.Parts:
                if(m_partIndexSelected >= 0 && m_partIndexSelected < m_parts.Count)
                {
                    // OnClick selects and previews the part, and OnApply mounts it only when it is
                    // unlocked.
                    m_parts[m_partIndexSelected].OnClick();

                    if(m_parts[m_partIndexSelected].locked == false)
                    {
                        m_parts[m_partIndexSelected].OnApply();
                    }
                }
                break;
        }
    }

    private void SelectCurrentCategory()
    {
        if(m_categoryIndexSelected >= 0 && m_categoryIndexSelected < m_categories.Count)
        {
            // Opens the highlighted category; an invalid index does nothing.
            m_categories[m_categoryIndexSelected].OnClick();
        }
    }

    public void BuySelectedPart()
    {
        // Only a locked, in-range part opens the buy dialog.
        if(m_partIndexSelected >= 0 && m_partIndexSelected < m_parts.Count && m_parts.Count > 0 && m_parts[m_partIndexSelected].locked)
        {
            DoBuyCarPart(m_parts[m_partIndexSelected]);
        }
    }

    public void GoToBack()
    {
        // Ignored while a return is already waiting for the car to load.
        if (m_waitLoadingCarEndReturn != null)
            return;

        // At wheel group level, Back submits index 0, which in the group list is the back entry,
        // instead of leaving the screen.
        if (m_targetedCategory?.target == "wheel") // get out wheel customization mode
        {
            m_navMode = NavigationMode.Categories;
            m_categoryIndexSelected = 0;
            NavigationSubmit();
            return;
        }
        
        // Building the list also mounts any unlocked wheel changes and saves kit wheel state.
        var buyList = ConstructBuyList();

        if (buyList.Count > 0)
        {
            // The total is the sum of the entries' coin costs; for example, entries of 300 and 150
            // give 450.
            int sum = 0;

            foreach (var item in buyList)
            {
                var nm = (CarPartUnlockItem)item;
                sum += nm.cost.value;
            }

            // If the player cannot afford the total, the only choices are to stay or reset, and
            // reset returns without buying, leaving OnDeactivate to revert.
            if (sum > prefs.money.coins)
            {
                UIMessageBox.ShowDialog(LocalizationKeys.not_enough_money.Localized(), null, new[]
                {
                    new DialogButtonData
                    {
                        action = null, text = LocalizationKeys.nav_hint_goto_back.Localized()
                    },
                    new DialogButtonData
                    {
                        action = () =>
                        {
                            ReturnToGarage();
                        }, text = LocalizationKeys.reset.Localized()
                    }
                });
                return;
            }

            var data = new List<DialogButtonData>();

            data.Add(new DialogButtonData
            {
                action = () =>
                {
                    TransactionManager tm = DI.DependencyInjector.Resolve<TransactionManager>();
                    ECurrencyType currency = ECurrencyType.Coins;
                    // Every listed id is unlocked in one transaction for the total; only on
                    // success are they mounted and the screen left.
                    if (tm.TryToPerformUnlockTransactions(TransactionManager.UnlockType.CarPart,
                                                          buyList.Select(x => (int) ((CarPartUnlockItem) x).id)
                                                                 .ToArray(), sum, currency))
                    {
                        EquipItems(buyList);
                    }
                }, text = LocalizationKeys.ShopBuy.Localized()
            });

            // Declining restores the entry or last-saved visuals before returning.
            data.Add(new DialogButtonData
            {
                action = () =>
                {
                    m_car3dView.ApplyCustomization(CarVisualManager.CustomizationFlags.All, m_currentVisuals);
                    ReturnToGarage();
                }, text = LocalizationKeys.No.Localized()
            });

            // Cancel keeps the player on the screen; its action is also passed as the dialog's
            // second argument.
            data.Add(new DialogButtonData
            {
                action = () =>
                {
                }, text = LocalizationKeys.Cancel.Localized()
            });

            UIMessageBox.ShowDialog(LocalizationKeys.message_buy.LocalizedFormat(UIUtils.DigitsWithSeparate(sum)),
                                    data.Last()?.action, data.ToArray());
        }
        else
        {
            ReturnToGarage();
        }
    }

    /// <summary>
    /// Non-null while a return waits for visual loading; it blocks further back presses and
    /// returns.
    /// </summary>
    private Coroutine m_waitLoadingCarEndReturn;
    
    private void ReturnToGarage()
    {
        if(m_waitLoadingCarEndReturn != null)
            return;
        
        // Leaves at once when no visual load is running; otherwise waits in a coroutine.
        if (!m_car.IsLoadingVisualInProgress)
        {
            HideAndPushGarage();
            return;
        }

        m_waitLoadingCarEndReturn = StartCoroutine(WaitCarLoadingAndReturn());
    }

    private IEnumerator WaitCarLoadingAndReturn()
    {
        // Waits each frame until loading finishes, then leaves and clears the handle.
        yield return new WaitWhile(() => m_car.IsLoadingVisualInProgress);
        HideAndPushGarage();
        m_waitLoadingCarEndReturn = null;
    }

    private void HideAndPushGarage()
    {
        // Hides this screen and asks the owner to push UIGarageContext.
        Hide();
        owner.Push<UIGarageContext>();
    }

    private void EquipItems(IList<BaseUnlockItem> unlockedItems)
    {
        foreach (var item in unlockedItems)
        {
            // Each bought item is mounted with its wheel mode, queued rather than instant, so a
            // single merged visual update follows.
            if (item is CarPartUnlockItem id)
                MountCarPart((int) id.id, id.wheelMode, ignoreForceParts: true, instant: false);
        }
        DoApplyPreviewSettingsIfAny();

        UpdatePreviewsAndSave();
        ReturnToGarage();
    }

    private void UpdatePreviewsAndSave()
    { 
        // Saving also refreshes the restore snapshot.
        SaveCurrentVisualSettings();
    }
    
    public void ToggleWheelMode()
    {
        const int modesQuantity = 2;
        // Cycles 0, 1, 2 and back to 0, which is Forward, Rear, All, Forward.
        wheelMode.value++;
        if (wheelMode.value > modesQuantity)
            wheelMode.value = 0;
    }

    #endregion

    #region Data

    /// <summary>
    /// Загрузка спрайтов для деталей
    /// </summary>
    public static string GetSpriteName(string partType)
    {
        // Maps a part type to its icon sprite name; unknown types get a "part_" prefix, so "tires"
        // becomes "part_tires". Group entries add "_group", giving for example "part_rims_group".
        switch (partType)
        {
            case "wheel": return "part_rims";
            case "bumperfront": return "part_bumper_front";
            case "bumperrear": return "part_bumper_rear";
            case "chassis": return "part_body";
            case "lightsfront": return "part_headlights";
            case "lightsrear": return "part_stop";
            case "mirror": return "part_rearviewmirror";
            case "skirts": return "part_skirt";
            case "wing": return "part_wings";
            default: return "part_" + partType;
        }
    }
    
    #endregion
}
