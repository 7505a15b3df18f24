using System;
using System.IO;
using System.Linq;
using I2.Loc;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the player does, with a seeded Random and a fresh PlayerPrefs file.</summary>
public abstract class PlayTest : IDisposable
{
    protected Session session;
    protected string screen;
    protected string prefsFile;

    protected void Start(int seed, params string[] prefs)
    {
        prefsFile = Path.GetTempFileName();
        File.WriteAllLines(prefsFile, prefs);
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefsFile);
        LocalizationManager.CurrentLanguageCode = "en";
        session = new Session(seed);
        screen = session.Screen();
    }

    protected string Do(string command) => screen = session.Execute(command);

    /// <summary>The text that the screen shows for that object name, or null when it shows none.</summary>
    protected string Shown(string name) => screen.Split('\n').FirstOrDefault(l => l.StartsWith(name + ": "))?.Substring(name.Length + 2);

    protected bool Clickable(string name) => (" " + Shown("Buttons") + " ").Contains(" " + name + " ");

    protected static GameController Game => GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>();

    protected static GameObject[] Named(string name) => Engine.SceneObjects().Where(o => o.name == name).ToArray();

    protected static CharController Unit(string cell) => Named(cell)[0].GetComponent<CellController>().insideCharacter?.GetComponent<CharController>();

    public void Dispose() => Assert.Equal(0, Engine.Errors);
}
