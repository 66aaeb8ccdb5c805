// Stand-in for UnityEngine.UI layout and scrolling (ScrollRect, LayoutElement, GridLayoutGroup, RectOffset): values held, no layout is computed.
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public class RectOffset
	{
		public int left { get; set; }

		public int right { get; set; }
	}
}

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		[SerializeField] RectTransform m_Content;
		[SerializeField] Scrollbar m_HorizontalScrollbar;
		[SerializeField] Scrollbar m_VerticalScrollbar;

		// A scroll view made in the editor comes with its content object; a blank one gets it on first use.
		public RectTransform content
		{
			get
			{
				if (m_Content == null)
				{
					m_Content = (RectTransform)new GameObject("Content", typeof(RectTransform)).transform;
					m_Content.SetParent(transform, false);
				}
				return m_Content;
			}
			set { m_Content = value; }
		}

		public Scrollbar horizontalScrollbar
		{
			get { return m_HorizontalScrollbar; }
			set { m_HorizontalScrollbar = value; }
		}

		public Scrollbar verticalScrollbar
		{
			get { return m_VerticalScrollbar; }
			set { m_VerticalScrollbar = value; }
		}

		public bool horizontal { get; set; } = true;

		public bool vertical { get; set; } = true;
	}

	public class LayoutElement : UIBehaviour
	{
		public virtual float minWidth { get; set; } = -1f;

		public virtual float minHeight { get; set; } = -1f;
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();

		public TextAnchor childAlignment { get; set; }
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

		public Vector2 spacing { get; set; }

		public int constraintCount { get; set; } = 2;
	}
}
