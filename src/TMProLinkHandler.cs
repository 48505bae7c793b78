/*
 * Makes link tags in a TextMeshPro text clickable and highlights the one under the pointer.
 * Pointer positions are hit-tested against the text's link info. A click runs the action
 * registered for the link ID, or opens the ID as a URL. Hover colours are written straight into
 * the mesh vertex colours. A text rebuild resets those colours, so all links are repainted in the
 * regular colour on start, on enable and on every text-change event.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TMP_Text))]
public class TMProLinkHandler : MonoBehaviour, IPointerClickHandler, IPointerMoveHandler
{
    private Dictionary<string, Action > linkActions = new ();
    private TMP_Text textBox;
    private Color regularColor;
    private Color hoverColor;

    private void Awake()
    {
        textBox = GetComponent<TMP_Text>();
        ColorUtility.TryParseHtmlString("#EEEE00", out regularColor);
        ColorUtility.TryParseHtmlString("#EEEEBB", out hoverColor);
    }

    private void Start()
    {
        ResetLinkColors();
    }

    private void OnEnable()
    {
        ResetLinkColors();
        // The text-change event is static and shared by every TMP text, and targetObject is not
        // checked, so a change to any text repaints this one.
        TMPro_EventManager.TEXT_CHANGED_EVENT.Add(OnTextChangedEvent);
    }

    private void OnDisable()
    {
        // Removed on disable so that the static event stops calling into an inactive handler.
        TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(OnTextChangedEvent);
    }

    private void OnTextChangedEvent(UnityEngine.Object targetObject)
    {
        ResetLinkColors();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (GetPointerLinkInfo(eventData, out TMP_LinkInfo linkInfo))
        {
            if (linkActions.TryGetValue(linkInfo.GetLinkID(), out Action action))
            {
                action();                
            }
            else
            {
                // Link IDs without a registered action are passed to the OS as URLs; registered
                // actions take priority.
                Application.OpenURL(linkInfo.GetLinkID());
            }
        }
    }
    
    public void OnPointerMove(PointerEventData eventData)
    {
        // Clears the previous highlight first, so only the link currently under the pointer stays
        // highlighted.
        ResetLinkColors();
        
        if (GetPointerLinkInfo(eventData, out TMP_LinkInfo linkInfo))
        {
            SetLinkColor(linkInfo, hoverColor);
        }
    }

    public void RegisterLinkAction(string link, Action action)
    {
        // Registering an existing link ID again replaces its earlier action.
        linkActions[link] = action;
    }

    private void ResetLinkColors()
    {
        for (int i = 0; i < textBox.textInfo.linkCount; i++)
        {
            SetLinkColor(textBox.textInfo.linkInfo[i], regularColor);
        }
    }

    private bool GetPointerLinkInfo(PointerEventData eventData, out TMP_LinkInfo linkInfo)
    {
        var mousePos = new Vector3(eventData.position.x, eventData.position.y, 0);
        
        // A null camera suits a Screen Space Overlay canvas; the call returns -1 when no link lies
        // under the point.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(textBox, mousePos, null);
        if (linkIndex == -1)
        {
            linkInfo = new TMP_LinkInfo();
            return false;
        }

        linkInfo = textBox.textInfo.linkInfo[linkIndex];
        return true; 
    }
    
    private void SetLinkColor(TMP_LinkInfo linkInfo, Color color)
    {
        SetColor(linkInfo.linkTextfirstCharacterIndex, linkInfo.linkTextLength, color);
    }
    
    private void SetColor(int textStartIndex, int textLength, Color color)
    {
        for (int i = 0; i < textLength; i++)
        {
            TMP_CharacterInfo charInfo = textBox.textInfo.characterInfo[textStartIndex + i];
            int meshIndex = charInfo.materialReferenceIndex;
            int vertexIndex = charInfo.vertexIndex;

            Color32[] vertexColors = textBox.textInfo.meshInfo[meshIndex].colors32;
            // Each visible character owns four consecutive vertices from vertexIndex in its
            // material's mesh; characters without a quad, such as spaces, are skipped.
            if (charInfo.isVisible)
            {
                vertexColors[vertexIndex + 0] = color;
                vertexColors[vertexIndex + 1] = color;
                vertexColors[vertexIndex + 2] = color;
                vertexColors[vertexIndex + 3] = color;
            }
        }

        // Pushes the edited colour arrays to the mesh once, after all characters are set.
        textBox.UpdateVertexData(TMP_VertexDataUpdateFlags.All);
    }
}
