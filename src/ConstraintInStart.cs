using Cinemachine;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Shares the owner's aim target with the other clients so that remote copies of the character aim
/// where their owner aims.
/// </summary>
public class ConstraintInStart : MonoBehaviourPun, IPunObservable
{
    // Variable que marca el lugar donde apunta el personaje
    public Transform aimLookAt;
    // Variable que recoge el objeto de la espalda del personaje
    public GameObject aimSpine1;
    // Variable que recoge el objeto del hombro del personaje
    public GameObject aimSpine2;
    // Variable que recoge el objeto de la cabeza del personaje
    public GameObject aimHead;
    // Variable que recoge el objeto de la postura del personaje al aplicar el Layer de "Arma"
    public GameObject weaponPose;
    //Variable que recoge el objeto que referencia lo que mira la cámaras
    public Transform cameraLookAt;

    // Camara virtual
    public CinemachineVirtualCamera virtualCamera;

    // Gameobject que sigue a aimFollow
    public Transform aimLookAtFollow;
    private Vector3 syncedAimLookAtFollowPosition;
    private Quaternion syncedAimLookAtFollowRotation;

    void Start()
    {
        if (photonView.IsMine)
        {
            // Recopilamos los Gameobjects gracias al GameManager y asignamos los valores al Follow
            aimLookAt = GameManager.Instance.aimLookAt;

            aimLookAtFollow.position = aimLookAt.position;
            aimLookAtFollow.rotation = aimLookAt.rotation;

            virtualCamera = GameManager.Instance.virtualCamera;
            // Only the owner binds the shared scene camera to this character, so remote copies
            // never take it over.
            AddVirtualCamera();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Actualiza la posición y rotación
        if (photonView.IsMine)
        {
            aimLookAtFollow.position = aimLookAt.position;
            aimLookAtFollow.rotation = aimLookAt.rotation;

        }
        else
        {
            // Interpolación para suavizar el movimiento
            aimLookAtFollow.position = Vector3.Lerp(aimLookAtFollow.position, syncedAimLookAtFollowPosition, Time.deltaTime * 10);
            // Remote copies close 10 × frame time of the remaining gap each frame, which is about
            // 16% at 60 fps.
            aimLookAtFollow.rotation = Quaternion.Lerp(aimLookAtFollow.rotation, syncedAimLookAtFollowRotation, Time.deltaTime * 10);
        }
    }

    /// <summary>
    /// The read order must match the write order: position first, then rotation. PUN writes only on
    /// the owner and reads on the other clients.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
            if (stream.IsWriting)
            {
                // Enviar datos de posición y rotación
                stream.SendNext(aimLookAtFollow.position);
                stream.SendNext(aimLookAtFollow.rotation);
        }
            else
            {
                // Recibir datos de posición y rotación
                syncedAimLookAtFollowPosition = (Vector3)stream.ReceiveNext();
                syncedAimLookAtFollowRotation = (Quaternion)stream.ReceiveNext();
            }
    }

    // Función que asigna el Follow de la camara virtual
    private void AddVirtualCamera()
    {
        virtualCamera.Follow = cameraLookAt;
    }
}
