using UnityEngine;
using UnityEngine.Animations.Rigging;
using Cinemachine;
using Photon.Pun;

public class CharacterAiming : MonoBehaviourPun
{
    // Variables que controlan parámetros del código

    // Velocidad de giro del personaje hacia la dirección de la cámara
    [SerializeField] float _turnSpeed = 30f;
    // Variable que controla la duración de el cambio de vista a "Aim"
    [SerializeField] float _aimDuration = 0.3f;
    // Array de tags que coinciden con la categoria de Tags y Layers desde Unity
    private string[] tags = { "Player1", "Player2", "Player3", "Player4" };

    [SerializeField] Rig aimLayer;
    // Variable que recoge el objeto que referencia la mirilla del personaje
    [SerializeField] GameObject dot;
    // Variable que recoge la clase ActiveWeapon (Que controla el uso de las armas equipadas)
    [SerializeField] ActiveWeapon activeWeapon;
    // Variable que recoge la clase ReloadWeapon (Que controla la recarga de las armas equipadas)
    [SerializeField] ReloadWeapon reloadWeapon;
    // Variable que recoge la clase CharacterLocomotion (Que controla el movimiento del personaje)
    [SerializeField] CharacterLocomotion characterLocomotion;
    // Cabeza del personaje, para controlar la visibilidad
    [SerializeField] GameObject head;
    // Cámaras principales del juego
    [Header("Cameras")]
    [SerializeField] Camera weaponCamera;
    [SerializeField] Camera mainCamera;
    // Cámara virutal que controla la vista de la tercera persona
    [SerializeField] CinemachineVirtualCamera virtualCamera;

    // Variable que recopila la clase WallDetection del Script WallDetection
    WallDetection wallDetection;

    Rigidbody rb;

    /// <summary>
    /// Scene references come from GameManager here, so its Instance must already be set. The
    /// inspector values for these cameras and the dot are replaced.
    /// </summary>
    private void Start()
    {
        mainCamera = GameManager.Instance.mainCamera;
        weaponCamera = GameManager.Instance.weaponCamera;
        dot = GameManager.Instance.dot;
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        rb = GetComponent<Rigidbody>();
        wallDetection = GetComponent<WallDetection>();

        // The weapon camera copies the main camera's field of view so the weapon overlay matches
        // the world perspective.
        weaponCamera.fieldOfView = mainCamera.fieldOfView;

        //Asignar layers y tags correctamente
        if (photonView.IsMine)
        {
            // Asignar el tag del jugador dependiendo de su numero
            photonView.RPC("AssignTagAndLayer", RpcTarget.AllBuffered);
            // Asignar la máscara de layers a las cámaras de cada jugador dependiendo de su número
            photonView.RPC("ConfigureCameras", RpcTarget.AllBuffered);
        }

        virtualCamera = GameManager.Instance.virtualCamera;

        // Ajustar el valor de la sensibilidad en la cámara virtual por parte del jugador.
        float cameraSensitivity = PlayerPrefs.GetFloat("CameraSensitivity");
        SetSensitivity(cameraSensitivity);

    }

    /// <summary>
    /// Max speed is 500 times the factor, so 1.0 gives 500 and 0.5 gives 250. GameMenuManager uses
    /// the same factor, so change both together.
    /// </summary>
    public void SetSensitivity(float newSensitivity)
    {
        // Obtenemos el componente cinemachinePOV de la cámara virtual
        CinemachinePOV pov = virtualCamera.GetCinemachineComponent<CinemachinePOV>();

        pov.m_HorizontalAxis.m_MaxSpeed = 500f * newSensitivity;
        pov.m_VerticalAxis.m_MaxSpeed = 500f * newSensitivity;
    }

    // Rpc que asigna el tag correcto a cada jugador dependiendo de su orden de unión a la sala
    [PunRPC]
    private void AssignTagAndLayer()
    {
        // The owner's place in the player list, which is ordered by actor number: the third player
        // takes index 2 and the tag "Player3". Actor numbers pass 4 as players leave and join,
        // places do not.
        int playerIndex = System.Array.IndexOf(PhotonNetwork.PlayerList, photonView.Owner);

        if (playerIndex < tags.Length)
        {
            SetTagRecursively(gameObject, tags[playerIndex]);
        }
        else
        {
            Debug.LogWarning("Player index exceeds available tags. Assigning default tag.");
            gameObject.tag = "Untagged";
        }
    }

    // Función que asigna el tag recursivamente
    private void SetTagRecursively(GameObject player, string tag)
    {
        player.tag = tag;
        foreach (Transform child in player.transform)
        {
            SetTagRecursively(child.gameObject, tag);
        }
    }

    //Asignar los LayerMask de las cámaras correctamente 
    [PunRPC]
    private void ConfigureCameras()
    {
        // Obtenemos el nombre del tag del jugador (por ejemplo: "Player1", "Player2", etc.)
        string playerTag = gameObject.tag;
        // Obtenemos el último carácter del tag (número). 
        char playerNumber = playerTag[playerTag.Length - 1];
        // Obtenemos el String de la Layer
        string playerLayer = string.Format("Player{0}", playerNumber);
        // Asignamos el número de la Layer dependiendo de su nombre
        int newPlayerLayer = LayerMask.NameToLayer(playerLayer);
        // Asignamos que pertenece a la Layer del jugador correspondiente
        SetLayerRecursively(transform, newPlayerLayer);

        //Asignar máscara de Weapon del jugador
        string invisibleLayer = string.Format("Invisible{0}", playerNumber);
        int newInvisibleLayer = LayerMask.NameToLayer(invisibleLayer);

        string weaponLayer = string.Format("Weapon{0}", playerNumber);


        // The head goes on the Invisible layer, which neither of the owner's cameras draws. The
        // owner never sees their own head, while other clients still render it.
        head.layer = newInvisibleLayer;


        // Verificar si el personaje es el propietario local y ajustar la mascara de capas de la cámara
        if (photonView.IsMine)
        {
            // This runs on every client for each character, but only the owner's cameras change.
            // The weapon camera draws just this player's weapon and body layers, and the main
            // camera draws everything else except the head. A 0.01 near plane keeps the close-up
            // weapon from being cut off.
            weaponCamera.nearClipPlane = 0.01f;
            mainCamera.nearClipPlane = 0.01f;
            weaponCamera.cullingMask = LayerMask.GetMask(weaponLayer, playerLayer);
            mainCamera.cullingMask = ~LayerMask.GetMask(weaponLayer, playerLayer, invisibleLayer);
        }
    }

    // Función que asigna la capa recursivamente
    private void SetLayerRecursively(Transform player, int layer)
    {
        player.gameObject.layer = layer;

        foreach (Transform child in player)
        {
            SetLayerRecursively(child, layer);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (photonView.IsMine)
        {
            // Rotar personaje hacia donde apunta la cámara
            float yawCamera = mainCamera.transform.rotation.eulerAngles.y;
            // The blend factor is turn speed times frame time: 30 × 0.016 ≈ 0.48 at 60 fps, so
            // about half of the remaining yaw is closed each frame.
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0, yawCamera, 0), _turnSpeed * Time.deltaTime);
        }
    }

    // LateUpdate is called once per frame, after Update has finished
    void LateUpdate()
    {
        if (photonView.IsMine)
        {
            // Aiming needs every condition at once. If any one fails, the rig weight falls back
            // toward zero over the same duration.
            bool isSprinting = characterLocomotion.IsSprinting();
            // Detecta si existe un arma y se está apuntando, además controla que el jugador no se encuentre ni recargando ni "Sprinting"
            if (aimLayer && !wallDetection.isNearWall && activeWeapon.GetActiveWeapon() && !reloadWeapon.isReloading && !activeWeapon.isHolstered && !activeWeapon.isChangingWeapon && Input.GetButton("Fire2") && !isSprinting)
            {
                EnterCycle();
            }
            else
            {
                ExitCycle();
            }

            // Si se deja de apuntar, se elimina la mirilla
            if (aimLayer.weight == 1)
            {
                // The dot shows whenever the rig is not fully raised, including the whole blend
                // in.
                dot.SetActive(false);
            }
            else
            {
                dot.SetActive(true);
            }
        }
    }

    // Funciones que acaban desviando la vista de la camara en tercera persona al la del arma, con una interpolación lineal
    public void EnterCycle()
    {
        // Each step is frame time divided by the duration. With 0.3 s at 60 fps that is about
        // 0.056 per frame, so a full raise or drop takes about 0.3 s.
        aimLayer.weight += Time.deltaTime / _aimDuration;
    }

    public void ExitCycle()
    {
        aimLayer.weight -= Time.deltaTime / _aimDuration;
    }
}
