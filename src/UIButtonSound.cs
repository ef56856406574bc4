/*
 * Plays one configured sound sample when the pointer event matching the serialized trigger reaches
 * this UI element. Each pointer handler maps its event to a Trigger and passes it to TryPlaySound.
 * TryPlaySound ignores other triggers and skips playback while a Selectable on the same object is
 * not interactable; without a Selectable it always plays.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIButtonSound : MonoBehaviour, IPointerClickHandler, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
	private Selectable m_target;
	[Range (0, 1)]
	public float volume = 1f;
	[Range (0, 2)]
	public float pitch = 1f;

	[SerializeField]
	private UIButtonSound.Trigger m_trigger;

	[SerializeField]
	private SoundSample m_clip;

	private void Awake()
	{
		m_target = this.GetComponent<Selectable>();
	}

	private bool TryPlaySound(UIButtonSound.Trigger trigger)
	{
		if (trigger != this.m_trigger)
		{
			return false;
		}
		if (this.m_target == null || this.m_target.interactable)
		{
			this.PlaySound();
			return true;
		}
		return false;
	}

	private void PlaySound()
	{
		SoundController.Play2DSound(m_clip, volume, pitch, false);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// A right-button click maps only to RightClick, so a Click trigger ignores it, while any
		// other button counts as Click.
		if (eventData.button == PointerEventData.InputButton.Right)
		{
			this.TryPlaySound(UIButtonSound.Trigger.RightClick);
			return;
		}
		this.TryPlaySound(UIButtonSound.Trigger.Click);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		this.TryPlaySound(UIButtonSound.Trigger.Enter);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.TryPlaySound(UIButtonSound.Trigger.Exit);
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		this.TryPlaySound(UIButtonSound.Trigger.Down);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		this.TryPlaySound(UIButtonSound.Trigger.Up);
	}

	public enum Trigger
	{
		Click = 0,
		RightClick = 1,
		Down = 2,
		Up = 3,
		Enter = 4,
		Exit = 5
	}
}
