/*
 * At start, writes "v. " followed by Application.version into the attached text component.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class VersionText : MonoBehaviour
{
    void Start()
    {
        GetComponent<TextMeshProUGUI>().text = "v. " + Application.version;
    }
}
