/*
 * Turns the object from mouse movement, accumulating yaw and pitch each frame, clamping them to
 * the configured ranges and applying them with zero roll; Start seeds both angles from the current
 * rotation.
 */
using UnityEngine;

public class CameraRotate : MonoBehaviour
{
    [Header("Чувствительность мыши")]
    public float sensitivity = 2f;

    [Header("Ограничения углов (градусы)")]
    public float yawMin = -60f;
    public float yawMax = 60f;
    public float pitchMin = -40f;
    public float pitchMax = 40f;

    private float currentYaw;
    private float currentPitch;

    void Start()
    {
        // Инициализация из текущего поворота (в диапазоне -180..180)
        currentYaw = Mathf.DeltaAngle(0f, transform.eulerAngles.y);
        // Euler angles read back as 0..360, so a pitch of 350 becomes -10 here instead of being
        // clamped to 40.
        currentPitch = Mathf.DeltaAngle(0f, transform.eulerAngles.x);
    }

    void Update()
    {
        // Получаем смещение мыши
        float mouseX = Input.GetAxis("Mouse X");
        float mouseY = Input.GetAxis("Mouse Y");

        // Обновляем углы с учётом чувствительности
        currentYaw += mouseX * sensitivity;
        currentPitch -= mouseY * sensitivity;   // минус для инверсии

        // Ограничиваем
        currentYaw = Mathf.Clamp(currentYaw, yawMin, yawMax);
        currentPitch = Mathf.Clamp(currentPitch, pitchMin, pitchMax);

        // Применяем новый поворот
        transform.rotation = Quaternion.Euler(currentPitch, currentYaw, 0f);
    }
}
