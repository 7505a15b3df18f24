// The console's command handler: click, drag, wait, show and quit, and the screen print.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Session
{
    /// <summary>Loads "Loading" and runs until "Game" is up; a seed makes the run repeatable.</summary>
    public Session(int? seed = null)
    {
        Engine.Reset();
        if (seed != null)
        {
            // Seeding Random makes GameController's offer draws repeat from run to run.
            UnityEngine.Random.InitState(seed.Value);
        }
        Scenes.Register();
        SceneManager.LoadScene("Loading");
        // Frames run until the Loading scene has switched to Game, then one more before the first
        // Screen reads the Game scene's state.
        while (SceneManager.activeScene != "Game")
        {
            Engine.Frame();
        }
        Engine.Frame();
    }

    /// <summary>Runs one command and returns the screen, or null on quit.</summary>
    public string Execute(string line)
    {
        // Empty entries are dropped, so extra spaces between words do no harm, and a blank line
        // falls to the help text.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string said = "";
        int nth = 1;
        float seconds = 0;
        switch (words.Length == 0 ? "" : words[0])
        {
            // N picks the Nth button of that name, counted from 1; an N that is not a number fails
            // the guard and shows the help.
            case "click" when words.Length > 1 && (words.Length == 2 || int.TryParse(words[2], out nth)):
                said = Click(words[1], nth);
                // After a click, one second of game time runs, as "wait 1" would.
                Engine.Run(1);
                break;
            // Both names must be cells, or the help shows.
            case "drag" when words.Length > 2 && Find(words[1])?.GetComponent<CellController>() != null && Find(words[2])?.GetComponent<CellController>() != null:
                Drag(words[1], words[2]);
                Engine.Run(1);
                break;
            // The invariant culture makes "0.5" parse the same under any locale.
            case "wait" when words.Length > 1 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds):
                Engine.Run(seconds);
                break;
            case "show":
                Engine.Run(1);
                break;
            case "quit":
                return null;
            default:
                said = "Commands: click NAME [N], drag FROM TO, wait SECONDS, show, quit\n";
                break;
        }
        return said + Screen();
    }

    /// <summary>
    /// Skip(nth - 1) counts from 1, so nth 1 gives the first object with the name, or null if there
    /// is none.
    /// </summary>
    static GameObject Find(string name, int nth = 1) => Engine.SceneObjects().Where(o => o.name == name).Skip(nth - 1).FirstOrDefault();

    /// <summary>
    /// A button counts as clickable when it is active in the hierarchy, interactable, and under no
    /// CanvasGroup, on itself or an ancestor, with blocksRaycasts off.
    /// </summary>
    static bool Clickable(Button button)
    {
        if (!button.gameObject.activeInHierarchy || !button.interactable)
        {
            return false;
        }
        for (Transform t = button.transform; t != null; t = t.parent)
        {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            if (group != null && !group.blocksRaycasts)
            {
                return false;
            }
        }
        return true;
    }

    string Click(string name, int nth)
    {
        // Unlike Find, only objects carrying a Button count toward N.
        Button button = Engine.SceneObjects().Where(o => o.name == name && o.GetComponent<Button>() != null).Skip(nth - 1).FirstOrDefault()?.GetComponent<Button>();
        if (button == null || !Clickable(button))
        {
            return "Can't click " + name + "\n";
        }
        Engine.Guard(button.onClick.Invoke);
        return "";
    }

    void Drag(string from, string to)
    {
        // Two frames: the press over the first cell, then the release over the second, so
        // GameController.Update sees the button go down at from and up at to.
        foreach (string cell in new[] { from, to })
        {
            // The screen point maps back through ScreenPointToRay to the cell's centre, so the
            // raycast picks that cell.
            Input.mousePosition = Camera.main.WorldToScreenPoint(Find(cell).transform.position);
            Input.SetMouseButton(cell == from);
            Engine.Frame();
        }
    }

    /// <summary>
    /// Any ancestor with a zero scale on any axis hides the object, which is how the message starts
    /// hidden.
    /// </summary>
    static bool Shown(Transform t)
    {
        for (; t != null; t = t.parent)
        {
            if (t.localScale.x == 0 || t.localScale.y == 0 || t.localScale.z == 0)
            {
                return false;
            }
        }
        return true;
    }

    static string Unit(GameObject unit)
    {
        CharController c = unit.GetComponent<CharController>();
        return $"{unit.name} merge {c.merge} hp {c.currHp:0}/{c.hp:0} {(c.isMine ? "mine" : "enemy")}";
    }

    /// <summary>
    /// Prints the visible texts, the clickable buttons, the five offers, every active reserve cell
    /// and each occupied board cell of both halves.
    /// </summary>
    public string Screen()
    {
        StringBuilder s = new StringBuilder();
        foreach (GameObject o in Engine.SceneObjects())
        {
            Text text = o.GetComponent<Text>();
            if (text != null && o.activeInHierarchy && Shown(o.transform))
            {
                s.Append(o.name).Append(": ").AppendLine(text.text);
            }
        }
        s.Append("Buttons:");
        foreach (GameObject o in Engine.SceneObjects())
        {
            if (o.GetComponent<Button>() != null && Clickable(o.GetComponent<Button>()))
            {
                s.Append(' ').Append(o.name);
            }
        }
        s.AppendLine();
        GameController gc = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>();
        for (int i = 0; i < gc.charAvailable.Length; i++)
        {
            CharController c = gc.charAvailable[i] != null ? gc.charAvailable[i].GetComponent<CharController>() : null;
            s.AppendLine("Offer" + i + ": " + (c == null ? "sold" : $"{c.name} {c.characterRace} {c.characterClass} price {c.price}"));
        }
        foreach (CellController cell in gc.fence.Where(f => f.gameObject.activeSelf).Concat(gc.board.Where(b => b.insideCharacter != null)))
        {
            s.AppendLine(cell.name + ": " + (cell.insideCharacter == null ? "-" : Unit(cell.insideCharacter)));
        }
        return s.ToString();
    }
}
