/*
 * Displays an ammo count as text on a TextMeshPro label.
 */
using UnityEngine;
using TMPro;

public class AmmoWidget : MonoBehaviour
{
    public TMP_Text ammoText = null;

    public void Refresh(int ammoCount)
    {
        ammoText.text = ammoCount.ToString();
    }
}
