using UnityEngine;
using Photon.Pun;

/// <summary>
/// Marks the local player as blocked when a wall-layer collider lies between the head and the
/// detector point, and stops firing meanwhile.
/// </summary>
public class WallDetection : MonoBehaviourPun
{
    [Header("Detection Settings")]
    public Transform detector;  // Point de détection autour des mains du joueur
    public Transform head;      // La tête où part le Ray

    public float detectionRadius = 0.2f; // Ref taille sphère

    public LayerMask wallLayer; // Layer correspondant aux murs

    public Animator rigController;
    public ActiveWeapon activeWeapon;
    public AnimationSync animationSync;

    [Header("Weapon Adjustment")]
    public float detectorResetSpeed = 5f; // Vitesse de retour du detection

    public bool isNearWall;

    void Start()
    {
        // Replaces any detector set in the inspector with the scene-wide one from GameManager.
        detector = GameManager.Instance.wallDetector;
    }

    void Update()
    {
        if (photonView.IsMine) {    //On update que pour le joueur associé (pas les autres joueurs à chaque fois)

            ReacastWeapon weapon = activeWeapon.GetActiveWeapon();

            if (weapon){        // Si une arme est active
                CheckWallProximity();

                activeWeapon.SetBool("isClipping", isNearWall);

                // on empeche de tirer si on est trop proche d'un mur
                if (isNearWall) {
                    // Firing is stopped on every frame while blocked, but it is not restarted when
                    // the wall clears.
                    weapon.StopFiring();
                }
            }
        } 
    }

    void CheckWallProximity() {
        
        RaycastHit hit;
        Vector3 headToDetector = detector.position - head.position;

        // Tirer un raycast depuis la tête
        if (Physics.Raycast(head.position, headToDetector, out hit, headToDetector.magnitude, wallLayer)) {
            isNearWall = true;
        } else {
            isNearWall = false;
        }

        //dessiner le raycast en vue Sceen
        Debug.DrawLine(head.position, detector.position, isNearWall ? Color.red : Color.green);
    }

    void OnDrawGizmos() {
        if (detector != null) {
            Gizmos.color = isNearWall ? Color.red : Color.green;
            Gizmos.DrawWireSphere(detector.position, detectionRadius);
        }
    }

}
