/*
 * Car usage entry with name, percent, hours and kilometres, plus a sprite loaded on first request
 * and cached.
 */
using Binding.Base;
using UnityEngine;

public class CarUsageStatListItem : BaseListItem
{
    private Sprite m_sprite;

    public string spriteName;
    public string name;
    public float percent;
    public string hours;
    public float kilometers;

    public Sprite GetIcon()
    {
        if (m_sprite == null && !string.IsNullOrEmpty(spriteName))
            m_sprite = ResourcesWrapper.Load<Sprite>(spriteName);
        return m_sprite;
    }

    /// <summary>
    /// Clearing spriteName as well stops GetIcon from loading the sprite again.
    /// </summary>
    public void Release()
    {
        ResourcesWrapper.UnloadAsset(m_sprite);
        m_sprite = null;
        spriteName = string.Empty;
    }
}
