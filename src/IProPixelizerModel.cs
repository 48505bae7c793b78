/// <summary>
/// Declares a read-only accessor for a model's ProPixelizerFX instance.
/// </summary>
public interface IProPixelizerModel
{
    ProPixelizerFX ProPixelizerFX { get; }
}
