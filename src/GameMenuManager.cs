using Cinemachine;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class GameMenuManager : MonoBehaviour
{
    /// <summary>
    /// This must stay equal to the key CharacterAiming reads at start, which is written there as a
    /// literal.
    /// </summary>
    public string sensitivityKey = "CameraSensitivity";
    private float defaultSensitivity = 1f;

    public string masterVolumeKey = "MasterVolume";
    private float defaultMasterVolume = 1f;
    public string stepsVolumeKey = "StepsVolume";
    private float defaultStepsVolume = 1f;
    public string weaponVolumeKey = "WeaponVolume";
    private float defaultWeaponVolume = 1f;
    public string screamVolumeKey = "ScreamVolume";
    private float defaultScreamVolume = 1f;

    // Mixer de sonido que recopila cada uno de los distintos sonidos separados por grupos
    [Header("Audio Mixer")]
    public AudioMixer audioMixer;

    [Header("Sensivity")]
    public Slider sensitivitySlider;

    [Header("Master Volume")]
    public Slider masterVolumeSlider;

    [Header("Steps Volume")]
    public Slider stepsVolumeSlider;

    [Header("Weapon Volume")]
    public Slider weaponVolumeSlider;

    [Header("Scream Volume")]
    public Slider screamVolumeSlider;

    //Variable del view de los settings del menú de pausa
    [Header("SettingsPanel")]
    public GameObject settingsPanel;
    public bool isActiveSettingPanel;

    // Variable que controla el View de pasar del Menú de pausa a la pestaña de settings
    [Header("MenuPanel")]
    public GameObject menuPanel;
    public bool isActiveMenuPanel;

    // At the start of the game..
    void Start()
    {
        // Variables de control por parte de los botones para controlar estados de visibilidad de los menús de pausa y ajustes
        isActiveSettingPanel = false;
        isActiveMenuPanel = false;

        // Cargar la sensibilidad de cámara, volumen principal de la ventana de ajustes con PlayerPrefs
        float savedSensitivity = PlayerPrefs.GetFloat(sensitivityKey, defaultSensitivity);
        // Setting a Slider's value fires its onValueChanged event when the value changes, so any
        // handlers hooked to it run here too.
        sensitivitySlider.value = savedSensitivity;

        float savedMasterVolume = PlayerPrefs.GetFloat(masterVolumeKey, defaultMasterVolume);
        masterVolumeSlider.value = savedMasterVolume;
        // This converts the linear slider value to decibels: 1 gives 0 dB, 0.5 about -6 dB and 0.1
        // gives -20 dB. The name must match an exposed mixer parameter, and it does not follow the
        // key fields.
        audioMixer.SetFloat("MasterVolume", Mathf.Log10(savedMasterVolume) * 20);

        float savedStepsVolume = PlayerPrefs.GetFloat(stepsVolumeKey, defaultStepsVolume);
        stepsVolumeSlider.value = savedStepsVolume;
        audioMixer.SetFloat("StepsVolume", Mathf.Log10(savedStepsVolume) * 20);

        float savedWeaponVolume = PlayerPrefs.GetFloat(weaponVolumeKey, defaultWeaponVolume);
        weaponVolumeSlider.value = savedWeaponVolume;
        audioMixer.SetFloat("WeaponVolume", Mathf.Log10(savedWeaponVolume) * 20);

        float savedScreamVolume = PlayerPrefs.GetFloat(screamVolumeKey, defaultScreamVolume);
        screamVolumeSlider.value = savedScreamVolume;
        audioMixer.SetFloat("ScreamVolume", Mathf.Log10(savedScreamVolume) * 20);
    }

    // Update is called once per frame
    void Update() 
    {
        // Detectar con que tecla de escape se activa y se desactiva el menú de pausa
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ControlPanels();
        }
    }

    // Método que actualiza la sensibilidad de la cámara en tiempo real al cambiar de número el escalonador y guarda su valor actual en PlayerPrefs
    public void OnSensitivityChanged()
    {
        // Obtenemos el componente cinemachinePOV de la cámara virtual
        CinemachinePOV pov = GameManager.Instance.virtualCamera.GetCinemachineComponent<CinemachinePOV>();

        float newSensitivity = sensitivitySlider.value;

        // Same factor of 500 as CharacterAiming.SetSensitivity, so a given slider value gives the
        // same speed as at start.
        pov.m_HorizontalAxis.m_MaxSpeed = 500f * newSensitivity;
        pov.m_VerticalAxis.m_MaxSpeed = 500f * newSensitivity;

        // Guardar la sensibilidad actual de la cámara al cambiar el número del slider
        PlayerPrefs.SetFloat(sensitivityKey, sensitivitySlider.value);
    }

    // Método que actualiza el valor del Master Volume en tiempo real y guarda su valor en PlayerPrefs
    public void OnMasterVolumeChanged()
    {
        float volume = masterVolumeSlider.value;
        // PlayerPrefs keeps the value in memory and writes it to disk on a normal quit, unless
        // Save is called earlier.
        audioMixer.SetFloat("MasterVolume", Mathf.Log10(volume) * 20);

        // Guardar el volumen principal cambiado por el Slider
        PlayerPrefs.SetFloat(masterVolumeKey, volume);
    }
    // Método que actualiza el valor del Steps Volume en tiempo real y guarda su valor en PlayerPrefs
    public void OnStepsVolumeChanged()
    {
        float volume = stepsVolumeSlider.value;
        audioMixer.SetFloat("StepsVolume", Mathf.Log10(volume) * 20);

        // Guardar el volumen de pasos cambiado por el Slider
        PlayerPrefs.SetFloat(stepsVolumeKey, volume);
    }
    // Método que actualiza el valor del Weapon Volume en tiempo real y guarda su valor en PlayerPrefs
    public void OnWeaponVolumeChanged()
    {
        float volume = weaponVolumeSlider.value;
        audioMixer.SetFloat("WeaponVolume", Mathf.Log10(volume) * 20);

        // Guardar el volumen de armas cambiado por el Slider
        PlayerPrefs.SetFloat(weaponVolumeKey, volume);
    }
    // Método que actualiza el valor del Scream Volume en tiempo real y guarda su valor en PlayerPrefs
    public void OnScreamVolumeChanged()
    {
        float volume = screamVolumeSlider.value;
        audioMixer.SetFloat("ScreamVolume", Mathf.Log10(volume) * 20);

        // Guardar el volumen de gritos cambiado por el Slider
        PlayerPrefs.SetFloat(screamVolumeKey, volume);
    }


    // Método que activa el panel de ajustes sin pasar por el panel del menú de pausa
    public void ActiveSettingsPanel()
    {
        // Opens the settings panel and closes the pause menu, the same as calling
        // SettingsPanel(true).
        isActiveSettingPanel = true;
        settingsPanel.SetActive(isActiveSettingPanel);
        isActiveMenuPanel = false;
        menuPanel.SetActive(isActiveMenuPanel);
    }

    
    // Método que controla la activación del panel de ajustes desde el menú de pausa 
    public void SettingsPanel(bool param)
    {
        isActiveSettingPanel = param;
        settingsPanel.SetActive(isActiveSettingPanel);
        isActiveMenuPanel = false;
        menuPanel.SetActive(isActiveMenuPanel);
    }

    //Método que activa y desactiva el menú de pausa
    public void MenuPanel(bool param)
    {
        isActiveMenuPanel = param;
        menuPanel.SetActive(isActiveMenuPanel);
    }

    // Método conjunto de MenuPanel y SetingsPanel que activa o desactiva el panel de ajustes o el de pausa
    void ControlPanels()
    {
        // If either panel is open, Escape closes both and hides and relocks the cursor. Otherwise
        // it opens only the pause menu and frees the cursor.
        if (isActiveMenuPanel || isActiveSettingPanel)
        {
            SettingsPanel(false);
            MenuPanel(false);
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }
        else 
        {
            MenuPanel(true);
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }
    }
}
