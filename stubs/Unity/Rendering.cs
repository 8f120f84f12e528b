// Stand-in for UnityEngine (Unity engine): cameras, particle systems and trails. Nothing is drawn. Not the real engine.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public int cullingMask = -1;

        // The first enabled camera tagged "MainCamera" on an active object.
        public static Camera main => EngineHost.Live().Where(g => g.activeInHierarchy && g.CompareTag("MainCamera"))
            .SelectMany(g => g.components).OfType<Camera>().FirstOrDefault(c => c.enabled);

        // From the camera along its forward (through the screen centre), whatever the point.
        public Ray ScreenPointToRay(Vector3 position) => new Ray(transform.position, transform.forward);
    }

    public class ParticleSystem : Component
    {
        public int emitCount { get; private set; }
        public void Emit(int count) => emitCount += count;
    }

    public class TrailRenderer : Component
    {
        public int positionCount { get; private set; }
        public void AddPosition(Vector3 position) => positionCount++;
    }
}
