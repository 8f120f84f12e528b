using TMPro;
using UnityEngine;

public class AdjustTimeScale : MonoBehaviour
{
    TextMeshProUGUI textMesh; // Référence au composant TextMeshProUGUI

    void Start()
    {
        textMesh = GetComponent<TextMeshProUGUI>();
    }

    void Update()
    {
        // Vérifie si la molette de la souris bouge vers le haut
        if (Input.GetAxis("Mouse ScrollWheel") > 0f)
        {
            // Steps up by 0.1 until about 1. fixedDeltaTime follows the scale so physics keeps 50
            // steps per real second; at a scale of 0.5 it is 0.01.
            if (Time.timeScale < 1f) { Time.timeScale += 0.1f; }
            Time.fixedDeltaTime = 0.02f * Time.timeScale;

            if (textMesh != null)
                textMesh.text = "Time Scale : " + System.Math.Round(Time.timeScale, 2); // Met à jour le texte
        }
        // Vérifie si la molette de la souris bouge vers le bas
        else if (Input.GetAxis("Mouse ScrollWheel") < 0f)
        {
            // The 0.15 guard stops lowering at about 0.1, so time never fully pauses (eight steps of
            // 0.1 leave the float just under 0.2).
            if (Time.timeScale > 0.15f) { Time.timeScale -= 0.1f; }
            Time.fixedDeltaTime = 0.02f * Time.timeScale;

            if (textMesh != null)
                textMesh.text = "Time Scale : " + System.Math.Round(Time.timeScale, 2); // Met à jour le texte
        }
    }

    private void OnApplicationQuit() {
        // Restores normal speed and the 0.02 s physics step.
        Time.timeScale = 1f; // Réinitialise Time.timeScale à sa valeur d'origine
        Time.fixedDeltaTime = 0.02f;
    }
}
