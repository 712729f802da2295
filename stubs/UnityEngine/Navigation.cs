// Stand-in for the engine's navigation (UnityEngine.AI, Unity.AI.Navigation): there is no nav
// mesh, so an agent holds its destination and settings and the game stand-in walks it there;
// a surface's bake builds nothing.
namespace UnityEngine.AI
{
    public enum NavMeshCollectGeometry { RenderMeshes, PhysicsColliders }

    public class NavMeshAgent : Behaviour
    {
        private Vector3 _destination;
        public bool hasPath { get; private set; }
        public bool isStopped;
        public float speed = 3.5f;
        public int agentTypeID;

        public Vector3 destination { get => hasPath ? _destination : transform.position; set => SetDestination(value); }

        /// <summary>False on a disabled or inactive agent, as Unity's is off the nav mesh then.</summary>
        public bool SetDestination(Vector3 target)
        {
            if (!enabled || !gameObject.activeInHierarchy) return false;
            _destination = target;
            hasPath = true;
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            hasPath = false;
            return true;
        }

        /// <summary>Straight-line distance left to the destination (no nav mesh to path over).</summary>
    }
}

namespace Unity.AI.Navigation
{
    using UnityEngine;
    using UnityEngine.AI;

    public enum CollectObjects { All, Volume, Children, MarkedWithModifier }

    public class NavMeshSurface : MonoBehaviour
    {
        public int agentTypeID, defaultArea;
        public CollectObjects collectObjects;
        public NavMeshCollectGeometry useGeometry;
        public LayerMask layerMask = ~0;
        // No nav mesh here to bake into.
        public void BuildNavMesh() { }
    }
}
