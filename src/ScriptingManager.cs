/*
 * Starts the Lua interface and then runs the startup script named in scripting asset data, after
 * which it forwards script strings and files to LuaInterface.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class ScriptingManager : IManager
{
    public static ScriptingManager Get() //For Levels & Lua
    {
        return (ScriptingManager)GameCore.Get().GetManager(ManagerType.Scripting);
    }

    public override void Initialize()
    {
        LuaInterface.Initialize();
        LuaInterface.RunScriptFile(AssetManager.GetAssetData<AssetDataScripting>().StartUpFileName);
    }

    public override void Uninitialize()
    {
    }

    public void CallScriptString(string script)
    {
        LuaInterface.RunScriptString(script);
    }

    public void CallScriptFile(string filename)
    {
        LuaInterface.RunScriptFile(filename);
    }
}
