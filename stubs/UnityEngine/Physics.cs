// Stand-in for the engine's physics: colliders and rigidbodies hold their settings, but there is
// no physics engine, so nothing is ever hit (Raycast false, RaycastAll empty).
namespace UnityEngine
{
    /// <summary>
    /// Unity's physics stub. Nothing else to add:
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public class Collider : Component
    {
        public bool enabled = true;
        /// <summary>The rigidbody on this object or above it.</summary>
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 velocity, angularVelocity;
        /// <summary>
        /// Goes straight to the transform; in Unity, setting Rigidbody.position moves the body and
        /// the transform catches up at the next physics step.
        /// </summary>
        public Vector3 position { get => transform.position; set => transform.position = value; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            return false;
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            System.Array.Empty<RaycastHit>();
        /// <summary>
        /// Empty here; Unity pushes pending transform changes into physics.
        /// </summary>
        public static void SyncTransforms() { }
    }
}
