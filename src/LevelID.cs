/*
 * Serializable level list: Invalid is -1, and real levels run 0 to 13.
 */
using System;

[Serializable]
public enum LevelID
{
	Invalid = -1,
	Demo_Playground = 0,
	Demo_Mockup,
	Light_Intro,
	Light_BrightForest,
	Light_Spring,
	Light_Rooftop,
	Dark_Fall,
	Dark_RockBottom,
	Dark_EyeThicket,
	Dark_GlimmerOfHope,
	Psych_Elevation,
	Cut_Acceptance,
	Psych_Disruption,
	Psych_Heartbreak,
	/// <summary>
	/// Count is 14, then StartLevel aliases Light_Intro (2) without shifting Count.
	/// </summary>
	Count,
	StartLevel = Light_Intro
}
