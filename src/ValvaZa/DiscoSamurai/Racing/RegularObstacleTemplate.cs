/*
 * Holds a disabled obstacle rigidbody and produces randomly turned, active copies of it; Start
 * hides the original.
 */
using UnityEngine;
using Utility;

namespace ValvaZa.DiscoSamurai.Racing
{
    public class RegularObstacleTemplate : MonoBehaviour
    {
        [SerializeField]
        private Rigidbody obstacle = null;
        [SerializeField]
        private float maxRandomAngle;
        [SerializeField] 
        private bool randomFlip;
        [SerializeField]
        private float priority = 1f;

        public float Priority => priority;

        private void Start()
        {
            obstacle.gameObject.SetActive(false);
        }

        public RegularObstacle InstantiateTemplate(Transform parent)
        {
            // Yaw is drawn from [-maxRandomAngle, maxRandomAngle] and, with randomFlip, turned a
            // further 180 degrees half the time; e.g. max 15, draw 10 and a flip give 190.
            float angle = UnityEngine.Random.Range(-maxRandomAngle, maxRandomAngle);
            if (randomFlip && UnityEngine.Random.value > 0.5f)
            {
                angle += 180;
            }
            Quaternion rotation = obstacle.transform.localRotation * Quaternion.Euler(0, angle, 0);

            // The copy is made at the original's world position and drops its own
            // RegularObstacleTemplate. It is then shown and given the random yaw on top of the
            // original's local rotation.
            Rigidbody result = Object.Instantiate(obstacle, obstacle.position, Quaternion.identity, parent);
            
            Object.Destroy(result.GetComponent<RegularObstacleTemplate>());
            result.gameObject.SetActive(true);
            
            result.transform.localRotation = rotation;
            
            RegularObstacle regularObstacle = result.gameObject.AddComponent<RegularObstacle>();
            regularObstacle.Init(result);

            return regularObstacle;
        }
    }
}
