/*
 * Lets the player pick exactly five of fifteen card buttons and passes the picks on. Start wires
 * each button to OnCardClick. That handler toggles an index in selectedIndices, recolours the
 * card, enables confirm only at exactly five picks and refreshes the counter text. OnConfirm sends
 * every chosen index to PsychTraitsManager.SelectCard, disables all buttons, then notifies
 * GameFlowManager if one exists.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class CardSelectionUI : MonoBehaviour
{
    [Header("Массив кнопок-карточек (ровно 15)")]
    public Button[] cardButtons;        // в инспекторе перетащить 15 кнопок

    [Header("Кнопка подтверждения")]
    public Button confirmButton;         // "Подтвердить"

    [Header("Текст счётчика (например, 'Выбрано: 0/5')")]
    public TextMeshProUGUI selectionCounter;

    [Header("Цвета для выделения")]
    public Color normalColor = Color.white;
    public Color selectedColor = Color.green;

    private const int maxSelection = 5;
    /// <summary>
    /// Indices are kept in click order, and deselecting removes an entry, so OnConfirm sends them
    /// in the order they were last picked.
    /// </summary>
    private List<int> selectedIndices = new List<int>();

    private void Start()
    {
        // On a wrong count Start returns before any listener is added, so no card or confirm click
        // is handled at all.
        if (cardButtons.Length != 15)
        {
            Debug.LogError("Должно быть ровно 15 кнопок в массиве!");
            return;
        }

        for (int i = 0; i < cardButtons.Length; i++)
        {
            // Copying i into a fresh local gives each lambda its own index; capturing i itself
            // would make every button report the loop's final value.
            int index = i;
            cardButtons[i].onClick.AddListener(() => OnCardClick(index));
        }

        confirmButton.onClick.AddListener(OnConfirm);
        confirmButton.interactable = false;  // пока не выбрано 5
        UpdateCounter();
    }

    private void OnCardClick(int index)
    {
        if (selectedIndices.Contains(index))
        {
            selectedIndices.Remove(index);
            SetCardColor(index, false);
        }
        else
        {
            // A sixth pick is ignored silently, with no colour change and no counter update.
            if (selectedIndices.Count >= maxSelection)
                return; // превышение лимита

            selectedIndices.Add(index);
            SetCardColor(index, true);
        }

        // Блокируем кнопку подтверждения, если выбрано не ровно 5
        confirmButton.interactable = (selectedIndices.Count == maxSelection);
        UpdateCounter();
    }

    private void SetCardColor(int index, bool selected)
    {
        Image img = cardButtons[index].GetComponent<Image>();
        if (img != null)
            img.color = selected ? selectedColor : normalColor;
    }

    private void UpdateCounter()
    {
        if (selectionCounter != null)
            selectionCounter.text = $"Выбрано: {selectedIndices.Count}/{maxSelection}";
    }

    private void OnConfirm()
    {
        if (selectedIndices.Count != maxSelection)
        {
            Debug.LogWarning("Нужно выбрать ровно 5 карточек!");
            return;
        }

        // Сохраняем результаты (передаём индексы в PsychTraitsManager)
        foreach (int idx in selectedIndices)
        {
            PsychTraitsManager.Instance.SelectCard(idx);
        }

        // Блокируем интерфейс
        foreach (var btn in cardButtons)
            btn.interactable = false;
        confirmButton.interactable = false;

        // Переходим к следующему тесту
        if (GameFlowManager.Instance != null)
            GameFlowManager.Instance.OnTest1Complete();
    }
}
