using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using System.Linq;

/// <summary>
/// Networked weapon that moves each bullet as a point with a tracer. Only the owning client uses
/// ammo and starts shots. Every client that receives RPC_Fire simulates its own copy.
/// </summary>
public class ReacastWeapon : MonoBehaviourPun
{

    [Header("GameMode")]
    private string gameMode;
    public ActiveWeapon.WeaponSlot weaponSlot;
    public bool isFiring = false;

    [Header("Weapon Settings")]
    public int fireRate = 12;          // Vitesse de tir
    public float bulletSpeed = 1000.0f; // Vitesse du projectile
    public float bulletDrop = 0.0f;      // Aucune chute si simulation raycast
    public Vector3 positionInHands;      // Position de l'arme en main
    /// <summary>
    /// Number of ricochets allowed per bullet. It is copied into each bullet when the bullet is
    /// created and is used only when the room's game mode is "ricochet".
    /// </summary>
    public int bounce;


    [Header("Sounds")]
    public string fireSound;
    public string reloadSound;
    public ActiveWeapon activeWeapon;

    /// <summary>
    /// Keys must match the hit collider's GameObject name exactly. A collider with any other name
    /// counts as a world hit, not damage.
    /// </summary>
    [Header("Damage")]
    public Dictionary<string, float> damageZones = new Dictionary<string, float>()
    {
        {"mixamorig:Hips", 15},
        {"mixamorig:LeftUpLeg", 12},
        {"mixamorig:LeftLeg", 12},
        {"mixamorig:LeftFoot", 9},
        {"mixamorig:RightUpLeg", 12},
        {"mixamorig:RightLeg", 12},
        {"mixamorig:RightFoot", 9},
        {"mixamorig:Head", 23},
        {"mixamorig:LeftArm", 12},
        {"mixamorig:LeftForeArm", 12},
        {"mixamorig:LeftHand", 9},
        {"mixamorig:RightArm", 12},
        {"mixamorig:RightForeArm", 12},
        {"mixamorig:RightHand", 9}
    };
    public int ammoCount;
    public int clipSize;

    [Header("Other")]
    public ParticleSystem[] muzzleFlesh;  // Particules de flash du canon
    public ParticleSystem hitEffect;      // Effet de particules lorsqu'il y a une collision
    public TrailRenderer tracerEffect;    // Effet de traîne du projectile
    public Transform raycastOrigin;       // Endroit d'où nous tirons
    public Transform raycastDestination;  // Destination du raycast
    public GameObject magazine;
    public string weaponName;

    public WeaponRecoil recoil;


    Ray ray;
    float accumulatedTime;   // Temps accumulé qui n'a pas encore été pris en compte pour le départ d'un projectile
    /// <summary>
    /// Bullets whose time reaches this value are removed. A hit retires a bullet by setting its
    /// time to this value.
    /// </summary>
    float maxLifeTime  = 3f; // Durée de vie des projectiles
    private class Bullet
    {
        public float time;                 // Le temps écoulé depuis que le projectile a été tiré
        public Vector3 initialPosition;    // Position initiale du projectile
        public Vector3 initialVelocity;    // Vitesse initiale du projectile
        public TrailRenderer tracer;       // Effet de traîne du projectile
        public int bounce;                 // Rebonds restants pour le projectile
    }
    List<Bullet> bullets = new List<Bullet>();

    private void Awake() {
        recoil = GetComponent<WeaponRecoil>();

        // Without a room or a GameMode property, gameMode stays null and bullets never ricochet.
        if (PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("GameMode"))
        {
            gameMode = (string)PhotonNetwork.CurrentRoom.CustomProperties["GameMode"];
        }
    }

    Vector3 GetPosition(Bullet bullet) {

        //Calcul de la position de la balle
        Vector3 gravity = Vector3.down * bulletDrop;  // Chute de la balle après le déclenchement
        // Constant-acceleration motion: p0 + v·t + ½·g·t². With bulletDrop at 0 the path is
        // straight; at bulletSpeed 1000 and t = 0.01 s the bullet is 10 units from its start.
        return bullet.initialPosition 
            + (bullet.initialVelocity * bullet.time) 
            + (0.5f * gravity * bullet.time * bullet.time);
    }

    Bullet CreateBullet(Vector3 position, Vector3 velocity) {

        //Création de la balle / traçante
        Bullet bullet = new Bullet();
        bullet.initialPosition = position;
        bullet.initialVelocity = velocity;
        bullet.time = 0.0f;
        bullet.tracer = GameObject.Instantiate(tracerEffect, position, Quaternion.identity);
        // Seeds the trail at the muzzle so it draws from the start point before the first update.
        bullet.tracer.AddPosition(position);
        bullet.bounce = bounce;

        return bullet;
    } 

    //Déclenchement du tir
    public void StartFiring() {

        //Autorisation du déclenchement du tir
        if (!photonView.IsMine)
            return;

        isFiring = true;
        // Starting from zero makes the UpdateFiring call below fire one shot at once.
        accumulatedTime = 0.0f;
        UpdateFiring(Time.deltaTime);
        recoil.Reset();
    }

    //Mise à jour de l'état du tir
    public void UpdateFiring(float deltaTime) {

        //Autorisation de la mise à jour de l'état du tir
        if (!photonView.IsMine)
            return;

        accumulatedTime += deltaTime;
        float fireInterval = 1.0f / fireRate;

        // Fires while the time bank is not negative and subtracts one interval per shot. At
        // fireRate 12 the interval is 0.083 s, so at 60 fps a held trigger fires about every 5th
        // frame. With no ammo FireBullet returns early, but the interval is still subtracted, so
        // the loop ends.
        while(accumulatedTime >= 0.0f) 
        {
            FireBullet();
            accumulatedTime -= fireInterval;
        }
    }

    [PunRPC]
    public void PRC_Equip(Vector3 position, Quaternion rotation){
        transform.localPosition = position;
        transform.localRotation = rotation;
    }

    [PunRPC]
    public void UpdateBullets(float deltaTime) {
        SimulateBullets(deltaTime);
        DestroyBullets();
    }

    //Simule les balles
    void SimulateBullets(float deltaTime) {

        //Détermination de la position initiale de la balle
        bullets.ForEach(bullet => {
            // Casting over the whole segment between the old and new positions stops fast bullets
            // from skipping thin colliders. At 1000 units/s and 60 fps one step is about 16.7
            // units.
            Vector3 p0 = GetPosition(bullet);
            bullet.time += deltaTime;
            Vector3 p1 = GetPosition(bullet);
            RaycastSegment(p0, p1, bullet);
        });
    }

    //Destruction des traceurs
    void DestroyBullets() {

        foreach (Bullet bullet in bullets) 
        {
            if (bullet.time >= maxLifeTime)
            {
                if(bullet.tracer != null)
                {
                    // Tracers are destroyed before RemoveAll drops the bullets; otherwise their
                    // trails would stay in the scene.
                    Destroy(bullet.tracer.gameObject);
                }
            }
        }
        bullets.RemoveAll(bullet => bullet.time >= maxLifeTime);
    }

    void RaycastSegment(Vector3 start, Vector3 end, Bullet bullet) {

        // A bullet whose tracer is gone is no longer tested for hits and just waits out its
        // lifetime.
        if(bullet.tracer == null)
        {
            return;
        }

        Vector3 direction = end - start;
        float distance = direction.magnitude;
        ray.origin = start;
        ray.direction = direction;

        // RaycastAll returns hits in no guaranteed order, so they are taken nearest first. The
        // first qualifying hit ends the segment.
        foreach (RaycastHit hit in Physics.RaycastAll(ray, distance).OrderBy(h => h.distance))
        {

            // Character capsules are skipped so that only per-bone colliders decide body-part
            // damage.
            if (hit.collider.GetComponent<CharacterController>() != null)
            {
                continue;
            }

            // Si le tir atteint la magasine
            if (hit.collider.gameObject.layer == LayerMask.NameToLayer("EnvironmentGun"))
            {
                continue;
            }

            string hitCollider = hit.collider.gameObject.name;

            if (damageZones.ContainsKey(hitCollider))
            {

                Health health = hit.collider.GetComponentInParent<Health>();
                
                // damage si la balle touche un joueur ennemi
                PhotonView enemyPlayerView = health.GetComponent<PhotonView>();
                PhotonView playerView = GetComponentInParent<PhotonView>();

                // Hits on the shooter's own body parts fall through, and the loop checks the next
                // hit.
                if (enemyPlayerView.Owner != playerView.Owner)
                {
                    print("Enemy Owner: " + enemyPlayerView.Owner);
                    print("Player Owner: " + playerView.Owner);
                    bullet.tracer.transform.position = hit.point;

                    // Sent to all clients with the zone's damage and the shooter's view ID, by the
                    // shooter's client only, since every client simulates this bullet.
                    if (photonView.IsMine)
                        health.photonView.RPC("TakeDamage", RpcTarget.All, damageZones[hitCollider], activeWeapon.photonView.ViewID);

                    activeWeapon.GetComponent<AudioManagerPlayer>().PlaySoundForMe("Hit" , 2f);

                        if (photonView.IsMine)
                    {
                        // Death from this hit may not be registered yet, so the coroutine shows
                        // the kill marker once Health reports death.
                        activeWeapon.GetComponent<Markers>().HitMarker(health.IsDead());
                        StartCoroutine(UpdateMarkerOnDeath(health));
                    }

                    bullet.time = maxLifeTime;
                    return;
                }

            } else {
                hitEffect.transform.position = hit.point;
                hitEffect.transform.forward = hit.normal;
                hitEffect.gameObject.layer = LayerMask.NameToLayer("WeaponOnGround");
                
                foreach (Transform t in hitEffect.transform)
                {
                    t.gameObject.layer = LayerMask.NameToLayer("WeaponOnGround");
                }
                hitEffect.Emit(1);

                // Each ricochet restarts the bullet's clock from the hit point, so a bouncing
                // bullet can live longer than maxLifeTime in total. It keeps 80% of its speed per
                // bounce: 1000, then 800, then 640.
                if(gameMode == "ricochet" && bullet.bounce > 0) 
                {
                    bullet.time = 0f;
                    bullet.initialPosition = hit.point;
                    bullet.initialVelocity = Vector3.Reflect(bullet.initialVelocity, hit.normal) * 0.8f;
                    bullet.bounce--;
                    return;
                } 

                bullet.tracer.transform.position = hit.point;
                bullet.time = maxLifeTime;
                return;

            }
        }
        // With no qualifying hit, the tracer follows the bullet to the end of this segment.
        bullet.tracer.transform.position = end;
    }

    private IEnumerator UpdateMarkerOnDeath(Health health)
    {
        // Attendre jusqu'à ce que le joueur soit mort
        while (!health.IsDead())
        {
            yield return null;
        }
        activeWeapon.GetComponent<Markers>().HitMarker(true);
    }

    //Fonctionnement de la balle
    void FireBullet() {

        //Tant que il n'y a pas de balle on ne fait rien
        if(ammoCount <= 0) { return; }

        //Lors d'un tir d'une balle la valeur de la variable  diminue 
        ammoCount--;

        if(photonView.IsMine)
        {
            ActiveWeapon activeWeapon = GetComponentInParent<ActiveWeapon>();
            if (activeWeapon != null)
            {
                activeWeapon.ammoWidget.Refresh(ammoCount);  
            }
        }

        // Points from the muzzle toward raycastDestination, with a length of exactly bulletSpeed.
        Vector3 velocity = (raycastDestination.position - raycastOrigin.position).normalized * bulletSpeed;

        //Envoi de l'information à tous les joueurs
        photonView.RPC("RPC_Fire", RpcTarget.All, raycastOrigin.position, velocity);
    }

    [PunRPC]
    public void RPC_Fire(Vector3 position, Vector3 velocity){

        //Lecteurs de son de la balle lorsqu'elle est tirée
        activeWeapon.GetComponent<AudioManagerPlayer>().PlaySound(fireSound , transform.position);
        //Création de la balle pour chaque joueur
        Bullet bullet = CreateBullet(position, velocity);
        bullets.Add(bullet);

        foreach (ParticleSystem flesh in muzzleFlesh)
        {
            flesh.Emit(1);
        }

        // Recoil is applied only on the owner's client.
        if (photonView.IsMine)
        {
            recoil.GenerateRecoil(weaponName);
        }

    }

    //Arrêt du déclenchement du tir
    public void StopFiring() {

        //Autorisation de l'arrêt du déclenchement du tir
        if (!photonView.IsMine)
            return;

        isFiring = false;
    }
}
