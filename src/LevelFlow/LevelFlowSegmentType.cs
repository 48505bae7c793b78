namespace LevelFlow
{
    public enum LevelFlowSegmentType
    {
        DialogueSegment,
        CombatSegment,
        //Camera shaking, flickering... and manipulating different effects that happen during level
        LevelEvent,
        WaitForSignalSegment,
        TutorialPopupSegment,
        BossFight,
        TransitionSegment,
        WaitSegment,
        /// <summary>
        /// Fixed at 999 so that adding built-in types never changes its number.
        /// </summary>
        CustomSegment = 999
    }
}
