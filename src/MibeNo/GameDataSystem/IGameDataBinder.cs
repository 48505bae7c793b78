/*
 * Declares binding to a game data object and updating that object.
 */
namespace MibeNo.GameDataSystem
{
    public interface IGameDataBinder<TGameData>
    {
        void BindData(TGameData gameData);
        void UpdateGameData(TGameData gameData);
    }
}
