using Photon.Pun;
using UnityEngine;

/// <summary>
/// Runs an online level: spawns the local player at the current checkpoint, spawns it again when it
/// falls out, keeps the list of players, and pauses the whole room with Escape.
/// </summary>
public class NetworkManager : MonoBehaviour
{
    public static NetworkManager Instance;

    /// <summary>
    /// Registered with Photon under its name.
    /// </summary>
    public GameObject playerPrefab;

    [HideInInspector] public bool pause;
    [HideInInspector] public PlayerController[] players;

    private PhotonView photonView;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        photonView = GetComponent<PhotonView>();
        SpawnPlayer();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) { photonView.RPC("SetPause", RpcTarget.All, !pause); }
    }

    [PunRPC]
    public void SetPause(bool value)
    {
        pause = value;
    }

    public void SearchPlayers()
    {
        players = FindObjectsOfType<PlayerController>();
    }

    /// <summary>
    /// The player fell out of the level; its old object is destroyed by its OnReturned RPC.
    /// </summary>
    public void OnDestroyedPlayer(PlayerController player)
    {
        SpawnPlayer();
    }

    private void SpawnPlayer()
    {
        GameObject player = PhotonNetwork.Instantiate(playerPrefab.name, RoomController.Instance.currentCheckpoint.transform.position, Quaternion.identity);
        player.GetComponent<PlayerController>().Spawn();
    }
}
