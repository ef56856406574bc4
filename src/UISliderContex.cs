/*
 * Lets a child Slider be moved by navigation input through a UISmoothSlideTrait that reads and
 * writes its normalized value. Select makes this trait the single static active instance.
 * OnDisable releases it only if it is still the owner. Update ticks the trait every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISliderContex : MonoBehaviour 
{
    public Slider slider { get; private set; }

    public GameInput.ActionType actionLeft = GameInput.ActionType.NavLeft;
    public GameInput.ActionType actionRight = GameInput.ActionType.NavRight;

    // smooth sliting для PointerClick
    private UISmoothSlideTrait m_smoothSlideTrait;

    private void Awake()
    {
        // Includes inactive children, so the slider is found even if it starts hidden.
        slider = GetComponentInChildren<Slider>(true);
        // The trait works on the 0–1 normalized value through these getter and setter lambdas,
        // independent of the slider's min and max.
        m_smoothSlideTrait = new UISmoothSlideTrait(() => slider.normalizedValue, (value) => { slider.normalizedValue = value; });

        m_smoothSlideTrait.actionLeft = actionLeft;
        m_smoothSlideTrait.actionRight = actionRight;
        m_smoothSlideTrait.multiInputMode = false;
    }

    private void OnDisable()
    {
        // проверяем перенес ли фокус ввода на другое меню, если нет, то освобождаем
        if (UISmoothSlideTrait.activeInstance == m_smoothSlideTrait)
        {
            UISmoothSlideTrait.activeInstance = null;
        }
    }

    public void Select()
    {
        UISmoothSlideTrait.activeInstance = m_smoothSlideTrait;
    }

    /// <summary>
    /// Ticked every frame, whether or not this trait is the active instance.
    /// </summary>
    public void Update()
    {
        if (m_smoothSlideTrait != null)
        {
            m_smoothSlideTrait.FixedUpdate();
        }
    }
}
