// Stand-in for UnityEngine.UI.GraphicRaycaster (Unity UI): a component the game switches on and
// off; with no pointer input of its own there is nothing for it to cast.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
