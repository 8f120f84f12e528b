/*
 * Flashes the shared hit-marker images when HitMarker is called. The images are set opaque, tinted
 * dark red for a kill or white otherwise, and their alpha then fades to 0 over
 * damageEffectDuration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;

public class Markers : MonoBehaviourPun
{
    public Image[] hitMarkers;
    public float damageEffectDuration = 1f;
    public float maxAlpha = 1f;

    /// <summary>
    /// Takes the images from GameManager and hides them, so nothing shows before the first hit.
    /// </summary>
    private void Start()
    {
        hitMarkers = GameManager.Instance.hitMarkers;
        foreach (var hitMarker in hitMarkers)
        {
            Color color = hitMarker.color;
            color.a = 0f;
            hitMarker.color = color;
        }
    }

    /// <summary>
    /// Each call starts its own coroutine without stopping earlier ones, so overlapping fades all
    /// write the same images' alpha.
    /// </summary>
    public void HitMarker(bool isDead)
    {
        StartCoroutine(DamageEffect(isDead));
    }

    private IEnumerator DamageEffect(bool isDead)
    {
        print("IsDead" + isDead);
        // Проходим по каждому маркеру и задаем начальные значения альфа-канала и цвета
        foreach (var hitMarker in hitMarkers)
        {
            Color color = hitMarker.color;
            color.a = maxAlpha;
            if (isDead)
            {
                // Converts 0-255 channel values to Unity's 0-1 range.
                color.r = 147f / 255f;
                color.g = 56f / 255f;
                color.b = 56f / 255f;
            }
            else
            {
                color.r = 1f;
                color.g = 1f;
                color.b = 1f;
            }
            hitMarker.color = color;
        }

        float elapsedTime = 0f;

        // Цикл, который продолжается до тех пор, пока не истечет заданная продолжительность
        while (elapsedTime < damageEffectDuration)
        {
            // Incremented before the Lerp, so the last pass inside the loop already reaches alpha
            // 0.
            elapsedTime += Time.deltaTime;

            // Проходим по каждому маркеру и обновляем альфа-канал
            float alpha = Mathf.Lerp(maxAlpha, 0f, elapsedTime / damageEffectDuration);
            foreach (var hitMarker in hitMarkers)
            {
                Color color = hitMarker.color;
                color.a = alpha;
                hitMarker.color = color;
            }

            yield return null;
        }

        // Проходим по каждому маркеру и устанавливаем конечные значения альфа-канала
        foreach (var hitMarker in hitMarkers)
        {
            Color color = hitMarker.color;
            color.a = 0f;
            hitMarker.color = color;
        }
    }

}
