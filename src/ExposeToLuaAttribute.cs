using System;
using UnityEngine;

// attribute to "tag" a method as being exposed to lua scripts
// don't forget to call LuaInterface.Initialize() before trying to access the exposed methods
[AttributeUsage(System.AttributeTargets.Method)]
public class ExposeToLuaAttribute : Attribute
{

}
