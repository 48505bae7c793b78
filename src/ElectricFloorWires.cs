/*
 * Drives the look of an electric floor's wires and particles for three states: triggered, disabled
 * and a countdown before triggering. Awake wraps the wire renderers in one ProPixelizerFX and
 * saves the first material's outline colour as the base colour. Every state first stops any
 * outline flash and then sets the outline from that base colour. The last three countdown steps
 * also flash the outline once per beat and fire an explosion effect.
 */
using DG.Tweening;
using UnityEngine;

public class ElectricFloorWires : MonoBehaviour
{
    [SerializeField]
    private MeshRenderer[] wiresMeshRenderers;

    [SerializeField]
    private ParticleSystem floorActiveElectricParticles;

    [SerializeField]
    private ParticleSystem floorAmbientElectricParticles;

    [SerializeField]
    private ParticleSystem[] explosionParticles;

    private ProPixelizerFX wiresProPixelizerFX;
    private Color wiresOriginalOutlineColor;

    private void Awake()
    {
        wiresProPixelizerFX = new ProPixelizerFX(wiresMeshRenderers);
        // Only the first material's outline colour is sampled and reused as the base for all the
        // wires.
        wiresOriginalOutlineColor = wiresProPixelizerFX.Materials[0].GetOutlineColor();
    }

    public void ShowTriggered()
    {
        floorAmbientElectricParticles.GetComponent<CustomUpdateParticles>().Stop();
        floorActiveElectricParticles.GetComponent<CustomUpdateParticles>().Play();
        wiresProPixelizerFX.StopOutlineFlash();
        // While the floor is triggered the outline shows at half alpha. ShowDisabled and
        // ShowCountdown restore full alpha.
        wiresProPixelizerFX.SetOutlineColor(wiresOriginalOutlineColor.WithA(0.5f));
    }

    public void ShowDisabled()
    {
        floorAmbientElectricParticles.GetComponent<CustomUpdateParticles>().Play();
        floorActiveElectricParticles.GetComponent<CustomUpdateParticles>().Stop();
        wiresProPixelizerFX.StopOutlineFlash();
        wiresProPixelizerFX.SetOutlineColor(wiresOriginalOutlineColor);
    }

    public void ShowCountdown(int countdown)
    {
        floorAmbientElectricParticles.GetComponent<CustomUpdateParticles>().Play();
        floorActiveElectricParticles.GetComponent<CustomUpdateParticles>().Stop();
        // Stopping the flash and resetting the colour first means a flash from an earlier call
        // does not carry into this state.
        wiresProPixelizerFX.StopOutlineFlash();
        wiresProPixelizerFX.SetOutlineColor(wiresOriginalOutlineColor);

        if (countdown <= 3)
        {
            // Flashes between 0.3 alpha and full over one beat's length in seconds, taken from the
            // global rhythm context.
            wiresProPixelizerFX.FlashOutline(wiresOriginalOutlineColor.WithA(0.3f), wiresOriginalOutlineColor, GameManager.Instance.RhythmContext.BeatSystem.SecondsPerBeat);
            // Countdown 3 plays explosionParticles[2] and countdown 1 plays [0]. A countdown of 0
            // or below reaches a negative index and throws, and the array needs at least countdown
            // entries.
            explosionParticles[countdown - 1].GetComponent<CustomUpdateParticles>().Play();
        }
    }
}
