/*
 * A pointer-driven paint surface for the clock test that draws into its own Texture2D and measures
 * what was drawn. In Circle mode a press, drag and release draw one stroke. On release the stroke
 * must close, fit the size limits and pass an optional precision check; otherwise the canvas is
 * cleared, the attempt count rises and OnCircleFailed fires. An accepted circle gets a
 * least-squares centre and a deviation score before OnModeFinished. In the hand modes, a straight
 * line from the centre to the release point gives a clock angle. Sabotage read in Start adds
 * noise, stray lines, jitter, step limits or a stricter check.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(RawImage))]
public class DrawingCanvas : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    public enum Mode { Circle, HourHand, MinuteHand }

    [Header("Режим")]
    public Mode currentMode = Mode.Circle;

    /// <summary>
    /// Set to 1 in Start and raised by one on each rejected circle, so it equals the number of the
    /// attempt in progress; ClearCanvas leaves it alone.
    /// </summary>
    int circleAttempts = 0;      // счётчик попыток
    public System.Action<Mode> OnModeFinished;
    public System.Action OnCircleFailed;


    [Header("Настройки кисти")]
    public int brushSize = 3;
    public Color brushColor = Color.black;
    public Color centerDotColor = Color.red;
    public int centerDotRadius = 5;

    [Header("Ожидаемый размер холста")]
    public int canvasWidth = 450;
    public int canvasHeight = 600;

    [Header("Ограничения круга (в процентах от холста)")]
    [Range(10, 90)] public int minCircleDiameterPercent = 20;
    [Range(10, 90)] public int maxCircleDiameterPercent = 80;
    public float circleClosureThreshold = 25f;

    /// <summary>
    /// 1 is the worst score; it stays 1 until AnalyzeCircle finishes a fit.
    /// </summary>
    public float CircleDeviation { get; private set; } = 1f;
    /// <summary>
    /// Vector2.zero doubles as "no centre yet": while it holds, hand strokes anchor at the press
    /// point and the diameter getter returns 0.
    /// </summary>
    public Vector2 CenterPoint { get; private set; } = Vector2.zero;
    public float HourHandAngle { get; private set; }
    public float MinuteHandAngle { get; private set; }
    public bool HourHandDrawn { get; private set; }
    public bool MinuteHandDrawn { get; private set; }

    public int CircleAttempts => circleAttempts;

    /// <summary>
    /// Возвращает диаметр нарисованного круга в процентах от ширины холста.
    /// </summary>
    public float GetCircleDiameterPercent()
    {
        if (CenterPoint == Vector2.zero) return 0f;
        // Twice the distance from the stroke's start to the fitted centre, divided by canvas
        // width: a start point 90 px from the centre on a 450 px canvas gives 180 / 450 * 100 =
        // 40.
        return Vector2.Distance(circleStartPoint, CenterPoint) * 2f / canvasWidth * 100f;
    }

    private bool allowDrawing = true;
    private RawImage rawImage;
    private Texture2D texture;
    private bool isDrawing = false;
    private Vector2 lastPoint;
    private Vector2 lineStart, lineEnd;
    private bool hasLineStart = false;
    /// <summary>
    /// Every stamped brush position, including those from sabotage lines, feeds the size check, the
    /// circle fit and the fallback centre.
    /// </summary>
    private List<Vector2> drawnPoints = new List<Vector2>();
    private Vector2 circleStartPoint;
    private Camera canvasCamera;

    // Диверсии
    private SabotageType sabotage = SabotageType.None;
    private bool intensified = false;
    private Coroutine sabotageCoroutine;

    private void Start()
    {
        rawImage = GetComponent<RawImage>();
        rawImage.rectTransform.sizeDelta = new Vector2(canvasWidth, canvasHeight);

        texture = new Texture2D(canvasWidth, canvasHeight, TextureFormat.RGBA32, false);
        rawImage.texture = texture;

        Canvas canvas = GetComponentInParent<Canvas>();
        // Screen-space overlay canvases need a null camera in ScreenPointToLocalPointInRectangle;
        // other render modes use the canvas's world camera.
        if (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay)
        {
            canvasCamera = canvas.worldCamera;
        }
        else
        {
            canvasCamera = null;
        }

        ClearCanvas();
        circleAttempts = 1;

        if (SabotageManager.Instance != null)
        {
            // Sabotage and intensity are read only here, so later changes in SabotageManager do
            // not reach this canvas.
            sabotage = SabotageManager.Instance.GetCurrentSabotage();
            intensified = SabotageManager.Instance.IsIntensified();
            StartSabotageEffects();
        }
    }

    /// <summary>
    /// OnEnable runs before Start, so the first effect is started in Start once the sabotage is
    /// known; this restarts it whenever the object is enabled again.
    /// </summary>
    private void OnEnable()
    {
        if (sabotage != SabotageType.None)
        {
            StartSabotageEffects();
        }
    }

    private void OnDisable()
    {
        StopSabotageEffects();
    }

    private void OnDestroy()
    {
        if (texture != null) Destroy(texture);
    }

    private void StartSabotageEffects()
    {
        StopSabotageEffects();
        // Only these two types run over time; Predator, Phantom and Obsessive act inside the
        // pointer handlers.
        switch (sabotage)
        {
            case SabotageType.Disintegration:
                sabotageCoroutine = StartCoroutine(DisintegrationEffect());
                break;
            case SabotageType.Mirror:
                sabotageCoroutine = StartCoroutine(MirrorEffect());
                break;
        }
    }

    private void StopSabotageEffects()
    {
        if (sabotageCoroutine != null)
        {
            StopCoroutine(sabotageCoroutine);
            sabotageCoroutine = null;
        }
    }

    private System.Collections.IEnumerator DisintegrationEffect()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(1f, 3f));
            // Every one to three seconds, sprinkles 10 single pixels in brush colour, or 25 when
            // intensified.
            AddRandomNoise(intensified ? 25 : 10);
        }
    }

    private System.Collections.IEnumerator MirrorEffect()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(2f, 4f));
            DrawRandomForeignLine();
        }
    }

    private void AddRandomNoise(int pixels)
    {
        for (int i = 0; i < pixels; i++)
        {
            int x = Random.Range(0, canvasWidth);
            int y = Random.Range(0, canvasHeight);
            // Pixels are set directly rather than through DrawPoint, so noise never enters
            // drawnPoints and does not affect circle analysis.
            texture.SetPixel(x, y, brushColor);
        }
        texture.Apply();
    }

    private void DrawRandomForeignLine()
    {
        Vector2 a = new Vector2(Random.Range(0, canvasWidth), Random.Range(0, canvasHeight));
        Vector2 b = new Vector2(Random.Range(0, canvasWidth), Random.Range(0, canvasHeight));
        // This goes through DrawPoint, so the stray line's points are added to drawnPoints just
        // like the player's own.
        DrawLine(a, b);
    }

    /// <summary>
    /// Resets the texture and the measurements but not circleAttempts, currentMode or sabotage, so
    /// a rejected circle keeps its mode and attempt count.
    /// </summary>
    public void ClearCanvas()
    {
        Color[] pixels = new Color[canvasWidth * canvasHeight];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.white;
        texture.SetPixels(pixels);
        texture.Apply();

        drawnPoints.Clear();
        CircleDeviation = 1f;
        HourHandAngle = 0f;
        MinuteHandAngle = 0f;
        HourHandDrawn = false;
        MinuteHandDrawn = false;
        hasLineStart = false;
        CenterPoint = Vector2.zero;

        allowDrawing = true;
    }

    public void SetMode(Mode mode)
    {
        currentMode = mode;
    }

    public void LockDrawing()
    {
        allowDrawing = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!allowDrawing) return;

        isDrawing = true;

        Vector2 localPoint = GetLocalPoint(eventData.position);
        if (currentMode == Mode.Circle)
        {
            lastPoint = localPoint;
            circleStartPoint = localPoint;
            DrawPoint(localPoint);
        }
        else
        {
            // In hand modes the line starts at the fitted centre when one exists, and otherwise at
            // the press point.
            lineStart = (CenterPoint != Vector2.zero) ? CenterPoint : localPoint;
            hasLineStart = true;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!allowDrawing || !isDrawing) return;

        Vector2 localPoint = GetLocalPoint(eventData.position);

        // Диверсия «Хищник»
        if (sabotage == SabotageType.Predator)
        {
            // Predator jitters each drag sample by up to 1.5 px per axis, or 3 px when
            // intensified.
            localPoint += new Vector2(
                Random.Range(-1f, 1f) * (intensified ? 3f : 1.5f),
                Random.Range(-1f, 1f) * (intensified ? 3f : 1.5f)
            );
        }

        // Диверсия «Фантом» – лимит длины отрезка
        if (sabotage == SabotageType.Phantom)
        {
            // Phantom caps each step: from lastPoint (100,100), a pointer at (110,100) with limit
            // 8 becomes (108,100), so fast strokes lag behind the pointer.
            float limit = intensified ? 4f : 8f;
            Vector2 delta = localPoint - lastPoint;
            if (delta.magnitude > limit)
            {
                localPoint = lastPoint + delta.normalized * limit;
            }
        }

        // Hand modes draw nothing while dragging; their line appears only on release.
        if (currentMode == Mode.Circle)
        {
            DrawLine(lastPoint, localPoint);
            lastPoint = localPoint;
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!allowDrawing || !isDrawing) return;
        isDrawing = false;

        if (currentMode == Mode.Circle)
        {
            Vector2 endPoint = GetLocalPoint(eventData.position);
            DrawLine(lastPoint, endPoint);
            // The release point is taken raw, without jitter or capping, and is recorded
            // explicitly. The stroke then counts as closed only if start and end are at most
            // circleClosureThreshold apart, so a 30 px gap fails with the default 25.
            drawnPoints.Add(endPoint);

            // Проверка замыкания круга
            if (Vector2.Distance(circleStartPoint, endPoint) > circleClosureThreshold)
            {
                // Each rejection raises the count and wipes the stroke before OnCircleFailed
                // fires, so listeners see a clean canvas and the new count.
                circleAttempts++;
                ClearCanvas();
                OnCircleFailed?.Invoke();
                return;
            }

            if (!IsCircleSizeValid())
            {
                circleAttempts++;
                ClearCanvas();
                OnCircleFailed?.Invoke();
                return;
            }

            // Size is checked before fitting, so AnalyzeCircle only runs on strokes with at least
            // 10 points and a valid span.
            AnalyzeCircle();
            DrawCenterDot(CenterPoint);

            // Одержимость – проверка точности круга
            if (sabotage == SabotageType.Obsessive)
            {
                // Obsessive needs a deviation of at most 0.25, or 0.15 when intensified; the
                // centre dot is already drawn but is cleared with the rest.
                if (CircleDeviation > (intensified ? 0.15f : 0.25f))
                {
                    circleAttempts++;
                    ClearCanvas();
                    OnCircleFailed?.Invoke();
                    return;
                }
            }

            OnModeFinished?.Invoke(Mode.Circle);
        }
        else
        {
            lineEnd = GetLocalPoint(eventData.position);

            if (hasLineStart)
            {
                DrawLine(lineStart, lineEnd);

                Vector2 dir = lineEnd - lineStart;
                float angleRad = Mathf.Atan2(dir.y, dir.x);
                float angleDeg = angleRad * Mathf.Rad2Deg;
                // Converts to a clock angle. Atan2 gives degrees counter-clockwise from +x, so 90
                // minus that is clockwise from up. Up (0,1) gives 0, right (1,0) gives 90, and
                // left (-1,0) gives 90 - 180 = -90, wrapped to 270.
                angleDeg = 90f - angleDeg;
                if (angleDeg < 0) angleDeg += 360f;

                if (currentMode == Mode.HourHand)
                {
                    HourHandAngle = angleDeg;
                    HourHandDrawn = true;
                }
                else
                {
                    MinuteHandAngle = angleDeg;
                    MinuteHandDrawn = true;
                }

                hasLineStart = false;
            }

            OnModeFinished?.Invoke(currentMode);
        }
    }

    private bool IsCircleSizeValid()
    {
        if (drawnPoints.Count < 10) return false;

        float minX = float.MaxValue, maxX = float.MinValue;
        float minY = float.MaxValue, maxY = float.MinValue;

        foreach (var p in drawnPoints)
        {
            if (p.x < minX) minX = p.x;
            if (p.x > maxX) maxX = p.x;
            if (p.y < minY) minY = p.y;
            if (p.y > maxY) maxY = p.y;
        }

        float width = maxX - minX;
        float height = maxY - minY;
        // The larger bounding-box side is compared with limits taken from canvas width only; on a
        // 450 px canvas with 20 and 80 percent the limits are 90 to 360 px.
        float diameter = Mathf.Max(width, height);

        float minDiameter = canvasWidth * minCircleDiameterPercent / 100f;
        float maxDiameter = canvasWidth * maxCircleDiameterPercent / 100f;

        return diameter >= minDiameter && diameter <= maxDiameter;
    }

    private Vector2 GetLocalPoint(Vector2 screenPos)
    {
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            rawImage.rectTransform, screenPos, canvasCamera, out localPoint);
        // The rect-local point is relative to the pivot; adding half the size moves the origin to
        // the bottom-left corner, which matches texture pixel coordinates when the pivot is
        // centred.
        localPoint += new Vector2(canvasWidth, canvasHeight) * 0.5f;
        return localPoint;
    }

    private void DrawPoint(Vector2 point)
    {
        int px = Mathf.RoundToInt(point.x);
        int py = Mathf.RoundToInt(point.y);
        int radius = brushSize;
        // Stamps a filled disc of brushSize radius, skips pixels outside the texture, then uploads
        // with Apply; this runs for every point of every line.
        for (int dx = -radius; dx <= radius; dx++)
            for (int dy = -radius; dy <= radius; dy++)
                if (dx * dx + dy * dy <= radius * radius)
                    if (px + dx >= 0 && px + dx < canvasWidth && py + dy >= 0 && py + dy < canvasHeight)
                        texture.SetPixel(px + dx, py + dy, brushColor);
        texture.Apply();

        if (!drawnPoints.Contains(point))
            drawnPoints.Add(point);
    }

    /// <summary>
    /// The same disc stamp with its own colour and radius, but the point is not recorded, so the
    /// centre dot stays out of the analysis.
    /// </summary>
    private void DrawPoint(Vector2 point, Color color, int radius)
    {
        int px = Mathf.RoundToInt(point.x);
        int py = Mathf.RoundToInt(point.y);
        for (int dx = -radius; dx <= radius; dx++)
            for (int dy = -radius; dy <= radius; dy++)
                if (dx * dx + dy * dy <= radius * radius)
                    if (px + dx >= 0 && px + dx < canvasWidth && py + dy >= 0 && py + dy < canvasHeight)
                        texture.SetPixel(px + dx, py + dy, color);
        texture.Apply();
    }

    private void DrawLine(Vector2 from, Vector2 to)
    {
        // Points are spaced half a brush apart: brushSize 3 and distance 10 give ceil(10 / 1.5) =
        // 7 steps, that is 8 stamps. Equal ends give 0 steps and a 0/0 ratio, which is NaN.
        int steps = Mathf.CeilToInt(Vector2.Distance(from, to) / (brushSize * 0.5f));
        for (int i = 0; i <= steps; i++)
        {
            Vector2 p = Vector2.Lerp(from, to, (float)i / steps);
            DrawPoint(p);
        }
    }

    private void DrawCenterDot(Vector2 center)
    {
        DrawPoint(center, centerDotColor, centerDotRadius);
    }


    private void AnalyzeCircle()
    {
        if (drawnPoints.Count < 10)
        {
            CircleDeviation = 1f;
            return;
        }

        // 1. Очистка: удаляем NaN
        List<Vector2> validPoints = new List<Vector2>();
        foreach (var p in drawnPoints)
        {
            // Drops NaN points, such as those a zero-length DrawLine produces, then requires 10
            // remaining points again.
            if (!float.IsNaN(p.x) && !float.IsNaN(p.y))
                validPoints.Add(p);
        }
        if (validPoints.Count < 10)
        {
            CircleDeviation = 1f;
            return;
        }

        // 2. Вычисляем суммы для кругового МНК по этим точкам
        int n = validPoints.Count;
        float sumX = 0, sumY = 0, sumX2 = 0, sumY2 = 0, sumXY = 0;
        float sumX3 = 0, sumY3 = 0, sumXY2 = 0, sumX2Y = 0;

        foreach (Vector2 p in validPoints)
        {
            float x = p.x, y = p.y;
            sumX += x;
            sumY += y;
            sumX2 += x * x;
            sumY2 += y * y;
            sumXY += x * y;
            sumX3 += x * x * x;
            sumY3 += y * y * y;
            sumXY2 += x * y * y;
            sumX2Y += x * x * y;
        }

        // This is an algebraic least-squares circle fit. Minimising the squared error gives the
        // linear system A*cx + B*cy = D and B*cx + C*cy = E, built from scaled point moments.
        float A = n * sumX2 - sumX * sumX;
        float B = n * sumXY - sumX * sumY;
        float C = n * sumY2 - sumY * sumY;
        float D = 0.5f * (n * sumXY2 - sumX * sumY2 + n * sumX3 - sumX * sumX2);
        float E = 0.5f * (n * sumX2Y - sumY * sumX2 + n * sumY3 - sumY * sumY2);
        float denom = A * C - B * B;

        // 3. Вычисляем центр, но только если знаменатель достаточно большой
        Vector2 fittedCenter = new Vector2(float.NaN, float.NaN);
        // The system is solved by Cramer's rule; a near-zero determinant, as for points along one
        // straight line, leaves the centre as NaN.
        if (Mathf.Abs(denom) > 1e-6f)
        {
            float cx = (D * C - B * E) / denom;
            float cy = (A * E - B * D) / denom;
            if (!float.IsNaN(cx) && !float.IsNaN(cy))
                fittedCenter = new Vector2(cx, cy);
        }

        // 4. Проверяем, не улетел ли центр за холст
        Vector2 fallback = GetFallbackCenter();
        // The fit is replaced when it is NaN, lies off the canvas, or is more than half the canvas
        // width (225 px on 450) from the bounding-box centre.
        if (float.IsNaN(fittedCenter.x) || float.IsNaN(fittedCenter.y) ||
            fittedCenter.x < 0 || fittedCenter.x > canvasWidth ||
            fittedCenter.y < 0 || fittedCenter.y > canvasHeight ||
            Vector2.Distance(fittedCenter, fallback) > canvasWidth * 0.5f)
        {
            // Вписанный центр явно неверный — используем приближённый
            fittedCenter = fallback;
        }

        CenterPoint = fittedCenter;

        // 5. Вычисляем отклонение радиуса от подогнанного центра
        float fittedRadius = Vector2.Distance(circleStartPoint, CenterPoint);
        if (fittedRadius < 1f)
        {
            CircleDeviation = 1f;
            Debug.LogWarning("Слишком маленький радиус – невозможно оценить.");
            return;
        }

        float sumSq = 0;
        foreach (Vector2 p in validPoints)
        {
            float d = Vector2.Distance(p, CenterPoint) - fittedRadius;
            sumSq += d * d;
        }
        float variance = sumSq / n;
        variance = Mathf.Max(0, variance);
        float stdDev = Mathf.Sqrt(variance);

        // Нормируем: 50% от радиуса считается безумным, выше – уже 1.0
        CircleDeviation = Mathf.Clamp01(stdDev / (fittedRadius * 0.5f));

        Debug.Log($"Центр: {CenterPoint}, Радиус: {fittedRadius:F1}, " +
                  $"stdDev: {stdDev:F1}, Отклонение: {CircleDeviation:F3}, Точек: {n}");
    }

    private Vector2 GetFallbackCenter()
    {
        float minX = float.MaxValue, maxX = float.MinValue;
        float minY = float.MaxValue, maxY = float.MinValue;
        foreach (var p in drawnPoints)
        {
            if (p.x < minX) minX = p.x;
            if (p.x > maxX) maxX = p.x;
            if (p.y < minY) minY = p.y;
            if (p.y > maxY) maxY = p.y;
        }
        Vector2 center = new Vector2((minX + maxX) * 0.5f, (minY + maxY) * 0.5f);
        // Clamping to at least 1 keeps the result off Vector2.zero, the value read as "no centre",
        // and keeps it inside the texture.
        center.x = Mathf.Clamp(center.x, 1, canvasWidth - 1);
        center.y = Mathf.Clamp(center.y, 1, canvasHeight - 1);
        return center;
    }

    private void OnDrawGizmosSelected()
    {
        if (rawImage == null) return;

        RectTransform rt = rawImage.rectTransform;
        Vector3 worldCenter = rt.position;
        Vector3 size = new Vector3(canvasWidth, canvasHeight, 0) * rt.lossyScale.x;

        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(worldCenter, size);

        if (CenterPoint != Vector2.zero)
        {
            Vector3 centerWorld = rt.TransformPoint(CenterPoint - new Vector2(canvasWidth, canvasHeight) * 0.5f);
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(centerWorld, 5f);
        }
    }
}
