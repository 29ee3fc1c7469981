using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Groups blobs of one level area so their state, movement and related objects are driven together.
/// </summary>
public class BlobHive : MonoBehaviour
{
    private LevelID m_LevelID;
    private AreaID m_AreaID;

    [SerializeField]
    private List<BlobComponent> m_Blobs;

    // The meaning of this is that the blob that activates this(, dies?) has no meaning for the area itself and thus doesn't change states. If this is false it means repeating the area should somehow switch back to a different state - otherwise not.
    [SerializeField]
    private bool m_Deactivateable;

    // If the hive has some game objects that need to be activated only on state transition, then we save it here.
    [SerializeField]
    private List<GameObject> m_RelatedObjects;

    public LevelID _LevelID { get { return m_LevelID; } }
    public AreaID _AreaID { get { return m_AreaID; } }

    public List<BlobComponent> Blobs { get { return m_Blobs; } }

    public bool Deactivatebale { get { return m_Deactivateable; } set { m_Deactivateable = value; } }

    public List<GameObject> RelatedObjects { get { return m_RelatedObjects; } }

    // MONOBEHAVIOUR //
    #region MONOBEHAVIOUR
    public void Start()
    {
        // A null result is logged and leaves level and area unset; the blobs are still set up.
        var levelLevelIDandAreaID = AssetManager.GetAssetData<AssetDataLevels>().GetLevelDataForGameObject(this.gameObject);
        if (levelLevelIDandAreaID == null)
        {
            Debug.LogError("Could not set level & area for BlobHive as scene " + gameObject.scene.name + " is not part of levelDataDictionary");
        }
        else
        {
            m_LevelID = levelLevelIDandAreaID.Value.Item1;
            m_AreaID = levelLevelIDandAreaID.Value.Item2;
        }

        // Each blob learns its hive and its list index, so a blob's ID matches its position in
        // m_Blobs.
        for (int i = 0; i < m_Blobs.Count; ++i)
        {
            m_Blobs[i].ParentBlobHive = this;
            m_Blobs[i].ParentBlobInHiveID = i;
        }
    }
    #endregion
    //-----------//

    // PUBLIC //
    #region PUBLIC
    public void FitForSingleBlob(BlobComponent blob)
    {
        // Turns this into a hive of one blob with no related objects and the deactivateable flag
        // cleared.
        m_Blobs = new List<BlobComponent> { blob };
        m_Deactivateable = false;
        m_RelatedObjects = new List<GameObject>();
    }

    public void SetBlobStates(BlobState blobState)
    {
        foreach (var blob in m_Blobs)
        {
            blob.TransitionToState(blobState, false);
        }
    }

    public void SetRelatedObjectsActive(bool active)
    {
        for (int i = 0; i < m_RelatedObjects.Count; ++i)
        {
            m_RelatedObjects[i].SetActive(active);
        }
    }

    public void TickBlobMovement()
    {
        foreach (var blob in m_Blobs)
        {
            blob.TickMovement();
        }
    }

    public void ResetBlobMovements()
    {
        foreach (var blob in m_Blobs)
        {
            blob.ResetMovement();
        }
    }
    #endregion
    //--------//
}
