/*
 * Records whether the user accepted or discarded the calibration.
 */
namespace UI.CalibrationScreen
{
   public class CalibrationResult
   {
      public bool Accepted { get; }

      public CalibrationResult(bool accepted)
      {
         Accepted = accepted;
      }
   }
}
