/*
 * Builds a scrollable car catalog grouped into classes and drives focus, selection and scrolling
 * within it. On first activation it takes the enabled cars, groups them by the integer part of
 * coinsFactor in ascending order, sorts each group by its sort value and wraps each group in a
 * CatalogData. Pooled class and car UI items are then filled from that data. Clicks and navigation
 * hotkeys change the focused car through SetFocusUI, which raises onAssignmentAction, and then
 * start a per-frame scroll coroutine. ScrollToCar and ScrollToClass stop any scroll coroutine held
 * in m_scrollCoroutine before starting another. The bound properties expose class labels, an
 * unlocked/total count and the current zero-based class tab.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using Binding.Base;

using GameInput;
using Binding;
using DI;
using DB;

using DB.Meta;
using UnityEngine.Assertions;

public class UICarsCatalogContext : BaseBindingBehaviourTarget
{
    /// <summary>
    /// Largest gap in unscaled seconds between two clicks on the same car that IsDoubleClick still
    /// treats as a double click.
    /// </summary>
    private const float DOUBLE_CLICK_TIME = 0.2f;

    /// <summary>
    /// Indexed by class number minus one in GetClassGradient, so class 1 reads element 0.
    /// </summary>
    public Sprite[] classGradients;
    /// <summary>
    /// Indexed like classGradients, so class 1 reads element 0.
    /// </summary>
    public Color[] classColors;
    public delegate List<PlayerCar> FilterCars();
    /// <summary>
    /// When set, its result replaces the full car list in FillCatalogList, but it is only consulted
    /// while the catalog is still empty.
    /// </summary>
    public FilterCars filterCarsHandler;
    /// <summary>
    /// Raised by SetFocusUI each time a car gains focus.
    /// </summary>
    public System.Action<CatalogCarUIItem> onAssignmentAction;
    /// <summary>
    /// Raised on a double click and by SelectFocusedCar.
    /// </summary>
    public System.Action<CatalogCarUIItem> onSelectionCarAction;

    [SerializeField] public ScrollRect m_scrollRect;
    [SerializeField] private CatalogClassUIItem m_classUIItemTemplate;

    /// <summary>
    /// HasCarsInClass treats a catalog with this many groups as holding every class; ScrollToClass,
    /// NextClassScroll and PrevClassScroll use the literals 5 and 4, which match it.
    /// </summary>
    private const int MAX_CLASS = 5;
    /// <summary>
    /// Cars per grid row. Vertical navigation moves focus by this many items, and MoveCarFocus
    /// rounds class sizes up to whole rows of it.
    /// </summary>
    private readonly int COLUMN_COUNT = 4;
    /// <summary>
    /// Pooled class rows, kept index-aligned with m_catalogDataList by FillClassList.
    /// </summary>
    private List<CatalogClassUIItem> m_classUIItems = new List<CatalogClassUIItem>();
    /// <summary>
    /// SetFocusUI clears the old focus before setting a new one, so at most one item shows focus.
    /// </summary>
    private CatalogCarUIItem m_currentFocusedCar = null;
    /// <summary>
    /// Together with m_lastClickTime, this remembers the previous click for IsDoubleClick.
    /// </summary>
    private CatalogCarUIItem m_lastClickCar = null;
    private Coroutine m_scrollCoroutine = null;
    /// <summary>
    /// Set by UpdateControlsProgress; the navigation hotkeys do nothing while it is zero.
    /// </summary>
    private int m_countCars = 0;
    /// <summary>
    /// Loop flag of ScrollTo. It is cleared by EnsureVisibleCurrentFocus once the target needs no
    /// more scrolling, or by a mouse interruption.
    /// </summary>
    private bool m_needLerpScroll = false;
    private float m_lastClickTime = 0.0f;

    /// <summary>
    /// Keyed by the truncated coinsFactor and ordered ascending, so cars with coinsFactor 1.0 and
    /// 3.7 land under keys 1 and 3, and groups come out in class order.
    /// </summary>
    private SortedDictionary<int, List<PlayerCar>> m_sortedCars = new SortedDictionary<int, List<PlayerCar>>();

    public readonly Property<string> class1 = new StringProperty();
    public readonly Property<string> class2 = new StringProperty();
    public readonly Property<string> class3 = new StringProperty();
    public readonly Property<string> class4 = new StringProperty();
    public readonly Property<string> class5 = new StringProperty();
    public readonly Property<string> countCars = new StringProperty();
    /// <summary>
    /// Zero-based class tab; when set from a car it equals that group's classId - 1.
    /// </summary>
    public readonly Property<int> tabIndex = new IntProperty(0);


    private List<PlayerCar> m_allCars;
    private GamePrefs m_prefs;

    public GamePrefs prefs
    {
        get
        {
            return m_prefs;
        }
    }

    private void Awake()
    {
        // The full car list is read once and used whenever no filterCarsHandler is set.
        m_allCars = DependencyInjector.Resolve<BaseModel>()
            .QueryAll<PlayerCar>();
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        // Preferences must be resolved before FillCatalogList, because it and the coroutine it
        // starts read prefs.globals.
        m_prefs = DependencyInjector.Resolve<GamePrefs>();
        // The template stays hidden so only pooled copies appear.
        m_classUIItemTemplate.gameObject.SetActive(false);

        // fill cars info
        FillCatalogList();
    }

    /// <summary>
    /// One class group: its class id, car data built from its cars in the given order, and the car
    /// UI items that FillCarsList fills for it.
    /// </summary>
    public class CatalogData
    {
        public int classId;
        public List<CatalogCarUIItem> carsUIItemsList = new List<CatalogCarUIItem>();
        public List<CatalogCarData> carsDataList = new List<CatalogCarData>();

        public CatalogData(int id, List<PlayerCar> playerCarList)
        {
            classId = id;
            carsDataList.Clear();
            foreach (PlayerCar car in playerCarList)
            {
                carsDataList.Add(new CatalogCarData(car));
            }
        }
    }

    private List<CatalogData> m_catalogDataList = new List<CatalogData>();

    /// <summary>
    /// Allocates one class UI item per catalog group and fills each with its cars. tabIndex becomes
    /// the index of the group holding the last used car; if no group holds it, tabIndex keeps its
    /// old value.
    /// </summary>
    private void FillClassList()
    {
        // allocate catalog classes ui items
        GOPool.Allocate(m_classUIItemTemplate, ref m_classUIItems, m_catalogDataList.Count, null,
            OnClassUIDeactivated);

        for (int i = 0; i < m_catalogDataList.Count; i++)
        {
            var catData = m_catalogDataList[i];
            UpdateClassUIFromData(catData, m_classUIItems[i]);
            FillCarsList(catData, m_classUIItems[i]);
            if (FindTabIndexFromCar(catData.carsDataList))
            {
                tabIndex.value = i;
            }
        }
    }

    /// <summary>
    /// Linear search of one group for prefs.globals.lastCarId.
    /// </summary>
    private bool FindTabIndexFromCar(List<CatalogCarData> dataList)
    {
        foreach (CatalogCarData car in dataList)
        {
            if (car.carId == prefs.globals.lastCarId)
            {
                return true;
            }
        }

        return false;
    }

    private void OnClassUIDeactivated(CatalogClassUIItem classItem)
    {
        classItem.gameObject.SetActive(false);
        classItem = null;
    }

    private void UpdateClassUIFromData(CatalogData data, CatalogClassUIItem UIItem)
    {
        UIItem.SetItem(data, this);
    }

    /// <summary>
    /// Allocates car UI items from this class item's template into data.carsUIItemsList, with a
    /// callback that sets an item's context to this catalog. The first carDataList.Count items are
    /// then updated from the data in order.
    /// </summary>
    public void FillCarsList(CatalogData data, CatalogClassUIItem itemUI)
    {
        CatalogCarUIItem prefab = itemUI.GetCarUITemplate();
        List<CatalogCarUIItem> carItems = data.carsUIItemsList;
        List<CatalogCarData> carDataList = data.carsDataList;

        GOPool.Allocate(prefab, ref carItems, carDataList.Count,
            (item) => { item.context = this; }, OnCarUIDeactivated);
        for (int i = 0; i < carDataList.Count; i++)
        {
            var carData = carDataList[i];
            UpdateCarUIFromData(carData, carItems[i]);
        }
    }

    private void OnCarUIDeactivated(CatalogCarUIItem carItem)
    {
        carItem.gameObject.SetActive(false);
        carItem = null;
    }

    private void UpdateCarUIFromData(CatalogCarData data, CatalogCarUIItem item)
    {
        item.UpdateFrom(data);
    }

    /// <summary>
    /// A click always focuses the car and scrolls to it; a second click on the same car within
    /// DOUBLE_CLICK_TIME also selects it.
    /// </summary>
    internal void OnClickCarItem(CatalogCarUIItem catItem)
    {
        InputManager.PlayClickSound();
        
        SetFocusUI(catItem);
        ScrollToCar(catItem);
        //doubleclick selects the car
        if (IsDoubleClick(catItem))
        {
            onSelectionCarAction.SafeCall(catItem);
        }
    }

    /// <summary>
    /// This click is recorded before the answer is returned, so a third quick click is compared
    /// with the second. Example: clicks on the same car at 10.00 and 10.15 give dTime 0.15 &lt;=
    /// 0.2 and return true; a click at 10.25 on another car returns false.
    /// </summary>
    private bool IsDoubleClick(CatalogCarUIItem carItem)
    {
        
        float curTime = Time.unscaledTime;
        float dTime = curTime - m_lastClickTime;
        var prevLastClickCar = m_lastClickCar;
        
        m_lastClickCar = carItem;
        m_lastClickTime = curTime;

        return carItem != null && prevLastClickCar == carItem && dTime <= DOUBLE_CLICK_TIME;
    }

    public void SelectFocusedCar()
    {
        if (m_currentFocusedCar != null)
        {
            onSelectionCarAction.SafeCall(m_currentFocusedCar);
        }
    }

    /// <summary>
    /// While needLerpScroll is set and the scroll rect reports the element at topPos as not visible
    /// (with a margin of 111), this moves the scroll one lerp step, which may clear the flag. In
    /// every other case it clears the flag, which ends the ScrollTo loop.
    /// </summary>
    private void EnsureVisibleCurrentFocus(float topPos, float elementHeight,
        ref bool needLerpScroll)
    {
        if (!m_scrollRect.IsScrollItemFloatVerticalyVisible(topPos, elementHeight, 111f) &&
            needLerpScroll)
        {
            m_scrollRect.SnapScrollToWithLerp(topPos, elementHeight, ref needLerpScroll, 111f,
                20f, 15f);
        }
        else
        {
            needLerpScroll = false;
        }
    }

    /// <summary>
    /// The catalog is built only while m_catalogDataList is empty. Later activations just refresh
    /// the class labels, reselect the last car and recount progress. Without a scroll rect nothing
    /// happens.
    /// </summary>
    private void FillCatalogList()
    {
        if (m_scrollRect == null)
        {
            return;
        }
        if (m_catalogDataList.Count == 0)
        {
            
            var cars = filterCarsHandler != null ? filterCarsHandler.Invoke() : m_allCars;
            
            m_sortedCars.Clear();
            foreach (var car in cars)
            {
                // Disabled or force-disabled cars are left out of every group and every count.
                if (!car.enabled || car.forcedDisable)
                    continue;
                
                if (!m_sortedCars.ContainsKey((int)car.coinsFactor))
                    m_sortedCars.Add((int)car.coinsFactor, new List<PlayerCar>());
                
                m_sortedCars[(int)car.coinsFactor].Add(car);
            }

            foreach (var kv in m_sortedCars)
            {
                // Each group is sorted ascending by its sort field before it is wrapped, which
                // fixes the on-screen order within a class.
                kv.Value.Sort((first, second) => first.sort.CompareTo(second.sort));
                m_catalogDataList.Add(new CatalogData(kv.Key, kv.Value));
            }

            FillClassList();
        }

        class1.value = FormatClassCar(1);
        class2.value = FormatClassCar(2);
        class3.value = FormatClassCar(3);
        class4.value = FormatClassCar(4);
        class5.value = FormatClassCar(5);

        StartCoroutine(SelectLastCar());

        UpdateControlsProgress();
    }

    /// <summary>
    /// Waits three frames before focusing and scrolling to the last used car, so item positions are
    /// read three frames after filling rather than in the same frame.
    /// </summary>
    private IEnumerator SelectLastCar()
    {
        yield return null;
        yield return null;
        yield return null;
        
        ScrollToCar(prefs.globals.lastCarId);
    }

    /// <summary>
    /// True when all MAX_CLASS groups exist or some group matches the current tab. Example: tab 2
    /// needs a group with classId 3.
    /// </summary>
    private bool HasCarsInClass()
    {
        if (m_catalogDataList.Count == MAX_CLASS)
        {
            return true;
        }

        foreach (CatalogData catData in m_catalogDataList)
        {
            if (catData.classId == tabIndex.value + 1)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first UI item in any group whose data has the same carId, or null for null data
    /// or no match.
    /// </summary>
    private CatalogCarUIItem FindCarUI(CatalogCarData data)
    {
        if (data != null)
        {
            foreach (CatalogData catData in m_catalogDataList)
            {
                foreach (CatalogCarUIItem carUI in catData.carsUIItemsList)
                {
                    if (carUI.carData.carId == data.carId)
                    {
                        return carUI;
                    }
                }
            }
        }

        return null;
    }

    private CatalogCarData FindCarData(int carId)
    {
        foreach (CatalogData catData in m_catalogDataList)
        {
            foreach (CatalogCarData carData in catData.carsDataList)
            {
                if (carData.carId == carId)
                {
                    return carData;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// The old focus is always cleared first, so passing null only removes focus and returns false.
    /// A non-null item becomes focused and onAssignmentAction fires.
    /// </summary>
    private bool SetFocusUI(CatalogCarUIItem carUI)
    {
        if (m_currentFocusedCar != null)
        {
            m_currentFocusedCar.SetFocus(false);
            m_currentFocusedCar = null;
        }

        if (carUI == null)
        {
            return false;
        }

        m_currentFocusedCar = carUI;
        m_currentFocusedCar.SetFocus(true);

        // notify current car ui selection
        onAssignmentAction.SafeCall(m_currentFocusedCar);
        
        return true;
    }

    private void UpdateControlsProgress()
    {
        var unlockedCars = GetUnlockedCars();
        m_countCars = GetCarsCount();
        // Shown as unlocked over total, for example "12/40".
        countCars.value = string.Format("{0}/{1}", unlockedCars, m_countCars);
    }

    public int GetUnlockedCars()
    {
        int result = 0;
        foreach (CatalogData dat in m_catalogDataList)
        {
            foreach (CatalogCarData carData in dat.carsDataList)
            {
                // A car counts as unlocked when its lock state in prefs is false.
                if (carData != null && !prefs.locks.GetCarLockState(carData.carId))
                    result++;
            }
        }
        
        return result;
    }

    public int GetCarsCount()
    {
        int result = 0;
        foreach (CatalogData dat in m_catalogDataList)
        {
            result += dat.carsDataList.Count;
        }

        return result;
    }

    /// <summary>
    /// With next 0, returns the group holding the focused car and writes that group's index into
    /// next. With a nonzero next, returns the group at that offset from the focused car's group,
    /// writes the target index into next, and returns null when the target is out of range.
    /// Example: focus in group 2 with next -1 gives group 1 and sets next to 1. If no group holds
    /// the focus, contextIndex stays -1, so next 1 yields group 0.
    /// </summary>
    private List<CatalogCarUIItem> GetCarsUIList(ref int next)
    {
        int contextIndex = -1;

        for (int i = 0, count = m_catalogDataList.Count; i < count; ++i)
        {
            var catData = m_catalogDataList[i];
            if (catData.carsUIItemsList.IndexOf(m_currentFocusedCar) != -1)
            {
                contextIndex = i;

                if (next != 0)
                {
                    break;
                }
                
                next = i;
                return catData.carsUIItemsList;
            }
        }

        int index = contextIndex + next;
        next = index;
        if (index >= 0 && index < m_catalogDataList.Count)
        {
            return m_catalogDataList[index].carsUIItemsList;
        }

        return null;
    }

    /// <summary>
    /// An unknown id gives a null UI item, which clears focus; the overload then returns early
    /// because classIndex is -1.
    /// </summary>
    private void ScrollToCar(int carId)
    {
        var carData = FindCarData(carId);
        var carUIItem = FindCarUI(carData);
        ScrollToCar(carUIItem);
    }

    /// <summary>
    /// Focuses the item, finds its class row (which also updates tabIndex), stops any running
    /// scroll, then scrolls to the class row's y plus the car's y plus the car's height.
    /// </summary>
    private void ScrollToCar(CatalogCarUIItem carItem)
    {
        SetFocusUI(carItem);

        // -1 means the item is in no group, which includes null, so no scroll starts.
        var classIndex = GetCurrentClassIndexFromCar(m_currentFocusedCar);
        if (classIndex == -1)
        {
            return;
        }

        var classUIItem = m_classUIItems[classIndex]; // class origin
        var rectTransform = classUIItem.rectTransform;
        if (m_scrollCoroutine != null)
        {
            StopCoroutine(m_scrollCoroutine);
            m_scrollCoroutine = null;
        }

        m_scrollCoroutine = StartCoroutine(ScrollTo(rectTransform.anchoredPosition.y +
                                                   carItem.rectTransform.anchoredPosition.y +
                                                   carItem.rectTransform.GetHeight(),
            carItem.rectTransform.GetHeight()));
    }

    /// <summary>
    /// Returns the index of the group containing the item and sets tabIndex from that group's
    /// classId; a -1 result leaves tabIndex unchanged.
    /// </summary>
    private int GetCurrentClassIndexFromCar(CatalogCarUIItem carItem)
    {
        int count = m_catalogDataList.Count;
        for (int i = 0; i < count; i++)
        {
            var catData = m_catalogDataList[i];
            List<CatalogCarUIItem> carsUIItemsInClass = catData.carsUIItemsList;
            int carsCount = carsUIItemsInClass.Count;
            for (var j = 0; j < carsCount; j++)
            {
                var UIItem = carsUIItemsInClass[j];
                if (carItem == UIItem)
                {
                    tabIndex.value = catData.classId - 1;
                    return i;
                }
            }
        }

        return -1;
    }


    public void OnClickClass(int indexItem)
    {
        // Scrolling runs as the completion callback of the click effect.
        InputManager.instance
            .PlayClickEffect(null, () => { ScrollToClass(indexItem); });
    }


    /// <summary>
    /// Accepts tab indices 0 to 4, which are class ids 1 to 5. If the exact class has no group, a
    /// neighbour is picked in the direction of travel from tabIndex: going forward, the first group
    /// with a larger id; going back, the last group before it with a smaller id. Example: groups
    /// exist for classes 1, 2 and 4, and moving from tab 1 to tab 2 (class 3) lands on class 4, tab
    /// 3.
    /// </summary>
    public void ScrollToClass(int indexItem)
    {
        if (indexItem >= 0 && indexItem < 5)
        {
            if (m_scrollCoroutine != null)
            {
                StopCoroutine(m_scrollCoroutine);
                m_scrollCoroutine = null;
            }

            var isNext = indexItem - tabIndex.value > 0;
            
            int i = 0;
            CatalogClassUIItem UIItem = null;
            int classId = indexItem + 1;

            foreach (var catItem in m_classUIItems)
            {
                if (catItem.classData.classId == classId)
                {
                    UIItem = catItem;
                    i = indexItem;
                    break;
                }

                if (isNext)
                {
                    if (catItem.classData.classId > classId)
                    {
                        UIItem = catItem;
                        i = catItem.classData.classId - 1;
                        break;
                    }
                }
                else
                {
                    if (catItem.classData.classId < classId)
                    {
                        UIItem = catItem;
                        i = catItem.classData.classId - 1;
                        continue;
                    }
                   
                }
            }

            // If no group qualifies, the earlier scroll has already been stopped and nothing else
            // changes.
            if (UIItem == null)
                return;
            
            tabIndex.value = i;
            var rectTransform = UIItem.rectTransform;
            // Focus goes to the first car of the chosen class; the class row's y is the scroll
            // target, with a fixed element height of 650.
            SetFocusUI(UIItem.classData.carsUIItemsList[0]);
            m_scrollCoroutine = StartCoroutine(ScrollTo(rectTransform.anchoredPosition.y, 650));
        }
    }
    
    /// <summary>
    /// Runs once per frame until the flag is cleared. On a mouse interruption the flag is cleared
    /// first, so EnsureVisibleCurrentFocus skips the lerp step that frame and the loop ends.
    /// </summary>
    private IEnumerator ScrollTo(float rectTransform, float elementHeight = 0.0f)
    {
        m_needLerpScroll = true;

        while (m_needLerpScroll)
        {
            if(IsScrollWasInterrupted())
                m_needLerpScroll = false;
            
            EnsureVisibleCurrentFocus(rectTransform, elementHeight, ref m_needLerpScroll);
            
            yield return null;
        }
    }

    /// <summary>
    /// Counts as an interruption only when the mouse was the last controller used and the left
    /// button is held or the wheel moved.
    /// </summary>
    private bool IsScrollWasInterrupted()
    {
        return InputManager.instance.lastController.type == ControllerType.Mouse &&
               (Input.GetMouseButton(0) || Input.mouseScrollDelta != Vector2.zero);
    }

    /// <summary>
    /// Moves focus by next items within the focused car's class, or crosses into the previous or
    /// next class when the target falls outside it. Returns true only when new focus was set. With
    /// no focus, it focuses the first car of the first group.
    /// </summary>
    private bool MoveCarFocus(int next)
    {
        if (m_currentFocusedCar == null)
        {
            return SetFocusToFirst();
        }

        var tmpNext = 0;
        // tmpNext 0 fetches the focused car's own group.
        List<CatalogCarUIItem> UIList = GetCarsUIList(ref tmpNext);
        
        int index = UIList.IndexOf(m_currentFocusedCar);
        if (index == -1)
        {
            return false;
        }

        int nextIndex = index + next;
        
        if (nextIndex >= 0 && nextIndex < UIList.Count) //in bounds
        {
            CatalogCarUIItem carUIItem = UIList[nextIndex];
            // A null or inactive target returns false and leaves focus unchanged.
            if(carUIItem != null && carUIItem.gameObject.activeInHierarchy) {
                SetFocusUI(carUIItem);
                return true;
            }
        }
        else if(nextIndex < 0)
        {
            tmpNext = -1;
            UIList = GetCarsUIList(ref tmpNext); //get list after swipe to prev class
            
            if (UIList == null)
            {
                return false;
            }
            
            // Moving left from the first car goes to the last car of the previous class.
            if (next == -1)
            {
                nextIndex = UIList.Count - 1;
            }
            else
            {
                // Moving up lands in the same column of the previous class's last row, capped at
                // that class's last car. Example: the previous class has 6 cars, which rounds up
                // to 8 slots with 2 empty; from index 1, hypo is 8 - 3 = 5; from index 3, hypo is
                // 7 and is capped to 5.
                int lastLineCarsCnt = Mathf.CeilToInt((float)UIList.Count / (float)COLUMN_COUNT) * COLUMN_COUNT;
                int emptyCnt = lastLineCarsCnt - UIList.Count;
                if (emptyCnt > 0)
                {
                    int hypo = lastLineCarsCnt - (COLUMN_COUNT - index);
                    nextIndex = hypo > UIList.Count - 1 ? UIList.Count - 1 : hypo;
                }
                else
                {
                    // The last row is full here. Example: with 8 cars, index 2 maps to 8 - 2 = 6,
                    // the same column.
                    nextIndex = UIList.Count - (COLUMN_COUNT - index);
                }
            }

            if (UIList != null)
            {
                SetFocusUI(UIList[nextIndex]);
                return true;
            }
        }
        else if(nextIndex >= UIList.Count)
        {
            tmpNext = 1;
            // Moving right from the last car gives nextIndex - Count = 0, the first car of the
            // next class.
            if (next == 1)
            {
                nextIndex -= UIList.Count;
                UIList = GetCarsUIList(ref tmpNext); //get list after swipe to next class
            }
            else
            {
                // Moving down from the class's last row (size rounded up to whole rows) goes to
                // the same column of the next class's first row; otherwise it goes to this class's
                // last car. Example: 6 cars round to 8, and index 5 gives 8 - 5 = 3 <= 4, so
                // nextIndex becomes 1; index 3 gives 5 > 4, so nextIndex becomes 5.
                int lastClassCarsCount = Mathf.CeilToInt((float)UIList.Count / (float)COLUMN_COUNT) * COLUMN_COUNT;
                if (lastClassCarsCount - index <= COLUMN_COUNT)
                {
                    nextIndex = COLUMN_COUNT - (lastClassCarsCount - index);
                    UIList = GetCarsUIList(ref tmpNext);
                }
                else
                {
                    nextIndex = UIList.Count - 1;
                }
            }

            if (UIList != null)
            {
                // A column past the next class's size falls back to its first car.
                if (nextIndex < 0 || nextIndex >= UIList.Count)
                {
                    nextIndex = 0;
                }
                
                SetFocusUI(UIList[nextIndex]);
                return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Returns false when there are no groups, the first group is empty, or no UI item is found.
    /// </summary>
    private bool SetFocusToFirst()
    {
        if (m_catalogDataList.Count > 0 && m_catalogDataList[0].carsDataList.Count > 0)
        {
            CatalogCarData carData = m_catalogDataList[0].carsDataList[0];
            CatalogCarUIItem carUI = FindCarUI(carData);
            return SetFocusUI(carUI);
        }

        return false;
    }

    /// <summary>
    /// Wraps from the last tab, 4, back to 0.
    /// </summary>
    private void NextClassScroll()
    {
        int index = tabIndex.value + 1;
        if (index > 4)
        {
            index = 0;
        }

        ScrollToClass(index);
    }

    /// <summary>
    /// Wraps from tab 0 to tab 4.
    /// </summary>
    private void PrevClassScroll()
    {
        int index = tabIndex.value - 1;
        if (index < 0)
        {
            index = 4;
        }

        ScrollToClass(index);
    }

    [GameHotkey(ActionType.NavUp)]
    private void NavigationUp()
    {
        if (m_countCars == 0)
        {
            return;
        }

        if (MoveCarFocus(-COLUMN_COUNT))
        {
            ScrollToCar(m_currentFocusedCar);
        }
    }

    [GameHotkey(ActionType.NavDown)]
    private void NavigationDown()
    {
        if (m_countCars == 0)
        {
            return;
        }

        if (MoveCarFocus(COLUMN_COUNT))
        {
            ScrollToCar(m_currentFocusedCar);
        }
    }

    [GameHotkey(ActionType.NavRight)]
    private void NavigationRight()
    {
        if (m_countCars == 0)
        {
            return;
        }

        if (MoveCarFocus(1))
        {
            ScrollToCar(m_currentFocusedCar);
        }
    }

    [GameHotkey(ActionType.NavLeft)]
    private void NavigationLeft()
    {
        if (m_countCars == 0)
        {
            return;
        }

        if (MoveCarFocus(-1))
        {
            ScrollToCar(m_currentFocusedCar);
        }
    }

    public string FormatClassCar(float classCar)
    {
        // Class labels use UIGarageContext's formatter.
        return UIGarageContext.FormatClassCar(classCar);
    }

    public string FormatClassCar(PlayerCar car)
    {
        return FormatClassCar(car.coinsFactor);
    }

    public Sprite GetClassGradient(float classCar)
    {
        // classCar is truncated and 1-based, so class 3 reads element 2; values below 1 or beyond
        // the array length throw.
        return classGradients[(int)classCar - 1];
    }

    public Sprite GetClassGradient(PlayerCar car)
    {
        return GetClassGradient((int)car.coinsFactor);
    }

    public Color GetClassColor(float classCar)
    {
        // Same 1-based indexing as GetClassGradient.
        return classColors[(int)classCar - 1];
    }

    public Color GetClassColor(PlayerCar car)
    {
        return GetClassColor((int)car.coinsFactor);
    }
}
