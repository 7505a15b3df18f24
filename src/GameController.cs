/*
 * Runs the player's side of the board. Start restores coins, level and the saved team from
 * PlayerPrefs and draws five offers; each Update, unless startedend is set, handles drag and drop
 * between the reserve and the player's half and merges matching triples. The board's contents live
 * in each cell's insideCharacter, and UpdateBoard must follow every change to them, since it
 * recounts the units and free cells, saves the changed cells and rebuilds the combo panels. A unit
 * is saved as its id, an index into characterList, plus its merge count, and restored by replaying
 * MergeStep that many times.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameController : MonoBehaviour
{
    public CanvasController canvasController;
    public CellController[] board;
    public CellController[] fence;
    /// <summary>
    /// A saved id is used as an index here, so each prefab's id must equal its position.
    /// </summary>
    public List<GameObject> characterList = new List<GameObject>();
    public GameObject[] cams;
    /// <summary>
    /// Highest offer price per level, read with the level clamped to 0-39.
    /// </summary>
    public int[] levelMaxCosts;
    public GameObject mergeCanvas;
    public GameObject stunEffect;
    public AudioClip[] audioFx;
    public AudioSource aSource;
    /// <summary>
    /// Only units on cells 0-31 count; the reserve is left out.
    /// </summary>
    public List<GameObject> myCharsOnBoard = new List<GameObject>();
    public List<GameObject> enemyBoard = new List<GameObject>();
    /// <summary>
    /// Five offer slots; Session shows a null slot as sold.
    /// </summary>
    public GameObject[] charAvailable = new GameObject[5];
    public int silverCoins;
    public int goldCoins;
    public int level;
    public int currLevel;
    /// <summary>
    /// 3 plus the saved Acells, so 3 with nothing saved.
    /// </summary>
    public int availableCells;
    /// <summary>
    /// Free board places, availableCells minus units on the board; a reserve unit may enter an
    /// empty board cell only while this is above 0.
    /// </summary>
    public int ac;
    /// <summary>
    /// 3 plus the saved Fence; fence cells from this index on are deactivated.
    /// </summary>
    public int countOfAvailableFence;
    public bool started;
    public bool startedend;
    public bool ended;

    /// <summary>
    /// The cell the press began on, kept only if it held a unit, and cleared on release.
    /// </summary>
    CellController dragCell;

    void Start()
    {
        // With nothing saved, the player starts with 2 silver at level 1.
        silverCoins = PlayerPrefs.GetInt("Silver", 2);
        goldCoins = PlayerPrefs.GetInt("Gold");
        level = PlayerPrefs.GetInt("Level", 1);
        currLevel = PlayerPrefs.GetInt("CurrLevel");
        availableCells = PlayerPrefs.GetInt("Acells") + 3;
        countOfAvailableFence = PlayerPrefs.GetInt("Fence") + 3;
        for (int i = 0; i < fence.Length; i++)
        {
            fence[i].gameObject.SetActive(i < countOfAvailableFence);
        }

        // The saved team: each cell with a "Cell" key gets that unit back, merged as it was saved.
        foreach (CellController cell in AllCells())
        {
            // Only the player's half and the reserve are scanned, so the enemy half is never
            // restored.
            if (PlayerPrefs.HasKey("Cell" + cell.id))
            {
                cell.insideCharacter = Instantiate(characterList[PlayerPrefs.GetInt("Cell" + cell.id)], new Vector3(cell.transform.position.x, 1.15f, cell.transform.position.z), cell.transform.rotation);
                cell.insideCharacter.GetComponent<CharController>().isMine = true;
                // Merge steps are replayed: a saved merge of 2 runs two steps, so hp is 4 times
                // the prefab's and both stars show.
                for (int i = 0; i < PlayerPrefs.GetInt("CellMerge" + cell.id); i++)
                {
                    MergeStep(cell.insideCharacter.GetComponent<CharController>());
                }
            }
        }

        // Each offer is the priciest of 1 + BetterDraw random picks among the units this level allows.
        List<GameObject> pool = new List<GameObject>();
        for (int i = 0; i < characterList.Count; i++)
        {
            // At level 1 the limit is levelMaxCosts[1], so only units of that price or below enter
            // the pool; the pool must not be empty for the picks below.
            if (characterList[i].GetComponent<CharController>().price <= levelMaxCosts[Mathf.Clamp(level, 0, 39)])
            {
                pool.Add(characterList[i]);
            }
        }
        // With BetterDraw 2, each offer takes three picks and keeps the priciest; on equal prices
        // the earlier pick stays, as the test is strictly greater.
        int draws = PlayerPrefs.GetInt("BetterDraw") + 1;
        for (int i = 0; i < charAvailable.Length; i++)
        {
            GameObject best = null;
            for (int j = 0; j < draws; j++)
            {
                GameObject pick = pool[Random.Range(0, pool.Count)];
                if (best == null || pick.GetComponent<CharController>().price > best.GetComponent<CharController>().price)
                {
                    best = pick;
                }
            }
            // Each offer stands in front of its own preview camera, on the preview layer.
            charAvailable[i] = Instantiate(best, cams[i].transform.position + cams[i].transform.forward * 3, cams[i].transform.rotation);
            charAvailable[i].GetComponent<CharController>().isMine = true;
            foreach (Transform v in charAvailable[i].transform)
            {
                // Only the direct children change layer; the root keeps its own.
                v.gameObject.layer = 8;
            }
        }

        // No cells are passed, so nothing is saved; it only counts the board and builds the combo
        // panels.
        UpdateBoard();
        canvasController.UpdateMoney();
        canvasController.UpdateShop();
        // OpenMenu is a one-shot flag, cleared before the shop opens, so the shop opens on just
        // one start.
        if (PlayerPrefs.GetInt("OpenMenu") == 1)
        {
            PlayerPrefs.SetInt("OpenMenu", 0);
            canvasController.OnOpenShop(true);
        }
    }

    void Update()
    {
        if (startedend)
        {
            return;
        }

        // Drag and drop between the reserve and the player's half of the board.
        if (Input.GetMouseButtonDown(0))
        {
            // A press on an empty cell, or off every cell, starts no drag.
            dragCell = CellUnderMouse();
            if (dragCell != null && dragCell.insideCharacter == null)
            {
                dragCell = null;
            }
        }
        if (Input.GetMouseButtonUp(0) && dragCell != null)
        {
            CellController to = CellUnderMouse();
            // Drops on the start cell, off the board or on the enemy half are ignored, and the
            // drag ends either way.
            if (to != null && to != dragCell && !to.boardCantBuild)
            {
                // Only a move from the reserve into an empty board cell adds a unit to the board,
                // so only it needs a free place; swaps keep the count.
                if (dragCell.fence && !to.fence && to.insideCharacter == null && ac <= 0)
                {
                    canvasController.ShowMessage(I2.Loc.LocalizationManager.GetTranslation("NoSpace"));
                }
                else
                {
                    // A swap: dropping on an empty cell leaves the start cell empty.
                    GameObject moved = dragCell.insideCharacter;
                    dragCell.insideCharacter = to.insideCharacter;
                    to.insideCharacter = moved;
                    Place(dragCell);
                    Place(to);
                    // Both cells are passed so their saved keys follow the move.
                    UpdateBoard(dragCell, to);
                }
            }
            dragCell = null;
        }

        // Three of the player's units with one id and one merge level below 2 become one.
        List<CellController> cells = AllCells();
        foreach (CellController first in cells)
        {
            // Cells are scanned in AllCells order, and units already at merge 2 are skipped, so 2
            // is the top level.
            if (first.insideCharacter == null || first.insideCharacter.GetComponent<CharController>().merge > 1)
            {
                continue;
            }
            CharController _char = first.insideCharacter.GetComponent<CharController>();
            List<CellController> same = cells.FindAll(c => c.insideCharacter != null && c.insideCharacter.GetComponent<CharController>().id == _char.id && c.insideCharacter.GetComponent<CharController>().merge == _char.merge);
            if (same.Count >= 3)
            {
                // Matches beyond three wait: with four matches, only the first three in AllCells
                // order merge.
                same.RemoveRange(3, same.Count - 3);
                // The merged unit stays on the board if any of the three is there: three merge-0
                // units on cells 5, 20 and Fence1 leave a merge-1 unit on cell 5 and empty the
                // other two.
                CellController kept = same.Find(c => !c.fence) ?? same[0];
                foreach (CellController c in same)
                {
                    if (c != kept)
                    {
                        Destroy(c.insideCharacter);
                        c.insideCharacter = null;
                    }
                }
                MergeStep(kept.insideCharacter.GetComponent<CharController>());
                UpdateBoard(same.ToArray());
                // One merge a frame; a merge that makes a new triple is found on a later frame.
                break;
            }
        }
    }

    CellController CellUnderMouse()
    {
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit))
        {
            return hit.collider.GetComponent<CellController>();
        }
        return null;
    }

    // The player's half of the board (the first half), then the reserve.
    List<CellController> AllCells()
    {
        List<CellController> cells = new List<CellController>();
        cells.AddRange(board);
        // Of the 64 board cells, the last 32 are cut, then the 8 fence cells are added, giving 40
        // cells.
        cells.RemoveRange(board.Length / 2, board.Length / 2);
        cells.AddRange(fence);
        return cells;
    }

    void Place(CellController cell)
    {
        if (cell.insideCharacter != null)
        {
            // The height 1.15 matches the one Start uses for restored units.
            cell.insideCharacter.transform.position = new Vector3(cell.transform.position.x, 1.15f, cell.transform.position.z);
            cell.insideCharacter.transform.rotation = cell.transform.rotation;
        }
    }

    /// <summary>
    /// One merge step, as PlayDelay applies an enemy's: hp and damage double, magic rises by 0.25,
    /// the first step adds the merge canvas and the second shows its second star.
    /// </summary>
    void MergeStep(CharController _char)
    {
        _char.merge++;
        _char.hp *= 2;
        _char.damage *= 2;
        _char.magicDamageMultiplicator += 0.25f;
        if (_char.merge == 1)
        {
            // The canvas is parented to the unit, at the unit's position plus the prefab's offset.
            Instantiate(mergeCanvas, _char.transform.position + mergeCanvas.transform.position, mergeCanvas.transform.rotation, _char.transform);
        }
        else
        {
            // Child 1 of the canvas is the second star.
            _char.GetComponentInChildren<Canvas>().transform.GetChild(1).gameObject.SetActive(true);
        }
        _char.merger = true;
    }

    /// <summary>
    /// After a change: the units on the board, the free cells, the saved keys of the changed cells
    /// and the combo panels, one a race or class, rebuilt from the units on the board.
    /// </summary>
    void UpdateBoard(params CellController[] changed)
    {
        myCharsOnBoard.Clear();
        for (int i = 0; i < board.Length / 2; i++)
        {
            if (board[i].insideCharacter != null)
            {
                myCharsOnBoard.Add(board[i].insideCharacter);
            }
        }
        // With 3 places and 2 units on the board, ac is 1.
        ac = availableCells - myCharsOnBoard.Count;
        canvasController.AvailableCellsTextUpdate(myCharsOnBoard.Count, availableCells);
        // Only the changed cells are saved or cleared; the saved keys of other cells stay.
        foreach (CellController cell in changed)
        {
            if (cell.insideCharacter != null)
            {
                PlayerPrefs.SetInt("Cell" + cell.id, cell.insideCharacter.GetComponent<CharController>().id);
                PlayerPrefs.SetInt("CellMerge" + cell.id, cell.insideCharacter.GetComponent<CharController>().merge);
            }
            else
            {
                PlayerPrefs.DeleteKey("Cell" + cell.id);
                PlayerPrefs.DeleteKey("CellMerge" + cell.id);
            }
        }

        // Every panel is destroyed and rebuilt on each call.
        foreach (GameObject part in canvasController.buffContainer)
        {
            Destroy(part);
        }
        canvasController.buffContainer.Clear();
        // Keys are boxed enum values, so a race and a class with the same number stay apart: boxed
        // values of different enum types are never equal.
        Dictionary<object, ComboBuffController> panels = new Dictionary<object, ComboBuffController>();
        foreach (GameObject unit in myCharsOnBoard)
        {
            CharController _char = unit.GetComponent<CharController>();
            foreach (object combo in new object[] { _char.characterRace, _char.characterClass })
            {
                if (!panels.ContainsKey(combo))
                {
                    GameObject part = Instantiate(canvasController.buffPart, canvasController.buffStatusLayout);
                    canvasController.buffContainer.Add(part);
                    panels[combo] = part.GetComponent<ComboBuffController>();
                }
                // Each unit feeds its race panel and its class panel once; the second argument is
                // true only for the class.
                panels[combo].GetParameters(_char, combo is CharController.Class);
            }
        }
    }
}
