/*
 * Lets the local owner of a player pick up a weapon by pressing the pickup key while looking at
 * it. A ray from the centre of the screen, reaching up to pickupRange, looks for a ReacastWeapon.
 * The weapon's view ID is then sent to every client through the buffered Equip RPC.
 */
using UnityEngine;
using Photon.Pun;

public class PickupWeapon : MonoBehaviourPun
{
    public float pickupRange = 2f;
    public KeyCode pickupKey = KeyCode.F;

    private Camera playerCamera;
    private ActiveWeapon activeWeapon;

    void Start()
    {
        playerCamera = GameManager.Instance.mainCamera;
        activeWeapon = GetComponent<ActiveWeapon>();
    }

    void Update()
    {
        if (photonView.IsMine)
        {
            if (Input.GetKeyDown(pickupKey))
            {
                TryPickupWeapon();
            }
        }
    }

    void TryPickupWeapon()
    {
        Vector3 screenCenter = new Vector3(Screen.width / 2, Screen.height / 2, 0);
        Ray ray = playerCamera.ScreenPointToRay(screenCenter);

        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, pickupRange))
        {
            ReacastWeapon weapon = hit.collider.GetComponent<ReacastWeapon>();
            if (weapon != null)
            {
                PhotonView weaponView = weapon.GetComponent<PhotonView>();
                photonView.RPC("Equip", RpcTarget.AllBuffered, weaponView.ViewID);
            }
        }
    }
}
