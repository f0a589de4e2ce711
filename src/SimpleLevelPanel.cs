/*
 * Manages level unlock progress saved in PlayerPrefs under saveKey, and the buttons that load each
 * level. Start loads the saved level, colours and enables the buttons, and wires each one to load
 * its scene. CompleteLevel unlocks the next level up to maxLevel and saves it. The reset and debug
 * methods rewrite, delete or print the stored value.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SimpleLevelPanel : MonoBehaviour
{
    [SerializeField] private int maxLevel = 5;
    [SerializeField] private Button[] levelButtons;
    [SerializeField] private string saveKey = "UnlockedLevel";
    
    private int unlockedLevel = 1;
    
    void Start()
    {
        // Загружаем сохраненное значение
        unlockedLevel = PlayerPrefs.GetInt(saveKey, 1); // По умолчанию 1
        
        UpdateButtons();

        for (int i = 0; i < levelButtons.Length; i++)
        {
            // Copying i gives each listener its own index. The lambda would otherwise read the
            // loop variable after the loop has ended.
            int index = i;
            levelButtons[i].onClick.AddListener(() => LoadLevel(index));
        }
    }
    
    void UpdateButtons()
    {
        for (int i = 0; i < levelButtons.Length; i++)
        {
            int level = i + 1;
            // Button i stands for level i + 1. For example, with unlockedLevel 3, buttons 0 to 2
            // are enabled and white, and the rest are disabled and grey.
            bool unlocked = level <= unlockedLevel;
            
            levelButtons[i].interactable = unlocked;
            // Each button must have an Image component on the same object for this tint.
            levelButtons[i].GetComponent<Image>().color = unlocked ? Color.white : Color.gray;
        }
    }
    
    void LoadLevel(int index)
    {
        
        // Scene names are built from the button index, so button 0 loads "SampleScene 1".
        SceneManager.LoadScene("SampleScene " + (index+1));
        
    }
    
    public void CompleteLevel()
    {
        // The count stops at maxLevel; with the default 5, completing level 5 again changes
        // nothing. Each call unlocks one level, whichever level was actually played.
        if (unlockedLevel < maxLevel)
        {
            unlockedLevel++;
            
            // Сохраняем!
            PlayerPrefs.SetInt(saveKey, unlockedLevel);
            PlayerPrefs.Save(); // Явно сохраняем на диск
            
            UpdateButtons();
            
            Debug.Log("Complete level" + unlockedLevel);
        }
    }
    
    // Метод для сброса всех уровней (для тестов)
    public void ResetAllLevels()
    {
        unlockedLevel = 1;
        PlayerPrefs.SetInt(saveKey, unlockedLevel);
        PlayerPrefs.Save();
        UpdateButtons();
        Debug.Log("All levels reset! Only Level 1 unlocked.");
    }
    
    // Метод для полного сброса (для отладки)
    public void ResetAllProgress()
    {
        // Deleting the key means later reads fall back to the default of 1.
        PlayerPrefs.DeleteKey(saveKey);
        unlockedLevel = 1;
        UpdateButtons();
        Debug.Log("All progress deleted!");
    }
    
    // Для отладки - вывести информацию о сохранении
    public void DebugProgress()
    {
        Debug.Log($"Unlocked Level: {unlockedLevel}, Max Level: {maxLevel}");
        // This prints the stored value next to the in-memory one, so the two can be compared.
        Debug.Log($"Saved value: {PlayerPrefs.GetInt(saveKey, 1)}");
    }
}
