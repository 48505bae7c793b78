using UnityEngine;

/// <summary>
/// Component that provides easy access to animator state configuration.
/// </summary>
public class AnimatorStatesConfiguration : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private AnimatorControllerData animatorControllerData;

    /// <summary>
    /// Unity calls Reset in the editor; animator stays null without an Animator on this GameObject.
    /// </summary>
    private void Reset()
    {
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Gets the current speed value for the specified animation state.
    /// </summary>
    public float GetStateSpeed(string state)
    {
        // Speed is read from an Animator float parameter named by the controller data, so it
        // reflects SetStateSpeed changes.
        return animator.GetFloat(animatorControllerData.GetSpeedParameterName(state));
    }

    /// <summary>
    /// Sets the speed value for the specified animation state.
    /// </summary>
    public void SetStateSpeed(string state, float value)
    {
        animator.SetFloat(animatorControllerData.GetSpeedParameterName(state), value);
    }

    /// <summary>
    /// Sets the speed value for the specified animation state by state hash.
    /// </summary>
    public void SetStateSpeed(int stateHash, float value)
    {
        // The hash is first turned into a state name, so it must resolve through the stored
        // controller data before any speed parameter can be found.
        animator.SetFloat(animatorControllerData.GetSpeedParameterName(animatorControllerData.GetStateNameFromHash(stateHash)), value);
    }

    /// <summary>
    /// Gets the motion associated with the specified animation state.
    /// </summary>
    public Motion GetStateMotion(string state)
    {
        return animatorControllerData.GetStateMotion(state);
    }

    /// <summary>
    /// Gets the base speed value for the specified animation state from the animator configuration data.
    /// </summary>
    public float GetStateBaseSpeed(string state)
    {
        // Comes from stored data, so SetStateSpeed never changes it.
        return animatorControllerData.GetStateBaseSpeed(state);
    }
}
