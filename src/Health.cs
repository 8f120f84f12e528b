/*
 * Tracks a networked avatar's health on its owning client and turns death into a ragdoll and a
 * death screen on every client. TakeDamage, called as an RPC, applies damage only on the owner,
 * plays hit feedback, and then either restarts a healing cooldown or starts death. On death,
 * ChangeIsDead and DieRPC reach all clients, and OnPlayerDeath goes to GameplayManager, which
 * later calls FindPlace back with the final place. Healing is driven from Update by the canHeal
 * and isHealing flags. Start pulls shared UI and camera references from GameManager, so that
 * singleton must be ready first.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Cinemachine;
using Photon.Pun;
using TMPro;
using System.Linq;

public class Health : MonoBehaviourPun
{
    public float maxHealth = 100f;
    public CapsuleCollider[] hitColliders;
    public float currentHealth;
    private Image hitEffect; // The red overlay on the screen
    private Coroutine damageEffectCoroutine; // Coroutine for managing the value between the screens hit's
    private Coroutine healingCooldownCoroutine; // Restarted by every hit, so healing waits for the last one
    /// <summary>
    /// Filled once in Start from all children. DieRPC makes them physical, and DeathEffects freezes
    /// them again.
    /// </summary>
    private Rigidbody[] bodyRigidbodies;
    /// <summary>
    /// Every child collider; DieRPC re-enables them all for the ragdoll.
    /// </summary>
    private Collider[] bodyColliders;
    /// <summary>
    /// DieRPC disables the first two entries, so the array needs at least two animators.
    /// </summary>
    public Animator[] animators;
    private CinemachineImpulseSource impulseSource;
    [Header("Damage Effect Settings")]
    public float damageEffectDuration = 1f; // The time it takes for the effect to fade out
    public float maxAlpha = 0.5f; // The maximum alpha (transparency) value of the hit animation
    public float cameraSpeed = 1f;
    public float cameraHeight = 1f;
    public float cameraBackOffset = 2f;
    public float rotationCamera = 30f;
    public float deathScreenFadeDuration = 1f;
    public float targetAlpha = 0.5f;
    [Header("Death Camera Settings")]
    private CinemachineVirtualCamera virtualCamera;
    public GameObject cameraLookAt;
    private Image background;
    public GameObject menu;
    public TextMeshProUGUI placeText;
    public Image healthBar;
    [Header("Healing Settings")]
    public float healingDelay = 3f;
    public float healingRate = 5f;
    /// <summary>
    /// canHeal is false from a hit until HealingCooldown ends. isHealing stops Update from starting
    /// a second HealingCoroutine.
    /// </summary>
    private bool canHeal = true;
    private bool isHealing = false;
    public GameObject healthUI;
    private AudioManagerPlayer audioManagerPlayer;
    public GameplayManager gameplayManager;
    public delegate void OnDeathDelegate();
    public event OnDeathDelegate OnDeath;
    /// <summary>
    /// ChangeIsDead sets this on every client, while hasDied guards Die only on the client that
    /// runs it.
    /// </summary>
    public bool isDead = false;
    private bool hasDied = false; // Track whether the player has already died

    void Start()
    {
        virtualCamera = GameManager.Instance.virtualCamera;
        background = GameManager.Instance.background;
        menu = GameManager.Instance.loseUI;
        placeText = GameManager.Instance.placeText;
        healthBar = GameManager.Instance.healthBar;
        healthUI = GameManager.Instance.healthUI;
        audioManagerPlayer = GetComponent<AudioManagerPlayer>();

        impulseSource = GetComponent<CinemachineImpulseSource>();

        currentHealth = maxHealth;
        UpdateHealthBar();

        gameplayManager = GameManager.Instance.gameplayManager;

        hitEffect = GameManager.Instance.hitEffect;
        // Initialize the hit effect
        Color color = hitEffect.color;
        color.a = 0f; // Set initial alpha to 0 (completely transparent)
        hitEffect.color = color;

        bodyRigidbodies = GetComponentsInChildren<Rigidbody>();
        bodyColliders = GetComponentsInChildren<Collider>();
    }

    /// <summary>
    /// The conditions are rechecked every frame, so healing resumes by itself once the cooldown
    /// sets canHeal.
    /// </summary>
    void Update()
    {
        if (currentHealth < maxHealth && canHeal && !isHealing)
        {
            StartHealing();
        }
    }

    [PunRPC]
    public void TakeDamage(float damage, int killerID)
    {
        // Damage counts only on the owner's copy; remote copies ignore the call, so the health
        // value belongs to the owner alone.
        if (!photonView.IsMine) return;
        audioManagerPlayer.PlaySoundForMe("Hit", 1f);
        audioManagerPlayer.PlaySoundForMe("HitScream", 1f);

        // Setting canHeal to false also ends a running HealingCoroutine on its next frame, because
        // its loop checks canHeal.
        canHeal = false;
        isHealing = false;
        impulseSource.GenerateImpulse();

        // Stop any existing hit animation
        if (damageEffectCoroutine != null)
        {
            StopCoroutine(damageEffectCoroutine);
        }

        // Start the hit animation
        damageEffectCoroutine = StartCoroutine(DamageEffect());

        // Reduce health
        currentHealth -= damage;
        UpdateHealthBar();

        // Check if the player is dead
        if (currentHealth <= 0)
        {
            // Every client learns the avatar is dead before the death is processed locally.
            photonView.RPC("ChangeIsDead", RpcTarget.All);
            Die(killerID);
        }
        else
        {
            // Restarting the cooldown makes healing wait healingDelay after the latest hit. With a
            // 3 s delay, hits at 0 s and 2 s allow healing from 5 s.
            if (healingCooldownCoroutine != null)
            {
                StopCoroutine(healingCooldownCoroutine);
            }
            healingCooldownCoroutine = StartCoroutine(HealingCooldown());
        }
    }

    /// <summary>
    /// Sets the overlay to maxAlpha at once, then fades it linearly to 0 over damageEffectDuration.
    /// Halfway through a 1 s effect with maxAlpha 0.5, the alpha is 0.25.
    /// </summary>
    private IEnumerator DamageEffect()
    {
        Color color = hitEffect.color;
        color.a = maxAlpha;
        hitEffect.color = color;

        float elapsedTime = 0f;
        while (elapsedTime < damageEffectDuration)
        {
            elapsedTime += Time.deltaTime;
            color.a = Mathf.Lerp(maxAlpha, 0f, elapsedTime / damageEffectDuration);
            hitEffect.color = color;
            yield return null;
        }

        color.a = 0f; // Ensure the alpha value reaches 0 at the end
        hitEffect.color = color;
    }

    /// <summary>
    /// Because of hasDied, lethal hits after the first do nothing here, and OnDeath subscribers are
    /// told only once.
    /// </summary>
    private void Die(int killerID)
    {
        if (hasDied)
            return; // Prevent multiple calls to Die

        hasDied = true;

        OnDeath?.Invoke();

        if (photonView.IsMine)
        {
            // Buffered, so players who join later also see this avatar ragdolled.
            photonView.RPC("DieRPC", RpcTarget.AllBuffered); // Sync death with all clients
            gameplayManager.photonView.RPC("OnPlayerDeath", RpcTarget.AllBuffered, photonView.ViewID, killerID);
        }
    }

    [PunRPC]
    private void DieRPC()
    {
        if (photonView.IsMine)
        {
            // The owner drops the held weapon, together with its ammo count, through a buffered
            // DropWeapon RPC on this view.
            ReacastWeapon weapon = GetComponent<ActiveWeapon>().GetActiveWeapon();
            if (weapon)
            {
                PhotonView weaponView = weapon.GetComponent<PhotonView>();
                print("Have weapon!");
                photonView.RPC("DropWeapon", RpcTarget.AllBuffered, weaponView.ViewID, weapon.ammoCount);
            }
            else
            {
                print("Haven't weapon!");
            }
        }
        animators[0].enabled = false;
        animators[1].enabled = false;
        if (photonView.IsMine)
        {
            healthUI.SetActive(false);
            // Disabling this component stops Update, and with it healing, on the dead player's
            // client.
            enabled = false;
        }

        foreach (var rb in bodyRigidbodies)
        {
            rb.isKinematic = false;
        }

        foreach (var coll in bodyColliders)
        {
            coll.enabled = true;
        }

        // Only the children and their descendants are moved to this layer; the root transform's
        // own layer is left unchanged.
        int newLayer = LayerMask.NameToLayer("WeaponOnGround");

        foreach (Transform child in transform)
        {
            SetLayerRecursively(child, newLayer);
        }

        GetComponent<CharacterController>().enabled = false;
        GetComponent<CharacterAiming>().enabled = false;

        if (photonView.IsMine)
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }
    }

    [PunRPC]
    public void FindPlace(int place)
    {
        if (photonView.IsMine)
        {
            StartCoroutine(DeathEffects(place));
        }
    }

    [PunRPC]
    public void ChangeIsDead()
    {
        isDead = true;
    }

    public bool IsDead()
    {
        return isDead;
    }

    /// <summary>
    /// Builds the place label from the number plus a suffix. Places above 3 keep the default
    /// suffix.
    /// </summary>
    private string GetPlaceText(int place)
    {
        string ending = "-ое";
        if (place == 1)
        {
            ending = "-ое";
        }
        else if (place == 2)
        {
            ending = "-ое";
        }
        else if (place == 3)
        {
            ending = "-е";
        }
        return string.Format("{0}{1} место!", place, ending);
    }

    private void ShowPlaceText(string text)
    {
        placeText.text = text;
        placeText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Depth-first: sets the given transform's layer, then each descendant's.
    /// </summary>
    void SetLayerRecursively(Transform player, int layer)
    {
        player.gameObject.layer = layer;

        foreach (Transform child in player)
        {
            SetLayerRecursively(child, layer);
        }
    }

    /// <summary>
    /// Over deathScreenFadeDuration, the look-at target rises by cameraHeight and moves back by
    /// cameraBackOffset along world z, the camera pitches to rotationCamera, and the background
    /// fades to targetAlpha. After that, the place text and lose menu appear, and one second later
    /// the body is frozen.
    /// </summary>
    IEnumerator DeathEffects(int place)
    {
        Transform cameraTransform = cameraLookAt.transform; // Get the camera transform
                                                            // Get the camera's starting position and target position (above the player)
        Vector3 startPosition = cameraTransform.position;
        Vector3 endPosition = startPosition + new Vector3(0, cameraHeight, -cameraBackOffset);

        // Get the camera's starting rotation and target rotation (looking straight down)
        Quaternion startRotation = virtualCamera.transform.rotation;
        startRotation = Quaternion.Euler(startRotation.eulerAngles.x, 0, 0);
        Quaternion endRotation = Quaternion.Euler(rotationCamera, 0, 0);

        float elapsedTime = 0f;
        // POV control is switched off so that look input does not override the scripted rotation.
        virtualCamera.GetCinemachineComponent<CinemachinePOV>().enabled = false;
        // Animate the camera movement and background alpha
        Color initialColor = background.color; // Save the initial color
        Color targetColor = initialColor; // Create a copy of the initial color
        targetColor.a = targetAlpha; // Set the target alpha
        while (elapsedTime < deathScreenFadeDuration)
        {
            elapsedTime += Time.deltaTime;
            // A cameraSpeed above 1 pushes t past 1 early, and SmoothStep clamps it, so the camera
            // arrives before the fade ends. With speed 2, it arrives at half the duration.
            float t = elapsedTime / deathScreenFadeDuration * cameraSpeed;
            float smoothedT = Mathf.SmoothStep(0f, 1f, t);

            cameraTransform.position = Vector3.Lerp(startPosition, endPosition, smoothedT);
            virtualCamera.transform.rotation = Quaternion.Slerp(startRotation, endRotation, smoothedT);

            background.color = Color.Lerp(initialColor, targetColor, elapsedTime / deathScreenFadeDuration); // Animate the alpha value


            yield return null;
        }

        string placeNumberText = GetPlaceText(place);
        ShowPlaceText(placeNumberText);

        menu.SetActive(true);

        yield return new WaitForSeconds(1f);

        // After one second of ragdoll motion, the bodies are stopped and made kinematic so the
        // corpse stays in place.
        foreach (var rb in bodyRigidbodies)
        {
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;

            rb.isKinematic = true;
        }
    }

    private IEnumerator HealingCooldown()
    {
        yield return new WaitForSeconds(healingDelay);

        canHeal = true;
    }

    void StartHealing()
    {
        if (!isHealing && canHeal && currentHealth < maxHealth)
        {
            StartCoroutine(HealingCoroutine());
        }
    }

    /// <summary>
    /// Adds healingRate per second, capped at maxHealth. At 5 per second, going from 50 to 100
    /// takes 10 seconds. A hit that sets canHeal to false ends the loop.
    /// </summary>
    IEnumerator HealingCoroutine()
    {
        isHealing = true;

        while (canHeal && currentHealth < maxHealth)
        {
            currentHealth += healingRate * Time.deltaTime;
            currentHealth = Mathf.Min(currentHealth, maxHealth); // Cap at maxHealth
            UpdateHealthBar();
            yield return null;
        }

        isHealing = false;
    }

    void UpdateHealthBar()
    {
        if (healthBar != null)
        {
            // The bar shows the health fraction, so 75 of 100 fills three quarters.
            healthBar.fillAmount = currentHealth / maxHealth;
        }
    }

    public float GetCurrentHealth()
    {
        return currentHealth;
    }

    /// <summary>
    /// Returns a value from 0 to 1 while health is in range; it can fall below 0 after a lethal
    /// hit.
    /// </summary>
    public float GetCurrentHealthNormalized()
    {
        return currentHealth / maxHealth;
    }
}
