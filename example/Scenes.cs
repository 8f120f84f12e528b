// The engine's part of the scenes and prefabs: what the Unity editor would hold in scene and prefab
// files, composed in code with the scripts of src/ and blank placeholders for art. The program and
// the tests both build on it.
using System.Reflection;
using Cinemachine;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Animations.Rigging;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds every scene's objects, and through Instantiate and Destroy it also serves as Photon's
/// prefab pool, so networked prefabs come from the same builders.
/// </summary>
public class Scenes : IPunPrefabPool
{
    // Registers the scenes with the engine and the prefabs with Photon, as a build's scene list and
    // resources would.
    public static void Register()
    {
        EngineHost.RegisterScene("Connect", BuildConnect);
        EngineHost.RegisterScene("Menu", BuildMenu);
        EngineHost.RegisterScene("Lobby", BuildLobby);
        EngineHost.RegisterScene("Game", BuildGame);
        // PhotonNetwork.Instantiate logs an error and returns null until this pool is set, so
        // Register must run before any scene spawns networked objects.
        PhotonNetwork.PrefabPool = new Scenes();
    }

    public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
    {
        // Any id other than Player or Weapon builds a lobby player, so a misspelled name still
        // yields a LobbyPlayer. The object comes back inactive, and PhotonNetwork sets its view ID
        // and owner before activating it, so its components see both when they first run.
        GameObject instance = prefabId switch
        {
            "Player" => BuildPlayer(),
            "Weapon" => BuildWeapon(),
            _ => BuildLobbyPlayer(),
        };
        instance.transform.position = position;
        instance.transform.rotation = rotation;
        return instance;
    }

    public void Destroy(GameObject gameObject)
    {
        // Nothing is kept for reuse: a returned object is destroyed, and the next Instantiate
        // builds a fresh one.
        Object.Destroy(gameObject);
    }

    static void BuildConnect()
    {
        Add<ConnectToServer>("ConnectToServer");
    }

    static void BuildMenu()
    {
        // Fields are filled in directly, as the inspector would do. Every button and slider is
        // bound to this scene's own MenuManager or SettingsManager.
        MenuManager menu = Add<MenuManager>("MenuManager");
        menu.inputCreate = Add<TMP_InputField>("InputCreate");
        menu.inputJoin = Add<TMP_InputField>("InputJoin");
        menu.inputNickname = Add<TMP_InputField>("InputNickname");
        // Create and Join are stored in the menu's fields, while Exit is only wired to its
        // handler.
        menu.createRoomButton = AddButton("Create", menu.CreateRoom);
        menu.joinRoomButton = AddButton("Join", menu.JoinRoom);
        AddButton("Exit", menu.Exit);

        SettingsManager settings = Add<SettingsManager>("SettingsManager");
        // AddSlider discards the slider's new value, so each handler takes no argument. The slider
        // itself is stored in the field on the same line.
        settings.sensitivitySlider = AddSlider("Sensitivity", settings.OnSensitivityChanged);
        settings.masterVolumeSlider = AddSlider("MasterVolume", settings.OnMasterVolumeChanged);
        settings.stepsVolumeSlider = AddSlider("StepsVolume", settings.OnStepsVolumeChanged);
        settings.weaponVolumeSlider = AddSlider("WeaponVolume", settings.OnWeaponVolumeChanged);
        settings.screamVolumeSlider = AddSlider("ScreamVolume", settings.OnScreamVolumeChanged);
        settings.settingsButton = AddButton("Settings", settings.ActiveSettingsPanel);
        settings.settingsPanel = AddHidden("SettingsPanel");
        settings.menuPanel = AddHidden("MenuPanel");
    }

    static void BuildLobby()
    {
        LobbyManager manager = Add<LobbyManager>("LobbyManager");
        // The view gets ID 1 and no owner, so it counts as mine on the master client. Fixed IDs
        // below 1000 cannot clash with instantiated ones (actor number times 1000 plus a count),
        // and LeaveRoom's cleanup skips them because it destroys only IDs of 1000 and up.
        AddSceneView(manager, 1);
        // PlayerReady shares the manager's object and view. Because RPC searches every behaviour
        // on the object, an RPC on view 1 reaches methods of both.
        manager.gameObject.AddComponent<PlayerReady>();
        manager.defaultMode = Add<Toggle>("DefaultMode");
        manager.ricochetMode = Add<Toggle>("RicochetMode");

        LobbyProperties properties = Add<LobbyProperties>("LobbyProperties");
        properties.lobbyManager = manager;
        properties.readyButton = AddButton("Ready", properties.ReadyButton);
        properties.startGameButton = AddButton("Start", properties.StartButton);
        properties.playerNames = new TMP_Text[4];
        properties.playerReadyIcons = new Image[4];
        // Four name and ready-icon slots, numbered 1 to 4, one for each lobby spawn point.
        for (int i = 0; i < 4; i++)
        {
            properties.playerNames[i] = Add<TextMeshProUGUI>("PlayerName" + (i + 1));
            properties.playerReadyIcons[i] = Add<Image>("ReadyIcon" + (i + 1));
        }

        LobbySpawnPlayers spawn = Add<LobbySpawnPlayers>("LobbySpawnPlayers");
        // Only the name LobbyPlayer is read from this inactive object. Instantiate falls to its
        // default branch for that name and builds a lobby player.
        spawn.playerPrefab = AddHidden("LobbyPlayer");
        // A spacing of (2,0,0) places LobbySpawn1 to LobbySpawn4 at x = 0, 2, 4 and 6 in world
        // space, since they have no parent.
        spawn.spawnPositions = AddPoints("LobbySpawn", 4, new Vector3(2, 0, 0));
        AddButton("Leave", manager.DisconnectLocalPlayer);
    }

    static void BuildGame()
    {
        GameManager manager = Add<GameManager>("GameManager");
        // The array's length comes from GameManager's own initializer, and this loop only fills
        // it, starting at HitMarker1.
        for (int i = 0; i < manager.hitMarkers.Length; i++)
        {
            manager.hitMarkers[i] = Add<Image>("HitMarker" + (i + 1));
        }
        manager.mainCamera = Add<Camera>("MainCamera");
        // Camera.main finds a camera by this tag.
        manager.mainCamera.tag = "MainCamera";
        // The weapon camera is parented to the main camera, so it moves with it.
        manager.weaponCamera = Add<Camera>("WeaponCamera", manager.mainCamera.transform);
        manager.virtualCamera = Add<CinemachineVirtualCamera>("VirtualCamera");
        // Dot and HealthUI are bare objects with no components.
        manager.dot = new GameObject("Dot");
        manager.ammoWidget = Add<AmmoWidget>("AmmoWidget");
        manager.ammoWidget.ammoText = Add<TextMeshProUGUI>("AmmoText", manager.ammoWidget.transform);
        // The ammo widget starts hidden, and the place text and countdown below do as well.
        manager.ammoWidget.gameObject.SetActive(false);
        manager.hitEffect = Add<Image>("HitEffect");
        manager.alivePlayersText = Add<TextMeshProUGUI>("AlivePlayers");
        manager.healthBar = Add<Image>("HealthBar");
        manager.healthUI = new GameObject("HealthUI");
        manager.background = Add<Image>("Background");
        // An alpha of 0 makes the background fully transparent at the start.
        manager.background.color = new Color(0, 0, 0, 0);
        manager.loseUI = AddHidden("LoseUI");
        manager.placeText = Add<TextMeshProUGUI>("PlaceText");
        manager.placeText.gameObject.SetActive(false);
        manager.winUi = AddHidden("WinUI");
        manager.victoryText = Add<TextMeshProUGUI>("VictoryText");
        manager.countdownText = Add<TextMeshProUGUI>("Countdown");
        manager.countdownText.gameObject.SetActive(false);
        // This point sits ten units ahead of the main camera in the camera's local space, so the
        // aim point turns with the camera. The wall detector below sits one unit ahead in the same
        // way.
        manager.aimLookAt = AddPoint("AimLookAt", new Vector3(0, 0, 10), manager.mainCamera.transform);
        manager.crossHairTarget = Add<CrossHairTarget>("CrossHairTarget").transform;
        // The aim target is the crosshair target created on the line above.
        Add<PointAtAimTarget>("PointAtAimTarget").AimTarget = manager.crossHairTarget;
        manager.wallDetector = AddPoint("WallDetector", new Vector3(0, 0, 1), manager.mainCamera.transform);
        manager.killFeed = Add<TextMeshProUGUI>("KillFeed");
        // The mixer's four group names match the four volume sliders, and the in-game menu below
        // is given this same mixer.
        manager.audioMixer = new AudioMixer("Master", "Steps", "Weapon", "Scream");

        GameplayManager gameplayManager = Add<GameplayManager>("GameplayManager");
        // View ID 2 keeps the gameplay view separate from the lobby's view 1.
        AddSceneView(gameplayManager, 2);
        AddButton("Leave", gameplayManager.DisconnectLocalPlayer);

        SpawnPlayers spawnPlayers = Add<SpawnPlayers>("SpawnPlayers");
        // The name Player routes Instantiate to BuildPlayer, and the spawn points fall at x = 0,
        // 3, 6 and 9.
        spawnPlayers.playerPrefab = AddHidden("Player");
        spawnPlayers.spawnPoints = AddPoints("PlayerSpawn", 4, new Vector3(3, 0, 0));

        SpawnWeapons spawnWeapons = Add<SpawnWeapons>("SpawnWeapons");
        // The name Weapon routes Instantiate to BuildWeapon, with a single spawn point at (0, 1.6,
        // 1.5).
        spawnWeapons.weaponAS = AddHidden("Weapon");
        spawnWeapons.spawnPositions = new[] { AddPoint("WeaponSpawn", new Vector3(0, 1.6f, 1.5f)) };

        GameMenuManager menu = Add<GameMenuManager>("GameMenuManager");
        menu.audioMixer = manager.audioMixer;
        menu.sensitivitySlider = AddSlider("Sensitivity", menu.OnSensitivityChanged);
        menu.masterVolumeSlider = AddSlider("MasterVolume", menu.OnMasterVolumeChanged);
        menu.stepsVolumeSlider = AddSlider("StepsVolume", menu.OnStepsVolumeChanged);
        menu.weaponVolumeSlider = AddSlider("WeaponVolume", menu.OnWeaponVolumeChanged);
        menu.screamVolumeSlider = AddSlider("ScreamVolume", menu.OnScreamVolumeChanged);
        menu.settingsPanel = AddHidden("SettingsPanel");
        menu.menuPanel = AddHidden("MenuPanel");
        AddButton("Settings", menu.ActiveSettingsPanel);

        Add<TextMeshProUGUI>("TimeScale").gameObject.AddComponent<AdjustTimeScale>();

        // The constraint follows the main camera at full weight. The two shoulder offsets, half a
        // unit to either side on x, are written into CameraLookAt's private fields.
        ParentConstraint constraint = Add<ParentConstraint>("CameraLookAt");
        constraint.AddSource(new ConstraintSource { sourceTransform = manager.mainCamera.transform, weight = 1 });
        CameraLookAt cameraLookAt = constraint.gameObject.AddComponent<CameraLookAt>();
        Serialize(cameraLookAt, "offsetPosition1", new Vector3(0.5f, 0, 0));
        Serialize(cameraLookAt, "offsetPosition2", new Vector3(-0.5f, 0, 0));
        // The first CameraLookAt is kept across loads and later ones are destroyed, so the buttons call the kept one
        AddButton("Shoulder1", () => CameraLookAt.Instance.SetOffsetToPosition1());
        AddButton("Shoulder2", () => CameraLookAt.Instance.SetOffsetToPosition2());

        BoxCollider ground = Add<BoxCollider>("Ground");
        // A box 0.2 thick centred at y = -0.1 puts the top face of the 100 by 100 ground exactly
        // at y = 0.
        ground.transform.position = new Vector3(0, -0.1f, 0);
        ground.size = new Vector3(100, 0.2f, 100);
        ground.tag = "Ground";
        ground.gameObject.layer = LayerMask.NameToLayer("Ground");
        BoxCollider wall = Add<BoxCollider>("Wall");
        // Centred at y = 1.5 with a height of 3, the wall spans y = 0 to 3 at z = 10. Its Wall
        // layer is the one each player's WallDetection mask selects.
        wall.transform.position = new Vector3(0, 1.5f, 10);
        wall.size = new Vector3(10, 3, 0.2f);
        wall.tag = "Environment";
        wall.gameObject.layer = LayerMask.NameToLayer("Wall");
    }

    static GameObject BuildPlayer()
    {
        GameObject player = new GameObject("Player");
        // The player stays inactive until PhotonNetwork has given it a view ID and an owner. The
        // weapon and lobby player follow the same rule.
        player.SetActive(false);
        player.AddComponent<PhotonView>();
        // The body Animator sits on the root and the rig controller on the Rig child. Health gets
        // both, and ActiveWeapon, WallDetection and AnimationSync share the rig controller.
        Animator body = player.AddComponent<Animator>();
        CharacterController controller = player.AddComponent<CharacterController>();
        controller.radius = 0.3f;
        controller.height = 1.8f;

        GameObject rig = new GameObject("Rig");
        rig.transform.SetParent(player.transform, false);
        Animator rigController = rig.AddComponent<Animator>();
        WeaponAnimationEvents animationEvents = rig.AddComponent<WeaponAnimationEvents>();
        Rig aimLayer = Add<Rig>("AimLayer", rig.transform);
        // The aim layer starts at zero weight, so no aim pose is applied at first.
        aimLayer.weight = 0;
        // Primary comes first and secondary second, and both sit at the same point on the rig.
        Transform[] weaponSlots =
        {
            AddPoint("WeaponSlotPrimary", new Vector3(0.2f, 1.3f, 0.3f), rig.transform),
            AddPoint("WeaponSlotSecondary", new Vector3(0.2f, 1.3f, 0.3f), rig.transform),
        };

        // Hips and head are capsule colliders with kinematic bodies, and both go to Health as hit
        // colliders. The head also feeds WallDetection and CharacterAiming.
        CapsuleCollider hips = AddBone("mixamorig:Hips", new Vector3(0, 1, 0), 0.2f, 0.4f, player.transform);
        CapsuleCollider head = AddBone("mixamorig:Head", new Vector3(0, 1.6f, 0), 0.12f, 0.25f, player.transform);
        // Both points sit at eye height 1.6, and the aim follow point is 10 units ahead.
        Transform cameraLookAt = AddPoint("CameraLookAt", new Vector3(0, 1.6f, 0), player.transform);
        Transform aimLookAtFollow = AddPoint("AimLookAtFollow", new Vector3(0, 1.6f, 10), player.transform);

        Controll controll = player.AddComponent<Controll>();
        Health health = player.AddComponent<Health>();
        health.hitColliders = new[] { hips, head };
        health.animators = new[] { body, rigController };
        health.cameraLookAt = cameraLookAt.gameObject;
        CharacterLocomotion locomotion = player.AddComponent<CharacterLocomotion>();
        CharacterAiming aiming = player.AddComponent<CharacterAiming>();
        ReloadWeapon reload = player.AddComponent<ReloadWeapon>();
        ActiveWeapon activeWeapon = player.AddComponent<ActiveWeapon>();
        WallDetection wallDetection = player.AddComponent<WallDetection>();
        ConstraintInStart constraint = player.AddComponent<ConstraintInStart>();
        player.AddComponent<PickupWeapon>();
        AudioManagerPlayer audio = player.AddComponent<AudioManagerPlayer>();
        AnimationSync animationSync = player.AddComponent<AnimationSync>();
        player.AddComponent<Markers>();
        player.AddComponent<CinemachineImpulseSource>();

        // These CharacterAiming fields are private, so Serialize sets them by name. The rest of
        // the wiring uses public fields.
        Serialize(aiming, "aimLayer", aimLayer);
        Serialize(aiming, "activeWeapon", activeWeapon);
        Serialize(aiming, "reloadWeapon", reload);
        Serialize(aiming, "characterLocomotion", locomotion);
        Serialize(aiming, "head", head.gameObject);
        reload.animationEvents = animationEvents;
        reload.activeWeapon = activeWeapon;
        reload.animationSync = animationSync;
        activeWeapon.rigController = rigController;
        activeWeapon.weaponSlots = weaponSlots;
        activeWeapon.reloadWeapon = reload;
        activeWeapon.characterLocomotion = locomotion;
        activeWeapon.animationSync = animationSync;
        wallDetection.head = head.transform;
        wallDetection.wallLayer = LayerMask.GetMask("Wall");
        wallDetection.rigController = rigController;
        wallDetection.activeWeapon = activeWeapon;
        wallDetection.animationSync = animationSync;
        constraint.aimLookAtFollow = aimLookAtFollow;
        constraint.cameraLookAt = cameraLookAt;
        animationSync.rigController = rigController;

        // The order is fixed: 0 steps, 1 weapon, 2 scream. AddClip indexes this array, so it must
        // be set before any clip is added. Fire, reload and hit share the weapon source.
        audio.audioSources = new[] { Add<AudioSource>("StepsSource", player.transform), Add<AudioSource>("WeaponSource", player.transform), Add<AudioSource>("ScreamSource", player.transform) };
        AddClip(audio, "Step", 0);
        AddClip(audio, "AS_Fire", 1);
        AddClip(audio, "AS_Reload", 1);
        AddClip(audio, "Hit", 1);
        AddClip(audio, "HitScream", 2);
        foreach (string foot in new[] { "LeftFoot", "RightFoot" })
        {
            // Each foot plays the clip id Step, which must match the id registered above.
            Add<PlayAudioPlayer>(foot, player.transform).step = "Step";
        }
        return player;
    }

    static GameObject BuildWeapon()
    {
        GameObject weapon = new GameObject("Weapon");
        weapon.SetActive(false);
        // Takeover lets TransferOwnership change the owner, whereas a view left at Fixed ignores
        // transfers.
        weapon.AddComponent<PhotonView>().OwnershipTransfer = OwnershipOption.Takeover;
        ReacastWeapon raycastWeapon = weapon.AddComponent<ReacastWeapon>();
        raycastWeapon.weaponSlot = ActiveWeapon.WeaponSlot.Primary;
        raycastWeapon.fireRate = 12;
        raycastWeapon.bounce = 2;
        // The weapon starts with a full clip of 30, and ReloadWeapon refills ammoCount to
        // clipSize.
        raycastWeapon.ammoCount = 30;
        raycastWeapon.clipSize = 30;
        raycastWeapon.raycastOrigin = AddPoint("Muzzle", new Vector3(0, 0, 0.5f), weapon.transform);
        raycastWeapon.tracerEffect = Add<TrailRenderer>("Tracer", weapon.transform);
        raycastWeapon.hitEffect = Add<ParticleSystem>("HitEffect", weapon.transform);
        // The muzzle flash is parented to the muzzle point, half a unit ahead of the weapon's
        // origin.
        raycastWeapon.muzzleFlesh = new[] { Add<ParticleSystem>("MuzzleFlash", raycastWeapon.raycastOrigin) };
        raycastWeapon.magazine = new GameObject("Magazine");
        raycastWeapon.magazine.transform.SetParent(weapon.transform, false);
        raycastWeapon.weaponName = "rifle";
        // These ids must match the clip ids each player registers with AudioManagerPlayer.
        raycastWeapon.fireSound = "AS_Fire";
        raycastWeapon.reloadSound = "AS_Reload";
        weapon.AddComponent<WeaponRecoil>().recoilPattern = new[] { new Vector2(0.5f, -1), new Vector2(-0.5f, -1), new Vector2(0, -1.5f) };
        // Kinematic until dropped: a weapon waits at its spawn point
        weapon.AddComponent<Rigidbody>().isKinematic = true;
        weapon.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.3f, 0.8f);
        return weapon;
    }

    static GameObject BuildLobbyPlayer()
    {
        GameObject lobbyPlayer = new GameObject("LobbyPlayer");
        lobbyPlayer.SetActive(false);
        // The PhotonView is what PhotonNetwork gives a view ID and owner when it instantiates this
        // object.
        lobbyPlayer.AddComponent<PhotonView>();
        lobbyPlayer.AddComponent<DestroyLobbyPlayer>();
        return lobbyPlayer;
    }

    /// <summary>
    /// Creates a new object holding one component. Because worldPositionStays is false the local
    /// position is kept, and a null parent leaves the object at the scene root.
    /// </summary>
    static T Add<T>(string name, Transform parent = null) where T : Component
    {
        GameObject gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent, false);
        return gameObject.AddComponent<T>();
    }

    // A panel, or a prefab reference that is only read for its name
    static GameObject AddHidden(string name)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.SetActive(false);
        return gameObject;
    }

    static Transform AddPoint(string name, Vector3 localPosition, Transform parent = null)
    {
        // The position is set after parenting, so it is local to the parent, or a world position
        // when parent is null.
        Transform point = new GameObject(name).transform;
        point.SetParent(parent, false);
        point.localPosition = localPosition;
        return point;
    }

    static Transform[] AddPoints(string name, int count, Vector3 spacing)
    {
        Transform[] points = new Transform[count];
        for (int i = 0; i < count; i++)
        {
            // Point i sits at spacing times i, so the first point is at the origin and the names
            // count from 1.
            points[i] = AddPoint(name + (i + 1), spacing * i);
        }
        return points;
    }

    static Button AddButton(string name, UnityAction onClick)
    {
        Button button = Add<Button>(name);
        // Each button gets a child text named after it with Label appended.
        Add<TextMeshProUGUI>(name + "Label", button.transform);
        button.onClick.AddListener(onClick);
        return button;
    }

    static Slider AddSlider(string name, UnityAction onChanged)
    {
        Slider slider = Add<Slider>(name);
        // The float the slider reports is dropped, so only the call itself reaches onChanged.
        slider.onValueChanged.AddListener(value => onChanged());
        return slider;
    }

    static void AddSceneView(Component component, int viewID)
    {
        // A scene view gets a fixed ID and no owner, so PhotonView treats it as the master
        // client's.
        component.gameObject.AddComponent<PhotonView>().ViewID = viewID;
    }

    static CapsuleCollider AddBone(string name, Vector3 localPosition, float radius, float height, Transform parent)
    {
        CapsuleCollider bone = Add<CapsuleCollider>(name, parent);
        bone.transform.localPosition = localPosition;
        bone.radius = radius;
        bone.height = height;
        // The body is kinematic, so the bone follows its parent instead of moving under physics.
        bone.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        return bone;
    }

    static void AddClip(AudioManagerPlayer audio, string clipId, int source)
    {
        // source indexes audioSources (0 to 2 here), and each clip is an empty AudioClip named
        // after its id.
        audio.audioClips.Add(new AudioManagerPlayer.AudioClipEntry { clipId = clipId, audioClip = new AudioClip { name = clipId }, audioSource = audio.audioSources[source] });
    }

    // Sets a private [SerializeField], as the engine does when it loads a scene or prefab
    static void Serialize(Component component, string field, object value)
    {
        // GetField with NonPublic finds only fields declared on the component's own type, not
        // private fields of a base class. An unknown name gives null, and SetValue then throws
        // NullReferenceException.
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
    }
}
