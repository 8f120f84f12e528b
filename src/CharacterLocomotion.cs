using UnityEngine;
using Photon.Pun;

public class CharacterLocomotion : MonoBehaviourPun
{
    // Velocidades del personaje al andar y al correr
    [Header("Speed")]
    public float walkSpeed = 2f;
    public float sprintSpeed = 5f;

    private CharacterController characterController;
    private ActiveWeapon activeWeapon;
    private ReloadWeapon reloadWeapon;
    private AnimationSync animationSync;
    private bool wasSprinting;

    // IsSprinting is read by ActiveWeapon and CharacterAiming before this script starts, so the
    // references are taken in Awake.
    private void Awake()
    {
        characterController = GetComponent<CharacterController>();
        activeWeapon = GetComponent<ActiveWeapon>();
        reloadWeapon = GetComponent<ReloadWeapon>();
        animationSync = GetComponent<AnimationSync>();
    }

    void Update()
    {
        if (photonView.IsMine)
        {
            bool isSprinting = IsSprinting();
            // Code 8 is AnimationSync's isSprinting. AnimationSync sends only the last code set, so
            // it is set only when the state changes.
            if (isSprinting != wasSprinting)
            {
                wasSprinting = isSprinting;
                animationSync.SetAnimation(8, -1, isSprinting);
            }

            // Movimiento relativo a la dirección en la que mira el personaje
            Vector3 direction = transform.forward * Input.GetAxis("Vertical") + transform.right * Input.GetAxis("Horizontal");
            float speed = isSprinting ? sprintSpeed : walkSpeed;
            characterController.Move(direction * speed * Time.deltaTime);
        }
    }

    // Sprinting needs LeftShift held while not firing, reloading or changing weapon.
    public bool IsSprinting()
    {
        bool isFiring = activeWeapon.IsFiring();
        bool isReloading = reloadWeapon.isReloading;
        bool isChangingWeapon = activeWeapon.isChangingWeapon;
        return Input.GetKey(KeyCode.LeftShift) && !isFiring && !isReloading && !isChangingWeapon;
    }
}
