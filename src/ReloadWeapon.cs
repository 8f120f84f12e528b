/*
 * Handles reloading for the player who owns this object. Pressing R while a weapon is held and no
 * reload is running starts a reload: it stops firing, triggers the reload animation and plays the
 * weapon's reload sound. The rig's animation events then drive the rest. The first event hides the
 * magazine, and the second shows it again, refills ammo to the clip size, updates the owner's ammo
 * widget and clears isReloading. isReloading is public and stays true from the key press until
 * attach_magazine arrives.
 */
using UnityEngine;
using Photon.Pun;

public class ReloadWeapon : MonoBehaviourPun
{
    public WeaponAnimationEvents animationEvents;
    public ActiveWeapon activeWeapon;
    public AnimationSync animationSync;
    public AmmoWidget ammoWidget;
    public bool isReloading = false;

    private AudioManagerPlayer audioManagerPlayer;

    void Start()
    {
        // Start needs GameManager.Instance to exist already, as it does in the game scene.
        ammoWidget = GameManager.Instance.ammoWidget;
        audioManagerPlayer = GetComponent<AudioManagerPlayer>();
        // The rig's reload animation raises detach_magazine and attach_magazine.
        animationEvents.WeaponAnimationEvent.AddListener(OnAnimationEvent);
    }

    void Update()
    {
        // Only the owner reads the R key. The magazine events below run on every copy that
        // receives them, but only the owner refreshes the ammo widget.
        if (photonView.IsMine)
        {
            ReacastWeapon weapon = activeWeapon.GetActiveWeapon();
            if (weapon && !isReloading && Input.GetKeyDown(KeyCode.R))
            {
                isReloading = true;
                // ActiveWeapon reads the Fire1 release only while not reloading
                weapon.StopFiring();
                animationSync.SetAnimation(4); // reload trigger
                audioManagerPlayer.PlaySound(weapon.reloadSound, transform.position);
            }
        }
    }

    void OnAnimationEvent(string eventName)
    {
        switch (eventName)
        {
            case "detach_magazine":
                DetachMagazine();
                break;
            case "attach_magazine":
                AttachMagazine();
                break;
        }
    }

    void DetachMagazine()
    {
        ReacastWeapon weapon = activeWeapon.GetActiveWeapon();
        if (weapon)
        {
            weapon.magazine.SetActive(false);
        }
    }

    // Puts the magazine back, refills the clip and ends the reload.
    void AttachMagazine()
    {
        ReacastWeapon weapon = activeWeapon.GetActiveWeapon();
        if (weapon)
        {
            weapon.magazine.SetActive(true);
            weapon.ammoCount = weapon.clipSize;
            if (photonView.IsMine)
            {
                ammoWidget.Refresh(weapon.ammoCount);
            }
        }
        animationSync.SetAnimation(9); // reset the reload trigger
        isReloading = false;
    }
}
