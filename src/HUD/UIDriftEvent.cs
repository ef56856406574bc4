/*
 * Bound view for a single drift achievement popup. Init fills its text, icon, background and
 * clipping flags and clears the skip flag. Skip raises that flag, which plays the animator's
 * "skip" state, and destroys the object one second later.
 */
using System.Collections;
using System.Collections.Generic;
using Binding;
using Binding.Base;
using UnityEngine;

namespace HUD
{
    public class UIDriftEvent : BehaviourBindingTarget
    {
        public BaseDriftAchievement.AchievementType typeAchiev { get; private set; }

        #region CachedValues

        private StringProperty m_text = new StringProperty();
        private SpriteProperty m_icon = new SpriteProperty();
        private BoolProperty m_needBg = new BoolProperty();
        private BoolProperty m_skip = new BoolProperty(false);
        private BoolProperty m_clipping = new BoolProperty(false);

        #endregion

        [SerializeField]
        Animator m_animator;

        protected void Awake()
        {
            // Subscribing in Awake makes every later change of the skip flag check whether to play
            // the skip animation.
            m_skip.OnValueChanged += Skip_OnValueChanged;
        }

        private void Skip_OnValueChanged()
        {
            // The skip animation plays only when the flag becomes true and an animator is
            // assigned.
            if (m_skip.value && m_animator)
            {
                m_animator.Play("skip");
            }
        }

        public void Init(BaseDriftAchievement.AchievementType type, string text, bool needBg, Sprite icon, bool clipping)
        {
            typeAchiev = type;

            // Init clears the skip flag along with setting the new content.
            m_skip.value = false;
            m_text.value = text;
            m_icon.value = icon;
            m_needBg.value = needBg;
            m_clipping.value = clipping;
        }

        public void Release()
        {
            GameObject.Destroy(gameObject);
        }

        /// <summary>
        /// The wait uses scaled time, so a zero time scale delays the destroy.
        /// </summary>
        public IEnumerator RelseaseCoroutine(float delay)
        {
            yield return new WaitForSeconds(delay);
            Release();
        }

        public void Skip()
        {
            m_skip.value = true;
            // The one-second delay lets the skip animation play before the object is destroyed.
            StartCoroutine(RelseaseCoroutine(1f));
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

    }
}
