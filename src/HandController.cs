using UnityEngine;

public class HandController : MonoBehaviour
{
    [Header("Скорость движения")]
    public float moveSpeed = 0.5f;

    [Header("Ограничения (мировые координаты)")]
    public Vector2 xLimits = new Vector2(-0.5f, 0.5f);
    /// <summary>
    /// Each Vector2 holds min in x and max in y; Clamp expects x not greater than y.
    /// </summary>
    public Vector2 zLimits = new Vector2(0.2f, 1f);

    [Header("Фиксированная высота")]
    public float fixedY = 1f;

    /// <summary>
    /// Kept separately so the hand moves along world axes regardless of the parent's rotation.
    /// </summary>
    private Vector3 currentWorldPos;   // храним позицию в мировых координатах

    void Start()
    {
        // Инициализируем текущую мировую позицию руки
        currentWorldPos = transform.position;

        // На старте мягко ограничиваем (на случай, если рука вне зоны)
        currentWorldPos.x = Mathf.Clamp(currentWorldPos.x, xLimits.x, xLimits.y);
        currentWorldPos.z = Mathf.Clamp(currentWorldPos.z, zLimits.x, zLimits.y);
        currentWorldPos.y = fixedY;

        // Прямо устанавливаем позицию
        transform.position = currentWorldPos;
    }

    void Update()
    {
        // Ввод: -1..1 по горизонтали и вертикали
        float inputX = Input.GetAxis("Horizontal");   // A/D, стрелки влево/вправо
        float inputZ = Input.GetAxis("Vertical");      // W/S, стрелки вверх/вниз

        // Смещение по мировым осям (без учёта локального поворота родителя)
        Vector3 worldDelta = new Vector3(inputX, 0, inputZ) * moveSpeed * Time.deltaTime;
        currentWorldPos += worldDelta;

        // Применяем ограничения
        currentWorldPos.x = Mathf.Clamp(currentWorldPos.x, xLimits.x, xLimits.y);
        currentWorldPos.z = Mathf.Clamp(currentWorldPos.z, zLimits.x, zLimits.y);
        // Height is forced every frame, so vertical movement by other code is overwritten.
        currentWorldPos.y = fixedY;

        // Обновляем трансформ
        transform.position = currentWorldPos;
    }

    // Публичный метод для сброса руки в центр зоны
    public void ResetToCenter()
    {
        // Midpoint of the limits, e.g. x 0 and z 0.6 with the defaults.
        currentWorldPos = new Vector3(
            (xLimits.x + xLimits.y) * 0.5f,
            fixedY,
            (zLimits.x + zLimits.y) * 0.5f
        );
        transform.position = currentWorldPos;
    }

    // Визуализация границ в Scene view
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        Vector3 center = new Vector3((xLimits.x + xLimits.y) * 0.5f, fixedY, (zLimits.x + zLimits.y) * 0.5f);
        // Thin box marking the allowed area at the fixed height.
        Vector3 size = new Vector3(xLimits.y - xLimits.x, 0.01f, zLimits.y - zLimits.x);
        Gizmos.DrawWireCube(center, size);
    }
}
