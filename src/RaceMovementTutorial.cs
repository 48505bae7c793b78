/*
 * Race tutorial that shows a movement instruction toast once obstacles begin. The toast closes
 * after the player has both changed lane and jumped, or when the race ends. Each race start builds
 * a fresh TutorialLogic, so progress does not carry over between races.
 */
using ValvaZa.DiscoSamurai.Racing;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(menuName = "Tutorial/Race - movement")]
public class RaceMovementTutorial : RaceTutorial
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
        /// Both flags latch true and are never reset within one TutorialLogic.
        /// </summary>
        bool changedLane;
        bool jumped;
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
            // OnRaceStart must run before OnObstaclesBegin, which reads race and gameplayUI.
            gameplayUI = Singleton<GameplayManager>.GetInstance().GameplayUI;
        }

        public void OnObstaclesBegin()
        {
            toast = gameplayUI.GameplayUIController.ShowToast(instructionLString.GetLocalizedString());
            race.Player.OnLaneChanged += () =>
            {
                changedLane = true;
                UpdateToast();
            };
            race.Player.OnJumped += () =>
            {
                jumped = true;
                UpdateToast();
            };
        }

        public void OnRaceEnd()
        {
            gameplayUI.GameplayUIController.CloseCurrentToast();
        }

        void UpdateToast()
        {
            // The order of the two actions does not matter. Jumping first does nothing, and a
            // later lane change closes the toast. Clearing toast makes further events no-ops.
            if (changedLane && jumped && toast != null)
            {
                gameplayUI.GameplayUIController.CloseCurrentToast();
                toast = null;
            }
        }
    }
}
