/*
 * Plain data holders for a half-edge mesh. Vertices keep their incident edges, a position and
 * three flags; faces keep one edge, mat, n and an alive flag; a trace pairs a from and to vertex
 * with the faces it erased and the edge indices it changed. Vector3Comparer lets positions that
 * differ by a tiny tolerance on each axis count as equal.
 */
using System.Collections.Generic;
using UnityEngine;


namespace MantisLOD
{
    class My_Half_vertex
    {
        public List<My_Half_edge> edges = new List<My_Half_edge>();
        public Vector3 position = new Vector3();
        public bool alive, on_boundary, on_symmetry;
        /// <summary>
        /// New vertices start alive and flagged as neither boundary nor symmetry, so callers only
        /// set the flags that apply.
        /// </summary>
        public My_Half_vertex()
        {
            alive = true;
            on_boundary = false;
            on_symmetry = false;
        }
    };

    class My_Half_face
    {
        public My_Half_edge edge;
        public int mat;
        public Vector3 n;
        public bool alive;
        public My_Half_face()
        {
            alive = true;
        }
    };

    class My_Half_edge_index
    {
        public My_Half_edge edge;
        public int index_from, index_to;
    };

    class My_Half_trace
    {
        public List<My_Half_face> erased_faces = new List<My_Half_face>();
        public List<My_Half_edge_index> updated_edge_indices = new List<My_Half_edge_index>();
        public My_Half_vertex v_from, v_to;
        public bool safe;
        /// <summary>
        /// A trace counts as safe until code that builds it sets the flag to false.
        /// </summary>
        public My_Half_trace()
        {
            safe = true;
        }
    };

    class Vector3Comparer : IEqualityComparer<Vector3>
    {
        public bool Equals(Vector3 vec1, Vector3 vec2)
        {
            // Each axis may differ by at most 1e-07 in either direction; for example, x values 0
            // and 5e-08 match, while 0 and 2e-07 do not.
            return (vec1.x + 1e-07f >= vec2.x && vec1.x <= vec2.x + 1e-07f) &&
                (vec1.y + 1e-07f >= vec2.y && vec1.y <= vec2.y + 1e-07f) &&
                (vec1.z + 1e-07f >= vec2.z && vec1.z <= vec2.z + 1e-07f);
        }

        public int GetHashCode(Vector3 vec)
        {
            return vec.x.GetHashCode() ^ vec.y.GetHashCode() ^ vec.z.GetHashCode();
        }
    }
}
