/*
 * Runtime side of an obstacle copy: Init stores its rigidbody and sets up an outline with ID 11,
 * which SetHighlightColor then recolours, so Init must run first.
 */
using UnityEngine;

namespace ValvaZa.DiscoSamurai.Racing
{
    public class RegularObstacle : MonoBehaviour
    {
        [SerializeField]
        private Rigidbody rigidbody = null;

        private ProPixelizerFX proPixelizerFX;
        
        public Rigidbody Rigidbody => rigidbody;

        public void Init(Rigidbody rigidbody)
        {
            this.rigidbody = rigidbody;
            proPixelizerFX = new ProPixelizerFX(gameObject);
            proPixelizerFX.SetOutlineID(11);
        }

        public void SetHighlightColor(Color color)
        {
            proPixelizerFX.SetOutlineColor(color);
        }
    }
}
