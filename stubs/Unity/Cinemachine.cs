// Stand-in for Cinemachine: virtual cameras with a POV aim, a brain step run by the player loop, impulse sources
// that count. Not the real package.
using System;
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public struct AxisState
    {
        public float Value;
        public float m_MaxSpeed;
    }

    public abstract class CinemachineComponentBase { }

    [Serializable]
    public class CinemachinePOV : CinemachineComponentBase
    {
        public bool enabled = true;
        public AxisState m_HorizontalAxis = new AxisState { m_MaxSpeed = 300f };
        public AxisState m_VerticalAxis = new AxisState { m_MaxSpeed = 300f };
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public Transform Follow;
        [SerializeField] CinemachinePOV m_Pov = new CinemachinePOV();

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => m_Pov as T;

        // As the brain would, after LateUpdate: the first enabled virtual camera on an active object aims with its
        // POV, follows its Follow target, and the main camera takes its pose.
        internal static void BrainStep()
        {
            var v = UnityEngine.Object.FindObjectsOfType<CinemachineVirtualCamera>().FirstOrDefault(x => x.enabled);
            if (v == null) return;
            var pov = v.m_Pov;
            if (pov.enabled)
            {
                pov.m_HorizontalAxis.Value += Input.GetAxis("Mouse X") * pov.m_HorizontalAxis.m_MaxSpeed * Time.deltaTime;
                pov.m_VerticalAxis.Value += Input.GetAxis("Mouse Y") * pov.m_VerticalAxis.m_MaxSpeed * Time.deltaTime;
                v.transform.rotation = Quaternion.Euler(pov.m_VerticalAxis.Value, pov.m_HorizontalAxis.Value, 0f);
            }
            if (v.Follow) v.transform.position = v.Follow.position;
            var cam = Camera.main;
            if (cam) (cam.transform.position, cam.transform.rotation) = (v.transform.position, v.transform.rotation);
        }
    }

    public class CinemachineImpulseSource : MonoBehaviour
    {
        public int impulseCount { get; private set; }
        public void GenerateImpulse() => impulseCount++;
    }
}
