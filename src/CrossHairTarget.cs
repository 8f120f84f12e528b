using UnityEngine;

public class CrossHairTarget : MonoBehaviour
{
    // Cámara principal a la que le hacemos el Raycast
    Camera mainCamera;
    // Variable Ray para calcular la dirección y origen del Raycast
    Ray ray;
    // Información del raycast
    RaycastHit hitInfo;


    void Start()
    {
        // Valor de la cámara principal de la escena
        mainCamera = Camera.main;
    }

    // Update is called once per frame
    void Update()
    {
        // Utilizar la cámara principal para crear el Raycast y localizar el objetivo
        ray.origin = mainCamera.transform.position;
        ray.direction = mainCamera.transform.forward;

        // Moves this object to the point hit by the camera's forward ray, so the aim target sits
        // on whatever surface is at the view's center, or on the far clip plane when nothing is hit.
        if (!Physics.Raycast(ray, out hitInfo))
        {
            hitInfo.point = ray.GetPoint(mainCamera.farClipPlane);
        }

        transform.position = hitInfo.point;
    }
}
