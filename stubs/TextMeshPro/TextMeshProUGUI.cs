// Stand-in for TMPro.TextMeshProUGUI and TMPro.TextMeshPro (TextMeshPro): the UI text and the
// world-space text; both are the TMP_Text stand-in.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
