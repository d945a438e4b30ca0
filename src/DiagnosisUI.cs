/*
 * When ShowResult is called, fills two text fields with the diagnosis and the full report from
 * PsychTraitsManager. Start does nothing, and a missing manager or field is skipped.
 */
using UnityEngine;
using TMPro;

public class DiagnosisUI : MonoBehaviour
{
    public TextMeshProUGUI diagnosisText;
    public TextMeshProUGUI detailsText;

    private void Start()
    {
        // Не обновляем здесь
    }

    public void ShowResult()
    {
        PsychTraitsManager mgr = PsychTraitsManager.Instance;
        if (mgr == null) return;

        if (diagnosisText != null)
            diagnosisText.text = mgr.GetDiagnosis();

        if (detailsText != null)
            detailsText.text = mgr.GetFullReport();
    }
}
