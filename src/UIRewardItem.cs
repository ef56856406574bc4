/*
 * Shows one reward: its sprite, the count formatted by UIUtils.DigitsWithSeparate, and a
 * multiplier label such as 3x that appears only when the multiplier exceeds 1.
 */
using UnityEngine;
using Binding;
using Binding.Base;

public class UIRewardItem : BaseBindingBehaviourTarget
{
    readonly SpriteProperty m_sprite = new SpriteProperty();
    readonly StringProperty m_itemsCount = new StringProperty();
    readonly StringProperty m_multiplierText = new StringProperty();
    readonly BoolProperty m_multiplierActive = new BoolProperty(false);


    public void SetItemData(Sprite sprite, int count, int multiplier = 1)
    {
        m_sprite.value = sprite;
        m_itemsCount.value = UIUtils.DigitsWithSeparate(count);
        m_multiplierActive.value = multiplier > 1;
        m_multiplierText.value = $"{multiplier}x";
    }
}
