/*
 * Declares an indicator marking a rated move as correct or incorrect.
 */
namespace ValvaZa.DiscoSamurai.Racing
{
    public interface IRatedMoveIndicator
    {
        void MarkCorrect();
        void MarkIncorrect();
    }
}
