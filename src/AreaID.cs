/*
 * Serializable list of three areas, with Count (3) placed after the last area.
 */
using System;

[Serializable]
public enum AreaID
{
	Light = 0,
	Dark,
	Psychadelic,
	Count
}
