using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Per-level settings, looked up by levelID.
/// </summary>
[CreateAssetMenu(fileName = "LevelDataSO", menuName = "LevelDataSO", order = 0)]
public class LevelDataSO : ScriptableObject
{
    public GameObject levelPrefab; // префаб уровня с платформами и противниками
    public int levelID = 1; // ID уровня
    public int enemyCount = 1; // количество противников
    public int arrowsCount = 5; // количество стрел
    public float cameraSize = 5f; // orthographic size камеры
    public Vector3 cameraPos = new Vector3(0, 0, -10); // позиция камеры
}
