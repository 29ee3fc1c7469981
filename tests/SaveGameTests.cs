/*
 * Exercises the binary Serializer and the save system built on it. Save and Load wrap a body in
 * the matching Begin and End calls, so one Serialize method both writes and reads a Values object.
 * Tests cover a full round trip, defaults for absent keys, exceptions on cut-off or mistyped data,
 * the text dump from ToDebugString, a ScriptableObject that keeps its fields in a blob, the
 * predicted BinaryWriter string length, and ScopedHelper. The last test boots the game and checks
 * that GameCore.LoadGame restores pause state, tick counters and exactly the saved set of levels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Bravibex;
using JALVONEX.Events;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SaveGameTests
{
    /// <summary>
    /// Every value form of the serializer, as a class of the game would write its Serialize.
    /// </summary>
    class Values : Serializer.ISerializable
    {
        public bool B;
        public int I;
        public long L;
        public LevelID E;
        public GameTicks T;
        public UT_SimpleSerializable S;
        public List<UT_SimpleSerializable> List;
        public UT_IPolyBase P;
        public List<UT_IPolyBase> Polys;

        public void Serialize(Serializer serializer)
        {
            serializer.Serialize("B", ref B);
            // The third argument is the value read back when the key is absent:
            // MissingKeysLoadTheirDefaults gets 9 here and LevelID.Invalid for E.
            serializer.Serialize("I", ref I, 9);
            serializer.Serialize("L", ref L);
            serializer.Serialize("E", ref E, LevelID.Invalid);
            serializer.Serialize("T", ref T, true);
            serializer.Serialize("S", ref S, false);
            serializer.Serialize("List", ref List, false);
            // The serializer passes MakePoly the stored type number and fills the object it gets
            // back; the dump shows Sub2 stored as "polymorphic 1" and Sub1 as "polymorphic 0".
            serializer.Serialize("P", ref P, MakePoly);
            serializer.Serialize("Polys", ref Polys, MakePoly);
        }

        public string ToFullRecursiveContentString()
        {
            // Lists are wrapped in brackets so an empty list prints as "[]", while a null P prints
            // as nothing, leaving two spaces between its neighbours.
            return string.Join(" ", B, I, L, E, T, S, "[" + string.Join(",", List) + "]", P, "[" + string.Join(",", Polys) + "]");
        }
    }

    /// <summary>
    /// Score and Best travel through AdditionalSerialize, and the blob test shows that they survive
    /// OnBeforeSerialize followed by OnAfterDeserialize.
    /// </summary>
    public class TestAsset : IScriptableObjectWithAdditionalSerialize
    {
        public int Score;
        public GameTicks Best;

        public override void AdditionalSerialize(Serializer serializer)
        {
            serializer.Serialize("Score", ref Score);
            serializer.Serialize("Best", ref Best, true);
        }

        public override string ToFullRecursiveContentString()
        {
            return Score + " " + Best;
        }
    }

    static UT_IPolyBase MakePoly(int typeEnum)
    {
        // Any type number other than Sub1's gives a Sub2.
        return typeEnum == (int)UT_PolyType.UT_PolyTypeSub1 ? new UT_PolySub1() : new UT_PolySub2();
    }

    static byte[] Save(Action<Serializer> body)
    {
        var serializer = new Serializer();
        // BeginSaving must come before the body writes anything; EndSaving hands back the finished
        // bytes.
        serializer.BeginSaving();
        body(serializer);
        return serializer.EndSaving();
    }

    static void Load(byte[] data, Action<Serializer> body)
    {
        var serializer = new Serializer();
        // EndLoading runs only after the body has read all of its keys.
        serializer.BeginLoading(data, false);
        body(serializer);
        serializer.EndLoading();
    }

    /// <summary>
    /// Every value differs from its default (a negative int, long.MinValue, a non-Invalid enum,
    /// filled lists), so a field that silently fell back to its default would change the printed
    /// string.
    /// </summary>
    static Values Filled()
    {
        return new Values
        {
            B = true, I = -5, L = long.MinValue, E = LevelID.Dark_Fall, T = 42, S = new UT_SimpleSerializable(7),
            List = new List<UT_SimpleSerializable> { new UT_SimpleSerializable(3), new UT_SimpleSerializable(4) },
            P = new UT_PolySub2(1, 2), Polys = new List<UT_IPolyBase> { new UT_PolySub1(3), new UT_PolySub2(4, 5) },
        };
    }

    [Fact]
    public void EveryValueFormRoundTrips()
    {
        Values saved = Filled(), loaded = new Values();
        Load(Save(saved.Serialize), loaded.Serialize);
        Assert.Equal("True -5 " + long.MinValue + " Dark_Fall 42 SimpleSerializable(7) [SimpleSerializable(3),SimpleSerializable(4)] Sub2(1 2) [Sub1(3),Sub2(4 5)]",
            loaded.ToFullRecursiveContentString());
        // The text alone cannot prove the factory ran, so the runtime type of the second list
        // element is checked too.
        Assert.IsType<UT_PolySub2>(loaded.Polys[1]);
    }

    [Fact]
    public void MissingKeysLoadTheirDefaults()
    {
        // Starting from filled values makes every field show whether the load overwrote it.
        Values loaded = Filled();
        // "S" holds an object without m_MyInt, so UT_SimpleSerializable loads its own default 2.
        Load(Save(s => { GameTicks other = 1; s.Serialize("S", ref other, true); }), loaded.Serialize);
        // Traced: B False, I 9 (its given default), L 0, E Invalid, T 0, S 2 from its own default,
        // List empty, P null (hence the double space), Polys empty.
        Assert.Equal("False 9 0 Invalid 0 SimpleSerializable(2) []  []", loaded.ToFullRecursiveContentString());
    }

    [Fact]
    public void TruncatedDataOrAnotherTypeThrows()
    {
        byte[] data = Save(Filled().Serialize);
        // Every proper prefix, including zero bytes, must fail; ThrowsAny also accepts subclasses
        // of IOException such as EndOfStreamException.
        for (int length = 0; length < data.Length; ++length)
        {
            Assert.ThrowsAny<IOException>(() => Load(data.Take(length).ToArray(), new Values().Serialize));
        }
        int notBool = 0;
        // The stored type is checked: reading key B, written as a bool, into an int raises
        // InvalidDataException.
        Assert.Throws<InvalidDataException>(() => Load(data, s => s.Serialize("B", ref notBool)));
    }

    [Fact]
    public void ToDebugStringShowsEveryKeyAndValue()
    {
        string text = Serializer.ToDebugString(Save(Filled().Serialize));
        // Nested entries are indented four spaces per level, list items show their index, and
        // enums show both the name and the number.
        foreach (string line in new[] { "B: bool = true", "I: int = -5", "L: long = " + long.MinValue, "E: enum = Dark_Fall (6)", "T: object",
            "    Value: long = 42", "S: object", "    m_MyInt: int = 7", "List: list of 2", "    [1]: object", "        m_MyInt: int = 4",
            "P: polymorphic 1", "    m_MyIntB: int = 2", "Polys: list of 2", "    [0]: polymorphic 0", "        m_MyIntA: int = 4" })
        {
            // The trailing newline stops a value from matching as the start of a longer one, for
            // example -5 inside -50.
            Assert.Contains(line + "\n", text);
        }
    }

    [Fact]
    public void ScriptableObjectKeepsItsFieldsInTheBlob()
    {
        var log = new List<string>();
        Application.logMessageReceived += (condition, stack, type) => log.Add(type + ": " + condition);
        var asset = ScriptableObject.CreateInstance<TestAsset>();
        asset.Score = 7;
        asset.Best = 42;
        // OnBeforeSerialize captures the fields into the blob; zeroing them and then calling
        // OnAfterDeserialize shows that the values come back from the blob.
        asset.OnBeforeSerialize();
        asset.Score = 0;
        asset.Best = 0;
        asset.OnAfterDeserialize();
        Assert.Equal("7 42", asset.ToFullRecursiveContentString());

        // With true, the readable text is also written to the debug file under the persistent data
        // path, and that path is logged.
        string text = asset.TrySaveAndGetReadableBlob(true);
        string path = Path.Combine(Application.persistentDataPath, SerializeDebugHelper.PARSER_DEBUG_FILE_NAME);
        Assert.Contains("Score: int = 7\n", text);
        Assert.Equal(text, File.ReadAllText(path));
        Assert.Contains(log, line => line.Contains(path));

        // Once the serialized data is cleared, OnAfterDeserialize leaves the fields at 7 and 42
        // and logs an error that begins with "Serializing".
        asset.ClearAllSerializedData();
        asset.OnAfterDeserialize();
        Assert.Equal("7 42", asset.ToFullRecursiveContentString());
        Assert.StartsWith("Error: Serializing", log.Last());
    }

    [Fact]
    public void EncodingHelperPredictsBinaryWriterOutput()
    {
        // The 127 and 128 character strings straddle the point where BinaryWriter's 7-bit length
        // prefix needs a second byte when each x takes one byte; the other strings hold characters
        // outside ASCII.
        foreach (string text in new[] { "", "a", new string('x', 127), new string('x', 128), "ключ", new string('é', 300) })
        {
            var stream = new MemoryStream();
            new BinaryWriter(stream, EncodingHelper.s_UsedEncoding).Write(text);
            Assert.Equal(stream.Length, EncodingHelper.PredictBinaryWriterTextLength(text));
        }
    }

    [Fact]
    public void ScopedHelperRunsItsFunctionWhenDisposed()
    {
        int runs = 0;
        // Disposal, at the end of the using block, is the only point where the function runs, and
        // it runs exactly once.
        using (new ScopedHelper(() => ++runs))
        {
            Assert.Equal(0, runs);
        }
        Assert.Equal(1, runs);
    }

    [Fact]
    public void LoadGameRestoresTimingAndExactlyTheSavedLevels()
    {
        var log = new List<string>();
        var loaded = new List<LevelLoadedEvent>();
        var unloaded = new List<LevelID>();
        GameCore core = GameBoot.Boot(beforeStart: () =>
        {
            Application.logMessageReceived += (condition, stack, type) => log.Add(condition);
            EventManager.Get().AddListener<LevelLoadedEvent>(loaded.Add);
            EventManager.Get().AddListener<LevelUnLoadedEvent>(e => unloaded.Add(e.Level));
            // PlayerManager saves the current spawn point: the start level gets one.
            SceneManager.SetSceneContent(2, scene => new GameObject("RootObject", typeof(BoxCollider2D), typeof(AudioSource), typeof(PlayerSpawnPoint)));
        });
        GameBoot.RunUntil(() => loaded.Count == 1);

        // Loading before any save only logs the missing file.
        core.LoadGame();
        Assert.Contains("No save game found!", log);
        // Pausing before the save puts the flag in the file, so the later load has to bring it
        // back.
        core.SetPaused(true);
        core.SaveGame();
        string text = Serializer.ToDebugString(File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "SaveGame.txt")));
        Assert.Contains("Paused: bool = true\n", text);
        long ticks = core.GetCurrentTicks();
        int calls = core.GetCurrentTickCalls();

        // This level is loaded after the save, so the load must unload it.
        DynamicSceneManager.Get().TryLoadLevelAsync(LevelID.Light_BrightForest);
        GameBoot.RunUntil(() => loaded.Count == 2);
        // The menu view ticks no manager; the game ticks follow the wall clock.
        DynamicSceneManager.Get().SwitchActiveMenu();
        core.SetPaused(false);
        // The sleep lets wall-clock time pass so that the tick count moves away from the saved
        // value.
        Thread.Sleep(150);
        GameBoot.RunUntil(() => core.GetCurrentTicks() != ticks && core.GetCurrentTickCalls() != calls);

        // Cleared so that only the events raised by this load are counted.
        loaded.Clear();
        unloaded.Clear();
        core.LoadGame();
        GameBoot.RunUntil(() => loaded.Count == 1);
        Assert.True(core.IsPaused());
        Assert.Equal(ticks, (long)core.GetCurrentTicks());
        Assert.Equal(calls, core.GetCurrentTickCalls());
        Assert.Equal(SceneType.Level, DynamicSceneManager.Get().GetActiveSceneType());
        // Both levels are unloaded, and only the saved Light_Intro is loaded again, marked as
        // loaded by deserialization.
        Assert.Equal(new[] { LevelID.Light_Intro, LevelID.Light_BrightForest }, unloaded.OrderBy(level => level));
        Assert.Equal(LevelID.Light_Intro, loaded[0].Level);
        Assert.True(loaded[0].LoadedDueToSerialize);
        Assert.True(SceneManager.GetSceneByBuildIndex(2).isLoaded);
        Assert.False(SceneManager.GetSceneByBuildIndex(3).isLoaded);
        Assert.Null(DynamicSceneManager.Get().GetLoadedLevelData(LevelID.Light_BrightForest));
    }
}
