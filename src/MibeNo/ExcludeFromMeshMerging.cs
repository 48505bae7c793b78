using UnityEngine;

/// <summary>
/// You put this component on an object wich mesh we want to be spared of mesh merging.
/// </summary>

namespace MibeNo
{
    /// <summary>
    /// Marker component; its presence alone excludes the object's mesh from mesh merging.
    /// </summary>
    public class ExcludeFromMeshMerging : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
