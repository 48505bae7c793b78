/*
 * Breaks the glass pane by hiding it, playing the sound, and starting the particles through their
 * CustomUpdateParticles component; the inspector button works in Play Mode only.
 */
using NaughtyAttributes;
using UnityEngine;

public class CutsceneBreakableGlass : MonoBehaviour
{
    [SerializeField] private GameObject glassPane;
    [SerializeField] private ParticleSystem breakParticles;
    [SerializeField] private MibeNo.Audio.SoundEffect breakSound;

    [Button(enabledMode: EButtonEnableMode.Playmode)]
    public void Break()
    {
        glassPane.gameObject.SetActive(false);
        breakSound.Play();
        breakParticles.GetComponent<CustomUpdateParticles>().Play();
    }
}
