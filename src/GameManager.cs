using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;


/// <summary>
/// Holds the scene references that player scripts read in their Start. Start runs after every Awake
/// in the scene, so Instance is set by then.
/// </summary>
public class GameManager : MonoBehaviour
{
    // Vectores de componentes Image de hitMarkers
    [Header("HitMarkers")]
    public Image[] hitMarkers = new Image[4];
    // Cámraras principales del juego
    [Header("Cameras")]
    public Camera mainCamera;
    public Camera weaponCamera;
    public CinemachineVirtualCamera virtualCamera;

    // Componentes de UI del Juego
    [Header("UI Camera")]
    public GameObject dot;
    public AmmoWidget ammoWidget;
    public Image hitEffect;
    public TextMeshProUGUI alivePlayersText;
    public Image healthBar;
    public GameObject healthUI;

    // Componentes de UI de Derrota
    [Header("Lose UI Menu")]
    public Image background;
    public GameObject loseUI;
    public TextMeshProUGUI placeText;

    // Componentes de UI de Victoria
    [Header("Win UI Menu")]
    public GameObject winUi;
    public TextMeshProUGUI victoryText;
    public TextMeshProUGUI countdownText;

    // Componentes de posicionamiento de Constraints
    [Header("Constraint")]
    public Transform aimLookAt;
    public Transform crossHairTarget;
    public Transform wallDetector;

    //Scripts
    [Header("Scripts")]
    public GameplayManager gameplayManager;

    // Componentes de KillFeed
    [Header("KillFeed")]
    public TextMeshProUGUI killFeed;

    // Componentes de Audio
    [Header("Audio")]
    public AudioMixer audioMixer;

    //Implementando Singleton
    public static GameManager Instance { get; set; }

    // Variable que elimina varias COPIAS del mismo objeto
    private void Awake()
    {
        // A second GameManager destroys itself and the first one is kept. There is no
        // DontDestroyOnLoad, so the instance ends with its scene and the next scene's copy takes
        // its place.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

   
}
