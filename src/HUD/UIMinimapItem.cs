/*
 * Minimap marker UI element that exposes its Image and RectTransform through plain properties. The
 * Image properties tolerate a missing Image. Init binds the marker to a MinimapIcon once, rotating
 * it from the tracked object's yaw and taking the sprite from the Minimap's icon type.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HUD
{
	public class UIMinimapItem : MonoBehaviour
	{
		[SerializeField]
		private Image m_image;

		public Sprite image
		{
			get
			{
				// With no Image, the getters return null for the sprite and white for the colour,
				// and the setters do nothing.
				if (!m_image)
				{
					return null;
				}
				return m_image.sprite;
			}
			set
			{
				if (m_image)
				{
					m_image.sprite = value;
				}
			}
		}
		
		public Color color
		{
			get
			{
				if (!m_image)
				{
					return Color.white;
				}
				return m_image.color;
			}
			set
			{
				if (m_image)
				{
					m_image.color = value;
				}
			}
		}
		public Vector2 position
		{
			get
			{
				return rectTransform.anchoredPosition;
			}
			set
			{
				rectTransform.anchoredPosition = value;
			}
		}
		
		public Vector2 size
		{
			get
			{
				return rectTransform.sizeDelta;
			}
			set
			{
				rectTransform.sizeDelta = value;
			}
		}
		
		public Vector2 scale
		{
			get
			{
				return rectTransform.localScale;
			}
			set
			{
				rectTransform.localScale = value;
			}
		}
		public float angle
		{
			get
			{
				return rectTransform.localEulerAngles.z;
			}
			set
			{
				// Only the z rotation is set, and x and y become zero.
				rectTransform.localEulerAngles = Vector3.forward * value;
			}
		}

		public MinimapIcon icon { get; private set; }

		private RectTransform m_rectTransform;
		public RectTransform rectTransform
		{
			get
			{
				// The RectTransform is looked up once and cached; it stays null if the transform
				// is not a RectTransform.
				if (m_rectTransform == null)
				{
					m_rectTransform = transform as RectTransform;
				}
				return m_rectTransform;
			}
		}

		private void Awake()
		{
			// When no Image is assigned in the inspector, the one on the same object is used.
			if (m_image == null)
			{
				m_image = GetComponent<Image>();
			}
		}
		/// <summary>
		/// In the editor, a missing Image is reported as soon as the component is validated.
		/// </summary>
		private void OnValidate()
		{
			if (m_image == null)
			{
				Debug.LogError(name + " - m_image == null");
				return;
			}
		}

		public void Init(MinimapIcon icon)
		{
			// Binding the same icon again does nothing, so the rotation and sprite are not
			// recomputed.
			if (this.icon == icon)
			{
				return;
			}
			this.icon = icon;
			// The object's yaw is negated for the screen rotation: a yaw of 90 gives an angle of
			// -90.
			this.angle = -icon.cachedTransform.localEulerAngles.y;
			
			var type = Minimap.instance.GetIconType(icon.typeIndex);
			this.image = type.icon;
		}
	}
}
