// Replaces the maker's Drakkar framework: a path through node transforms, and where a point
// stands on it.
using System.Collections.Generic;
using UnityEngine;

namespace Drakkar
{
    public class PathNode
    {
        public Transform _transform;
        // Towards the next node; the last node keeps the direction it is reached by.
        public Vector3 forward;
        internal float length;
    }

    public struct PathPosition
    {
        public int lastNode;
        internal float length;
    }

    public class DrakkarPath
    {
        public List<PathNode> Nodes = new List<PathNode>();
        public float Length;

        public void AddNodes(Transform[] nodes)
        {
            foreach (Transform t in nodes)
            {
                PathNode node = new PathNode { _transform = t, forward = t.forward };
                if (Nodes.Count > 0)
                {
                    PathNode last = Nodes[Nodes.Count - 1];
                    Vector3 d = t.position - last._transform.position;
                    Length += d.magnitude;
                    last.forward = node.forward = d.normalized;
                }
                node.length = Length;
                Nodes.Add(node);
            }
        }

        /// <summary>
        /// Moves the point onto the nearest point of the path and records the node before it.
        /// </summary>
        public void GetPositionOnPath(ref PathPosition pos, ref Vector3 point)
        {
            Vector3 p = point;
            float best = float.MaxValue;
            for (int i = 0; i + 1 < Nodes.Count; i++)
            {
                Vector3 a = Nodes[i]._transform.position, ab = Nodes[i + 1]._transform.position - a;
                float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / Mathf.Max(Vector3.Dot(ab, ab), 1e-6f));
                Vector3 q = a + ab * t;
                if ((p - q).magnitude < best)
                {
                    best = (p - q).magnitude;
                    point = q;
                    pos.lastNode = i;
                    pos.length = Nodes[i].length + ab.magnitude * t;
                }
            }
        }

        /// <summary>
        /// 0 at the first node, 1 at the last, by length.
        /// </summary>
        public float NormalizedPosition(PathPosition pos) => pos.length / Length;
    }
}
