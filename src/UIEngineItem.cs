/*
 * Represents one engine option for a UISetupsContext and exposes bound selection, install, lock
 * and parts state together with a name and sprite. Initialize stores the context and engine info.
 * Id 0 is the stock engine: its state is fixed and its sprite loads asynchronously. Other engines
 * take their state from RefreshPartsCount, which reads part counts and an owned-engine item from
 * the context's inventory. Single clicks select the engine and double clicks install it through
 * the context, and both focus the camera on the hood.
 */
using Binding.Base;

using GameInput;
using UnityEngine;

using Binding;
using DB;

using UnityEngine.Assertions;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class UIEngineItem : BaseBindingBehaviourTarget
{
    private const string STOCK_SPRITE_ID = "engine_stock";

    public bool selected
    {
        get { return m_selected.value; }
        set { m_selected.value = value; }
    }

    public bool installed
    {
        get { return m_installed.value; }
        set { m_installed.value = value; }
    }

    public string partsText
    {
        get { return m_partsText.value; }
    }

    /// <summary>
    /// True for the stock engine, when the swaps DLC is installed, with enough parts, or when the
    /// engine item is owned. Example: 3 of 5 parts and no item gives false.
    /// </summary>
    public bool ableToInstall
    {
        get
        {
            return meta.id == 0
                   || GameManager.SwapsDLCInstalled || m_enginePartsCount >= meta.partsToInstall
                   || m_hasItem.value;
        }
    }

    public UISetupsContext context { get; private set; }
    public EngineInfo meta { get; private set; }

    private readonly BoolProperty m_installed = new BoolProperty(false);
    private readonly BoolProperty m_selected = new BoolProperty(false);

    private readonly BoolProperty m_locked = new BoolProperty(false);
    private readonly BoolProperty m_noParts = new BoolProperty(false);
    private readonly BoolProperty m_hasItem = new BoolProperty(false);

    private readonly StringProperty m_name = new StringProperty();
    private readonly StringProperty m_partsText = new StringProperty();

    private readonly SpriteProperty m_sprite = new SpriteProperty();

    private int m_enginePartsCount = 0;

    [SerializeField] private SoundSample m_hoverClip = SoundSample.HoverClip;

    public void InitializeStock(UISetupsContext ctx)
    {
        // The stock engine is a fresh EngineInfo with id 0.
        Initialize(ctx, new EngineInfo()
        {
            id = 0
        });
    }

    public void Initialize(UISetupsContext ctx, EngineInfo info)
    {
        context = ctx;
        meta = info;

        // The stock path sets fixed state and returns before RefreshPartsCount; its sprite arrives
        // later through the callback.
        if (info.id == 0)
        {
            m_name.value = string.Empty;
            m_partsText.value = string.Empty;

            m_noParts.value = false;
            m_locked.value = false;
            m_hasItem.value = true;
            
            ResourcesWrapper.LoadAsync<Sprite>("ui/engines/" + STOCK_SPRITE_ID, sprite => m_sprite.value = sprite,
                "global");

            return;
        }

        m_name.value = meta.name;
        m_sprite.value = meta.sprite;

        RefreshPartsCount();
    }

    /// <summary>
    /// Does nothing for stock. With the DLC every engine is available, and the parts text and count
    /// keep their previous values.
    /// </summary>
    public void RefreshPartsCount()
    {
        if (meta.id <= 0) return;

        if (GameManager.SwapsDLCInstalled)
        {
            m_noParts.value = false;
            m_locked.value = false;
            m_hasItem.value = true;

            return;
        }

        var item = context.prefs.inventory.GetItem(meta.partItem);
        // A missing inventory item counts as zero parts.
        m_enginePartsCount = item != null ? item.count : 0;

        m_partsText.value = GameManager.SwapsDLCInstalled
            ? string.Empty
            : string.Format("{0}/{1}", m_enginePartsCount, meta.partsToInstall);

        // The owned-engine item id joins the car id and the lower-cased engine item id with an
        // underscore.
        var idItem = string.Format("{0}_{1}", context.carId, meta.itemId.ToLower());
        var engineItem = context.prefs.inventory.GetItem(idItem);

        m_hasItem.value = engineItem != null && engineItem.count > 0;
        // Example: 3 of 5 parts sets noParts.
        m_noParts.value = m_enginePartsCount < meta.partsToInstall;
        m_locked.value = !(m_hasItem.value) || (!m_hasItem.value && m_noParts.value);
    }

    public void OnClick()
    {
        context.SelectEngine(meta.id);
        context.FocusCameraOnHood();
    }

    public void OnDoubleClick()
    {
        context.InstallEngine(meta.id);
        context.FocusCameraOnHood();
    }

    public void PlayHover()
    {
        SoundController.Play2DSound(m_hoverClip);
    }
}
