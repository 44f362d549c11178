// Stand-in for Photon Chat's demo window (ChatGui): it only shows the channel it is asked to show,
// and ignores an empty name. There is no chat server here.
using UnityEngine;

public class ChatGui : MonoBehaviour
{
    public string shownChannel = "";

    public void ShowChannel(string channelName)
    {
        if (string.IsNullOrEmpty(channelName)) return;
        shownChannel = channelName;
    }
}
