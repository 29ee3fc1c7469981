/*
 * Switches Unity's active scene for a while and adds three player-activated trigger volumes. A
 * SceneContext factory makes a level, meta or menu scene active and records the previously active
 * build index, so that Unset can restore it. Each trigger component turns its BoxCollider2D into a
 * trigger on Start. It then reacts only to colliders tagged "Player": by requesting an async level
 * load, an async unload, or running its stored script string through ScriptingManager. In the
 * editor, each trigger draws its collider as a translucent cube tinted by its kind.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class SceneContext
{
	int m_PreviouslyActiveScene;
	/// <summary>
	/// Set once Unset has run, or from construction when the level lookup failed, so the previous
	/// scene is restored at most once.
	/// </summary>
	bool m_DidUnset;

	SceneContext(int previousActiveID, bool didUnset)
	{
		m_PreviouslyActiveScene = previousActiveID;
		m_DidUnset = didUnset;
	}

	public static SceneContext LevelContext(LevelID level)
	{
		// Find level data
		if (!AssetManager.GetAssetData<AssetDataLevels>()._LevelDataDictionary.TryGetValue(level, out AssetDataLevels.LevelData levelData))
		{
			// The level is unknown and the active scene was left untouched, so the context starts
			// already unset and Unset does nothing.
			return new SceneContext(-1, true);
		}
		// Captured before switching so that Unset can return to this build index.
		int activeID = SceneManager.GetActiveScene().buildIndex;
		SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(levelData.SceneID));
		return new SceneContext(activeID, false);
	}

	public static SceneContext MetaContext()
	{
		int activeID = SceneManager.GetActiveScene().buildIndex;
		SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(DynamicSceneManager.META_SCENE_ID));
		return new SceneContext(activeID, false);
	}

	public static SceneContext MenuContext()
	{
		int activeID = SceneManager.GetActiveScene().buildIndex;
		SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(DynamicSceneManager.MENU_SCENE_ID));
		return new SceneContext(activeID, false);
	}

	/// <summary>
	/// Restores the scene that was active before the factory call; repeated calls return early.
	/// </summary>
	public void Unset()
	{
		if (m_DidUnset)
		{
			return;
		}
		SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(m_PreviouslyActiveScene));
		m_DidUnset = true;
	}

	~SceneContext() { }
}

[RequireComponent(typeof(BoxCollider2D))]
public class LoadLevelTrigger : MonoBehaviour
{
	[SerializeField]
	public LevelID LevelToUnLoad;

	private void Start()
	{
		// Makes the collider fire OnTriggerEnter2D instead of blocking the player, whatever the
		// inspector setting.
		GetComponent<BoxCollider2D>().isTrigger = true;
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (!collision.gameObject.CompareTag("Player"))
			return;
		// The level named by LevelToUnLoad is the one loaded here.
		DynamicSceneManager.Get().TryLoadLevelAsync(LevelToUnLoad, null);
	}

	private void OnDrawGizmos()
	{
		BoxCollider2D boxCollider = GetComponent<BoxCollider2D>();
		Gizmos.color = new Color(0, 1, 0, 0.3f);
		// The centre adds the collider offset to the position, and the size is scaled by the
		// transform: size (2,1) with scale (3,3) draws a 6 by 3 box.
		Gizmos.DrawCube(transform.position + new Vector3(boxCollider.offset.x, boxCollider.offset.y, 0), boxCollider.size * transform.localScale);
	}
}

[RequireComponent(typeof(BoxCollider2D))]
public class UnloadLevelTrigger : MonoBehaviour
{
	[SerializeField]
	public LevelID LevelToUnLoad;

	private void Start()
	{
		GetComponent<BoxCollider2D>().isTrigger = true;
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (!collision.gameObject.CompareTag("Player"))
			return;
		DynamicSceneManager.Get().TryUnloadLevelAsync(LevelToUnLoad, null);
	}

	private void OnDrawGizmos()
	{
		BoxCollider2D boxCollider = GetComponent<BoxCollider2D>();
		Gizmos.color = new Color(0.8f, 0.3f, 0.3f, 0.3f);
		Gizmos.DrawCube(transform.position + new Vector3(boxCollider.offset.x, boxCollider.offset.y, 0), boxCollider.size * transform.localScale);
	}
}


[RequireComponent(typeof(BoxCollider2D))]
public class ExecuteLuaCodeTrigger : MonoBehaviour
{
	[SerializeField]
	public string LuaString;

	private void Start()
	{
		GetComponent<BoxCollider2D>().isTrigger = true;
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (!collision.gameObject.CompareTag("Player"))
			return;
		// Runs every time the player enters, with no guard against repeats.
		ScriptingManager.Get().CallScriptString(LuaString);
	}

	private void OnDrawGizmos()
	{
		BoxCollider2D boxCollider = GetComponent<BoxCollider2D>();
		Gizmos.color = new Color(1, 0.4f, 0, 0.3f);
		Gizmos.DrawCube(transform.position + new Vector3(boxCollider.offset.x, boxCollider.offset.y, 0), boxCollider.size * transform.localScale);
	}
}
