// Stand-in for TextMeshPro's TextMeshProUGUI (engine not rebuilt): the UI text component; nothing is drawn.
namespace TMPro
{
	public class TextMeshProUGUI : TMP_Text
	{
	}
}
