/*
 * Drives a three-step clock drawing task on a DrawingCanvas: the dial, then the hour hand, then
 * the minute hand. Start subscribes to the canvas events and shows the first instruction. Each
 * OnModeFinished from the canvas advances the stage, switches the canvas mode and updates the
 * prompt. After the minute hand, drawing is locked and the finish button is enabled. OnFinish
 * reads the canvas results and passes them, with the target time and the saved circle data, to
 * PsychTraitsManager before notifying GameFlowManager.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ClockDrawingUI : MonoBehaviour
{
    [Header("Холст для рисования")]
    public DrawingCanvas drawingCanvas;

    [Header("Целевое время")]
    public int targetHour = 11;
    public int targetMinute = 10;

    [Header("UI элементы")]
    public TextMeshProUGUI instructionText;
    public Button finishButton;

    private enum Stage { Circle, HourHand, MinuteHand, Done }
    private Stage currentStage;

    // Сохраняем данные о попытках круга до сброса канваса
    private int circleAttemptsUsed = 1;
    private float circleDiameterPercent = 50f;

    private void Start()
    {
        drawingCanvas.OnModeFinished += OnDrawingModeFinished;
        drawingCanvas.OnCircleFailed += OnCircleFailed;

        SetStage(Stage.Circle);

        finishButton.onClick.AddListener(OnFinish);
        finishButton.interactable = false;
    }

    private void OnDrawingModeFinished(DrawingCanvas.Mode finishedMode)
    {
        switch (finishedMode)
        {
            case DrawingCanvas.Mode.Circle:
                // Both values are copied at the moment the circle is accepted, while the canvas
                // still holds this attempt's count and centre.
                circleAttemptsUsed = drawingCanvas.CircleAttempts;
                circleDiameterPercent = drawingCanvas.GetCircleDiameterPercent();
                SetStage(Stage.HourHand);
                drawingCanvas.SetMode(DrawingCanvas.Mode.HourHand);
                break;

            case DrawingCanvas.Mode.HourHand:
                SetStage(Stage.MinuteHand);
                drawingCanvas.SetMode(DrawingCanvas.Mode.MinuteHand);
                break;

            case DrawingCanvas.Mode.MinuteHand:
                SetStage(Stage.Done);
                // Locking stops further strokes, so the angles read in OnFinish are those of the
                // hands just drawn.
                drawingCanvas.LockDrawing();
                finishButton.interactable = true;
                break;
        }
    }

    private void OnCircleFailed()
    {
        // This text stays until the next accepted circle calls SetStage, since a failure does not
        // change the stage.
        instructionText.text = "Круг не замкнут или слишком мал. Попробуйте ещё раз.";
    }

    private void SetStage(Stage stage)
    {
        currentStage = stage;
        switch (stage)
        {
            case Stage.Circle:
                instructionText.text = "Нарисуйте круг (циферблат)";
                break;
            case Stage.HourHand:
                instructionText.text = $"Нарисуйте часовую стрелку (на {targetHour} часов)";
                break;
            case Stage.MinuteHand:
                instructionText.text = $"Нарисуйте минутную стрелку (на {targetMinute} минут)";
                break;
            case Stage.Done:
                instructionText.text = "Нажмите «Завершить»";
                break;
        }
    }

    private void OnFinish()
    {
        float circleDeviation = drawingCanvas.CircleDeviation;
        float hourAngle = drawingCanvas.HourHandAngle;
        float minuteAngle = drawingCanvas.MinuteHandAngle;

        // Расстановка цифр не проверяется
        float digitScatter = 0f;

        // The hand angles arrive in degrees, clockwise from twelve o'clock as the canvas computes
        // them, and the target hour and minute are passed alongside as plain numbers.
        PsychTraitsManager.Instance.EvaluateClockDrawing(
            circleDeviation, digitScatter, hourAngle, minuteAngle,
            targetHour, targetMinute,
            circleAttemptsUsed, circleDiameterPercent);

        if (GameFlowManager.Instance != null)
            GameFlowManager.Instance.OnTest3Complete();
    }
}
