using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Lays out the meta scene (build index 0) as the Unity project's scene file would, and sets what
/// Unity's project settings would. The host and the tests both start the game through it.
/// </summary>
public static class MetaScene
{
    public static GameCore Build()
    {
        Time.fixedDeltaTime = 1.0f / GameTicks.TICKS_PER_SECOND;

        var camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();

        var eventSystem = new GameObject("EventSystem");
        eventSystem.AddComponent<EventSystem>();

        var console = new GameObject("ScriptingConsole");
        var consoleCore = new GameObject("ConsoleCore");
        consoleCore.transform.parent = console.transform;
        var textField = new GameObject("TextField");
        textField.transform.parent = console.transform;
        var consoleComponent = console.AddComponent<ScriptingConsoleComponent>();
        consoleComponent.TextField = textField.AddComponent<TMP_InputField>();
        consoleComponent.ConsoleCore = consoleCore;

        var gameCore = new GameObject("GameCore");
        gameCore.AddComponent<AudioSource>();
        return gameCore.AddComponent<GameCore>();
    }

    /// <summary>
    /// A user clicking the console's field, typing the line and pressing Return.
    /// </summary>
    public static void TypeIntoConsole(string line)
    {
        var console = Object.FindObjectsOfType<ScriptingConsoleComponent>()[0];
        EventSystem.current.SetSelectedGameObject(console.TextField.gameObject);
        console.TextField.text = line;
        Input.PressKey(KeyCode.Return);
    }
}
