// Does Unity's part for one Hub scene: builds it in code as Unity would load it (objects inactive,
// serialized fields set, then activated) and turns the typed commands into calls, clicks and keys.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ForieroEngine.MIDIUnified;
using LanleVik.Network;
using LanleVik.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HubScene : IDisposable
{
    public const string AppId = "com.lanlevik.controlroom";
    /// <summary>
    /// Loopback address, set below as OscAutoPing's broadCastIP, so what it sends there stays on
    /// this machine.
    /// </summary>
    public const string BroadcastIP = "127.0.0.1";

    /// <summary>
    /// Every GameObject made by Add, in creation order: activated in that order, searched by name
    /// for the select command and destroyed by Dispose.
    /// </summary>
    readonly List<GameObject> objects = new List<GameObject>();
    /// <summary>
    /// Watched values as a name and a reader, reported by Changes in the order Watch was called.
    /// </summary>
    readonly List<(string name, Func<string> read)> watched = new List<(string, Func<string>)>();
    /// <summary>
    /// The last text reported per watched name; it starts empty, so the first Changes call reports
    /// every value.
    /// </summary>
    readonly Dictionary<string, string> shown = new Dictionary<string, string>();

    public CompatibilityChecker checker;
    public TMP_Text vrWarning, pluginWarning;
    public DebugLogger logger;
    public Toggle debugToggle;
    public InputField field;
    public ToggleInputPlaceholder placeholder;
    public Button clearButton, recreateButton;
    public Text recreateText;
    public MidiVirtualPortCreator portCreator;
    public HubDawProfileManager profiles;
    public NetworkSwitcher network;
    public HubInbound_S inbound;
    public OscAutoPing autoPing;

    public HubScene()
    {
        // Added first so it is enabled first: its OnEnable sets EventSystem.current, which select,
        // type and the Selected watch read.
        Add<EventSystem>("EventSystem");

        checker = Add<CompatibilityChecker>("CompatibilityChecker");
        vrWarning = Add<TMP_Text>("HubVRWarning");
        pluginWarning = Add<TMP_Text>("PluginWarning");
        // The versions CompatibilityChecker accepts; against these the tests expect VR app 2.0.7
        // to pass and 3.1.0 to fail, and plugin 1.4.0 to pass and 1.5.0 to fail.
        Set(checker, "compatiableVRVersion", new[] { 1, 2 });
        Set(checker, "compatiablePluginVersion", new[] { 4 });
        Set(checker, "HubVRWarningDisplay", vrWarning);
        Set(checker, "PluginWarningDisplay", pluginWarning);

        logger = Add<DebugLogger>("DebugLogger");
        logger.OtherLogConsole = Add<Text>("OtherLogConsole");
        logger.InBoundConsole = Add<Text>("InBoundConsole");
        logger.OutBoundConsole = Add<Text>("OutBoundConsole");
        debugToggle = Add<Toggle>("DebugToggle");
        // The toggle starts on, as Debug.isDebugBuild is true here; onValueChanged is not yet
        // assigned, so this change calls no handler.
        debugToggle.isOn = Debug.isDebugBuild;
        // The handler ignores the new value and hands ToggleDebugeMode the toggle itself.
        debugToggle.onValueChanged = on => logger.ToggleDebugeMode(debugToggle);

        field = Add<InputField>("Field");
        // The field's object is still inactive, so this component's Awake waits for the activation
        // below, after myField and placeholderText are set.
        placeholder = field.gameObject.AddComponent<ToggleInputPlaceholder>();
        placeholder.myField = field;
        placeholder.placeholderText = Add<Text>("Placeholder").gameObject;
        // onEndEdit runs when the field loses selection, so the placeholder is rechecked on
        // tabbing away or selecting another object.
        field.onEndEdit = text => placeholder.CheckIfShow();
        clearButton = Add<Button>("ClearButton");
        clearButton.onClick = placeholder.Clear;

        profiles = Add<HubDawProfileManager>("HubDawProfileManager");
        portCreator = Add<MidiVirtualPortCreator>("MidiVirtualPortCreator");
        recreateButton = Add<Button>("RecreateButton");
        recreateText = Add<Text>("RecreateButtonText");
        recreateText.text = "Recreate virtual Ports";
        Set(portCreator, "recreatVirtualPortButton", recreateButton);
        Set(portCreator, "recreatVirtualPortButtonText", recreateText);
        // Button.Click runs this only while recreateButton.interactable is true; the
        // RecreateButton watch marks the other case with (off).
        recreateButton.onClick = portCreator.RecreateVirtualPorts;

        // Tab order: the field, the recreate button, the debug toggle.
        field.selectOnDown = recreateButton;
        recreateButton.selectOnUp = field;
        recreateButton.selectOnDown = debugToggle;
        debugToggle.selectOnUp = recreateButton;

        network = Add<NetworkSwitcher>("NetworkSwitcher");
        inbound = Add<HubInbound_S>("HubInbound_S");
        Set(inbound, "networkSwitcher", network);
        // The OscIn sits on the still inactive inbound object; HubInbound_S opens it on
        // networkSwitcher.localPort in Start, during the first RunFrame.
        Set(inbound, "oscIn", inbound.gameObject.AddComponent<OscIn>());
        autoPing = Add<OscAutoPing>("OscAutoPing");
        Set(autoPing, "networkSwitcher", network);
        Set(autoPing, "oscOut", autoPing.gameObject.AddComponent<OscOut>());
        Set(autoPing, "broadCastIP", BroadcastIP);

        // Set before any component is activated, so a virtual port opened from Awake, OnEnable or
        // Start is created under this app id.
        MIDISettings.instance.appId = AppId;
        // Activates each object in creation order, running Awake and then OnEnable of its
        // components; Start waits for the first RunFrame.
        foreach (var go in objects)
            go.SetActive(true);
        // As MIDIUnified's own component does once it has started.
        MIDI.initialized = true;

        Watch("HubVRWarning", () => Shown(vrWarning));
        Watch("PluginWarning", () => Shown(pluginWarning));
        Watch("OtherLogConsole", () => logger.OtherLogConsole.text);
        Watch("InBoundConsole", () => logger.InBoundConsole.text);
        Watch("OutBoundConsole", () => logger.OutBoundConsole.text);
        Watch("Field", () => field.text);
        Watch("Placeholder", () => placeholder.placeholderText.activeSelf ? "shown" : "hidden");
        // Reports none while nothing is selected.
        Watch("Selected", () => EventSystem.current.currentSelectedGameObject?.name ?? "none");
        Watch("RecreateButton", () => recreateText.text + (recreateButton.interactable ? "" : " (off)"));
    }

    /// <summary>
    /// The object is deactivated before its component is added, so Awake waits until the
    /// constructor has set the fields, as when Unity loads a scene.
    /// </summary>
    T Add<T>(string name) where T : Component, new()
    {
        var go = new GameObject(name);
        go.SetActive(false);
        objects.Add(go);
        return go.AddComponent<T>();
    }

    // What Unity's inspector does for a serialized field.
    static void Set(object target, string field, object value)
    {
        // Finds the field by its exact name, private or public, on the target's runtime type; a
        // misspelt name makes GetField return null and SetValue throw NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    /// <summary>
    /// Blank or whitespace-only text reads (blank); otherwise text and colour, so a warning in
    /// IndicatorNegativeColor ends in "in RGBA(1.000, 0.200, 0.200, 1.000)".
    /// </summary>
    static string Shown(TMP_Text text) => text.text.Trim() == "" ? "(blank)" : text.text + " in " + text.color;

    void Watch(string name, Func<string> read) => watched.Add((name, read));

    // What the screen shows that has changed since it was last asked, one line each.
    public IEnumerable<string> Changes()
    {
        foreach (var (name, read) in watched)
        {
            // Trimmed, with line breaks turned into " | " so each change prints on one line.
            string now = read().Trim().Replace(Environment.NewLine, " | ");
            // A name is stored only when the loop reaches it, so a caller that stops enumerating
            // early gets the remaining changes next time.
            if (shown.TryGetValue(name, out var was) && was == now)
                continue;
            shown[name] = now;
            yield return name + ": " + now;
        }
    }

    // Runs one typed command; false for quit.
    public bool Do(string line)
    {
        // At most two parts: the command and the rest with its spaces kept, so "log a b" logs "a
        // b"; an empty line gives the command "" and so the help text.
        var words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "app":
                var app = rest.Split(' ');
                Console.WriteLine(checker.CheckIfControllerIsCompatiable(app[0], app[1], app[2]));
                break;
            case "plugin": checker.CheckIfPluginIsCompatiable(rest); break;
            case "log": logger.Log(rest); break;
            case "in": logger.LogInBound(rest); break;
            case "out": logger.LogOutBound(rest); break;
            // Any word other than on turns it off; the handler runs only when the value changes.
            case "debug": debugToggle.isOn = rest == "on"; break;
            case "recreate": recreateButton.Click(); break;
            // An unknown name selects null, which deselects the current object and so ends the
            // editing of a selected field.
            case "select": EventSystem.current.SetSelectedGameObject(objects.FirstOrDefault(o => o.name == rest)); break;
            case "type":
                // Text goes only to a selected InputField; otherwise the command does nothing.
                var selected = EventSystem.current.currentSelectedGameObject?.GetComponent<InputField>();
                if (selected != null)
                    selected.text += rest;
                break;
            // The keys are down during the next RunFrame only, for scripts that read Input in
            // Update.
            case "tab": Input.Press(KeyCode.Tab); break;
            case "shift-tab": Input.Press(KeyCode.LeftShift, KeyCode.Tab); break;
            case "clear": clearButton.Click(); break;
            case "quit": return false;
            default:
                Console.WriteLine("commands: app NAME IP VERSION | plugin VERSION | log|in|out TEXT | debug on|off | recreate | select NAME | type TEXT | tab | shift-tab | clear | quit");
                break;
        }
        return true;
    }

    public void Dispose()
    {
        // Destroy deactivates each object, so OnDisable runs and, for OscIn and OscOut, closes
        // their sockets.
        foreach (var go in objects)
            UnityEngine.Object.Destroy(go);
    }
}
