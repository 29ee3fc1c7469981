/*
 * Serializable scene categories: Meta is 0, Menu is 1, Level is 2.
 */
using System;

[Serializable]
public enum SceneType
{
	Meta = 0,
	Menu,
	Level,
}
