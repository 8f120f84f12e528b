/*
 * Manages a networked player's two weapon slots: picking up, dropping, switching, holstering and
 * firing weapons. The owning client reads input in Update, fires the active weapon and turns key
 * presses into slot switches or a DropWeapon RPC. Equip and DropWeapon run on every client through
 * buffered Photon RPCs, and they keep equiped_weapons, parenting, layers, physics and ownership in
 * step. Switching chains coroutines: SwitchWeapon holsters the old slot and then draws the new
 * one, waiting on the rig animator's current state each time. activeWeaponIndex changes only at
 * the end, and isChangingWeapon and isHolstered are public flags that track the progress.
 */
using UnityEngine;
using Photon.Pun;
using Cinemachine;
using System.Collections;
using System.Collections.Generic;

public class ActiveWeapon : MonoBehaviourPun
{
	/// <summary>
	/// The values are used as indices into equiped_weapons and weaponSlots, so they must stay 0 and
	/// 1, and weaponSlots needs at least two entries.
	/// </summary>
	public enum WeaponSlot
	{
		Primary = 0,
		Secondary = 1,
	}

	public CinemachineVirtualCamera playerCamera = null;
	public Transform crossHairTarget = null;
	public Animator rigController = null;
	public Transform[] weaponSlots = null;
	public AmmoWidget ammoWidget = null;
	public bool isChangingWeapon = false;
	public ReloadWeapon reloadWeapon;
	public CharacterLocomotion characterLocomotion;
	public AnimationSync animationSync;

	[Header("Constraint")]
	public GameObject handIk = null;

	/// <summary>
	/// Indexed by WeaponSlot, and a null entry means that slot is empty.
	/// </summary>
	private ReacastWeapon[] equiped_weapons = new ReacastWeapon[2];
	private WallDetection wallDetection;
	/// <summary>
	/// Starts at 0 (Primary) before anything is equipped, and GetWeapon then returns null.
	/// </summary>
	private int activeWeaponIndex;
	public bool isHolstered = false;

	void Start()
	{
		// These scene references come from the GameManager singleton and replace any values set in
		// the inspector.
		playerCamera = GameManager.Instance.virtualCamera;
		crossHairTarget = GameManager.Instance.crossHairTarget;
		ammoWidget = GameManager.Instance.ammoWidget;
		wallDetection = GetComponent<WallDetection>();
	}

	public bool IsFiring()
	{
		ReacastWeapon currentWeapon = GetActiveWeapon();
		if (!currentWeapon) { return false; }

		return currentWeapon.isFiring;
	}

	public ReacastWeapon GetActiveWeapon()
	{
		return GetWeapon(activeWeaponIndex);
	}

	private ReacastWeapon GetWeapon(int index)
	{
		// An out-of-range index returns null, so callers treat it as an empty slot.
		// SetActiveWeapon passes -1 for this when there is nothing to holster.
		if (index < 0 || index >= equiped_weapons.Length) { return null; }

		return equiped_weapons[index];
	}

	void Update()
	{
		if (photonView.IsMine)
		{
			ReacastWeapon weapon = GetWeapon(activeWeaponIndex);

			if (weapon && weapon.isFiring)
			{
				ammoWidget.Refresh(weapon.ammoCount);
			}

			bool isSprinting = characterLocomotion.IsSprinting();

			// Fire input is handled only while a weapon is drawn and the player is not sprinting,
			// reloading or near a wall.
			if (weapon && !isHolstered && !isSprinting && !reloadWeapon.isReloading && !wallDetection.isNearWall)
			{
				if (Input.GetButtonDown("Fire1"))
				{
					weapon.StartFiring();
				}
				if (weapon.isFiring)
				{
					weapon.UpdateFiring(Time.deltaTime);
				}

				// Sent every frame to all clients, buffered, with the owner's deltaTime, so each
				// client runs UpdateBullets with the same step.
				weapon.photonView.RPC("UpdateBullets", RpcTarget.AllBuffered, Time.deltaTime);

				if (Input.GetButtonUp("Fire1"))
				{
					weapon.StopFiring();
				}
			}

			if (weapon)
			{
				//toggle weapon
				if (Input.GetKeyDown(KeyCode.X))
				{
					// Firing stops before the toggle, so a holstered weapon is not left firing.
					weapon.StopFiring();
					ToggleActiveWeapon();
				}
				//equip weapon
				if (Input.GetKeyDown(KeyCode.Alpha1))
				{
					SetActiveWeapon(WeaponSlot.Primary);
				}
				if (Input.GetKeyDown(KeyCode.Alpha2))
				{
					SetActiveWeapon(WeaponSlot.Secondary);
				}
				if (Input.GetKeyDown(KeyCode.V))
				{
					ReacastWeapon w = GetActiveWeapon();
					if (w)
					{
						w.StopFiring();

						//drop via rpc
						int weapon_view_id = w.GetComponent<PhotonView>().ViewID;
						int ammo_count = w.ammoCount;

						// The ammo count travels with the drop, so every client sets the same
						// count on the dropped weapon.
						photonView.RPC("DropWeapon", RpcTarget.AllBuffered, weapon_view_id, ammo_count);
					}
				}
			}
		}
	}

	[PunRPC]
	public void Equip(int weaponViewID)
	{
		//Find the weapon to be equipped
		PhotonView weaponPhotonView = PhotonView.Find(weaponViewID);
		// An unknown view ID ends the call silently. Otherwise the slot comes from the weapon's
		// own weaponSlot, and any weapon already in that slot is dropped first.
		if (weaponPhotonView == null) { return; }

		ReacastWeapon weaponToEquip = weaponPhotonView.GetComponent<ReacastWeapon>();
		int weaponSlotIndex = (int)weaponToEquip.weaponSlot;

		ReacastWeapon currentWeaponInSlot = GetWeapon(weaponSlotIndex);

		if (currentWeaponInSlot)
		{
			//drop current weapon if any
			currentWeaponInSlot.StopFiring();

			//drop weapon rpc call
			int ammo_count = currentWeaponInSlot.ammoCount;
			int weapon_view_id = currentWeaponInSlot.photonView.ViewID;

			photonView.RPC("DropWeapon", RpcTarget.AllBuffered, weapon_view_id, ammo_count);
		}

		currentWeaponInSlot = weaponToEquip;

		//Attach weapon to player
		currentWeaponInSlot.raycastDestination = crossHairTarget;
		currentWeaponInSlot.recoil.playerCamera = playerCamera;
		currentWeaponInSlot.recoil.rigController = rigController;

		//Parent weapon to slot
		currentWeaponInSlot.transform.SetParent(weaponSlots[weaponSlotIndex], false);
		currentWeaponInSlot.activeWeapon = this;

		//change layer for the weapon
		char team_ending = gameObject.tag[gameObject.tag.Length - 1];
		string layerName = $"Weapon{team_ending}";
		SetLayerRecursively(currentWeaponInSlot.transform, layerName);

		//Get weapon ownership
		weaponPhotonView.TransferOwnership(photonView.Owner);
		currentWeaponInSlot.transform.SetParent(weaponSlots[weaponSlotIndex], false);
		currentWeaponInSlot.transform.localPosition = Vector3.zero;
		currentWeaponInSlot.transform.localRotation = Quaternion.identity;

		//sync for all
		currentWeaponInSlot.photonView.RPC("PRC_Equip", RpcTarget.AllBuffered, Vector3.zero, Quaternion.identity);

		//save into the player's equipped weapons
		equiped_weapons[weaponSlotIndex] = currentWeaponInSlot;

		// Kinematic and without a collider, the held weapon follows its slot instead of being
		// moved by physics.
		currentWeaponInSlot.GetComponent<Rigidbody>().isKinematic = true;
		currentWeaponInSlot.GetComponent<BoxCollider>().enabled = false;

		if (photonView.IsMine)
		{
			ammoWidget.gameObject.SetActive(true);
			ammoWidget.Refresh(currentWeaponInSlot.ammoCount);
		}

		//activate weapon
		SetActiveWeapon(weaponToEquip.weaponSlot);
	}

	void SetLayerRecursively(Transform weapon, string layer)
	{
		weapon.gameObject.layer = LayerMask.NameToLayer(layer);

		foreach (Transform child in weapon)
		{
			SetLayerRecursively(child, layer);
		}
	}

	[PunRPC]
	public void DropWeapon(int weaponViewID, int remainingAmmo)
	{
		//Find the weapon to be dropped
		PhotonView weaponPhotonView = PhotonView.Find(weaponViewID);
		// Only the first slot that holds this weapon is cleared. A weapon that is not equipped is
		// still detached and thrown.
		if (weaponPhotonView == null) { return; }

		ReacastWeapon weaponToDrop = weaponPhotonView.GetComponent<ReacastWeapon>();

		//remove from current weapon if there is any
		for (int i = 0; i < equiped_weapons.Length; i++)
		{
			if (equiped_weapons[i] == weaponToDrop)
			{
				equiped_weapons[i] = null;
				break;
			}
		}

		// Actor number 0 releases the weapon from every player.
		weaponPhotonView.TransferOwnership(0);
		weaponToDrop.ammoCount = remainingAmmo;

		//drop the weapon
		weaponToDrop.transform.SetParent(null);

		Rigidbody weaponRigidbody = weaponToDrop.GetComponent<Rigidbody>();

		BoxCollider weaponCollider = weaponToDrop.GetComponent<BoxCollider>();
		weaponCollider.enabled = true;

		//get weapon position and rotation before it was set as kinematic
		Vector3 originalPosition = weaponToDrop.transform.position;
		// Only the yaw is kept, so the weapon lands level, and the constraints below keep X and Z
		// rotation frozen.
		Quaternion yRotation = Quaternion.Euler(0, weaponToDrop.transform.rotation.eulerAngles.y, 0);

		//calculate drop force
		Vector3 dropForce = transform.forward * 1f + Vector3.up * 1f;

		//rigi settings
		weaponToDrop.transform.position = originalPosition;
		weaponToDrop.transform.rotation = yRotation;
		weaponRigidbody.isKinematic = false;
		weaponRigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
		weaponRigidbody.AddForce(dropForce, ForceMode.Impulse);
		StartCoroutine(StopWeapon(weaponToDrop, weaponRigidbody));

		SetLayerRecursively(weaponToDrop.transform, "WeaponOnGround");

		//ammo widget disable
		if (photonView.IsMine)
		{
			// The ammo widget is hidden only on the owning client, but the unarmed trigger below
			// runs on every client that has a rig controller.
			ammoWidget.gameObject.SetActive(false);
		}

		SetTrigger("weapon_unarmed");
	}

	IEnumerator StopWeapon(ReacastWeapon weapon, Rigidbody weaponRigidbody)
	{
		// Polls each frame until speed falls to 0.1 or below. The weapon is then snapped to 0.1
		// above any ground within 10 units below it and turned to face world forward.
		while (weaponRigidbody.velocity.magnitude > 0.1f)
		{
			yield return null;
		}

		//ground the weapon
		RaycastHit hit;
		if (Physics.Raycast(weapon.transform.position, Vector3.down, out hit, 10))
		{
			weapon.transform.position = hit.point + Vector3.up * 0.1f;
		}

		weaponRigidbody.angularVelocity = Vector3.zero;
		weaponRigidbody.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
	}

	void ToggleActiveWeapon()
	{
		// The animator's holster bool decides whether this toggle draws or holsters.
		bool isWeaponHolstered = GetBool("holster_weapon");

		if (isWeaponHolstered)
		{ //activate current weapon
			StartCoroutine(ActivateWeapon(activeWeaponIndex));
		}
		else
		{ //holster current weapon
			StartCoroutine(HolsterWeapon(activeWeaponIndex));
		}
	}

	void SetActiveWeapon(WeaponSlot weaponSlot)
	{
		// With slot 0 active, pressing 2 holsters 0 and then draws 1. Pressing 1 instead gives
		// holsterIdx -1, so nothing is holstered and slot 0 is drawn again.
		int holsterIdx = activeWeaponIndex;
		int activateIdx = (int)weaponSlot;

		if (holsterIdx == activateIdx)
		{
			holsterIdx = -1;
		}

		StartCoroutine(SwitchWeapon(holsterIdx, activateIdx));
	}

	IEnumerator SwitchWeapon(int holsterIndex, int activateIndex)
	{
		// Set before the holster wait, so the animator already holds the new index while the old
		// weapon is put away.
		SetInteger("weapon_index", activateIndex);
		yield return StartCoroutine(HolsterWeapon(holsterIndex));
		yield return StartCoroutine(ActivateWeapon(activateIndex));
		// Updated only after both coroutines finish, so GetActiveWeapon keeps returning the old
		// slot during the switch.
		activeWeaponIndex = activateIndex;
	}

	IEnumerator HolsterWeapon(int index)
	{
		isChangingWeapon = true;
		// isHolstered becomes true even for an empty slot. Only ActivateWeapon on an occupied slot
		// clears it.
		isHolstered = true;

		ReacastWeapon weapon = GetWeapon(index);

		if (weapon)
		{
			SetBool("holster_weapon", true); //animation
			// The pause comes before the state length is read, so the loop measures the state the
			// animator is in after the bool changed.
			yield return new WaitForSeconds(0.1f);

			do
			{
				// Waits one full length of the current state and repeats until normalizedTime
				// reaches 1. A 0.5 s state is waited out in 0.5 s steps.
				yield return new WaitForSeconds(rigController.GetCurrentAnimatorStateInfo(0).length);
			} while (rigController.GetCurrentAnimatorStateInfo(0).normalizedTime < 1);
		}
		isChangingWeapon = false;
	}

	IEnumerator ActivateWeapon(int index)
	{
		isChangingWeapon = true;

		ReacastWeapon weapon = GetWeapon(index);

		if (weapon)
		{
			SetBool("holster_weapon", false); //animation
			// Clearing any pending equip before setting it again means the trigger is set only
			// once.
			ResetTrigger("equip"); //ensure no trigger is active
			SetTrigger("equip"); //drawing a weapon

			if (photonView.IsMine)
			{
				ammoWidget.Refresh(weapon.ammoCount);
			}

			do
			{
				yield return new WaitForSeconds(rigController.GetCurrentAnimatorStateInfo(0).length);
			} while (rigController.GetCurrentAnimatorStateInfo(0).normalizedTime < 1);

			isHolstered = false;
		}
		isChangingWeapon = false;
	}

	// RPC methods to be called over the network

	[PunRPC]
	public void SetFloat(string paramName, float value)
	{
		// Each animator wrapper ignores the call when no rig controller is assigned. Called
		// directly, as in this class, it changes only this client's animator.
		if (rigController == null)
		{
			return;
		}
		rigController.SetFloat(paramName, value);
	}

	[PunRPC]
	public void SetTrigger(string triggerName)
	{
		if (rigController == null)
		{
			return;
		}
		rigController.SetTrigger(triggerName);
	}

	[PunRPC]
	public void SetBool(string paramName, bool value)
	{
		if (rigController == null)
		{
			return;
		}
		rigController.SetBool(paramName, value);
	}

	[PunRPC]
	public void SetInteger(string paramName, int value)
	{
		if (rigController == null)
		{
			return;
		}
		rigController.SetInteger(paramName, value);
	}

	[PunRPC]
	public void ResetTrigger(string paramName)
	{
		if (rigController == null)
		{
			return;
		}
		rigController.ResetTrigger(paramName);
	}

	[PunRPC]
	public bool GetBool(string paramName)
	{
		// Unlike the setters this has no null check, so a missing rigController throws a
		// NullReferenceException.
		return rigController.GetBool(paramName);
	}
}
