/*
 * Holds references to a character model's rig, skinned meshes, animator, animation events, stance,
 * death type and shadow decal. It also hides or shows the weapons. Any number of callers can ask
 * for the weapons to be hidden, each identified by a source object. The weapons show again only
 * once every source has withdrawn. UpdateMeshRenderers must run before the first hide or show
 * request, because it fills the weapon list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class CharacterModel : MonoBehaviour
{
    [SerializeField]
    private CharacterModelRig rig;
    [SerializeField]
    private SkinnedMeshRenderer[] meshRenderers;
    [SerializeField]
    private DecalProjector shadowProjector;
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private CharacterAnimationEvents animationEvents;
    [SerializeField]
    private CharacterModelStance stance;
    [SerializeField]
    private EnemyDeathType deathType;

    public CharacterModelRig Rig => rig;
    public SkinnedMeshRenderer[] MeshRenderers => meshRenderers;
    public Animator Animator => animator;
    public CharacterAnimationEvents AnimationEvents => animationEvents;
    public CharacterModelStance Stance => stance;
    public EnemyDeathType DeathType => deathType;
    public DecalProjector ShadowProjector => shadowProjector;

    private HashSet<object> hideWeaponSources = new();

    private CharacterWeaponMarker[] weapons;

    private void Awake()
    {
        if (shadowProjector == null)
        {
            // Transform.Find with a plain name searches only direct children.
            var shadowDecal = transform.Find("CharacterShadowDecal");
            if (shadowDecal != null)
            {
                shadowProjector = shadowDecal.GetComponent<DecalProjector>();
            }
        }
    }

    public void SetRig(CharacterModelRig rig)
    {
        this.rig = rig;
    }

    public void UpdateMeshRenderers()
    {
        meshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
        // Weapons are captured at this call; weapons added later are not toggled until it runs
        // again.
        weapons = GetComponentsInChildren<CharacterWeaponMarker>();
    }

    public void RequireWeaponHidden(object source)
    {
        // A set, so one source that asks twice is counted once.
        hideWeaponSources.Add(source);
        UpdateWeaponsShown();
    }

    public void UnrequireWeaponHidden(object source)
    {
        hideWeaponSources.Remove(source);
        UpdateWeaponsShown();
    }

    private void UpdateWeaponsShown()
    {
        // Example: with sources {A, B}, removing A leaves the count at 1 and the weapons stay
        // hidden. Removing B shows them.
        bool shown = hideWeaponSources.Count <= 0;
        // weapons stays null until UpdateMeshRenderers runs, so this loop needs that call first.
        foreach (var weapon in weapons)
        {
            weapon.gameObject.SetActive(shown);
        }
    }
}
