/*
 * Loads five saved floats (camera sensitivity and four volumes) from PlayerPrefs into their
 * sliders on Start, and each change handler writes its slider's value back under the same key.
 * Pressing Escape toggles the panels: if the menu or the settings panel is open, both close;
 * otherwise the menu opens. ControlPanels decides only from the two bool flags, which the panel
 * methods set alongside SetActive, so panels shown or hidden by other means leave the flags out of
 * step.
 */
using UnityEngine;
using UnityEngine.UI;
using Cinemachine;

public class SettingsManager : MonoBehaviour
{
    [Header("Sensivity")]
    public Slider sensitivitySlider;
    /// <summary>
    /// This key is shared by Start's load and OnSensitivityChanged's save; renaming it in the
    /// Inspector makes earlier saved values unreachable, so the slider falls back to 1.
    /// </summary>
    public string sensitivityKey = "CameraSensitivity";
    private float defaultSensitivity = 1f;

    [Header("Master Volume")]
    public Slider masterVolumeSlider;
    public string masterVolumeKey = "MasterVolume";
    private float defaultMasterVolume = 1f;

    [Header("Steps Volume")]
    public Slider stepsVolumeSlider;
    public string stepsVolumeKey = "StepsVolume";
    private float defaultStepsVolume = 1f;

    [Header("Weapon Volume")]
    public Slider weaponVolumeSlider;
    public string weaponVolumeKey = "WeaponVolume";
    private float defaultWeaponVolume = 1f;

    [Header("Scream Volume")]
    public Slider screamVolumeSlider;
    public string screamVolumeKey = "ScreamVolume";
    private float defaultScreamVolume = 1f;


    [Header("SettingsPanel")]
    public Button settingsButton;
    public GameObject settingsPanel;
    public bool isActiveSettingPanel;

    [Header("MenuPanel")]
    public GameObject menuPanel;
    public bool isActiveMenuPanel;


    void Start()
    {
        // Both flags start false, so the first Escape opens the menu.
        isActiveSettingPanel = false;
        isActiveMenuPanel = false;

        // GetFloat returns the default when the key was never saved, so on a first run this slider
        // starts at 1.
        float savedSensitivity = PlayerPrefs.GetFloat(sensitivityKey, defaultSensitivity);
        sensitivitySlider.value = savedSensitivity;

        float savedMasterVolume = PlayerPrefs.GetFloat(masterVolumeKey, defaultMasterVolume);
        masterVolumeSlider.value = savedMasterVolume;

        float savedStepsVolume = PlayerPrefs.GetFloat(stepsVolumeKey, defaultStepsVolume);
        stepsVolumeSlider.value = savedStepsVolume;

        float savedWeaponVolume = PlayerPrefs.GetFloat(weaponVolumeKey, defaultWeaponVolume);
        weaponVolumeSlider.value = savedWeaponVolume;

        float savedScreamVolume = PlayerPrefs.GetFloat(screamVolumeKey, defaultScreamVolume);
        screamVolumeSlider.value = savedScreamVolume;

    }

    void Update(){
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ControlPanels();
        }
    }
    public void OnSensitivityChanged()
    {
        PlayerPrefs.SetFloat(sensitivityKey, sensitivitySlider.value);
    }

    public void OnMasterVolumeChanged()
    {
        float volume = masterVolumeSlider.value;
        PlayerPrefs.SetFloat(masterVolumeKey, volume);
    }

    public void OnStepsVolumeChanged()
    {
        float volume = stepsVolumeSlider.value;
        PlayerPrefs.SetFloat(stepsVolumeKey, volume);
    }

    public void OnWeaponVolumeChanged()
    {
        float volume = weaponVolumeSlider.value;
        PlayerPrefs.SetFloat(weaponVolumeKey, volume);
    }

    public void OnScreamVolumeChanged()
    {
        float volume = screamVolumeSlider.value;
        PlayerPrefs.SetFloat(screamVolumeKey, volume);
    }

    public void ActiveSettingsPanel()
    {
        isActiveSettingPanel = true;
        settingsPanel.SetActive(isActiveSettingPanel);

        isActiveMenuPanel = false;
        menuPanel.SetActive(isActiveMenuPanel);

    }

    /// <summary>
    /// Whatever the param, the menu is hidden too, so opening settings from the menu replaces it.
    /// </summary>
    public void SettingsPanel(bool param)
    {
        isActiveSettingPanel = param;
        settingsPanel.SetActive(isActiveSettingPanel);

        isActiveMenuPanel = false;
        menuPanel.SetActive(isActiveMenuPanel);
    }

    public void MenuPanel(bool param)
    {
        isActiveMenuPanel = param;
        menuPanel.SetActive(isActiveMenuPanel);
    }

    void ControlPanels()
    {
        // Example: with settings open, Escape closes settings and menu; a second Escape finds both
        // flags false and opens the menu.
        if (isActiveMenuPanel == true || isActiveSettingPanel == true)
        {
            SettingsPanel(false);
            MenuPanel(false);
        } else 
            MenuPanel(true);
    }
}
