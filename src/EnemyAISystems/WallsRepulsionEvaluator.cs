/*
 * Produces a smoothed push away from nearby walls. UpdateWallsInfo casts 16 horizontal rays, each
 * 3 units long, from half a unit above the object. For every hit it sums the reversed ray
 * direction, scaled by closeness and a curve. Update then eases the public Repulsion toward that
 * target every frame.
 */
using UnityEngine;

namespace EnemyAISystems
{
    public class WallsRepulsionEvaluator : MonoBehaviour
    {
        [SerializeField] private LayerMask wallsLayer;
        [SerializeField] private AnimationCurve wallRepulsionCurve;
        [SerializeField] private float wallsRepulsionPower = 1f;

        private Vector3 wallsRepulsion;
        public Vector3 Repulsion => wallsRepulsion;

        private Vector3 targetWallsRepulsion;
        private Vector3 wallsRepulsionVelocity;

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(transform.position, transform.position + wallsRepulsion);
        }

        public void UpdateWallsInfo()
        {
            targetWallsRepulsion = Vector3.zero;

            var origin = transform.position + (Vector3.up * 0.5f);
            for (int i = 0; i < 16; i++)
            {
                var rotation = Quaternion.AngleAxis((float)i / 16 * 360, Vector3.up);
                var direction = rotation * Vector3.forward;

                Physics.Raycast(origin, direction, out RaycastHit hit, 3f, wallsLayer, QueryTriggerInteraction.Ignore);
                if (hit.transform != null)
                {
                    // Closer hits push harder; a hit at distance 1 adds -direction * 2/16 *
                    // curve(2/3).
                    targetWallsRepulsion -= direction * (3 - hit.distance) / 16f * wallRepulsionCurve.Evaluate((3 - hit.distance) / 3);
                }
            }

            // The power is applied after summing, so it scales the whole target vector.
            targetWallsRepulsion *= wallsRepulsionPower;
        }

        private void Update()
        {
            wallsRepulsion = Vector3.SmoothDamp(wallsRepulsion, targetWallsRepulsion, ref wallsRepulsionVelocity, 0.05f);
        }
    }
}
