/*
 * Editor-placed route of waypoint transforms with a group number, drawn as gizmos and optionally
 * tied to a bush at each end. On Start it finds every Bush in the scene and links the one nearest
 * the first waypoint and the one nearest the last waypoint, each only if it is within 2 meters.
 * ShakeStartBush and ShakeEndBush jiggle those bushes when they are set. Gizmos draw green
 * segments and spheres coloured green at the start, red at the end and yellow between.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DorneTix.PathFinding
{
    using DorneTix.Networking; // for bush
    public class Path : MonoBehaviour
    {
        /// <summary>
        /// Group number that PathManager filters on.
        /// </summary>
        public int pathGroup = 0;
        public List<Transform> pathPoints = new List<Transform>();
        public Bush bushStart = null;
        public Bush bushEnd = null;

        // Use this for initialization
        void Start()
        {
            GetBushes();
        }

        private void OnDrawGizmos()
        {
            // Draws Count minus one segments; with fewer than two points no line is drawn.
            for (int i = 0; i < pathPoints.Count - 1; i++)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawLine(pathPoints[i].position, pathPoints[i + 1].position);
            }

            for (int i = 0; i < pathPoints.Count; i++)
            {
                Gizmos.color = Color.yellow;
                if (i == 0)
                {
                    Gizmos.color = Color.green;
                }
                // The end check runs after the start check, so a single-point path is drawn red.
                if (i == pathPoints.Count - 1)
                {
                    Gizmos.color = Color.red;
                }
                
                Gizmos.DrawSphere(pathPoints[i].position, 0.1f);
            }
        }

        public void ShakeStartBush()
        {
            if (bushStart)
            {
                bushStart.Jiggle();
            }
        }

        public void ShakeEndBush()
        {
            if (bushEnd)
            {
                bushEnd.Jiggle();
            }
        }

        // get any bushes that this path can affect, and store them
        private void GetBushes()
        {
            // Each Start searches the whole scene for every Bush.
            Bush[] bushes = GameObject.FindObjectsOfType<Bush>();
            List<Bush> bushList = new List<Bush>();
            foreach (Bush b in bushes)
            {
                bushList.Add(b);
            }
           
            // With no bushes both end fields keep whatever values they already hold.
            if (bushList.Count == 0) { return; }

            // Sorted nearest first to the first waypoint; pathPoints needs at least one entry
            // here.
            Vector3 comparePos = pathPoints[0].position;
            bushList.Sort((Bush b1, Bush b2) =>
            {
                return Vector3.Distance(b1.transform.position, comparePos)
                .CompareTo(Vector3.Distance(b2.transform.position, comparePos));
            });

            // if the start point is within 2 meters of the closes bush to us, deem it its bush
            if (Vector3.Distance(comparePos, bushList[0].transform.position) < 2.0f)
            {
                bushStart = bushList[0];
            }
         
            // Re-sorted for the last waypoint. Example: a bush 1.5 m away becomes bushEnd, one 2.5
            // m away leaves it unchanged, and a one-point path can give both ends the same bush.
            comparePos = pathPoints[pathPoints.Count - 1].position;
            bushList.Sort((Bush b1, Bush b2) =>
            {
                return Vector3.Distance(b1.transform.position, comparePos)
                .CompareTo(Vector3.Distance(b2.transform.position, comparePos));
            });

            // if the end point is within 2 meters of the closes bush to us, deem it its bush
            if (Vector3.Distance(comparePos, bushList[0].transform.position) < 2.0f)
            {
                bushEnd = bushList[0];
            }
        }
    }
}
