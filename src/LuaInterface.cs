using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using MoonSharp.Interpreter;
using UnityEngine;


public enum CallResultType
{
    Bool,
    Int,
    Float,
    Double,
    String,
}

// - utilized example from MoonSharp.Examples; stores calls in local scope,
// and makes them available to scripts as global variables
// - CallLua methods can be called from any monobehavior at any time to retrieve results from lua calls stored here
public class LuaInterface
{
    public static List<string> MethodNames
    {
        get;
        private set;
    } = new List<string>();

    // - VERY SIMPLE example Lua interop interface
    //
    public class LuaCall<T> : ILuaCall<T>
    {
        /// <summary>
        /// Only LuaCall, which implements the bool, double and string cases, is used as the backing
        /// call; for any other T the cast yields null and this stub is used instead, so Call logs
        /// an error and returns default.
        /// </summary>
        public static readonly ILuaCall<T> P = LuaCall.P as ILuaCall<T> ?? new LuaCall<T>();
        
        // DANGEROUS; returns nothing
        // for retrieving return values, see:
        // https://moonsharp.readthedocs.io/en/latest/essentials.html#retrieving-returned-data

        public T Call(Func<string, DynValue> callable, string Script)
        {
            Debug.LogError("Not implemented.");
            return default;
        }
    }

    /// <summary>
    /// Each result type converts the DynValue returned by the script through its own explicit
    /// interface implementation: Boolean, Number or String.
    /// </summary>
    public class LuaCall : ILuaCall<bool>, ILuaCall<double>, ILuaCall<string>
    {
        public static LuaCall P = new LuaCall();

        bool ILuaCall<bool>.Call(Func<string, DynValue> callable, string script)
        {
            return callable(script).Boolean;
        }

        /// <summary>
        /// Lua numbers are doubles, so int or float results have no implementation here and fall
        /// back to the logging stub.
        /// </summary>
        double ILuaCall<double>.Call(Func<string, DynValue> callable, string script)
        {
            return callable(script).Number;
        }

        string ILuaCall<string>.Call(Func<string, DynValue> callable, string script)
        {
            return callable(script).String;
        }
    }

    public interface ILuaCall<T>
    {
        T Call(Func<string, DynValue> callable, string script);
    }

    /// <summary>
    /// One shared interpreter backs every call, so globals a script defines stay visible to later
    /// scripts until Initialize clears them.
    /// </summary>
    static Script m_Script = new Script();

    /// <summary>
    /// T picks the result conversion; only bool, double and string give real values.
    /// </summary>
    public static T RunScriptString<T>(string script)
    {
        return LuaCall<T>.P.Call(DoString, script);
    }

    public static void RunScriptString(string script)
    {
        DoString(script);
    }

    /// <summary>
    /// The file is loaded and run in the same shared script, so its globals persist like those of a
    /// string script.
    /// </summary>
    public static T RunScriptFile<T>(string filename)
    {
        return LuaCall<T>.P.Call(DoFile, filename);
    }

    public static void RunScriptFile(string filename)
    {
        DoFile(filename);
    }

    static DynValue DoString(string script)
    {
        return m_Script.DoString(script);
    }

    static DynValue DoFile(string filename)
    {
        return m_Script.DoFile(filename);
    }

    // this function can be called to initialize all bindings between LUA and exposed methods
    // this defines a method identifier and what parameters/returns the related functions take
    public static void Initialize()
    {
        // clear lua environment
        m_Script.Globals.Clear();
        // Cleared together with the globals so that repeated Initialize calls do not list any
        // identifier twice.
        MethodNames.Clear();

        // select methods with ExposeToLuaAttribute and a maximum parameter size of 5+ (Func<T1, T2, T3, T4, T5, T6> , else inline lua magic will not work)
        // Func has up to 16 params, Func<...,T17>; see https://docs.microsoft.com/en-us/dotnet/api/system.func-17?view=netframework-4.7.2
        var methods = Assembly.GetExecutingAssembly()
                              .GetTypes()
                              .SelectMany(x => x.GetMethods()) // select all methods
                              .Where(y => y.GetCustomAttributes().OfType<ExposeToLuaAttribute>().Any()) // filter methods containing attribute
                              .ToDictionary(z => z.Name); // convert to dictionary

        StringBuilder methodLog = new StringBuilder();

        foreach (var kvp in methods)
        {
            // get identifier; remove Lua_; map through Lua_Name to be able to overload/ rename methods!
            var identifier = kvp.Key.Replace("Lua_", "");

            // get method info
            var methodInfo = kvp.Value;
            // Both instance and static methods can pass the filter, but CreateDelegate without a
            // target only binds static methods, so an instance method makes it throw.
            var parameters = methodInfo.GetParameters();

            // bool to check wether we should use an Action or Func 
            var isVoid = kvp.Value.ReturnType == typeof(void);

            // select base type
            Type type = null;
            // The case index is the parameter count; a non-void method takes one extra generic
            // slot for its return type, e.g. two parameters plus a return uses Func with three
            // slots.
            switch (parameters.Length)
            {
                case 0: type = isVoid ? typeof(Action) : typeof(Func<>); break;
                case 1: type = isVoid ? typeof(Action<>) : typeof(Func<,>); break;
                case 2: type = isVoid ? typeof(Action<,>) : typeof(Func<,,>); break;
                case 3: type = isVoid ? typeof(Action<,,>) : typeof(Func<,,,>); break;
                case 4: type = isVoid ? typeof(Action<,,,>) : typeof(Func<,,,,>); break;
                case 5: type = isVoid ? typeof(Action<,,,,>) : typeof(Func<,,,,,>); break;
            }
            // Any method with six or more parameters ends up here and is skipped, not bound.
            if(type == null)
            {
                Debug.LogError($"Expose to LUA Attribute does not accept methods with more than 6 parameters yet. You can easily add handling for more, tho!");
                continue;
            }

            var delegateType = type;
            // if we have parameters, resolve generic types
            if (parameters.Length != 0 || !isVoid)
            {
                // Parameters fill slots 0 to n-1, and a return type, if any, goes in the final
                // slot, which matches the order Func expects.
                int resultOffset = isVoid ? 0 : 1;
                Type[] types = new Type[parameters.Length + resultOffset];
                // generic declaration of method return value
                if(!isVoid)
                {
                    types[types.Length - 1] = methodInfo.ReturnType; // last type always has to be the return type
                }
                // generic declaration of method parameters
                for (int i = 0; i < parameters.Length; i++)
                {
                    types[i] = parameters[i].ParameterType;
                }
                delegateType = type.MakeGenericType(types);
            }

            // assign function as global var that can be called in LUA interpreter
            m_Script.Globals[identifier] = methodInfo.CreateDelegate(delegateType);
            MethodNames.Add(identifier);

            // log method info
            methodLog.Append($"Method {kvp.Value.DeclaringType}.{kvp.Key} exposed as \"{identifier}\"\n");
        }

        // logging methods exposed
        Debug.Log($"LUA: Found {methods.Count} attributed methods: \n{methodLog.ToString()}");
    }


    // https://moonsharp.readthedocs.io/en/latest/usage_modes.html
    // You should always either inherit UserData or use the MoonSharpUserDataAttribute.
    // These methods are added to userdata through use of the attribute.
    // Alternatives: StandardUserDataDescriptor and CustomUserDataDescriptor
    // https://moonsharp.readthedocs.io/en/latest/usage_modes.html#userdata-from-c-to-lua
    // too complicated to use UserData; requires static types which can not be determined in all cases when parsing lua->csharp

    // BEGIN LUA EXPOSED METHODS



    // - Debug 
    [ExposeToLua]
    public static void Lua_Print(string message)
    {
        Debug.Log("LUA: " + message);
    }
    [ExposeToLua]
    public static void Lua_Error(string message)
    {
        Debug.LogError("LUA: " + message);
    }


    // - Lua TEST exposed method (Action test)
    [ExposeToLua]
    public static void Lua_Action()
    {
        // it is just a method to test if our method mapping works
        Debug.Log("LUA Action");
    }
    // - lua TEST exposed method (Action<string> test)
    [ExposeToLua]
    public static void Lua_ActionString(string paramString)
    {
        Debug.Log("LUA ActionString, paramString = " + paramString);
    }

    // - lua TEST exposed method (Func<bool> test)
    [ExposeToLua]
    public static bool Lua_FuncBool()
    {
        // it is just a method to test if our method mapping works
        Debug.Log("LUA FuncBool");
        return true;
    }
    // - lua TEST exposed method (Func<string, bool> test)
    [ExposeToLua]
    public static bool Lua_FuncBoolString(string paramString)
    {
        Debug.Log("LUA FuncBoolString, paramString = " + paramString);
        return true;
    }
    // - lua TEST exposed method (Func<bool, bool> test)
    [ExposeToLua]
    public static bool Lua_FuncBoolBool(bool paramBool)
    {
        Debug.Log("LUA FuncBoolBool, paramBool = " + paramBool);
        return paramBool;
    }

}
