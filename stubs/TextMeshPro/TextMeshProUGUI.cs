// Stand-in for TMPro.TextMeshProUGUI (TextMeshPro): the UI text; it is the TMP_Text stand-in.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
