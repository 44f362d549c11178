using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A little check, which is only interested if the AppId is missing.
/// In this case, a hint is put on screen.
/// </summary>
[ExecuteInEditMode]
public class ChatAppIdCheckerUI : MonoBehaviour
{
    /// <summary>A label to show the result of the “AppId Check” (if not set in code).</summary>
    public Text Description;


    /// <summary>
    /// Runs every frame, in the editor too, so the hint appears or clears as soon as the Chat AppId
    /// in PhotonServerSettings changes.
    /// </summary>
    public void Update()
    {
        if (string.IsNullOrEmpty(PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat))
        {
            if (this.Description != null)
            {
                this.Description.text = "<Color=Red>WARNING:</Color>\nPlease setup a Chat AppId in the PhotonServerSettings file.";
            }

            return;
        }

        if (this.Description != null)
        {
            // An AppId is set, so any earlier warning is cleared.
            this.Description.text = string.Empty;
        }
    }
}
