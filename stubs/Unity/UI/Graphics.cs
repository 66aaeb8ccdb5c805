// Stand-in for UnityEngine.UI graphics (Graphic, Image, RawImage, Text, VertexHelper): they hold their values; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		static Material s_DefaultUI;

		[SerializeField] Material m_Material;
		Color m_Color = Color.white;

		public virtual Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		// As Unity: with no material of its own a graphic shares the default UI material.
		public virtual Material material
		{
			get
			{
				if (m_Material != null)
					return m_Material;
				if (s_DefaultUI == null)
					s_DefaultUI = new Material(Shader.Find("UI/Default"));
				return s_DefaultUI;
			}
			set { m_Material = value; }
		}

		/// <summary>
		/// The body is empty here; Unity's base version fills the helper with a quad over the rect
		/// in the graphic's color.
		/// </summary>
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		[SerializeField] Sprite m_Sprite;
		Sprite m_OverrideSprite;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		public Sprite overrideSprite
		{
			get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
			set { m_OverrideSprite = value; }
		}
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}

	public class Text : MaskableGraphic
	{
		string m_Text = string.Empty;

		public virtual string text
		{
			get { return m_Text; }
			// Null is kept as given; Unity's Text stores an empty string instead.
			set { m_Text = value; }
		}
	}

	public class VertexHelper
	{
		readonly List<UIVertex> m_Vertices = new List<UIVertex>();

		public void Clear()
		{
			m_Vertices.Clear();
		}

		public void GetUIVertexStream(List<UIVertex> stream)
		{
			stream.Clear();
			stream.AddRange(m_Vertices);
		}

		public void AddUIVertexTriangleStream(List<UIVertex> verts)
		{
			m_Vertices.AddRange(verts);
		}
	}
}
