// Stand-in for the Cinemachine package's confiner: it only keeps its bounding shape.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineConfiner : MonoBehaviour
    {
        public Collider2D m_BoundingShape2D;
    }
}
