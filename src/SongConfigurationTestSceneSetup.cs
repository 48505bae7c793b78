/*
 * Serializes a test audio clip and a song configuration screen reference for a test scene.
 */
using SongConfigurationUIElements;
using UnityEngine;

public class SongConfigurationTestSceneSetup : MonoBehaviour
{
    [SerializeField]
    private AudioClip testClip;
    [SerializeField]
    private SongConfigurationScreen songConfigurationScreen;
}
