using System.Collections;
using UnityEngine;

/// <summary>
/// Sits on the camera. Shake jitters the camera's local position by up to the magnitude for the
/// duration, then puts it back; a shake during another one extends it.
/// </summary>
public class CameraShake : MonoBehaviour
{
    private static CameraShake instance;
    private float timeLeft;
    private float magnitude;

    private void Awake()
    {
        instance = this;
    }

    public static void Shake(float duration, float magnitude)
    {
        if (!instance) { return; }
        bool shaking = instance.timeLeft > 0f;
        instance.timeLeft = Mathf.Max(instance.timeLeft, duration);
        instance.magnitude = magnitude;
        if (!shaking) { instance.StartCoroutine(instance.Shaking()); }
    }

    private IEnumerator Shaking()
    {
        Vector3 originalPosition = transform.localPosition;
        while (timeLeft > 0f)
        {
            transform.localPosition = new Vector3(originalPosition.x + Random.Range(-1f, 1f) * magnitude, originalPosition.y + Random.Range(-1f, 1f) * magnitude, originalPosition.z);
            timeLeft -= Time.deltaTime;
            yield return null;
        }
        transform.localPosition = originalPosition;
    }
}
