/*
 * Runs the main menu. Starting the game destroys every object kept with DontDestroyOnLoad, shows a
 * warning panel for warningDuration seconds, then loads sceneToLoad asynchronously while a slider
 * and a text report progress. Settings toggles a panel and exit quits the application. The warning
 * and loading widgets are hidden in Start and shown only by the start coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public class Menu : MonoBehaviour
{
    [Header("Название сцены для загрузки")]
    public string sceneToLoad;

    [Header("Экран предупреждения")]
    public GameObject warningPanel;
    public float warningDuration = 3f;

    [Header("Индикатор загрузки (опционально)")]
    public Slider loadingSlider;
    public Text loadingText;

    [Header("Настройки")]
    public GameObject settingsPanel;

    private void Start()
    {
        // Скрываем все экраны
        if (warningPanel != null) warningPanel.SetActive(false);
        if (loadingSlider != null) loadingSlider.gameObject.SetActive(false);
        if (loadingText != null) loadingText.gameObject.SetActive(false);
    }

    public void StartGame()
    {
        // Сначала уничтожаем все PersistentManager'ы
        DestroyPersistentObjects();
        // Persistent objects, such as the ButtonClickSound host, are destroyed before the warning
        // and the load begin.
        StartCoroutine(StartGameRoutine());
    }
    
    private void DestroyPersistentObjects()
    {
        // Находим ВСЕ объекты в сцене (включая скрытые)
        GameObject[] allObjects = Resources.FindObjectsOfTypeAll<GameObject>();
        
        foreach (GameObject obj in allObjects)
        {
            // Проверяем, является ли объект DontDestroyOnLoad
            if (obj.scene.name == "DontDestroyOnLoad")
            {
                Destroy(obj);
            }
        }
    }

    private IEnumerator StartGameRoutine()
    {
        // Показываем предупреждение
        if (warningPanel != null) warningPanel.SetActive(true);
        yield return new WaitForSeconds(warningDuration);
        if (warningPanel != null) warningPanel.SetActive(false);

        // Показываем загрузку
        if (loadingSlider != null)
        {
            loadingSlider.gameObject.SetActive(true);
            loadingSlider.value = 0f;
        }
        if (loadingText != null)
        {
            loadingText.gameObject.SetActive(true);
            loadingText.text = "0%";
        }

        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneToLoad);
        // While activation is held back, Unity stops progress at 0.9 until allowSceneActivation
        // becomes true.
        asyncLoad.allowSceneActivation = false;

        while (!asyncLoad.isDone)
        {
            // Scales the 0–0.9 range to 0–1, so a progress of 0.45 shows 50%.
            float progress = Mathf.Clamp01(asyncLoad.progress / 0.9f);
            if (loadingSlider != null) loadingSlider.value = progress;
            if (loadingText != null) loadingText.text = (progress * 100f).ToString("F0") + "%";

            if (asyncLoad.progress >= 0.9f)
            {
                // Once loading reaches 0.9, it waits half a second with the bar at 100% and then
                // lets the scene activate. The loop keeps yielding until isDone.
                yield return new WaitForSeconds(0.5f);
                asyncLoad.allowSceneActivation = true;
            }
            yield return null;
        }
    }

    public void SettingsGame()
    {
        if (settingsPanel != null) settingsPanel.SetActive(!settingsPanel.activeSelf);
    }

    public void ExitGame()
    {
        Application.Quit();
    }
}
