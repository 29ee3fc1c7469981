/*
 * When a level scene is played without the game core, loads the meta scene instead. It first
 * stores the chosen level and spawn index as overrides, unless StartLevelID is LevelID.Count.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class StartFromMeta : MonoBehaviour
{
    // PUBLIC
    [SerializeField]
    public LevelID StartLevelID;

    [SerializeField]
    public int      StartIndex = 0;
    //----------------

    // UNITY
    private void Awake()
    {
        if(!GameCore.Exists())
        {
            if (StartLevelID != LevelID.Count)
            {
                GameCore.s_StartFromLevel_Overwrite = StartLevelID;
                GameCore.s_StartFromLevelSpawnPointID_Overwrite = StartIndex;
            }

            SceneManager.LoadScene(DynamicSceneManager.META_SCENE_ID);
        }

        // The component disables itself in both cases.
        enabled = false;
    }
    //--------------
}
