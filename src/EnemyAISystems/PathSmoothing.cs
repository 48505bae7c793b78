/*
 * Rounds only the first corner of a path by inserting extra points around it; points after the
 * first three are appended unchanged, and paths under three points are returned as given. Each
 * inserted point lies along the average of the incoming and outgoing directions.
 */
using System.Linq;
using UnityEngine;

namespace EnemyAISystems
{
    public class PathSmoothing
    {
        public Vector3[] SmoothOutFirstCorner(Vector3[] path, float smoothingStep1, float smoothingStep2,
            float smoothingDistanceDiscard)
        {
            var smoothedOutPath = new Vector3[] { };
            if (path.Length < 3)
            {
                smoothedOutPath = path;
            }
            else
            {
                var pathBeginPoints = path.Take(3).ToList();

                void SplitPoint(int pointIndex, float distance, bool after)
                {
                    // Only interior points can be split; an insertion is skipped unless the
                    // adjacent segment is longer than distance plus the discard margin.
                    if (pointIndex < 1 || pointIndex >= pathBeginPoints.Count - 1)
                        return;

                    var dir1 = pathBeginPoints[pointIndex + 1] - pathBeginPoints[pointIndex];
                    var dir2 = pathBeginPoints[pointIndex] - pathBeginPoints[pointIndex - 1];
                    var splitDir = (dir1.normalized + dir2.normalized).normalized;

                    var originalPt = pathBeginPoints[pointIndex];

                    if (after)
                    {
                        if (dir1.magnitude > distance + smoothingDistanceDiscard)
                            pathBeginPoints.Insert(pointIndex + 1,
                                originalPt + splitDir.normalized * distance);
                    }
                    else
                    {
                        if (dir2.magnitude > distance + smoothingDistanceDiscard)
                            pathBeginPoints.Insert(pointIndex,
                                originalPt - splitDir.normalized * distance);
                    }

                    return;
                }

                // Order matters because inserts shift indices: [A,B,C] becomes [A,B,B1,C], then
                // [A,B,B1,B2,C], then [A,B0,B,B1,B2,C], then [A,B00,B0,B,B1,B2,C]. A skipped
                // insert shifts which point later calls split.
                SplitPoint(1, smoothingStep1 / 2, true);
                SplitPoint(2, smoothingStep2, true);
                SplitPoint(1, smoothingStep1 / 2, false);
                SplitPoint(1, smoothingStep2, false);

                smoothedOutPath = pathBeginPoints.Concat(path.Skip(3)).ToArray();
            }

            return smoothedOutPath;
        }
    }
}
