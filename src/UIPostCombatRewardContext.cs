/*
 * Builds the reward list shown after combat. Init clears the container and sets the caption, then
 * each Add call instantiates the reward item prefab under the container, fills it, and keeps it in
 * a list whose count drives the has-rewards flag. Additions only accumulate, so call Init first
 * for a fresh screen.
 */
using UnityEngine;
using System.Collections.Generic;
using Binding;
using Binding.Base;

public class UIPostCombatRewardContext : BaseBindingBehaviourTarget
{
    private const string ID_XP = "xp";
    private const string ID_COINS = "coins";

    [SerializeField] Sprite m_coinsSprite;
    [SerializeField] Sprite m_xpSprite;
    [SerializeField] GameObject m_rewardItem;
    [SerializeField] RectTransform m_rewardsContainer;

    readonly BoolProperty m_hasRewards = new BoolProperty(false);
    readonly StringProperty m_rewardText = new StringProperty();

    readonly List<UIRewardItem> m_rewards = new List<UIRewardItem>();

    public void Init(string customText = "")
    {
        m_rewards.Clear();

        if (m_rewardsContainer != null)
        {
            m_rewardsContainer.DestroyChildren();
        }

        m_hasRewards.value = false;
        // A null, empty or whitespace customText falls back to the localized default reward
        // caption.
        m_rewardText.value = string.IsNullOrWhiteSpace(customText) ? LocalizationKeys.reward.Localized() : customText;
    }

    public void AddCoinsReward(int count, int multiplier = 1)
    {
        // Zero amounts add nothing, but negative counts still pass through.
        if (count == 0)
            return;

        AddReward(m_coinsSprite, ID_COINS, count, multiplier);
    }

    public void AddXpReward(int count, int multiplier = 1)
    {
        if (count == 0)
            return;

        AddReward(m_xpSprite, ID_XP, count, multiplier);
    }

    public void AddReward(Sprite sprite, string itemId, int count, int multiplier = 1)
    {
        // With this flag set, any id starting with engine_part_ is dropped before an item is
        // created.
        if (GameManager.SwapsDLCInstalled && itemId.StartsWith("engine_part_")) return;

        var instance = Instantiate(m_rewardItem, m_rewardsContainer);
        var ri = instance.GetComponent<UIRewardItem>();
        if(ri != null)
        {
            ri.SetItemData(sprite, count, multiplier);
            m_rewards.Add(ri);
        }
        // An instance whose prefab lacks UIRewardItem stays in the container but is not counted,
        // so the flag can stay false.
        m_hasRewards.value = m_rewards.Count > 0;
    }   
}
