// Stand-in for UnityEngine.Splines.SplineContainer (Splines package): the component that holds a
// spline in its transform's space.
namespace UnityEngine.Splines
{
    public class SplineContainer : MonoBehaviour
    {
        private Spline spline = new Spline();

        public Spline Spline
        {
            get => spline;
            set => spline = value;
        }
    }
}
