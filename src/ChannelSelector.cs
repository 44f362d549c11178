using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Simple component to make a Text label clickable to join a Chat Channel.
/// </summary>
public class ChannelSelector : MonoBehaviour, IPointerClickHandler
{
    /// <summary>Name of the channel to switch to when clicked.</summary>
    public string Channel;

    /// <summary>Called to initialize the chosen channel.</summary>
    public void SetChannel(string channel)
    {
        this.Channel = channel;
        // The label is the first Text on this object or its children, so one must exist.
        this.GetComponentInChildren<Text>().text = this.Channel;
    }

    /// <summary>To join the chosen channel.</summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        // Asks the first ChatGui in the scene to show the channel stored by SetChannel.
        FindObjectOfType<ChatGui>().ShowChannel(this.Channel);
    }
}    
