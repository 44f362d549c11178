using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The level's shared state: the checkpoint players return to and the end of the map. The offline
/// character calls it directly, the online one through RPCs on its PhotonView.
/// </summary>
public class RoomController : MonoBehaviour
{
    public static RoomController Instance;

    [HideInInspector] public PhotonView photonView;

    /// <summary>
    /// Set in the scene to the start point; each checkpoint reached replaces it.
    /// </summary>
    public GameObject currentCheckpoint;

    private void Awake()
    {
        Instance = this;
        photonView = GetComponent<PhotonView>();
    }

    public void SetCheckpoint(GameObject checkpoint)
    {
        currentCheckpoint = checkpoint;
    }

    /// <summary>
    /// The online form: a scene object can't be sent over the network, so the checkpoint is found
    /// by its position.
    /// </summary>
    [PunRPC]
    public void SetCheckpoint(Vector3 position)
    {
        foreach (GameObject checkpoint in GameObject.FindGameObjectsWithTag("Checkpoint"))
        {
            if (checkpoint.transform.position == position) { SetCheckpoint(checkpoint); }
        }
    }

    /// <summary>
    /// The map is done: back to the menu.
    /// </summary>
    [PunRPC]
    public void MapCompleted()
    {
        SceneManager.LoadScene("Menu");
    }
}
