/*
 * Race tutorial that shows a shooting instruction toast once obstacles begin. The toast closes
 * when the player has shot both left and right, or when the race ends. A new TutorialLogic per
 * race start resets both flags.
 */
using ValvaZa.DiscoSamurai.Racing;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(menuName = "Tutorial/Race - shooting")]
public class RaceShootingTutorial : RaceTutorial
{
    [SerializeField]
    LocalizedStringWithArgsInline tutorialInstruction;

    TutorialLogic tutorialLogic;

    public override void OnRaceStart(Race race)
    {
        tutorialLogic = new TutorialLogic(tutorialInstruction.CreateLocalizedString());
        tutorialLogic.OnRaceStart(race);
    }

    public override void OnObstaclesBegin()
    {
        tutorialLogic.OnObstaclesBegin();
    }

    public override void OnRaceEnd()
    {
        tutorialLogic.OnRaceEnd();
    }

    public class TutorialLogic
    {
        readonly LocalizedString instructionLString;

        /// <summary>
        /// Set by the player's shot events and never cleared, so shots may come in any order or
        /// repeat.
        /// </summary>
        bool shotLeft;
        bool shotRight;
        GameplayUI gameplayUI;
        Toast toast;
        Race race;

        public TutorialLogic(LocalizedString instructionLString)
        {
            this.instructionLString = instructionLString;
        }

        public void OnRaceStart(Race race)
        {
            this.race = race;
            // Resolved at race start; OnObstaclesBegin depends on this and on race being set
            // first.
            gameplayUI = Singleton<GameplayManager>.GetInstance().GameplayUI;
        }

        public void OnObstaclesBegin()
        {
            toast = gameplayUI.GameplayUIController.ShowToast(instructionLString.GetLocalizedString());
            race.Player.OnShotLeft += () =>
            {
                shotLeft = true;
                UpdateToast();
            };
            race.Player.OnShotRight += () =>
            {
                shotRight = true;
                UpdateToast();
            };
        }

        public void OnRaceEnd()
        {
            gameplayUI.GameplayUIController.CloseCurrentToast();
        }

        void UpdateToast()
        {
            // Three left shots change nothing; the first right shot then closes the toast, and
            // nulling toast stops any later close from this path.
            if (shotLeft && shotRight && toast != null)
            {
                gameplayUI.GameplayUIController.CloseCurrentToast();
                toast = null;
            }
        }
    }
}
