// Stand-in for TMPro.TMP_Text (TextMeshPro): the text and its parsed form. Rich-text tags are
// taken out, <link> spans become linkInfo and <sprite> tags one character each; nothing is drawn.
// Where a character would sit is estimated from the font size (half of it across a character,
// the full size down a line, from the rectangle's top-left corner, no wrapping).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TMP_VertexDataUpdateFlags
    {
        All = 255
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected float m_fontSize = 36f;
        private TMP_TextInfo parsed;
        private bool parsedDirty = true;

        public virtual string text
        {
            get => m_text;
            set
            {
                value ??= "";
                if (m_text == value)
                {
                    return;
                }
                m_text = value;
                parsedDirty = true;
                if (isActiveAndEnabled)
                {
                    Regenerate();
                }
            }
        }

        public void SetText(string sourceText) => text = sourceText;

        public float alpha
        {
            get => color.a;
            set => color = new Color(color.r, color.g, color.b, value);
        }

        // A new colour rebuilds the characters' vertex colours, as a new text does.
        public override Color color
        {
            get => base.color;
            set
            {
                if (base.color == value)
                {
                    return;
                }
                base.color = value;
                parsedDirty = true;
                if (isActiveAndEnabled)
                {
                    Regenerate();
                }
            }
        }

        // The parsed text, brought up to date with the text when it is read.
        public TMP_TextInfo textInfo
        {
            get
            {
                if (parsedDirty || parsed == null)
                {
                    parsed = TMP_TextParser.Parse(m_text, m_fontSize, color);
                    parsedDirty = false;
                }
                return parsed;
            }
        }

        // The vertex data is what textInfo.meshInfo holds; with nothing drawn it has nowhere to go.
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags)
        {
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (parsedDirty)
            {
                Regenerate();
            }
        }

        // Parses the text again and tells TMPro_EventManager.TEXT_CHANGED_EVENT, as the text mesh
        // being rebuilt does in the package.
        private void Regenerate()
        {
            parsed = TMP_TextParser.Parse(m_text, m_fontSize, color);
            parsedDirty = false;
            TMPro_EventManager.TEXT_CHANGED_EVENT.Call(this);
        }
    }
}
