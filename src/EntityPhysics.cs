/*
 * Replaces Rigidbody gravity with its own constant downward acceleration, which stops adding speed
 * at a fall-speed cap. Callers can switch falling on and off, and each switch resets the vertical
 * velocity.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class EntityPhysics : MonoBehaviour
{
    [field: SerializeField]
    public bool FallingEnabled { get; private set; } = true;
    [SerializeField]
    private float maxFallVelocity = 2;
    [SerializeField]
    private float gravity = 10;
    [Range(0, 1)]
    [SerializeField]
    private float velocityPercentOnFallEnable;

    private Rigidbody rigidbody;

    private void Awake()
    {
        rigidbody = GetComponent<Rigidbody>();
        rigidbody.useGravity = false;
    }

    private void FixedUpdate()
    {
        if (!FallingEnabled)
            return;

        // This is the downward speed left before the cap. With cap 2 and velocity.y -1.9 it is
        // 0.1, so a 10 × 0.02 step of 0.2 is cut to 0.1. A body already falling faster gets no
        // more gravity.
        float amountToFullFallVelocity = maxFallVelocity - -rigidbody.velocity.y;
        if (amountToFullFallVelocity < 0)
            return;
        float appliedGravity = gravity * Time.fixedDeltaTime;
        appliedGravity = Mathf.Min(appliedGravity, amountToFullFallVelocity);
        rigidbody.velocity += Vector3.down * appliedGravity;
    }

    public void EnableFallingCustomVelocity(float initialFallVelocity = 0)
    {
        if (FallingEnabled)
            return;

        FallingEnabled = true;
        rigidbody.velocity = new Vector3(rigidbody.velocity.x, -initialFallVelocity, rigidbody.velocity.z);
    }
    public void EnableFalling()
    {
        // The fall starts at a fraction of the cap, e.g. 2 × 0.5 gives velocity.y -1.
        EnableFallingCustomVelocity(maxFallVelocity * velocityPercentOnFallEnable);
    }
    public void DisableFalling()
    {
        if (!FallingEnabled)
            return;

        FallingEnabled = false;
        rigidbody.velocity = new Vector3(rigidbody.velocity.x, 0, rigidbody.velocity.z);
    }
}
