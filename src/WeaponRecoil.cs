using Cinemachine;
using UnityEngine;

public class WeaponRecoil : MonoBehaviour
{
    // Set by ActiveWeapon when the weapon is equipped
    public CinemachineVirtualCamera playerCamera;
    public Animator rigController;

    [Header("Recoil")]
    public Vector2[] recoilPattern;
    public float duration = 0.1f;

    private Vector2 recoilStep;
    private float time;
    private int index;

    // Restarts the pattern at its first step
    public void Reset()
    {
        index = 0;
    }

    public void GenerateRecoil(string weaponName)
    {
        // The unapplied rest of the previous step comes first
        if (time > 0)
        {
            MoveAxes(time);
        }
        time = duration;
        recoilStep = recoilPattern[index];
        index = (index + 1) % recoilPattern.Length;

        rigController.Play("weapon_recoil_" + weaponName, 1, 0.0f);
    }

    // Spreads the step over the duration, so the camera axes move by exactly one step per shot.
    void Update()
    {
        if (time > 0)
        {
            MoveAxes(Mathf.Min(Time.deltaTime, time));
            time -= Time.deltaTime;
        }
    }

    // Moves the camera axes by the part of the step that these seconds of the duration stand for
    void MoveAxes(float seconds)
    {
        CinemachinePOV pov = playerCamera.GetCinemachineComponent<CinemachinePOV>();
        pov.m_HorizontalAxis.Value += recoilStep.x * seconds / duration;
        pov.m_VerticalAxis.Value += recoilStep.y * seconds / duration;
    }
}
