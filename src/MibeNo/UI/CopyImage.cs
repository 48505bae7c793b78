/*
 * Every frame, in edit mode as well as play mode, copies the sprite of referenceImage onto this
 * object's Image; nothing happens until a reference is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MibeNo.UI
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Image))]
    public class CopyImage : MonoBehaviour
    {
        [SerializeField]
        private Image referenceImage;

        private void Update()
        {
            Image image = GetComponent<Image>();
            if (image == null || referenceImage == null) return;
            image.sprite = referenceImage.sprite;
        }
    }
}
