/*
 * Checks the game scene from end to end: each test enters a match through helpers inherited from
 * SceneTest (ToGame, Remote, Run, Find), then drives frames, input and RPCs and asserts on
 * players, UI, cameras, audio and room properties. Remote players' copies are fed by calling RPCs
 * and OnPhotonSerializeView directly, with PhotonStream objects built by hand for writing or
 * reading. This lets a test check what one client sends against what another client's copy does
 * with it.
 */
using System.Linq;
using Cinemachine;
using ExitGames.Client.Photon;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class GameTests : SceneTest
{
    static PhotonView View(Component c) => c.GetComponent<PhotonView>();
    /// <summary>
    /// Searches the component's subtree, skipping inactive objects because includeInactive defaults
    /// to false. First throws if no object has that name, so a missing child fails the test at
    /// once.
    /// </summary>
    static T Child<T>(Component c, string name) where T : Component => c.GetComponentsInChildren<T>().First(x => x.name == name);
    static string Text(string name) => Find<TextMeshProUGUI>(name).text;
    /// <summary>
    /// Looked up again on every call, so each assert reads the POV's current axis speeds.
    /// </summary>
    static CinemachinePOV Pov() => Find<CinemachineVirtualCamera>("VirtualCamera").GetCinemachineComponent<CinemachinePOV>();

    static void Kill(Component victim, Component killer)
    {
        // Sends GameplayManager's OnPlayerDeath RPC, buffered to all, with the victim's view id
        // first and the killer's second, in the same way a client reporting a death would.
        Find<PhotonView>("GameplayManager").RPC("OnPlayerDeath", RpcTarget.AllBuffered, View(victim).ViewID, View(killer).ViewID);
    }

    [Fact]
    public void J15_SpawnsPlayerAtItsPointAndMasterSpawnsWeapons()
    {
        Transform player = ToGame("Bob");
        Assert.Equal("Player(Clone)", player.name);
        // The local player lands exactly on PlayerSpawn1, while the rejoin test below only checks
        // for one of the four spawn points.
        Assert.Equal(GameObject.Find("PlayerSpawn1").transform.position, player.position);
        // Assert.Single also fails if the spawn code made more than one weapon.
        ReacastWeapon weapon = Assert.Single(Object.FindObjectsOfType<ReacastWeapon>());
        Assert.Equal(GameObject.Find("WeaponSpawn").transform.position, weapon.transform.position);
    }

    [Fact]
    public void J15_ActorBeyondSpawnPointsSpawnsAtRandomPoint()
    {
        NetworkSide.OpenRoom("room", "Alice").SetCustomProperties(new Hashtable { { "Ready", true } });
        ToMenu();
        // actors 2..4 get used, so the local player rejoins as actor 5
        Run("type InputJoin room", "", "click Join", "wait 2", "join Bob", "join Carl", "leave Bob", "leave Carl", "click Leave", "wait 2", "type InputJoin room", "", "click Join", "wait 2");
        // Two join/leave pairs plus the rejoin push the local actor number past the four spawn
        // points, which is the case this test needs.
        Assert.Equal(5, PhotonNetwork.LocalPlayer.ActorNumber);
        SceneManager.LoadScene("Game");
        Run("wait 2");
        Transform player = (Transform)PhotonNetwork.LocalPlayer.TagObject;
        Assert.Equal("Player(Clone)", player.name);
        // the tag follows the place in the room (second of two players), not the actor number
        Assert.Equal("Player2", player.tag);
        Assert.Contains(player.position, Enumerable.Range(1, 4).Select(i => GameObject.Find("PlayerSpawn" + i).transform.position));
        // Unlike the first test, no weapon appears, because this client did not open the room.
        Assert.Empty(Object.FindObjectsOfType<ReacastWeapon>());
    }

    [Fact]
    public void J16_ScriptsDisabledUntilSceneLoadedOrFirstFrame()
    {
        Transform player = ToGame("Bob");
        // A second player's copy, made for PlayerList[1], stands in for a remote player whose
        // scripts must start disabled.
        GameObject bob = NetworkSide.Instantiate(PhotonNetwork.PlayerList[1], "Player", Vector3.zero, Quaternion.identity);
        Behaviour[] Scripts(Component c) => new Behaviour[] { c.GetComponent<Animator>(), c.GetComponent<Health>(), c.GetComponent<CharacterLocomotion>(), c.GetComponent<CharacterAiming>(), c.GetComponent<ReloadWeapon>(), c.GetComponent<ActiveWeapon>(), c.GetComponent<WallDetection>(), c.GetComponent<ConstraintInStart>(), c.GetComponent<PickupWeapon>() };
        Assert.All(Scripts(player), s => Assert.True(s.enabled));
        // The remote copy's scripts and CharacterController stay off until a frame has run, while
        // the local player's are on at once.
        Assert.All(Scripts(bob.transform), s => Assert.False(s.enabled));
        Assert.Equal((true, false), (player.GetComponent<CharacterController>().enabled, bob.GetComponent<CharacterController>().enabled));
        Run("");
        Assert.All(Scripts(bob.transform), s => Assert.True(s.enabled));
        Assert.True(bob.GetComponent<CharacterController>().enabled);
    }

    [Fact]
    public void J17_CharacterAimingSetsUpPlayer()
    {
        // Sensitivity 0.4 is expected to give a POV max speed of 200 on both axes, the same
        // 500-per-unit ratio that J32 checks with 0.5 and 250.
        PlayerPrefs.SetFloat("CameraSensitivity", 0.4f);
        ToLobby();
        Run("click Ready", "click Start", "");
        Camera main = Find<Camera>("MainCamera"), weapon = Find<Camera>("WeaponCamera");
        // Main field of view is set before the frame so the assert below can show that the weapon
        // camera copies 50 from it.
        main.fieldOfView = 50;
        // so that only CharacterAiming sets the POV speeds
        Find<GameMenuManager>("GameMenuManager").enabled = false;
        Run("");
        Transform player = (Transform)PhotonNetwork.LocalPlayer.TagObject;
        // Every transform under the player gets the player's numbered tag, including bones such as
        // the head.
        Assert.All(player.GetComponentsInChildren<Transform>(), t => Assert.Equal("Player1", t.tag));
        Assert.Equal(LayerMask.NameToLayer("Player1"), player.gameObject.layer);
        // The head is moved to Invisible1, and the main camera's mask below excludes Invisible1,
        // so the local player's own head is hidden from the main camera.
        Assert.Equal(LayerMask.NameToLayer("Invisible1"), Child<Transform>(player, "mixamorig:Head").gameObject.layer);
        // The weapon camera draws only this player's weapon and body layers, and the main camera
        // draws everything else.
        Assert.Equal(LayerMask.GetMask("Weapon1", "Player1"), weapon.cullingMask);
        Assert.Equal(~LayerMask.GetMask("Weapon1", "Player1", "Invisible1"), main.cullingMask);
        Assert.Equal((0.01f, 0.01f, 50f), (main.nearClipPlane, weapon.nearClipPlane, weapon.fieldOfView));
        Assert.Equal((200f, 200f), (Pov().m_HorizontalAxis.m_MaxSpeed, Pov().m_VerticalAxis.m_MaxSpeed));
        Assert.Equal((false, CursorLockMode.Locked), (Cursor.visible, Cursor.lockState));
    }

    [Fact]
    public void J28_TakeDamageHurtsAndShowsHit()
    {
        Transform player = ToGame("Bob");
        GameObject bob = Remote("Bob", new Vector3(0, 0, 5));
        // The RPC is sent with damage 30 and the attacker's view id, as a shot from Bob would send
        // it; health 100 becomes 70 and the bar fill becomes 0.7.
        View(player).RPC("TakeDamage", RpcTarget.All, 30f, View(bob.transform).ViewID);
        Assert.Equal(70f, player.GetComponent<Health>().currentHealth);
        Assert.Equal(0.7f, Find<Image>("HealthBar").fillAmount, 3);
        // The hit overlay starts near half alpha, then fades to between 0.2 and 0.3 after wait 30,
        // and to fully clear after another 31.
        Assert.InRange(Find<Image>("HitEffect").color.a, 0.49f, 0.5f);
        Assert.Equal(("Hit", "HitScream"), (Child<AudioSource>(player, "WeaponSource").lastClip.name, Child<AudioSource>(player, "ScreamSource").lastClip.name));
        // One camera impulse is raised per hit.
        Assert.Equal(1, player.GetComponent<CinemachineImpulseSource>().impulseCount);
        Run("wait 30");
        Assert.InRange(Find<Image>("HitEffect").color.a, 0.2f, 0.3f);
        Run("wait 31");
        Assert.Equal(0f, Find<Image>("HitEffect").color.a);
    }

    [Fact]
    public void J28_HealsAfterDelayUpToMaximum()
    {
        Transform player = ToGame("Bob");
        Health health = player.GetComponent<Health>();
        // Damage is applied straight to Health, with the player's own view id as the source.
        health.TakeDamage(30, View(player).ViewID);
        Run("wait 120");
        health.TakeDamage(10, View(player).ViewID);
        Run("wait 175");
        // 100 − 30 − 10 = 60, so no healing happened during either wait. The second hit therefore
        // restarted the delay before healing.
        Assert.Equal(60f, health.currentHealth);
        Run("wait 65");
        // About 5 points are healed over the next 65 steps, showing that healing is gradual.
        Assert.InRange(health.currentHealth, 64.5f, 65.5f);
        Run("wait 600");
        // Healing stops at the 100 maximum instead of going past it.
        Assert.Equal(100f, health.currentHealth);
    }

    [Fact]
    public void J29_DeathDropsWeaponRanksAndReports()
    {
        Transform player = ToGame("Bob", "Carl");
        GameObject bob = Remote("Bob", new Vector3(0, 0, 5));
        GameObject carl = Remote("Carl", new Vector3(3, 0, 5));
        ReacastWeapon weapon = PickUp();
        // a remote victim's client sends its DieRPC to this client's copy
        View(carl.transform).RPC("DieRPC", RpcTarget.AllBuffered);
        Assert.False(Child<Rigidbody>(carl.transform, "mixamorig:Hips").isKinematic);
        Assert.Equal(LayerMask.NameToLayer("WeaponOnGround"), Child<Transform>(carl.transform, "mixamorig:Head").gameObject.layer);
        Assert.False(carl.GetComponent<CharacterController>().enabled);
        // 150 damage is more than the full 100, so this player dies in one hit.
        View(player).RPC("TakeDamage", RpcTarget.All, 150f, View(bob.transform).ViewID);
        Assert.True(player.GetComponent<Health>().IsDead());
        Assert.True((bool)PhotonNetwork.LocalPlayer.CustomProperties["IsDead"]);
        // The held weapon is unparented and made physical, so it drops.
        Assert.Null(weapon.transform.parent);
        Assert.False(weapon.GetComponent<Rigidbody>().isKinematic);
        Assert.False(Child<Rigidbody>(player, "mixamorig:Hips").isKinematic);
        Assert.Equal(LayerMask.NameToLayer("WeaponOnGround"), Child<Transform>(player, "mixamorig:Head").gameObject.layer);
        Assert.Equal((true, CursorLockMode.None), (Cursor.visible, Cursor.lockState));
        // Only Me is flagged dead in room properties, since Carl's DieRPC alone is not counted.
        // That leaves Bob and Carl alive, so the count reads 2 and the place below is 3rd.
        Assert.Equal("2", Text("AlivePlayers"));
        Assert.Contains("Bob</color> убил <color=red>Me", Text("KillFeed"));
        Run("wait 61");
        Assert.Equal(("3-е место!", true), (GameManager.Instance.placeText.text, GameManager.Instance.placeText.gameObject.activeSelf));
        Assert.True(GameManager.Instance.loseUI.activeSelf);
        Assert.Equal(0.5f, Find<Image>("Background").color.a, 3);
        // After the delay the camera's look-at point is expected at this fixed spot above and
        // behind the body.
        Assert.Equal(new Vector3(0, 2.6f, -2), Child<Transform>(player, "CameraLookAt").position);
    }

    [Fact]
    public void J30_LastAliveWinsAndAllReturnToLobby()
    {
        Transform player = ToGame("Bob");
        // With only two players, killing Bob leaves Me as the last one alive.
        Kill(Remote("Bob", new Vector3(0, 0, 5)).transform, player);
        Assert.Equal("Me победил!", Text("VictoryText"));
        Assert.True(GameManager.Instance.winUi.activeSelf);
        // The countdown starts at 10; the scene is still Game after wait 590 and is Lobby after 15
        // more.
        Assert.Contains(">10<", Text("Countdown"));
        Run("wait 590");
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Run("wait 15");
        Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void J30_NoneAliveIsDraw()
    {
        Transform player = ToGame("Bob");
        GameObject bob = Remote("Bob", new Vector3(0, 0, 5));
        Kill(bob.transform, player);
        // Both players are dead after the second kill, so no one is left and the draw text is
        // shown.
        Kill(player, bob.transform);
        Assert.Equal("Никто не выжил!", Text("VictoryText"));
    }

    [Fact]
    public void J30_LeavingPlayerTriggersWinnerCheck()
    {
        Transform player = ToGame("Bob", "Carl");
        GameObject bob = Remote("Bob", new Vector3(0, 0, 5));
        Kill(Remote("Carl", new Vector3(3, 0, 5)).transform, bob.transform);
        // Carl's death still leaves Me and Bob alive, so there is no winner yet.
        Assert.False(GameManager.Instance.winUi.activeSelf);
        // Bob leaving the room, without dying, must run the same last-alive check.
        Run("leave Bob");
        Assert.Equal("Me победил!", Text("VictoryText"));
    }

    [Fact]
    public void J31_DisconnectLoadsMenu()
    {
        ToGame("Bob");
        // One extra frame after the click lets the disconnect and the Menu load finish before the
        // asserts.
        Run("click Leave", "");
        Assert.False(PhotonNetwork.InRoom);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void J32_PauseMenuAndSettings()
    {
        PlayerPrefs.SetFloat("MasterVolume", 0.5f);
        ToGame("Bob");
        GameMenuManager menu = Find<GameMenuManager>("GameMenuManager");
        AudioMixer mixer = menu.audioMixer;
        Assert.Equal(0.5f, Find<Slider>("MasterVolume").value);
        Assert.True(mixer.GetFloat("MasterVolume", out float master));
        // A stored volume of 0.5 maps to 20·log10(0.5) ≈ −6.02 dB on the mixer.
        Assert.Equal(-6.02f, master, 2);
        Run("set StepsVolume 0.1", "set Sensitivity 0.5");
        Assert.True(mixer.GetFloat("StepsVolume", out float steps));
        // The slider value 0.1 gives 20·log10(0.1) = −20 dB and is saved to PlayerPrefs.
        // Sensitivity 0.5 is saved and gives a POV speed of 500 × 0.5 = 250.
        Assert.Equal((-20f, 0.1f, 0.5f, 250f), ((float)System.Math.Round(steps, 3), PlayerPrefs.GetFloat("StepsVolume"), PlayerPrefs.GetFloat("CameraSensitivity"), Pov().m_HorizontalAxis.m_MaxSpeed));
        // Escape opens the pause menu and frees the cursor.
        Run("Escape");
        Assert.Equal((true, true, CursorLockMode.None), (menu.menuPanel.activeSelf, Cursor.visible, Cursor.lockState));
        Run("click Settings");
        Assert.Equal((true, false), (menu.settingsPanel.activeSelf, menu.menuPanel.activeSelf));
        // After one frame in settings, Escape closes both panels and locks and hides the cursor
        // again.
        Run("", "Escape");
        Assert.Equal((false, false, false, CursorLockMode.Locked), (menu.menuPanel.activeSelf, menu.settingsPanel.activeSelf, Cursor.visible, Cursor.lockState));
    }

    [Fact]
    public void J33_WheelChangesTimeScaleWithinBounds()
    {
        ToGame("Bob");
        Run("Mouse_ScrollWheel=-1");
        // One wheel step down takes 0.1 off the time scale: 1 → 0.9. The fixed step follows it:
        // 0.02 × 0.9 = 0.018.
        Assert.Equal(0.9f, Time.timeScale, 3);
        Assert.Equal(0.018f, Time.fixedDeltaTime, 4);
        Assert.Equal("Time Scale : 0.9", Text("TimeScale"));
        Run(Enumerable.Repeat("Mouse_ScrollWheel=-1", 15).ToArray());
        // Fifteen more steps would go to −0.6, but the scale stops near 0.1.
        Assert.InRange(Time.timeScale, 0.09f, 0.11f);
        Run(Enumerable.Repeat("Mouse_ScrollWheel=1", 15).ToArray());
        // Fifteen steps up would reach 1.6, but the scale stops at 1.
        Assert.InRange(Time.timeScale, 0.999f, 1.001f);
        Run("Mouse_ScrollWheel=-1", "Mouse_ScrollWheel=-1");
        // Quitting puts the time scale and the fixed step back to 1 and 0.02, even after two steps
        // down.
        Application.Quit();
        Assert.Equal((1f, 0.02f), (Time.timeScale, Time.fixedDeltaTime));
    }

    [Fact]
    public void J34_OneCameraLookAtSetsShoulderOffsets()
    {
        ToGame("Bob");
        CameraLookAt first = CameraLookAt.Instance;
        SceneManager.LoadScene("Game");
        Run("wait 2");
        // Reloading the scene must not leave a second CameraLookAt; the first instance is the one
        // that survives.
        Assert.Same(first, Assert.Single(Object.FindObjectsOfType<CameraLookAt>()));
        ParentConstraint constraint = first.GetComponent<ParentConstraint>();
        Run("click Shoulder2");
        // Shoulder2 puts the camera's translation offset 0.5 to the left, and Shoulder1 puts it
        // 0.5 to the right.
        Assert.Equal(new Vector3(-0.5f, 0, 0), constraint.GetTranslationOffset(0));
        Run("click Shoulder1");
        Assert.Equal(new Vector3(0.5f, 0, 0), constraint.GetTranslationOffset(0));
    }

    [Fact]
    public void J35_AimTargetSyncsToRemoteCopy()
    {
        Transform player = ToGame("Bob");
        ConstraintInStart local = player.GetComponent<ConstraintInStart>();
        ConstraintInStart remote = Remote("Bob", new Vector3(0, 0, 30)).GetComponent<ConstraintInStart>();
        Run("");
        Assert.Same(local.cameraLookAt, Find<CinemachineVirtualCamera>("VirtualCamera").Follow);
        Assert.Equal(GameObject.Find("AimLookAt").transform.position, local.aimLookAtFollow.position);
        // A writing stream records what the local player sends: its aim target position, then its
        // rotation.
        PhotonStream stream = new PhotonStream(true, null);
        local.OnPhotonSerializeView(stream, default);
        object[] data = stream.ToArray();
        Assert.Equal(new object[] { local.aimLookAtFollow.position, local.aimLookAtFollow.rotation }, data);
        remote.OnPhotonSerializeView(new PhotonStream(false, data), default);
        float before = Vector3.Distance(remote.aimLookAtFollow.position, local.aimLookAtFollow.position);
        Run("");
        // One frame closes 10–20% of the gap, so the remote copy moves toward the received target
        // instead of jumping to it.
        Assert.InRange(Vector3.Distance(remote.aimLookAtFollow.position, local.aimLookAtFollow.position), before * 0.8f, before * 0.9f);
        Run("wait 120");
        // After wait 120 the copy matches the target to within 0.01.
        Assert.Equal(0f, Vector3.Distance(remote.aimLookAtFollow.position, local.aimLookAtFollow.position), 2);
    }

    [Fact]
    public void J36_AnimationCodePlaysAndSyncs()
    {
        Transform player = ToGame("Bob");
        AnimationSync local = player.GetComponent<AnimationSync>();
        AnimationSync remote = Remote("Bob", new Vector3(0, 0, 5)).GetComponent<AnimationSync>();
        // The stream holds a code, a weapon index and a flag; reading code 6 with index 1 sets
        // weapon_index to 1 on the remote copy.
        remote.OnPhotonSerializeView(new PhotonStream(false, new object[] { 6, 1, false }), default);
        Assert.Equal(1, remote.rigController.GetInteger("weapon_index"));
        local.SetAnimation(6, 1);
        local.SetAnimation(7);
        local.SetAnimation(10, -1, true);
        local.SetAnimation(1);
        local.SetAnimation(11);
        // Each call leaves its effect on the animator, so the earlier codes' trigger and bools are
        // still set after later calls.
        Assert.Equal((1, true, true, true, true), (local.rigController.GetInteger("weapon_index"), local.rigController.IsTriggerSet("equip"), local.rigController.GetBool("isClipping"), local.rigController.GetBool("holster_weapon"), local.isHolstered));
        PhotonStream stream = new PhotonStream(true, null);
        local.OnPhotonSerializeView(stream, default);
        // Only the last code, 11, is sent, and its index is −1 because SetAnimation(11) was given
        // no index.
        Assert.Equal(new object[] { 11, -1, false }, stream.ToArray());
        remote.SetAnimation(4);
        // Calling SetAnimation on a remote copy has no effect; only the stream drives it.
        Assert.False(remote.rigController.IsTriggerSet("reload_weapon"));
        remote.OnPhotonSerializeView(new PhotonStream(false, new object[] { 4, -1, false }), default);
        Assert.True(remote.rigController.IsTriggerSet("reload_weapon"));
        // the same code again, as the stream repeats it, does not set the trigger again
        remote.rigController.ResetTrigger("reload_weapon");
        remote.OnPhotonSerializeView(new PhotonStream(false, new object[] { 4, -1, false }), default);
        // The trigger was reset by hand, so this shows that a code equal to the last one received
        // is skipped.
        Assert.False(remote.rigController.IsTriggerSet("reload_weapon"));

        PickUp();
        Run("R", "Vertical=1", "Vertical=1", "Vertical=1");
        stream = new PhotonStream(true, null);
        local.OnPhotonSerializeView(stream, default);
        // After R, code 4 is still what is sent, even with three frames of forward input after it.
        Assert.Equal(new object[] { 4, -1, false }, stream.ToArray());
    }

    [Fact]
    public void J37_StepSoundAndMixerGroups()
    {
        Transform player = ToGame("Bob");
        AudioSource steps = Child<AudioSource>(player, "StepsSource");
        // SendMessage calls OnTriggerEnter on the foot's scripts, as a physics contact with the
        // Ground collider would.
        Child<Transform>(player, "LeftFoot").gameObject.SendMessage("OnTriggerEnter", Find<Collider>("Ground"));
        Assert.Equal(("Step", 0.5f, 1), (steps.lastClip.name, steps.lastVolume, steps.playCount));
        // Touching the player's own hips plays no step, so the play count stays at 1.
        Child<Transform>(player, "RightFoot").gameObject.SendMessage("OnTriggerEnter", Child<Collider>(player, "mixamorig:Hips"));
        Assert.Equal(1, steps.playCount);
        // The sources are routed to mixer groups in the order Steps, Weapon, Scream.
        Assert.Equal(new[] { "Steps", "Weapon", "Scream" }, player.GetComponent<AudioManagerPlayer>().audioSources.Select(s => s.outputAudioMixerGroup.name));
    }

    [Fact]
    public void J37_RemoteSoundVolumeFallsWithDistance()
    {
        Transform player = ToGame("Bob");
        GameObject bob = Remote("Bob", new Vector3(0, 0, 5));
        Run("");
        // the sounds of this client's player, as Bob's copy plays them on another client
        float Volume(string clip, float distance, string source)
        {
            player.GetComponent<AudioManagerPlayer>().PlaySound(clip, player.position + new Vector3(distance, 0, 0));
            // Serializes the local player into Bob's copy, which plays the sound at a volume set
            // by its distance from that copy.
            Serialize(player, bob.transform);
            return Child<AudioSource>(bob.transform, source).lastVolume;
        }
        // Steps play at full volume at 3 units, half volume at 15 and are silent at 30.
        Assert.Equal(1f, Volume("Step", 3, "StepsSource"));
        Assert.Equal(0.5f, Volume("Step", 15, "StepsSource"), 3);
        Assert.Equal(0f, Volume("Step", 30, "StepsSource"));
        // The fire sound carries further than steps: at 30 units it is still 1 − 25/45 ≈ 0.44, and
        // it is silent only at 51.
        Assert.Equal(1 - 25 / 45f, Volume("AS_Fire", 30, "WeaponSource"), 3);
        Assert.Equal(0f, Volume("AS_Fire", 51, "WeaponSource"));
        // a sound is sent once
        Serialize(player, bob.transform);
        // Both fire calls played, one of them at volume 0, and this extra serialize with no new
        // sound added no third play.
        Assert.Equal(2, Child<AudioSource>(bob.transform, "WeaponSource").playCount);
    }

    [Fact]
    public void J38_PointsAtAimTargetUnlessTooClose()
    {
        ToGame("Bob");
        // the crosshair target settles in the first frame after the cameras
        Run("");
        Transform pointer = GameObject.Find("PointAtAimTarget").transform;
        Transform target = GameManager.Instance.crossHairTarget;
        // The target lies +5 on x and +5 on z from the pointer, so the pointer should turn to a
        // yaw of atan2(5, 5) = 45°.
        pointer.position = target.position - new Vector3(5, 0, 5);
        Run("");
        Assert.Equal(45f, pointer.rotation.eulerAngles.y, 2);
        // This offset would give a yaw of 135°, but the pointer is too close to the target and
        // keeps its 45° rotation.
        pointer.position = target.position - new Vector3(0.05f, 0, -0.05f);
        Run("");
        Assert.Equal(45f, pointer.rotation.eulerAngles.y, 2);
    }
}
