/*
 * Boots the game and drives its Lua layer two ways: script strings run straight through
 * LuaInterface, and lines typed into the in-game console. CaptureLog collects each Unity log
 * message raised while a delegate runs, so a test can check the text and severity afterwards. The
 * first test checks values returned by exposed functions, checks that each cheat setter flips its
 * CheatManager flag, and checks that a second ScriptingManager initialization adds no duplicate
 * names. The second test takes the console through opening, a failing line, a working line,
 * history, completion and closing, reading a private physics flag to see the pause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class LuaConsoleTests
{
    /// <summary>
    /// Keeps the message text and log type in arrival order and drops the stack trace; the handler
    /// is removed in finally, so a failed assertion inside run still unsubscribes and later
    /// messages never reach a list nobody reads.
    /// </summary>
    static List<(string, LogType)> CaptureLog(Action run)
    {
        var log = new List<(string, LogType)>();
        Application.LogCallback handler = (condition, stack, type) => log.Add((condition, type));
        Application.logMessageReceived += handler;
        try
        {
            run();
        }
        finally
        {
            Application.logMessageReceived -= handler;
        }
        return log;
    }

    [Fact]
    public void StartupScriptRunsAndExposedFunctionsAnswerFromLua()
    {
        var log = CaptureLog(() =>
        {
            GameBoot.Boot();
            Assert.False(LuaInterface.RunScriptString<bool>("return FuncBoolBool(false)"));
            Assert.True(LuaInterface.RunScriptString<bool>("return FuncBool() and FuncBoolString('s')"));
            Assert.Equal(2.5, LuaInterface.RunScriptString<double>("return 2.5"));
            Assert.Equal("ab", LuaInterface.RunScriptString<string>("return 'a' .. 'b'"));
            Assert.Equal(0, LuaInterface.RunScriptString<int>("return 3"));
            // One script line calls four globals in turn; their log entries are checked after the
            // capture has ended.
            LuaInterface.RunScriptString("Print('p') Error('e') Action() ActionString('s')");
        });
        Assert.Contains(("LUA: Startup script ran", LogType.Log), log);
        Assert.Contains(("LUA FuncBoolBool, paramBool = False", LogType.Log), log);
        Assert.Contains(("LUA FuncBoolString, paramString = s", LogType.Log), log);
        Assert.Contains(("Not implemented.", LogType.Error), log);
        Assert.Contains(("LUA: p", LogType.Log), log);
        Assert.Contains(("LUA: e", LogType.Error), log);
        Assert.Contains(("LUA Action", LogType.Log), log);
        Assert.Contains(("LUA ActionString, paramString = s", LogType.Log), log);

        // Each pair names a Lua setter as it is registered and the CheatManager property it is
        // expected to change.
        var cheats = new (string, Func<CheatManager, bool>)[]
        {
            ("SetDrawPlayerGroundCheck", c => c.DrawPlayerGroundCheck),
            ("SetDrawPlayerJumpNumbers", c => c.DrawPlayerJumpNumbers),
            ("SetDrawPlayerCollisionCheck", c => c.DrawPlayerCollisionCheck),
            ("SetDrawPlayerMovemenTrail", c => c.DrawPlayerMovementTrail),
            ("SetDrawPlayerInput", c => c.DrawPlayerInput),
            ("SetDrawWallJumpCheck", c => c.DrawPlayerWallJumpCheck),
            ("SetFreezePlayer", c => c.FreezePlayer),
            ("SetDebugSound", c => c.DebugSound),
        };
        // Setting true and then false shows that the flag follows the argument both ways, and
        // leaves every cheat off when the loop ends.
        foreach (var (setter, flag) in cheats)
        {
            LuaInterface.RunScriptString(setter + "(true)");
            // The setter name is the failure message, so a broken cheat reports which one it is.
            Assert.True(flag(CheatManager.Get()), setter);
            LuaInterface.RunScriptString(setter + "(false)");
            Assert.False(flag(CheatManager.Get()), setter);
        }

        // Initialize run again lists every name once.
        int count = LuaInterface.MethodNames.Count;
        ScriptingManager.Get().Initialize();
        Assert.Equal(count, LuaInterface.MethodNames.Distinct().Count());
        // The name list must keep its earlier length and hold no repeats, so the second Initialize
        // neither appended a duplicate nor dropped a name.
        Assert.Equal(count, LuaInterface.MethodNames.Count);
    }

    /// <summary>
    /// Reads the private m_SimulationPaused field by reflection; if that field is renamed, GetField
    /// returns null and this throws instead of answering.
    /// </summary>
    static bool PhysicsPaused()
    {
        return (bool)typeof(PhysicsManager).GetField("m_SimulationPaused", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(PhysicsManager.Get());
    }

    [Fact]
    public void ConsoleRunsKeepsWalksCompletesAndCloses()
    {
        GameBoot.Boot();
        var console = UnityEngine.Object.FindObjectsOfType<ScriptingConsoleComponent>()[0];
        // Both helpers let two frames run after the input, so the console's Update has handled it
        // before anything is asserted.
        Action<KeyCode> press = key =>
        {
            Input.PressKey(key);
            GameBoot.Run(2);
        };
        Action<string> type = line =>
        {
            MetaScene.TypeIntoConsole(line);
            GameBoot.Run(2);
        };

        // An empty line opens the console without running or keeping anything.
        type("");
        Assert.True(console.ConsoleCore.activeSelf);
        Assert.True(PhysicsPaused());

        // A missing global throws out of Update: the engine logs it and goes on, and the line stays in the
        // field with the console still open.
        var log = CaptureLog(() => type("Missing()"));
        // Only the end of the exception message is pinned, so whatever text the Lua runtime puts
        // in front of it does not matter.
        Assert.Contains(log, entry => entry.Item2 == LogType.Exception && entry.Item1.EndsWith("attempt to call a nil value"));
        Assert.True(console.ConsoleCore.activeSelf);
        Assert.Equal("Missing()", console.TextField.text);
        log = CaptureLog(() => type("Print('a')"));
        Assert.Contains(("LUA: a", LogType.Log), log);
        // A line that runs without error closes the console and empties the field, unlike the
        // failing line above.
        Assert.False(console.ConsoleCore.activeSelf);
        Assert.Equal("", console.TextField.text);

        // History holds Missing() and then Print('a'), since the empty line was not kept. Up shows
        // the newest, a second Up reaches Missing(), and a third Up stays on that oldest entry.
        // Down goes back to Print('a'), and one more Down leaves the history with an empty field.
        press(KeyCode.UpArrow);
        Assert.Equal("Print('a')", console.TextField.text);
        press(KeyCode.UpArrow);
        press(KeyCode.UpArrow);
        Assert.Equal("Missing()", console.TextField.text);
        press(KeyCode.DownArrow);
        Assert.Equal("Print('a')", console.TextField.text);
        press(KeyCode.DownArrow);
        Assert.Equal("", console.TextField.text);

        console.TextField.text = "SetDrawP";
        // Control completes the last word to the prefix all matching names share: every
        // SetDrawPlayer setter matches "SetDrawP", so the completion stops at "SetDrawPlayer".
        press(KeyCode.LeftControl);
        Assert.Equal("SetDrawPlayer", console.TextField.text);
        // Only the word under completion changes; the "x = " in front of it is kept.
        console.TextField.text = "x = SetDebugS";
        press(KeyCode.LeftControl);
        Assert.Equal("x = SetDebugSound", console.TextField.text);

        type("");
        Assert.True(console.ConsoleCore.activeSelf);
        // Escape closes the console and resumes the physics simulation that opening it had paused.
        press(KeyCode.Escape);
        Assert.False(console.ConsoleCore.activeSelf);
        Assert.False(PhysicsPaused());
    }
}
