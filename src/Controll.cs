/*
 * Keeps the avatar's animator, character controller and gameplay components switched off from
 * Awake until ActivateScripts turns them all on again. That happens in Start and on every later
 * scene load. All ten components must be on the same GameObject, because each is fetched with
 * GetComponent and then used without a null check.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Controll : MonoBehaviour
{
    private Animator _animator;
    private CharacterController _characterController;
    private Health _health;
    private CharacterLocomotion _characterLocomotion;
    private CharacterAiming _characterAiming;
    private ReloadWeapon _reloadWeapon;
    private ActiveWeapon _activeWeapon;
    private WallDetection _wallDetection;
    private ConstraintInStart _constraintInStart;
    private PickupWeapon _pickupWeapon;

    /// <summary>
    /// Because they are disabled in Awake, these components get no Start or Update calls until
    /// ActivateScripts enables them.
    /// </summary>
    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _characterController = GetComponent<CharacterController>();
        _health = GetComponent<Health>();
        _characterLocomotion = GetComponent<CharacterLocomotion>();
        _characterAiming = GetComponent<CharacterAiming>();
        _reloadWeapon = GetComponent<ReloadWeapon>();
        _activeWeapon = GetComponent<ActiveWeapon>();
        _wallDetection = GetComponent<WallDetection>();
        _constraintInStart = GetComponent<ConstraintInStart>();
        _pickupWeapon = GetComponent<PickupWeapon>();

        _animator.enabled = false;
        _characterController.enabled = false;
        _health.enabled = false;
        _characterLocomotion.enabled = false;
        _characterAiming.enabled = false;
        _reloadWeapon.enabled = false;
        _activeWeapon.enabled = false;
        _wallDetection.enabled = false;
        _constraintInStart.enabled = false;
        _pickupWeapon.enabled = false;

        // Подписка на событие загрузки сцены
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    // An avatar made after the scene has loaded (a remote player's) gets no sceneLoaded event
    private void Start()
    {
        ActivateScripts();
    }

    /// <summary>
    /// Removing the handler stops the static sceneLoaded event from calling into a destroyed
    /// object.
    /// </summary>
    private void OnDestroy()
    {
        // Отписка от события при уничтожении объекта
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    /// <summary>
    /// Public so other code can re-enable the whole set. Calling it when everything is already
    /// enabled changes nothing.
    /// </summary>
    public void ActivateScripts()
    {
        _animator.enabled = true;
        _characterController.enabled = true;
        _health.enabled = true;
        _characterLocomotion.enabled = true;
        _characterAiming.enabled = true;
        _reloadWeapon.enabled = true;
        _activeWeapon.enabled = true;
        _wallDetection.enabled = true;
        _constraintInStart.enabled = true;
        _pickupWeapon.enabled = true;
    }

    /// <summary>
    /// Runs for every scene load while this object exists, additive loads included, since the load
    /// mode is ignored.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        ActivateScripts();
    }
}
