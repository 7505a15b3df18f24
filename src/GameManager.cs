/*
 * Declares plain serializable data records, which Unity can save and edit as fields of components:
 * one world's cell, terrain and obstacle settings, and entries pairing a character class or race
 * with an icon or color.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Audio;

[Serializable]
public class World
{
    public Color blackCellColor; //blackCell's color when activated
    public Color whiteCellColor; //whiteCell's color when activated
    public Color terrainColor; //terrain's color when changed
    public GameObject obstacles; //all obstacles
}

/// <summary>
/// Each entry links one class value to one sprite.
/// </summary>
[Serializable]
public class ClassIcons
{
    public CharController.Class mainClass;
    public Sprite mainIcon;
}

[Serializable]
public class RaceIcons
{
    public CharController.Race mainRace;
    public Sprite mainIcon;
}

[Serializable]
public class ClassColors
{
    public CharController.Class mainClass;
    public Color mainColor;
}

[Serializable]
public class RaceColors
{
    public CharController.Race mainRace;
    public Color mainColor;
}
