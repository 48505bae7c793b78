/*
 * Every frame, also in edit mode, enables monoBehaviour only while the text is longer than
 * characterWrapLimit. With the default of 80, a text of 80 characters disables it and one of 81
 * enables it.
 */
using TMPro;
using UnityEngine;

namespace MibeNo.UI
{
    [ExecuteInEditMode]
    public class EnableBasedOnTextLength : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI text;
        [SerializeField]
        private int characterWrapLimit = 80;

        [SerializeField]
        private MonoBehaviour monoBehaviour;
        private void Update()
        {
            monoBehaviour.enabled = text.text.Length > characterWrapLimit;
        }
    }
}
