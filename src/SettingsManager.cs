using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The settings menu's controls that the level reads.
/// </summary>
public class SettingsManager : MonoBehaviour
{
    public static SettingsManager Instance;

    /// <summary>
    /// On: nicknames are shown over the players' heads.
    /// </summary>
    public Toggle tNicknames;

    private void Awake()
    {
        Instance = this;
    }
}
