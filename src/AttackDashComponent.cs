/*
 * Makes the attacker dash along its model's forward direction when an attack is performed, unless
 * the component has been toggled off. Setting User also hands the user's transform to the dash.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttackDashComponent : MonoBehaviour, IAttackLifeCycleComponent
{
    [SerializeField]
    private Dash dash;

    [SerializeField]
    private Transform model;

    [field:SerializeField]
    public bool Active { get; private set; } = true;

    private GameObject user;

    public GameObject User
    {
        get => user;
        set
        {
            user = value;
            // User must be set before OnPerform so the dash has a transform to move; a null value
            // throws here.
            dash.SetUser(value.transform);
        }
    }

    public void Prepare() { }

    public void OnPerform(IReadOnlyList<Entity> targets)
    {
        if (!Active)
        {
            return;
        }
        dash.Perform(model.forward, float.MaxValue, null);
    }

    public void Toggle(bool on)
    {
        Active = on;
    }
}
