// Stand-in for TextMesh Pro's UI text: holds its text and font size; nothing is drawn.
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		string m_text = string.Empty;
		float m_fontSize = 36f;

		public virtual string text
		{
			get { return m_text; }
			set { m_text = value; }
		}

		public float fontSize
		{
			get { return m_fontSize; }
			set { m_fontSize = value; }
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
