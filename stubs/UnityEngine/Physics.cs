// Plain stand-in for the Unity engine, written for this plug-in's calls: the physics and animator
// components that the plug-in finds by name, with the properties it copies and sets. Nothing
// simulates or animates them.
namespace UnityEngine
{
    /// <summary>
    /// Unity's enum also names per-axis and position freezes; only these two are defined here.
    /// </summary>
    public enum RigidbodyConstraints { None = 0, FreezeRotation = 112 }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    public enum AnimatorUpdateMode { Normal, Fixed, UnscaledTime }
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

    public sealed class Rigidbody : Component
    {
        [field: SerializeField] public float mass { get; set; } = 1f;
        [field: SerializeField] public float linearDamping { get; set; }
        [field: SerializeField] public float angularDamping { get; set; } = 0.05f;
        [field: SerializeField] public bool useGravity { get; set; } = true;
        [field: SerializeField] public bool isKinematic { get; set; }
        [field: SerializeField] public RigidbodyConstraints constraints { get; set; }
        [field: SerializeField] public RigidbodyInterpolation interpolation { get; set; }
        [field: SerializeField] public CollisionDetectionMode collisionDetectionMode { get; set; }
        [field: SerializeField] public float maxDepenetrationVelocity { get; set; } = 1e32f;

        /// <summary>Older names of the damping values.</summary>
        public float drag { get => linearDamping; set => linearDamping = value; }
        public float angularDrag { get => angularDamping; set => angularDamping = value; }
    }

    public sealed class PhysicsMaterial : Object
    {
    }

    public class Collider : Component
    {
        [field: SerializeField] public PhysicsMaterial sharedMaterial { get; set; }
    }

    public sealed class CapsuleCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        [field: SerializeField] public float height { get; set; } = 2f;
        [field: SerializeField] public int direction { get; set; } = 1;
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public sealed class Animator : Behaviour
    {
        [field: SerializeField] public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        [field: SerializeField] public AnimatorUpdateMode updateMode { get; set; }
        [field: SerializeField] public float speed { get; set; } = 1f;
        [field: SerializeField] public bool applyRootMotion { get; set; }
        [field: SerializeField] public AnimatorCullingMode cullingMode { get; set; }
    }
}
