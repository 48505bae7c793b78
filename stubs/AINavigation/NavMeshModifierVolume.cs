// Stand-in for Unity.AI.Navigation.NavMeshModifierVolume (AI Navigation package): a box that marks
// a navmesh area at bake time; it holds its box and area, which the flat floor of the navigation
// stand-in (UnityEngine.AI.NavMesh) leaves out.
using UnityEngine;

namespace Unity.AI.Navigation
{
    public class NavMeshModifierVolume : MonoBehaviour
    {
        [SerializeField] private Vector3 centerValue;

        public Vector3 center
        {
            get => centerValue;
            set => centerValue = value;
        }

        [SerializeField] private Vector3 sizeValue = new Vector3(4f, 3f, 4f);

        public Vector3 size
        {
            get => sizeValue;
            set => sizeValue = value;
        }

        [SerializeField] private int areaValue;

        public int area
        {
            get => areaValue;
            set => areaValue = value;
        }
    }
}
