/*
 * Catalog tile for one car. SetItem resolves game prefs, starts an async icon load and calls
 * UpdateCarData. UpdateCarData fills the bound title, cost, lock, DLC or event name and ownership
 * properties, and it shows at most one of the new and rebuilt markers. OnEnable re-runs that
 * refresh once data is set, and clicks are passed to the catalog context. Names longer than the
 * character limit scroll sideways every frame.
 */
using UnityEngine;
using Binding;
using Binding.Base;
using TMPro;
using DI;
using GameOverlay;
using Customization;
using DB.Meta;
using UnityEngine.ResourceManagement.AsyncOperations;

public class CatalogCarUIItem : BaseBindingBehaviourTarget
{
    /// <summary>
    /// Names with more than 20 characters, for example 21, switch on the scrolling text.
    /// </summary>
    private const int CHAR_LIMIT = 20;

    public UICarsCatalogContext context { get; set; }

    public CatalogCarData carData;

    public RectTransform rectTransform;
    //Property-----------------------------------
    public Property<Sprite> icon = new SpriteProperty();
    public Property<string> title = new StringProperty();
    public Property<string> cost = new StringProperty();
    public Property<bool> isLocked = new BoolProperty();
    public Property<int> lockedLevel = new IntProperty();
    public Property<string> dlcName = new StringProperty();
    public Property<bool> isLockedDLC = new BoolProperty();
    public Property<bool> isLockedEvent = new BoolProperty();
    public Property<bool> selected = new BoolProperty();
    public Property<bool> isOwnedAlready = new BoolProperty();
    public Property<bool> isNeedMoveText = new BoolProperty();

    //defaults components-----------------------------
    [SerializeField] private float m_textMoveSpeed;

    [SerializeField] private RectTransform[] m_movingText;
    [SerializeField] private GameObject newCarMarker;
    [SerializeField] private GameObject rebuiltCarMarker;
    [SerializeField] private CatalogCarMarkers m_carsMarkers;

    private Vector3 m_bottomLeftCorner;
    private RectTransform m_currRect;
    private GamePrefs m_prefs;
    private AsyncOperationHandle<Sprite> m_handle;

    #region UI_Events

    public void OnClick()
    {
        context.OnClickCarItem(this);
    }

    #endregion

    #region MonoBehaviour methods

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Releases the handle of the latest icon load started by SetItem.
        ResourcesWrapper.UnloadAsset(m_handle);
    }

    private void OnEnable()
    {
        if (m_currRect == null)
            m_currRect = GetComponent<RectTransform>();

        // Local corners start at bottom-left, so corners[0].x is the left edge that scrolling text
        // must pass before it wraps.
        var corners = new Vector3[4];
        m_currRect.GetLocalCorners(corners);
        m_bottomLeftCorner = corners[0];

        if (carData == null)
            return;

        UpdateCarData();
    }

    private void Update()
    {

        MoveTextIfNeed();
    }

    #endregion

    #region Methods

    void MoveTextIfNeed()
    {
        if (!isNeedMoveText.value)
            return;

        for (int i = 0; i < m_movingText.Length; i++)
        {
            var currRect = m_movingText[i];
            // Uses unscaled time so the scroll keeps moving when the game's time scale is changed
            // or zero.
            currRect.anchoredPosition -= new Vector2(Time.unscaledDeltaTime * m_textMoveSpeed, 0);
            // Once fully past the left edge, the rect is placed one width to the right of the last
            // array element, or of the first when it is itself the last; with two rects that is
            // always the other one.
            if ((currRect.anchoredPosition.x + currRect.rect.width) < m_bottomLeftCorner.x)
            {
                var nextIndex = m_movingText.Length - 1;
                if (nextIndex == i) nextIndex = 0;

                var otherRect = m_movingText[nextIndex];
                currRect.anchoredPosition = new Vector2(otherRect.anchoredPosition.x + currRect.rect.width, currRect.anchoredPosition.y);
            }
        }
    }

    private void UpdateCarData()
    {
        int carId = carData.carId;
        PlayerCar car = carData.playerCar;
        if (car == null) return;

        // The new marker wins: the rebuilt marker shows only for cars that are not new.
        var isNewCar = m_carsMarkers.IsNewCar(carId);
        var isRebuildedCar = m_carsMarkers.IsRebuildedCar(carId);
        newCarMarker.SetActive(isNewCar);
        rebuiltCarMarker.SetActive(!isNewCar & isRebuildedCar);

        title.value = car.name;
        isNeedMoveText.value = car.name.Length > CHAR_LIMIT;

        bool isCarAlreadyOwned = false;
        // Level needed for this car's feature; it is used for the lock test only when the car has
        // neither an event nor a DLC code.
        lockedLevel.value = m_prefs.globals.GetLockLevelForFeature(car.AsGameFeature());

        var dlcCode = car.dlcCode;
        var eventCode = car.eventCode;
        isLockedDLC.value = false;
        isLockedEvent.value = false;
        // An event code takes precedence over a DLC code, and either one alone decides the lock,
        // without the level check.
        if (eventCode != GameEventCode.NONE)
        {
            isLocked.value = !Singleton<GameplayEvents>.instance.IsContentAvailable(eventCode);
            isLockedEvent.value = isLocked.value;
            dlcName.value = Singleton<GameplayEvents>.instance.GetEventName(eventCode);
        }
        else if (dlcCode != DLCCode.None)
        {
            isLocked.value = !Overlay.instance.IsDLCInstalled(dlcCode);
            isLockedDLC.value = isLocked.value;
            dlcName.value = Overlay.instance.GetDLCName(dlcCode);
        }
        else
        {
            dlcName.value = "";
            // Locked when the car isn't unlocked by a DLC and the player is below the level, e.g.
            // level 7 against a required 10.
            isLocked.value = !CarPartDatabase.IsCarUnlockedByDLC(car.id) && m_prefs.playerProfile.level < lockedLevel.value;
        }

        if (isLocked.value) {
            SetAlreadyOwnedCar(isCarAlreadyOwned);
            cost.value = string.Empty;
			return;
        }

        // When the lock state is true the car's cost is shown; otherwise the cost is 0 and the car
        // counts as already owned.
        var purchaseCost = m_prefs.locks.GetCarLockState(car.id) ? car.cost : 0;
        isCarAlreadyOwned = purchaseCost == 0;

        if(isCarAlreadyOwned) 
            cost.value = string.Empty;
        else
            cost.value = UIUtils.DigitsWithSeparate(purchaseCost);

        SetAlreadyOwnedCar(isCarAlreadyOwned);
    }

    public void SetItem(CatalogCarData data)
    {
        if (data == null || data.playerCar == null)
            return;

        carData = data;

        m_prefs = DependencyInjector.Resolve<GamePrefs>();
        // The icon arrives in the callback once loading completes, possibly after UpdateCarData
        // has filled the other properties.
        m_handle = ResourcesWrapper.LoadAsync<Sprite>("ui/catalog/" + data.playerCar.icon, 
        (sprite) => 
        {
            icon.value = sprite;
        }
        );

        UpdateCarData();
    }

    private void SetAlreadyOwnedCar(bool owned)
    {
        isOwnedAlready.value = owned;
    }

    public void SetFocus(bool flag)
    {
        selected.value = flag;
    }

    public void UpdateFrom(CatalogCarData data)
    {
        gameObject.SetActive(true);
        SetItem(data);
        SetFocus(false);
    }

    #endregion
}
