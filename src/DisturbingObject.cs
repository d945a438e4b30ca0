/*
 * A clickable object that keeps adding points to one trait until it has been clicked enough times.
 * Start launches a coroutine that adds the rounded per-second rate once each second. Each mouse
 * click is counted and plays optional effects. At requiredClicks, DestroyObject stops the
 * coroutine and removes the object after a short delay.
 */
using UnityEngine;
using System.Collections;

public class DisturbingObject : MonoBehaviour
{
    [Header("Настройки расстройства")]
    public PsychTrait trait = PsychTrait.Disintegration;
    public float increasePerSecond = 2f;  // очки/сек
    public int requiredClicks = 5;

    [Header("Эффекты")]
    public GameObject clickEffectPrefab;
    public GameObject destroyEffectPrefab;
    public AudioClip clickSound;
    public AudioClip destroySound;

    private int clickCount = 0;
    private bool isActive = true;
    private Coroutine increaseCoroutine;

    void Start()
    {
        increaseCoroutine = StartCoroutine(IncreaseTraitOverTime());
    }

    IEnumerator IncreaseTraitOverTime()
    {
        while (isActive)
        {
            yield return new WaitForSeconds(1f);
            if (PsychTraitsManager.Instance != null)
                PsychTraitsManager.Instance.AddScore(trait, Mathf.RoundToInt(increasePerSecond));
        }
    }

    private void OnMouseDown()
    {
        if (!isActive) return;

        clickCount++;

        if (clickEffectPrefab != null)
            Instantiate(clickEffectPrefab, transform.position, Quaternion.identity);
        if (clickSound != null)
            AudioSource.PlayClipAtPoint(clickSound, transform.position);

        if (clickCount >= requiredClicks)
        {
            StartCoroutine(DestroyObject());
        }
    }

    private IEnumerator DestroyObject()
    {
        // This is cleared before the first yield, so clicks during the 0.2 second delay are
        // ignored and the destroy coroutine is not started twice.
        isActive = false;
        if (increaseCoroutine != null)
            StopCoroutine(increaseCoroutine);

        if (destroyEffectPrefab != null)
            Instantiate(destroyEffectPrefab, transform.position, Quaternion.identity);
        if (destroySound != null)
            AudioSource.PlayClipAtPoint(destroySound, transform.position);

        yield return new WaitForSeconds(0.2f);
        Destroy(gameObject);
    }

    // Для наглядности в редакторе рисуем контур
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, 0.3f);
    }
}
