using UnityEngine;
using UnityEngine.SceneManagement;

public class GoMenu : MonoBehaviour
{
    /// <summary>
    /// Persistent objects are cleared first so they do not carry over into the menu scene.
    /// </summary>
    public void gMenu() 
    {
        // Сначала уничтожаем все PersistentManager'ы
        DestroyPersistentObjects();
        // Потом загружаем меню
        SceneManager.LoadScene("menu");
    }
    
    /// <summary>
    /// FindObjectsOfTypeAll also returns assets and hidden objects. Only objects in the
    /// DontDestroyOnLoad scene are destroyed.
    /// </summary>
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
}
