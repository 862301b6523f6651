/*
 * On Start, looks up the LevelDataSO for the saved currentLevelID through GameManager and applies
 * its orthographic size and position to the main camera. It then runs DeleteAllChilds on
 * levelHolder and instantiates the level prefab under it.
 */
using TigerForge;
using UnityEngine;
using UnityEngine.UI;

public class LevelManager : MonoBehaviour
{
    public LevelDataSO currentLevelData; // данные текущего уровня

    LevelDataSO curLevelData;

    [Header("Объект, где будет создан префаб с платформами и противниками")]
    [SerializeField]
    private GameObject levelHolder;

    private void Start()
    {
        LoadLevel();
    }

    void LoadLevel()
    {
        int id = GameManager.Instance.gameData.data.currentLevelID;
        curLevelData = GameManager.Instance.GetLevelDataByID(id);

        // параметры камеры
        Camera mainCamera = Camera.main;
        mainCamera.orthographicSize = curLevelData.cameraSize;
        mainCamera.transform.position = curLevelData.cameraPos;

        // level draw
        levelHolder.transform.DeleteAllChilds();
        Instantiate(curLevelData.levelPrefab).transform.SetParent(levelHolder.transform);
    }
}
