/*
 * Declares initialising a game data object.
 */
namespace MibeNo.GameDataSystem
{
    public interface IGameDataInitializer<TGameData>
    {
        void InitializeData(TGameData gameData);
    }
}
