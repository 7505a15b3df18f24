/*
 * Serializable data holders for the inspector: a GameObject list for merging, and class or race
 * buff records pairing an enum with float values and a CharController list.
 */
using UnityEngine.Purchasing;
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class MergeUtility
{
    public List<GameObject> merge = new List<GameObject>();
}
[Serializable]
public class ClassBuff
{
    public CharController.Class mainClass;
    public float[] values;
    public List<CharController> myChars = new List<CharController>();
}
[Serializable]
public class RaceBuff
{
    public CharController.Race mainRace;
    public float[] values;
    public List<CharController> myChars = new List<CharController>();
}
