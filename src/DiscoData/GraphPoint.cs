/*
 * Gives plotting code a point's transform and sprite renderer to position and tint.
 */
using UnityEngine;

namespace DiscoData
{
    public class GraphPoint : MonoBehaviour
    {
        public Transform selfTransform;
        public SpriteRenderer spriteRenderer;
    }

}
