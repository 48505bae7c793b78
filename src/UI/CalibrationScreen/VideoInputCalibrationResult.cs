/*
 * Carries a measured input offset value.
 */
namespace UI.CalibrationScreen
{
   public class VideoInputCalibrationResult
   {
      public float Offset { get; }

      public VideoInputCalibrationResult(float offset)
      {
         Offset = offset;
      }
   }
}
