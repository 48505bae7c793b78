/// <summary>
/// Declares light settings applied to a given LightController.
/// </summary>
public interface ILightSettings
{
    void Apply(LightController lightController);
}
