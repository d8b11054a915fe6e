// Stand-in for the TextMesh Pro add-on's text components (TMPro.TMP_Text, TextMeshProUGUI): a UI
// graphic that holds its text and colour.
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Text : Graphic
	{
		public string text { get; set; }

		public void SetText(string text)
		{
			this.text = text;
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
