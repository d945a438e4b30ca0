/*
 * Attaches the pen to a Hand-tagged collider touching its trigger while the left mouse button is
 * held, using the configured local pose, then turns its collider off and, three seconds later,
 * calls OnPenTaken on GameFlowManager.Instance if one exists.
 */
using UnityEngine;

public class Pen : MonoBehaviour
{
    [Header("Позиция и поворот в руке (локальные)")]
    public Vector3 handLocalPosition = Vector3.zero;
    public Vector3 handLocalRotation = Vector3.zero;

    private bool isPickedUp;

    void OnTriggerStay(Collider other)
    {
        // Guards against a second parenting and a second delayed call on later stay events.
        if (isPickedUp) return;

        if (other.CompareTag("Hand") && Input.GetMouseButton(0))
        {
            // Прикрепляем как дочерний объект и задаём локальную позицию/поворот
            transform.SetParent(other.transform);
            transform.localPosition = handLocalPosition;
            transform.localEulerAngles = handLocalRotation;

            isPickedUp = true;

            // Выключаем коллайдер, если он есть
            var col = GetComponent<Collider>();
            if (col != null) col.enabled = false;

            StartCoroutine(StartTestWithDelay());
        }
    }

    System.Collections.IEnumerator StartTestWithDelay()
    {
        yield return new WaitForSeconds(3f);

        if (GameFlowManager.Instance != null)
        {
            GameFlowManager.Instance.OnPenTaken();
        }
    }
}
