/*
 * Gathers the Path components beneath it at Start and hands out paths whose pathGroup matches its
 * own, either uniformly at random or at random among the pathPickRange paths nearest to a
 * reference point.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DorneTix.PathFinding
{
    public class PathManager : MonoBehaviour
    {
        public int pathGroup = 0;
        public int pathPickRange = 5;
        public Transform distanceCheckTransform;
        private List<Path> paths = new List<Path>();

        public void Start()
        {
            paths.Clear();
            foreach (Path p in GetComponentsInChildren<Path>())
            {
                paths.Add(p);
            }
        }

        public Path GetPath()
        {
            List<Path> availaiblePaths = paths.FindAll(p => p.pathGroup == pathGroup);
            // Integer Random.Range excludes the maximum, so indexes run from 0 to Count minus 1.
            return availaiblePaths[Random.Range(0, availaiblePaths.Count)];
        }

        public Path GetNearestPath()
        {
            List<Path> availaiblePaths = paths.FindAll(p => p.pathGroup == pathGroup);
            availaiblePaths.Sort((Path p1, Path p2) =>
            {
                // Distance is measured to each path's own transform, not to its waypoints.
                return Vector3.Distance(p1.transform.position, distanceCheckTransform.position)
                .CompareTo(Vector3.Distance(p2.transform.position, distanceCheckTransform.position));
            });
            if (availaiblePaths.Count == 0) { return null; }
            // Example: with 8 matching paths and pathPickRange 5 one of the 5 nearest is picked;
            // with 3 matching, any of the 3. Null when none match.
            return availaiblePaths[Random.Range(0, Mathf.Min(availaiblePaths.Count, pathPickRange))];
        }

        /// <summary>
        /// Same selection as above, measured from the given position instead of
        /// distanceCheckTransform.
        /// </summary>
        public Path GetNearestPath(Vector3 relativePos)
        {
            List<Path> availaiblePaths = paths.FindAll(p => p.pathGroup == pathGroup);
            availaiblePaths.Sort((Path p1, Path p2) =>
            {
                return Vector3.Distance(p1.transform.position, relativePos)
                .CompareTo(Vector3.Distance(p2.transform.position, relativePos));
            });
            if (availaiblePaths.Count == 0) { return null; }
            return availaiblePaths[Random.Range(0, Mathf.Min(availaiblePaths.Count, pathPickRange))];
        }
    }
}
