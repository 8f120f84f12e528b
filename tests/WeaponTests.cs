/*
 * Checks the in-game shooter: aiming, moving and sprinting, the crosshair target, picking up,
 * firing and recoil, bullets hitting players or the world, ricochet, reloading, holstering,
 * dropping and wall detection. Tests enter the game with ToGame, optionally with a remote player,
 * and equip the ground weapon with PickUp. They feed per-frame input lines through Run and read
 * back transforms, Animator parameters, Rig weights, ammo counts and counters such as emitCount
 * and playCount. Hold repeats one input line for a number of frames, so the durations below count
 * frames. DamageRecorder captures TakeDamage arguments on a remote player so the damage sent can
 * be checked.
 */
using System.Linq;
using Cinemachine;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using Xunit;

public class WeaponTests : SceneTest
{
    /// <summary>
    /// Added to a hit player's object, this receives the TakeDamage RPC and keeps the last
    /// arguments. The damage field stays 0 if the RPC is never called, which the shield test relies
    /// on.
    /// </summary>
    class DamageRecorder : MonoBehaviour
    {
        public float damage;
        public int shooter;

        [PunRPC]
        public void TakeDamage(float damage, int shooter)
        {
            this.damage = damage;
            this.shooter = shooter;
        }
    }

    static void Hold(string line, int frames)
    {
        Run(Enumerable.Repeat(line, frames).ToArray());
    }

    static Animator Rig(Transform player)
    {
        return player.GetComponent<ActiveWeapon>().rigController;
    }

    static AudioSource WeaponSource(Transform player)
    {
        // Weapon sounds such as firing, hits and reloading are expected on the player's second
        // audio source.
        return player.GetComponent<AudioManagerPlayer>().audioSources[1];
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        // Positions come from physics and per-frame movement, so they are compared within 0.05
        // units instead of exactly.
        Assert.True(Vector3.Distance(expected, actual) < 0.05f, $"{expected} != {actual}");
    }

    static void AddWall(Vector3 position, Vector3 size)
    {
        BoxCollider wall = new GameObject("Wall2").AddComponent<BoxCollider>();
        wall.transform.position = position;
        wall.size = size;
        // The Wall layer is set so this collider counts as a wall in the ricochet and
        // wall-detection tests.
        wall.gameObject.layer = LayerMask.NameToLayer("Wall");
    }

    [Fact]
    public void J18_AimTurnsAndRaisesRig()
    {
        Transform player = ToGame();
        PickUp();
        Rig aimLayer = player.GetComponentInChildren<Rig>();
        GameObject dot = GameManager.Instance.dot;
        // The camera's horizontal axis is set to 90 degrees, and holding Fire2 must turn the
        // player to that yaw.
        GameManager.Instance.virtualCamera.GetCinemachineComponent<CinemachinePOV>().m_HorizontalAxis.Value = 90;
        Hold("Fire2", 10);
        Assert.InRange(player.eulerAngles.y, 89, 91);
        // After 10 frames the aim layer is only partly raised and the dot is still shown. After 20
        // frames the layer is fully raised and the dot is hidden.
        Assert.InRange(aimLayer.weight, 0.5f, 0.99f);
        Assert.True(dot.activeSelf);
        Hold("Fire2", 10);
        Assert.Equal(1, aimLayer.weight);
        Assert.False(dot.activeSelf);
        Run("wait 5");
        // Once aiming is released the weight falls back and the dot returns.
        Assert.InRange(aimLayer.weight, 0.01f, 0.8f);
        Assert.True(dot.activeSelf);
    }

    [Fact]
    public void J19_MoveAndSprint()
    {
        Transform player = ToGame();
        Hold("Horizontal=1", 60);
        // 60 frames of strafing cover 2 units without sprinting.
        Near(new Vector3(2, 0, 0), player.position);
        Assert.False(Rig(player).GetBool("isSprinting"));
        Hold("Vertical=1 LeftShift", 60);
        // 60 frames forward with LeftShift cover 5 units, 2.5 times the walking distance.
        Near(new Vector3(2, 0, 5), player.position);
        Assert.True(Rig(player).GetBool("isSprinting"));
    }

    [Fact]
    public void J19_NoSprintWhileFiring()
    {
        Transform player = ToGame();
        PickUp();
        Run("Fire1");
        // The previous Fire1 frame has already started firing, so the shift is ignored. 30 frames
        // then cover 1 unit, which is walking pace (2 per 60 frames).
        Hold("Fire1 LeftShift Vertical=1", 30);
        Near(new Vector3(0, 0, 1), player.position);
        Assert.False(Rig(player).GetBool("isSprinting"));
    }

    [Fact]
    public void J20_CrosshairTargetFollowsCameraRay()
    {
        ToGame("Bob");
        PickUp();
        Transform target = GameManager.Instance.crossHairTarget;
        // With nothing in the way, the target sits 9.9 ahead at eye height 1.6. With Bob at z 5 it
        // moves to the hit point on Bob at 4.88.
        Near(new Vector3(0, 1.6f, 9.9f), target.position);
        Remote("Bob", new Vector3(0, 0, 5));
        Run("wait 1");
        Near(new Vector3(0, 1.6f, 4.88f), target.position);
        // nothing is hit looking up: the target goes to the far clip plane
        GameManager.Instance.virtualCamera.GetCinemachineComponent<CinemachinePOV>().m_VerticalAxis.Value = -60;
        Run("wait 2");
        Transform camera = GameManager.Instance.mainCamera.transform;
        Near(camera.position + camera.forward * 1000, target.position);
    }

    [Fact]
    public void J21_PickUpEquipsWeapon()
    {
        Transform player = ToGame();
        ReacastWeapon weapon = PickUp();
        // Picking up parents the weapon to the first slot at zero offset, moves it to the Weapon1
        // layer and gives ownership to the local player. It also freezes the weapon's physics and
        // collider, shows 30 rounds and fires the equip trigger.
        Assert.Equal(player.GetComponent<ActiveWeapon>().weaponSlots[0], weapon.transform.parent);
        Assert.Equal(Vector3.zero, weapon.transform.localPosition);
        Assert.Equal(LayerMask.NameToLayer("Weapon1"), weapon.gameObject.layer);
        Assert.Equal(PhotonNetwork.LocalPlayer, weapon.photonView.Owner);
        Assert.True(weapon.GetComponent<Rigidbody>().isKinematic);
        Assert.False(weapon.GetComponent<BoxCollider>().enabled);
        Assert.True(GameManager.Instance.ammoWidget.gameObject.activeSelf);
        Assert.Equal("30", GameManager.Instance.ammoWidget.ammoText.text);
        Assert.Equal(weapon, player.GetComponent<ActiveWeapon>().GetActiveWeapon());
        Assert.True(Rig(player).IsTriggerSet("equip"));
    }

    [Fact]
    public void J22_FireShootsAtFireRate()
    {
        Transform player = ToGame();
        ReacastWeapon weapon = PickUp();
        CinemachinePOV pov = GameManager.Instance.virtualCamera.GetCinemachineComponent<CinemachinePOV>();
        Vector2 before = new Vector2(pov.m_HorizontalAxis.Value, pov.m_VerticalAxis.Value);
        Hold("Fire1", 60);
        // Shots are counted from the ammo spent out of a full 30. 60 frames of fire give 12 or 13,
        // depending on whether a shot lands on the boundary frame.
        int shots = 30 - weapon.ammoCount;
        Assert.InRange(shots, 12, 13);
        Assert.Equal(weapon.ammoCount.ToString(), GameManager.Instance.ammoWidget.ammoText.text);
        // Every shot emits one muzzle flash and plays the AS_Fire clip once, and layer 1 of the
        // rig plays the recoil state.
        Assert.Equal(shots, weapon.muzzleFlesh[0].emitCount);
        Assert.Equal(shots, WeaponSource(player).playCount);
        Assert.Equal("AS_Fire", WeaponSource(player).lastClip.name);
        Assert.Equal("weapon_recoil_rifle", Rig(player).GetPlayedState(1));
        Assert.True(pov.m_VerticalAxis.Value < -10);

        // once the burst's recoil has ended, the axes have moved by all its steps; StartFiring restarts the
        // pattern after the first shot
        Run("wait 10");
        Vector2[] pattern = weapon.recoil.recoilPattern;
        // The sum starts with pattern[0] for the first shot, then adds one step per later shot,
        // wrapping modulo the pattern length. For 12 shots and a 5-step pattern that gives p0,
        // then p0 p1 p2 p3 p4 p0 p1 p2 p3 p4 p0.
        Vector2 steps = pattern[0];
        for (int i = 0; i < shots - 1; i++)
        {
            steps += pattern[i % pattern.Length];
        }
        // The comparison to three decimals means each step must be applied in full, with no
        // partial step left over.
        Assert.Equal(steps.x, pov.m_HorizontalAxis.Value - before.x, 3);
        Assert.Equal(steps.y, pov.m_VerticalAxis.Value - before.y, 3);
    }

    [Fact]
    public void J22_NoShotWithoutAmmo()
    {
        Transform player = ToGame();
        ReacastWeapon weapon = PickUp();
        // With ammo set to zero, holding fire must not decrement the count, flash or play a sound.
        weapon.ammoCount = 0;
        Hold("Fire1", 30);
        Assert.Equal(0, weapon.ammoCount);
        Assert.Equal(0, weapon.muzzleFlesh[0].emitCount);
        Assert.Equal(0, WeaponSource(player).playCount);
    }

    [Fact]
    public void J23_BulletsHitEnemyOrWorld()
    {
        Transform player = ToGame("Bob");
        GameObject bob = Remote("Bob", new Vector3(0, 0, 5));
        DamageRecorder recorder = bob.AddComponent<DamageRecorder>();
        ReacastWeapon weapon = PickUp();
        Run("Fire1", "wait 2");
        // A hit on Bob sends 23 damage with the shooter's player view ID, raises the hit marker's
        // alpha and plays Hit. A player hit emits no world hit effect.
        Assert.Equal(23, recorder.damage);
        Assert.Equal(player.GetComponent<PhotonView>().ViewID, recorder.shooter);
        Assert.InRange(GameManager.Instance.hitMarkers[0].color.a, 0.5f, 1);
        Assert.Equal("Hit", WeaponSource(player).lastClip.name);
        Assert.Equal(0, weapon.hitEffect.emitCount);

        // Moving Bob out of the line makes the next bullet hit the world at z 9.9, which emits one
        // hit effect.
        bob.transform.position = new Vector3(20, 0, 5);
        Run("Fire1", "wait 30");
        Assert.Equal(1, weapon.hitEffect.emitCount);
        Assert.Equal(9.9f, weapon.hitEffect.transform.position.z, 2);
    }

    [Fact]
    public void J23_OnlyShootersClientSendsDamage()
    {
        Transform player = ToGame("Bob");
        GameObject bob = Remote("Bob", new Vector3(3, 0, 5));
        // The ground weapon is taken without PickUp so that Bob can equip it through his own Equip
        // RPC. That makes it Bob's weapon on this client.
        ReacastWeapon weapon = Object.FindObjectsOfType<ReacastWeapon>().First();
        Run("");
        bob.GetComponent<PhotonView>().RPC("Equip", RpcTarget.All, weapon.photonView.ViewID);
        // Bob's shot at this client's player, which this client simulates too
        weapon.photonView.RPC("RPC_Fire", RpcTarget.All, new Vector3(0, 1, 3), new Vector3(0, 0, -1000));
        // A 0.02 step advances the bullet this client simulates. Health stays 100 because this
        // client did not fire the shot.
        weapon.photonView.RPC("UpdateBullets", RpcTarget.All, 0.02f);
        Assert.Equal(100f, player.GetComponent<Health>().currentHealth);
    }

    [Fact]
    public void J23_RicochetBouncesUpToBounceCount()
    {
        ToLobby();
        // Ricochet is chosen in the lobby before Start, so the mode is set for the game scene.
        Run("set RicochetMode true", "click Ready", "click Start", "wait 2");
        ReacastWeapon weapon = PickUp();
        // A wall behind the player keeps the ricocheting bullet bouncing. Every impact emits one
        // hit effect, so a bullet stopped after bounce bounces emits bounce + 1.
        AddWall(new Vector3(0, 1.5f, -3), new Vector3(10, 10, 0.2f));
        Run("Fire1", "wait 30");
        Assert.Equal(weapon.bounce + 1, weapon.hitEffect.emitCount);
    }

    [Fact]
    public void J23_OtherEnemyColliderIsWorldHit()
    {
        ToGame("Bob");
        GameObject bob = Remote("Bob", new Vector3(0, 0, 5));
        DamageRecorder recorder = bob.AddComponent<DamageRecorder>();
        GameObject shield = new GameObject("Shield");
        shield.transform.SetParent(bob.transform, false);
        // The shield sits at Bob's z 5 minus 1, so z 4. Its default unit-size box puts the front
        // face at 3.5, in front of Bob.
        shield.transform.localPosition = new Vector3(0, 1.5f, -1);
        shield.AddComponent<BoxCollider>();
        ReacastWeapon weapon = PickUp();
        Run("Fire1", "wait 2");
        // A collider on Bob that is not his hit collider counts as a world hit: one effect at 3.5
        // and no damage.
        Assert.Equal(1, weapon.hitEffect.emitCount);
        Assert.Equal(3.5f, weapon.hitEffect.transform.position.z, 2);
        Assert.Equal(0, recorder.damage);
    }

    [Fact]
    public void J24_ReloadRefillsAmmo()
    {
        Transform player = ToGame();
        ReacastWeapon weapon = PickUp();
        ReloadWeapon reload = player.GetComponent<ReloadWeapon>();
        Hold("Fire1", 10);
        Run("Fire1 R");
        int ammo = weapon.ammoCount;
        Assert.True(reload.isReloading);
        // Pressing R while firing starts the reload, fires reload_weapon and plays AS_Reload.
        Assert.True(Rig(player).IsTriggerSet("reload_weapon"));
        Assert.Equal("AS_Reload", WeaponSource(player).lastClip.name);
        Hold("Fire1 Fire2", 10);
        // During the reload, firing and aiming are ignored: ammo holds and the aim rig weight
        // stays 0.
        Assert.Equal(ammo, weapon.ammoCount);
        Assert.Equal(0, player.GetComponentInChildren<Rig>().weight);
        // Fire1 released during the reload
        Run("");
        // The animation events drive the reload. Detaching hides the magazine, and attaching shows
        // it, refills to 30, updates the widget and ends the reload.
        Run("anim detach_magazine");
        Assert.False(weapon.magazine.activeSelf);
        Run("anim attach_magazine");
        Assert.True(weapon.magazine.activeSelf);
        Assert.Equal(30, weapon.ammoCount);
        Assert.Equal("30", GameManager.Instance.ammoWidget.ammoText.text);
        Assert.False(reload.isReloading);
        Assert.False(Rig(player).IsTriggerSet("reload_weapon"));
        Run("wait 10");
        // Because Fire1 was released during the reload, no shots resume after it.
        Assert.Equal(30, weapon.ammoCount);
    }

    [Fact]
    public void J25_HolsterAndSwitch()
    {
        Transform player = ToGame();
        PickUp();
        ActiveWeapon active = player.GetComponent<ActiveWeapon>();
        Animator rig = Rig(player);
        // X toggles the holster on and off.
        Run("X", "wait 3");
        Assert.True(rig.GetBool("holster_weapon"));
        Assert.True(active.isHolstered);
        Run("X", "wait 3");
        Assert.False(rig.GetBool("holster_weapon"));
        Assert.False(active.isHolstered);
        // The trigger is cleared first so that finding it set afterwards proves Alpha1 fired a new
        // equip.
        rig.ResetTrigger("equip");
        Run("Alpha1", "wait 30");
        Assert.Equal(0, rig.GetInteger("weapon_index"));
        Assert.True(rig.IsTriggerSet("equip"));
        Assert.NotNull(active.GetActiveWeapon());
        Run("Alpha2", "wait 30");
        // Alpha2 selects slot 1, which holds no weapon, so the rig holsters and there is no active
        // weapon.
        Assert.Equal(1, rig.GetInteger("weapon_index"));
        Assert.True(rig.GetBool("holster_weapon"));
        Assert.Null(active.GetActiveWeapon());
    }

    [Fact]
    public void J26_DropWeapon()
    {
        Transform player = ToGame();
        ReacastWeapon weapon = PickUp();
        Hold("Fire1", 10);
        int ammo = weapon.ammoCount;
        // V drops the weapon: it is unparented, physics and the collider come back, it is thrown
        // with velocity (0, 1, 1), and it moves to the WeaponOnGround layer with its ammo kept.
        Run("V");
        Rigidbody body = weapon.GetComponent<Rigidbody>();
        Assert.Null(weapon.transform.parent);
        Assert.False(body.isKinematic);
        Assert.True(weapon.GetComponent<BoxCollider>().enabled);
        Near(new Vector3(0, 1, 1), body.velocity);
        Assert.Equal(LayerMask.NameToLayer("WeaponOnGround"), weapon.gameObject.layer);
        Assert.Equal(ammo, weapon.ammoCount);
        Assert.False(GameManager.Instance.ammoWidget.gameObject.activeSelf);
        Assert.Null(player.GetComponent<ActiveWeapon>().GetActiveWeapon());
        Run("wait 120");
        // After 120 frames the dropped weapon rests at height 0.1, motionless and upright.
        Assert.Equal(0.1f, weapon.transform.position.y, 3);
        Assert.Equal((Vector3.zero, Quaternion.identity), (body.velocity, weapon.transform.rotation));
    }

    [Fact]
    public void J27_WallBlocksFiringAndAiming()
    {
        Transform player = ToGame();
        ReacastWeapon weapon = PickUp();
        WallDetection detection = player.GetComponent<WallDetection>();
        Run("Fire1");
        Assert.True(weapon.isFiring);
        // The wall is added after firing has started, 0.5 ahead at eye height. One frame with it
        // in place comes before the ammo is sampled.
        AddWall(new Vector3(0, 1.6f, 0.5f), new Vector3(1, 1, 0.1f));
        Run("Fire1 Fire2");
        int ammo = weapon.ammoCount;
        Hold("Fire1 Fire2", 20);
        // Near a wall the rig clips, firing stops, no ammo is spent, and aiming cannot raise the
        // rig weight above 0.
        Assert.True(detection.isNearWall);
        Assert.True(Rig(player).GetBool("isClipping"));
        Assert.False(weapon.isFiring);
        Assert.Equal(ammo, weapon.ammoCount);
        Assert.Equal(0, player.GetComponentInChildren<Rig>().weight);
    }
}
