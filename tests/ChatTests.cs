/*
 * Drives the chat example's UI helpers and checks their effects directly. Program.Chat builds the
 * scene from an app id and a channel list and returns one label object per channel, in list order.
 * The tests then call pointer handlers or change settings, and use Host.Step to run a frame where
 * a component only reacts during an update. Each test but one builds its scene through
 * Program.Chat; the OnStartDelete test only resets to the Chat scene.
 */
using System.IO;
using Photon.Chat.UtilityScripts;
using Photon.Pun;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The Photon Chat helpers, through the example's chat UI.</summary>
public class ChatTests
{
    [Fact]
    public void ClickingAChannelLabelShowsThatChannel()
    {
        var labels = Program.Chat("app", new[] { "general", "random" }, TextWriter.Null);
        var gui = Object.FindObjectOfType<ChatGui>();
        Assert.Equal("general", labels[0].GetComponent<Text>().text);
        // Before any click the second channel is the one shown, so clicking the first label is a
        // real change.
        Assert.Equal("random", gui.shownChannel);
        // The same event object is reused for both clicks; only which label's selector receives it
        // matters to the assertions.
        var click = new PointerEventData(null);
        labels[0].GetComponent<ChannelSelector>().OnPointerClick(click);
        Assert.Equal("general", gui.shownChannel);
        labels[1].GetComponent<ChannelSelector>().OnPointerClick(click);
        Assert.Equal("random", gui.shownChannel);
    }

    [Fact]
    public void AppIdWarningShowsUntilAnAppIdIsSet()
    {
        // An empty app id and no channels make the checker show its warning.
        Program.Chat("", new string[0], TextWriter.Null);
        var label = Object.FindObjectOfType<ChatAppIdCheckerUI>().Description;
        Assert.StartsWith("<Color=Red>WARNING:</Color>", label.text);
        PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat = "app";
        // Setting the id alone is not checked; one frame is run first so the checker can re-read
        // the setting.
        Host.Step();
        Assert.Equal("", label.text);
    }

    [Fact]
    public void TextButtonHoverColourFollowsThePointerWhileInteractable()
    {
        // Index 1 is the "random" label, whose button transition is tested.
        var button = Program.Chat("app", new[] { "general", "random" }, TextWriter.Null)[1].GetComponent<TextButtonTransition>();
        var text = button.GetComponent<Text>();
        var pointer = new PointerEventData(null);
        button.OnPointerEnter(pointer);
        Assert.Equal(Color.black, text.color);
        button.enabled = false;
        // Disabling the component restores the normal white even though the pointer never left.
        Assert.Equal(Color.white, text.color);
        button.Selectable = button.gameObject.AddComponent<Selectable>();
        // With a Selectable that is not interactable, entering must leave the colour white.
        button.Selectable.interactable = false;
        button.OnPointerEnter(pointer);
        Assert.Equal(Color.white, text.color);
        button.Selectable.interactable = true;
        button.OnPointerEnter(pointer);
        button.Selectable.interactable = false;
        // The pointer entered while interactable, so the text turned black; the exit that follows
        // while not interactable leaves it black.
        button.OnPointerExit(pointer);
        Assert.Equal(Color.black, text.color);
        button.enabled = true;
        // Re-enabling the component resets the colour to white.
        Assert.Equal(Color.white, text.color);
    }

    [Fact]
    public void EventSystemIsSpawnedOnlyWhenMissing()
    {
        Program.Chat("app", new string[0], TextWriter.Null);
        var eventSystem = Object.FindObjectOfType<EventSystem>();
        Assert.NotNull(eventSystem.GetComponent<StandaloneInputModule>());
        new GameObject().AddComponent<EventSystemSpawner>();
        // After a frame the spawner has run its check; an EventSystem already exists, so the count
        // stays at one.
        Host.Step();
        Assert.Single(Object.FindObjectsOfType<EventSystem>());
    }

    [Fact]
    public void OnStartDeleteRemovesItsObjectOnItsFirstFrame()
    {
        Host.Reset("Chat");
        var doomed = new GameObject("Doomed");
        doomed.AddComponent<OnStartDelete>();
        // Unity's bool conversion on an object is false once it is destroyed, so these asserts
        // check destruction.
        Assert.True(doomed);
        Host.Step();
        Assert.False(doomed);
    }

    [Fact]
    public void UiRaycastsPassThroughInactiveLabels()
    {
        var label = Program.Chat("app", new[] { "general", "random" }, TextWriter.Null)[1];
        Assert.True(Program.Raycast(label));
        label.transform.parent = new GameObject("Panel").transform;
        label.transform.parent.gameObject.SetActive(false);
        // Once the label sits under an inactive parent, the raycast no longer finds it.
        Assert.False(Program.Raycast(label));
    }
}
