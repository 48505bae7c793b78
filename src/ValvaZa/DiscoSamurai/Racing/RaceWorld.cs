/*
 * Advances a race by sliding every tracked world object backwards. coveredDistance is the shared
 * counter: spawn methods place an object meant for track distance D at local z = D -
 * coveredDistance under movingWorldObjectsParent. Each Move then shifts all tracked objects back
 * by the step and adds the step to that counter. Spawned objects are also handed to the
 * AutoDespawner, with despawn actions that take them off this class's lists. Move reports
 * colliders hit by collision objects and enemy obstacles, plus colliders shot by enemies, and
 * leaves the reaction to the caller.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Utility;

namespace ValvaZa.DiscoSamurai.Racing
{
    public class RaceWorld : MonoBehaviour
    {
        [SerializeField]
        private AutoDespawner autoDespawner = null;
        [SerializeField]
        private Transform movingWorldObjectsParent = null;

        [Space]
        [SerializeField]
        private float laneWidth = 2f;
        [SerializeField]
        private RaceWorldConfig config = null;

        [SerializeField]
        private EnemyObstacle enemyObstaclePrefab = null;

        [SerializeField]
        private GameObject roadLightPrefab = null;
        [SerializeField]
        private Material roadLightDimMaterial = null;

        [SerializeField]
        private DecalProjector segmentDecalPrefab = null;

        [SerializeField]
        private float spawnDistance = 40f;

        /// <summary>
        /// Road segments in spawn order; SpawnRoad reads the last entry to place the next segment
        /// directly after it.
        /// </summary>
        private LinkedList<SegmentData> roadSegments = new LinkedList<SegmentData>();
        /// <summary>
        /// Objects moved without collision checks: road segments, light rows, decals and anything
        /// added through AddMovingWorldObject.
        /// </summary>
        private List<IMovingWorldSimpleObject> movingWorldSimpleObjects = new List<IMovingWorldSimpleObject>();
        /// <summary>
        /// Obstacles whose Move returns the colliders they hit.
        /// </summary>
        private List<IMovingWorldCollisionObject> movingWorldCollisionObjects = new List<IMovingWorldCollisionObject>();
        /// <summary>
        /// Enemy obstacles, which report both hit colliders and shot colliders.
        /// </summary>
        private List<EnemyObstacle> enemyObstacles = new List<EnemyObstacle>();

        /// <summary>
        /// Total distance moved so far; spawn positions subtract it so new objects line up with
        /// those already moved.
        /// </summary>
        private float coveredDistance = 0;

        public float SpawnDistance => spawnDistance;
        public float LaneWidth => laneWidth;
        public float CoveredDistance => coveredDistance;
        public GameplayBackgrounds.ParalaxBackgroundDefinition BackgroundDefinition => config.BackgroundDefinition;

        /// <summary>
        /// Moves by the difference from the current total. For example, covered 10 and
        /// SetDistance(25) moves everything 15 back and leaves coveredDistance at 25; a smaller
        /// value gives a negative step and moves objects forwards.
        /// </summary>
        public MoveResult SetDistance(float distance)
        {
            return Move(distance - coveredDistance);
        }

        /// <summary>
        /// The step vector is this component's back direction in world space times distanceToCover,
        /// recomputed for each object. The counter is updated only after all three lists have
        /// moved.
        /// </summary>
        public MoveResult Move(float distanceToCover)
        {
            foreach (var movingWorldObject in movingWorldSimpleObjects)
            {
                movingWorldObject.Move(transform.localToWorldMatrix.MultiplyVector(Vector3.back) * distanceToCover);
            }

            // A fresh list per call, so the returned MoveResult owns its lists and holds only this
            // step's hits, from both collision objects and enemy obstacles.
            List<Collider> collidersHit = new List<Collider>();
            foreach (var movingWorldObject in movingWorldCollisionObjects)
            {
                var hitColliders = movingWorldObject.Move(transform.localToWorldMatrix.MultiplyVector(Vector3.back) * distanceToCover);
                collidersHit.AddRange(hitColliders);
            }

            List<(EnemyObstacle obstacle, Collider collider)> collidersShot = new List<(EnemyObstacle, Collider)>();
            foreach (EnemyObstacle enemyObstacle in enemyObstacles)
            {
                EnemyObstacle.MoveResult moveResult = enemyObstacle.Move(transform.localToWorldMatrix.MultiplyVector(Vector3.back) * distanceToCover);
                collidersHit.AddRange(moveResult.HitColliders);
                // Each shot collider is paired with the enemy whose move reported it, so the
                // caller can tell which enemy it belongs to.
                collidersShot.AddRange(moveResult.ShotColliders.Select(x => (enemyObstacle, x)));
            }

            coveredDistance += distanceToCover;

            return new MoveResult(collidersHit, collidersShot);
        }

        /// <summary>
        /// Picks a template weighted by Priority, copies it under movingWorldObjectsParent and
        /// places its rigidbody at track distance spawnDistance in the given row. Returns both the
        /// tracking wrapper and the obstacle component.
        /// </summary>
        public (MovingWorldCollisionObject movingWorldObject, RegularObstacle regularObstacle) SpawnRegularObstacle(float spawnDistance, int row)
        {
            RegularObstacle regularObstacle = config.RegularObstacleTemplates.RandomElementWeighted(x => x.Priority).InstantiateTemplate(movingWorldObjectsParent);

            return (PlaceObstacle(regularObstacle.Rigidbody, spawnDistance, row), regularObstacle);
        }

        /// <summary>
        /// Same as SpawnRegularObstacle, but draws from the jump obstacle templates.
        /// </summary>
        public (MovingWorldCollisionObject movingWorldObject, RegularObstacle regularObstacle) SpawnJumpObstacle(float spawnDistance, int row)
        {
            RegularObstacle regularObstacle = config.JumpObstacleTemplates.RandomElementWeighted(x => x.Priority).InstantiateTemplate(movingWorldObjectsParent);

            return (PlaceObstacle(regularObstacle.Rigidbody, spawnDistance, row), regularObstacle);
        }


        /// <summary>
        /// Here spawnDistance is the parameter, not the field. Rows 0, 1 and 2 map to x =
        /// -laneWidth, 0 and +laneWidth, e.g. row 2 with width 2 gives x = 2.
        /// </summary>
        public EnemyObstacle SpawnEnemyObstacle(float spawnDistance, int row)
        {
            EnemyObstacle obstacle = Instantiate(enemyObstaclePrefab, movingWorldObjectsParent);
            obstacle.SetLocalPosition(new Vector3((row - 1) * laneWidth, 0f, -coveredDistance + spawnDistance));
            // Drops the enemy from enemyObstacles when it despawns, so Move stops driving it.
            obstacle.AddOnDespawnAction(() =>
            {
                enemyObstacles.Remove(obstacle);
            });

            // Only row 2 swaps to the right-lane model; other rows keep the prefab's model.
            if (row == 2)
            {
                obstacle.SetModelForRightLane();
            }

            autoDespawner.RegisterObject(obstacle);

            enemyObstacles.Add(obstacle);

            return obstacle;
        }

        /// <summary>
        /// Instantiates a copy of a rigidbody prefab and places it the same way as the template
        /// obstacles.
        /// </summary>
        private MovingWorldCollisionObject SpawnObstacle(Rigidbody obstaclePrefab, float spawnDistance, int row)
        {
            Rigidbody movingWorldObstacle = Instantiate(obstaclePrefab, movingWorldObjectsParent);

            return PlaceObstacle(movingWorldObstacle, spawnDistance, row);
        }

        /// <summary>
        /// Parents the obstacle and sets its lane and distance in local space, then wraps it for
        /// Move and the despawner.
        /// </summary>
        private MovingWorldCollisionObject PlaceObstacle(Rigidbody obstacle, float spawnDistance, int row)
        {
            obstacle.transform.parent = movingWorldObjectsParent;
            obstacle.transform.localPosition = new Vector3((row - 1) * laneWidth, 0f, -coveredDistance + spawnDistance);

            // Also writes the matching world-space point to the Rigidbody, so the physics body
            // starts where the transform was put.
            obstacle.position = obstacle.transform.parent.TransformPoint(obstacle.transform.localPosition);

            MovingWorldCollisionObject movingWorldObject = new MovingWorldCollisionObject(obstacle, spawnDistance);

            // Removal on despawn keeps movingWorldCollisionObjects limited to obstacles that have
            // not despawned.
            movingWorldObject.AddOnDespawnAction(() =>
            {
                movingWorldCollisionObjects.Remove(movingWorldObject);
            });
            movingWorldCollisionObjects.Add(movingWorldObject);
            autoDespawner.RegisterObject(movingWorldObject);

            return movingWorldObject;
        }

        /// <summary>
        /// Appends segments until the newest one's local z reaches the spawnDistance field. With
        /// the default 40 and 20-long segments on an empty list, segments land at z = -40, -20, 0,
        /// 20 and 40, and the loop stops there. Later calls add more only once earlier segments
        /// have moved back.
        /// </summary>
        public void SpawnRoad()
        {
            while (roadSegments.Count == 0 || roadSegments.Last.Value.RoadSegment.transform.localPosition.z < spawnDistance)
            {
                
                RoadSegment roadSegment = config.RoadSegmentTemplates.RandomElementWeighted(x => x.Priority).InstantiateTemplate();
                roadSegment.transform.parent = movingWorldObjectsParent;
                // The first segment starts at -spawnDistance. Each later one sits half the
                // previous length plus half its own beyond the previous centre, so neighbouring
                // segments meet end to end.
                roadSegment.transform.localPosition = ( roadSegments.Last == null ? (-Vector3.forward) * spawnDistance : roadSegments.Last.Value.RoadSegment.transform.localPosition + (Vector3.forward * (roadSegments.Last.Value.RoadSegment.Length / 2 + roadSegment.Length / 2)));
                roadSegment.transform.localRotation = Quaternion.identity;
                
                SegmentData segmentData = new SegmentData(roadSegment);
                roadSegments.AddLast(segmentData);

                MovingWorldGameObject movingWorldObject = null;
                movingWorldObject = new MovingWorldGameObject(roadSegment.gameObject, spawnDistance);
                // Two despawn actions: one removes the entry from roadSegments so a despawned
                // segment is no longer taken as the last one, the other stops Move from driving
                // it.
                movingWorldObject.AddOnDespawnAction(() =>
                {
                    roadSegments.Remove(segmentData);
                });
                movingWorldObject.AddOnDespawnAction(() =>
                {
                    movingWorldSimpleObjects.Remove(movingWorldObject);
                });
                movingWorldSimpleObjects.Add(movingWorldObject);
                autoDespawner.RegisterObject(movingWorldObject);
            }
        }

        /// <summary>
        /// Builds one row of four lights at track distance movingWorldDistance. The formula x = (i
        /// - 1.5) * laneWidth gives -3, -1, 1 and 3 for width 2, the edges of the three lanes
        /// centred on -2, 0 and 2. The caller's onDespawn runs when the row despawns.
        /// </summary>
        public GameObject[] SpawnLights(float movingWorldDistance, System.Action onDespawn)
        {
            GameObject[] lights = new GameObject[4];
            GameObject parent = new GameObject("LightsRow");
            parent.transform.parent = movingWorldObjectsParent;
            parent.transform.localPosition = new Vector3(0f, 0f, -coveredDistance + movingWorldDistance);
            parent.transform.localRotation = Quaternion.identity;

            for (int i = 0; i < 4; i++)
            {
                GameObject currentLight = Instantiate(roadLightPrefab, parent.transform);
                currentLight.transform.localPosition = new Vector3((i - 1.5f) * laneWidth, 0f, 0f);
                lights[i] = currentLight;
            }


            MovingWorldGameObject movingWorldLightsRow = null;
            movingWorldLightsRow = new MovingWorldGameObject(parent, spawnDistance);
            movingWorldLightsRow.AddOnDespawnAction(onDespawn);
            movingWorldLightsRow.AddOnDespawnAction(() =>
            {
                movingWorldSimpleObjects.Remove(movingWorldLightsRow);
            });
            movingWorldSimpleObjects.Add(movingWorldLightsRow);
            autoDespawner.RegisterObject(movingWorldLightsRow);

            return lights;
        }

        /// <summary>
        /// Each light needs a MeshRenderer on itself or a child; the first one found gets the dim
        /// material as its shared material.
        /// </summary>
        public void DimLights(GameObject[] lights)
        {
            foreach (var currentLight in lights)
            {
                currentLight.GetComponentInChildren<MeshRenderer>().sharedMaterial = roadLightDimMaterial;
            }
        }

        /// <summary>
        /// Places a decal at track distance movingWorldDistance and stretches its projection depth
        /// to length, keeping the prefab's width and height.
        /// </summary>
        public DecalProjector SpawnSegmentDecal(float movingWorldDistance, float length, System.Action onDespawn)
        {
            DecalProjector decalProjector = Instantiate(segmentDecalPrefab);
            decalProjector.transform.parent = movingWorldObjectsParent;
            decalProjector.transform.localPosition = new Vector3(0f, 0f, -coveredDistance + movingWorldDistance);
            decalProjector.transform.localRotation = Quaternion.identity;
            decalProjector.size = new Vector3(decalProjector.size.x, decalProjector.size.y, length);

            MovingWorldGameObject movingWorldDecal = null;
            movingWorldDecal = new MovingWorldGameObject(decalProjector.gameObject, spawnDistance);
            movingWorldDecal.AddOnDespawnAction(onDespawn);
            movingWorldDecal.AddOnDespawnAction(() =>
            {
                movingWorldSimpleObjects.Remove(movingWorldDecal);
            });
            movingWorldSimpleObjects.Add(movingWorldDecal);
            autoDespawner.RegisterObject(movingWorldDecal);
            return decalProjector;
        }

        /// <summary>
        /// Overwrites the counter without moving anything and returns the new value. Objects placed
        /// afterwards are positioned against the new total, whereas SetDistance shifts the world.
        /// </summary>
        public float SetCoveredDistance(float newDistance)
        {
            return coveredDistance = newDistance;
        }

        /// <summary>
        /// Adds the object to Move's list only. It is not given to the despawner and gets no
        /// removal action, so the caller must call RemoveMovingWorldObject.
        /// </summary>
        public void AddMovingWorldObject(MovingWorldGameObject movingWorldObject)
        {
            movingWorldSimpleObjects.Add(movingWorldObject);
        }

        public void RemoveMovingWorldObject(MovingWorldGameObject movingWorldObject)
        {
            movingWorldSimpleObjects.Remove(movingWorldObject);
        }

        /// <summary>
        /// Places an existing object at a track distance and lane like the spawn methods, with lane
        /// 1 as the centre. The lane is a float, so 1.5 gives x = 0.5 * laneWidth. The object goes
        /// through AddMovingWorldObject, so it is not auto-despawned.
        /// </summary>
        public void PutInWorldAtPosition(GameObject gameObject, float distance, float lane)
        {
            gameObject.transform.parent = movingWorldObjectsParent;
            gameObject.transform.localPosition = new Vector3((lane - 1) * laneWidth, 0f, -coveredDistance + distance);
            gameObject.transform.localRotation = Quaternion.identity;

            AddMovingWorldObject(new MovingWorldGameObject(gameObject, 40f));
        }

        public void SetConfig(RaceWorldConfig config)
        {
            this.config = config;
        }

        /// <summary>
        /// Hits and shots collected by one Move call.
        /// </summary>
        public class MoveResult
        {
            public List<Collider> CollidersHit {get;}
            public List<(EnemyObstacle obstacle, Collider collider)> CollidersShot {get;}

            public MoveResult(List<Collider> collidersHit, List<(EnemyObstacle, Collider)> collidersShot)
            {
                CollidersHit = collidersHit;
                CollidersShot = collidersShot;
            }
        }
        /// <summary>
        /// Entry in roadSegments holding one placed segment.
        /// </summary>
        private class SegmentData
        {
            public RoadSegment RoadSegment { get; }

            public SegmentData(RoadSegment roadSegment)
            {
                RoadSegment = roadSegment;
            }
        }
    }
}
