using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Photon.Chat.UtilityScripts;
using Photon.Pun;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The start: plays the host's part that Unity would, on the engine stand-in.
///   MAP KEYS [--online NICKNAME] [--nicknames]   plays a text map with fed keys
///   chat APPID CHANNEL...                        builds the chat helpers and clicks their labels
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length >= 2 && args[0] == "chat")
        {
            Chat(args[1], args.Skip(2).ToArray(), Console.Out);
            return 0;
        }
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: MAP KEYS [--online NICKNAME] [--nicknames] | chat APPID CHANNEL...");
            return 2;
        }
        int online = Array.IndexOf(args, "--online");
        var level = new Level(File.ReadAllText(args[0]), online > 0 ? args[online + 1] : null, args.Contains("--nicknames"));
        level.Run(args[1], Console.Out);
        Console.WriteLine(level.Draw());
        return Host.errors.Count == 0 ? 0 : 1;
    }

    /// <summary>A small chat UI; after its first frame each channel label is hovered, clicked and
    /// left, as the EventSystem would, through the raycast filters first; then the first label is
    /// set inactive.</summary>
    public static List<GameObject> Chat(string appId, string[] channels, TextWriter log)
    {
        Host.Reset("Chat");
        PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat = appId;
        new GameObject("EventSystemSpawner").AddComponent<EventSystemSpawner>();
        var deleted = new GameObject("OnStartDelete");
        deleted.AddComponent<OnStartDelete>();
        var checker = new GameObject("AppIdChecker");
        checker.AddComponent<ChatAppIdCheckerUI>().Description = checker.AddComponent<Text>();
        var gui = new GameObject("ChatGui").AddComponent<ChatGui>();
        var labels = channels.Select(channel =>
        {
            var label = new GameObject("Channel " + channel);
            label.AddComponent<TextButtonTransition>();
            label.AddComponent<IgnoreUiRaycastWhenInactive>();
            label.AddComponent<ChannelSelector>().SetChannel(channel);
            return label;
        }).ToList();
        Host.Step();

        log.WriteLine($"event systems: {Object.FindObjectsOfType<EventSystem>().Length}, input modules: {Object.FindObjectsOfType<StandaloneInputModule>().Length}");
        log.WriteLine($"OnStartDelete object {(deleted ? "still there" : "removed")}");
        log.WriteLine($"AppId check: \"{checker.GetComponent<Text>().text}\"");
        var pointer = new PointerEventData(Object.FindObjectOfType<EventSystem>());
        foreach (var label in labels)
        {
            var text = label.GetComponent<Text>();
            log.WriteLine($"label \"{text.text}\"");
            if (!Raycast(label)) continue;
            label.GetComponent<IPointerEnterHandler>().OnPointerEnter(pointer);
            log.WriteLine($"  hover: colour {text.color}");
            label.GetComponent<IPointerClickHandler>().OnPointerClick(pointer);
            log.WriteLine($"  click: chat shows \"{gui.shownChannel}\"");
            label.GetComponent<IPointerExitHandler>().OnPointerExit(pointer);
            log.WriteLine($"  exit: colour {text.color}");
        }
        if (labels.Count > 0)
        {
            labels[0].SetActive(false);
            log.WriteLine($"{labels[0].name} set inactive: raycast {(Raycast(labels[0]) ? "hits it" : "passes through")}");
        }
        return labels;
    }

    /// <summary>Whether the UI raycast may hit the object: every filter on it must agree.</summary>
    public static bool Raycast(GameObject target) =>
        target.GetComponents<ICanvasRaycastFilter>().All(f => f.IsRaycastLocationValid(Vector2.zero, null));
}
