// Stand-in for the TextMesh Pro add-on's text components (TMPro.TMP_Text, TextMeshProUGUI): a UI
// graphic that holds its text and colour.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Text : Graphic
	{
		[SerializeField] string m_text;

		public string text { get { return m_text; } set { m_text = value; } }

		public void SetText(string text)
		{
			this.text = text;
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
