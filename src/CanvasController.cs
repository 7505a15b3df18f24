/*
 * Drives the game's screen-space interface and round setup: shop upgrades stored in PlayerPrefs
 * and paid for with gameController gold, animated coin counters, pop-up messages, hp bars, damage
 * clouds and language cycling. Start picks a random world part to recolor the shared materials and
 * show its obstacles. Pressing play locks the start button, and PlayDelay then waits 1.5 s, builds
 * an enemy team sized from the player's board value and the level gap, places it on the second
 * half of gameController.board, applies combo buffs, assigns targets and starts MoveProgressor.
 * Coin changes go through UpdateMoney, which saves the totals and animates the difference. Most
 * state is shared through gameController fields and PlayerPrefs keys.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class CanvasController : MonoBehaviour
{
    public AudioClip[] audioFx;
    public World[] worldParts;
    public Material terrainMat;
    public Material whiteCellMat;
    public Material blackCellMat;
    public GameController gameController;
    public GameObject[] availableButtons;
    public GameObject[] abilityInformationPopups;
    public GameObject characterPopup;
    public GameObject line;
    public GameObject shop;
    public Transform overlayCanvas;
    public Transform buffStatusLayout;
    public GameObject message;
    public GameObject buffPart;
    public GameObject[] hpBar;
    public GameObject damageCloud;
    public Button startButton;
    public Color enemyColor;
    public Color criticalColor;
    public Color healingColor;
    public Text[] silverCoinsText;
    public Text[] goldCoinsText;
    public Text levelTitle;
    public Text availableCellsText;
    public CanvasGroup[] canvases;
    public ClassIcons[] classIcons;
    public RaceIcons[] raceIcons;
    public ClassColors[] classColors;
    public RaceColors[] raceColors;
    [Header("     \t\t Shop   ")]
    public int[] boardLimitCosts;
    public int[] reserveLimitCosts;
    public int[] startingCoinCosts;
    public int[] betterDrawCosts;
    public int[] goldBonusCosts;
    public GameObject boardLimit;
    public GameObject reserveLimit;
    public GameObject startingCoin;
    public GameObject betterDraw;
    public GameObject goldBonus;
    public Color upgradeColor;
    /// <summary>
    /// Seconds the message stays expanded. ShowMessage sets it to 1.5 and Update counts it down.
    /// </summary>
    float timeToHideMessage;
    /// <summary>
    /// Loop flag read by MoneyAnimation. UpdateMoney clears it before starting a new animation, and
    /// the coroutine clears it once both remaining amounts truncate to zero.
    /// </summary>
    bool moneyProcess;
    public AudioSource aSource;
    /// <summary>
    /// Combo buff objects. Update enables the start button only when this list is non-empty, and
    /// PlayDelay calls Buff on each entry before the round starts.
    /// </summary>
    public List<GameObject> buffContainer = new List<GameObject>();
    /// <summary>
    /// Bars created by ShowHpBar, kept so HideHpBar can find a bar by its target.
    /// </summary>
    List<GameObject> hpBars = new List<GameObject>();

    /// <summary>
    /// Each case reads its upgrade level from a PlayerPrefs key and acts only while the level is
    /// below 5. If gold covers the cost at the current level, it stores level + 1, plays clip 4,
    /// deducts the cost, applies any immediate effect, and then refreshes the shop pips and the
    /// coin text. When gold is short it shows the "NoGold" message, and at level 5 it does nothing.
    /// </summary>
    public void OnUpgradeShop(int upgradeId)
    {
        switch (upgradeId)
        {
            case 0:
                int acells = PlayerPrefs.GetInt("Acells");
                if (acells < 5)
                {
                    if (gameController.goldCoins >= boardLimitCosts[acells])
                    {
                        PlayerPrefs.SetInt("Acells", acells + 1);
                        aSource.PlayOneShot(audioFx[4]);
                        gameController.goldCoins -= boardLimitCosts[acells];
                        // The board limit is the upgrade level plus 3, so it ranges from 3 to 8.
                        // Example: buying at level 2 charges boardLimitCosts[2] and sets the limit
                        // to 3 + 3 = 6.
                        gameController.availableCells = PlayerPrefs.GetInt("Acells") + 3;
                        // ac is the number of board slots still free after this purchase, e.g. a
                        // limit of 6 with 4 placed units gives 2.
                        gameController.ac = gameController.availableCells - gameController.myCharsOnBoard.Count;
                        AvailableCellsTextUpdate(gameController.myCharsOnBoard.Count, gameController.availableCells);
                        UpdateShop();
                        UpdateMoney();
                    }
                    else { ShowMessage(I2.Loc.LocalizationManager.GetTranslation("NoGold")); }
                }
                break;
            case 1:
                int fence = PlayerPrefs.GetInt("Fence");
                if (fence < 5)
                {
                    if (gameController.goldCoins >= reserveLimitCosts[fence])
                    {
                        PlayerPrefs.SetInt("Fence", fence + 1);
                        aSource.PlayOneShot(audioFx[4]);
                        gameController.goldCoins -= reserveLimitCosts[fence];
                        // Reserve cells follow the same level + 3 rule. The loop turns on every
                        // cell up to the new count, so gameController.fence must hold at least 8
                        // entries at the top level.
                        gameController.countOfAvailableFence = PlayerPrefs.GetInt("Fence") + 3;
                        for (int i = 0; i < gameController.countOfAvailableFence; i++)
                        {
                            gameController.fence[i].gameObject.SetActive(true);
                        }
                        UpdateShop();
                        UpdateMoney();
                    }
                    else { ShowMessage(I2.Loc.LocalizationManager.GetTranslation("NoGold")); }
                }
                break;
            case 2:
                int startCoin = PlayerPrefs.GetInt("StartCoin");                
                if (startCoin < 5)
                {
                    if (gameController.goldCoins >= startingCoinCosts[startCoin])
                    {
                        PlayerPrefs.SetInt("StartCoin", startCoin + 1);
                        aSource.PlayOneShot(audioFx[4]);
                        gameController.goldCoins -= startingCoinCosts[startCoin];
                        // Outside level 1 the extra starting coin only takes effect when
                        // OnRestartButton sets silver to 2 + StartCoin. On level 1 it is granted
                        // right away.
                        if(gameController.level == 1) gameController.silverCoins++;
                        UpdateShop();
                        UpdateMoney();
                    }
                    else { ShowMessage(I2.Loc.LocalizationManager.GetTranslation("NoGold")); }
                }
                break;
            case 3:
                int draw = PlayerPrefs.GetInt("BetterDraw");
                if (draw < 5)
                {
                    if (gameController.goldCoins >= betterDrawCosts[draw])
                    {
                        // BetterDraw and GoldBonus only store their level here. GoldBonus is read
                        // by OnRestartButton when it awards gold.
                        PlayerPrefs.SetInt("BetterDraw", draw + 1);
                        aSource.PlayOneShot(audioFx[4]);
                        gameController.goldCoins -= betterDrawCosts[draw];
                        UpdateShop();
                        UpdateMoney();
                    }
                    else { ShowMessage(I2.Loc.LocalizationManager.GetTranslation("NoGold")); }
                }
                break;
            case 4:
                int bonus = PlayerPrefs.GetInt("GoldBonus");
                if (bonus < 5)
                {
                    if (gameController.goldCoins >= goldBonusCosts[bonus])
                    {
                        PlayerPrefs.SetInt("GoldBonus", bonus + 1);
                        aSource.PlayOneShot(audioFx[4]);
                        gameController.goldCoins -= goldBonusCosts[bonus];
                        UpdateShop();
                        UpdateMoney();
                    }
                    else { ShowMessage(I2.Loc.LocalizationManager.GetTranslation("NoGold")); }
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// The five blocks rely on the same prefab layout. Child 0/3 holds one pip image per level, and
    /// the first N are tinted upgradeColor. Child 0/2/0 holds the price text, which shows the next
    /// cost or "Max".
    /// </summary>
    public void UpdateShop()
    {
        int acells = PlayerPrefs.GetInt("Acells");
        for (int i = 0; i < acells; i++)
        {
            boardLimit.transform.GetChild(0).GetChild(3).GetChild(i).GetComponent<Image>().color = upgradeColor;
        }
        // A level above 4 means all five steps are bought. Showing "Max" there also avoids reading
        // boardLimitCosts[5].
        if (acells > 4)
        {
            boardLimit.transform.GetChild(0).GetChild(2).GetChild(0).GetComponent<Text>().text = "Max";
        }
        else
        {
            boardLimit.transform.GetChild(0).GetChild(2).GetChild(0).GetComponent<Text>().text = boardLimitCosts[acells].ToString();
        }
        int fence = PlayerPrefs.GetInt("Fence");
        for (int i = 0; i < fence; i++)
        {
            reserveLimit.transform.GetChild(0).GetChild(3).GetChild(i).GetComponent<Image>().color = upgradeColor;
        }
        if (fence > 4)
        {
            reserveLimit.transform.GetChild(0).GetChild(2).GetChild(0).GetComponent<Text>().text = "Max";
        }
        else
        {
            reserveLimit.transform.GetChild(0).GetChild(2).GetChild(0).GetComponent<Text>().text = reserveLimitCosts[fence].ToString();
        }
        int startco = PlayerPrefs.GetInt("StartCoin");
        for (int i = 0; i < startco; i++)
        {
            startingCoin.transform.GetChild(0).GetChild(3).GetChild(i).GetComponent<Image>().color = upgradeColor;
        }
        if (startco > 4)
        {
            startingCoin.transform.GetChild(0).GetChild(2).GetChild(0).GetComponent<Text>().text = "Max";
        }
        else
        {
            startingCoin.transform.GetChild(0).GetChild(2).GetChild(0).GetComponent<Text>().text = startingCoinCosts[startco].ToString();
        }
        int drw = PlayerPrefs.GetInt("BetterDraw");
        for (int i = 0; i < drw; i++)
        {
            betterDraw.transform.GetChild(0).GetChild(3).GetChild(i).GetComponent<Image>().color = upgradeColor;
        }
        if (drw > 4)
        {
            betterDraw.transform.GetChild(0).GetChild(2).GetChild(0).GetComponent<Text>().text = "Max";
        }
        else
        {
            betterDraw.transform.GetChild(0).GetChild(2).GetChild(0).GetComponent<Text>().text = betterDrawCosts[drw].ToString();
        }
        int bonus = PlayerPrefs.GetInt("GoldBonus");
        for (int i = 0; i < bonus; i++)
        {
            goldBonus.transform.GetChild(0).GetChild(3).GetChild(i).GetComponent<Image>().color = upgradeColor;
        }
        if (bonus > 4)
        {
            goldBonus.transform.GetChild(0).GetChild(2).GetChild(0).GetComponent<Text>().text = "Max";
        }
        else
        {
            goldBonus.transform.GetChild(0).GetChild(2).GetChild(0).GetComponent<Text>().text = goldBonusCosts[bonus].ToString();
        }
    }

    /// <summary>
    /// Start sets the language label and the round title (saved Level, default 1), then dresses the
    /// scene from one random world part.
    /// </summary>
    void Start()
    {
        aSource = GetComponent<AudioSource>();
        currLangText.text = I2.Loc.LocalizationManager.CurrentLanguageCode;
        // Scene parts
        levelTitle.text = "Round " + PlayerPrefs.GetInt("Level", 1);
        // The integer Random.Range excludes its upper bound, so rnd is a valid index from 0 to
        // Length - 1.
        int rnd = Random.Range(0, worldParts.Length);
        // These are shared material assets, so the new colors apply to every renderer that uses
        // them.
        terrainMat.SetColor("_Color", worldParts[rnd].terrainColor);
        whiteCellMat.SetColor("_Color", worldParts[rnd].whiteCellColor);
        blackCellMat.SetColor("_Color", worldParts[rnd].blackCellColor);
        worldParts[rnd].obstacles.SetActive(true);
    }

    void Update()
    {
        // The button is usable only when a buff entry exists, no round is running, and play hasn't
        // already been pressed.
        if (buffContainer.Count > 0 && !gameController.started && !startbtntrap)
        {
            startButton.interactable = true;
        }
        else
        {
            startButton.interactable = false;
        }
        // show message scaler
        if (timeToHideMessage > 0.0f)
        {
            // The message grows toward full size at 5 units per second, so going from 0 to 1 takes
            // 0.2 s. Once the timer runs out, the line below flattens Y back to 0, which hides it.
            message.transform.localScale = Vector3.MoveTowards(message.transform.localScale, Vector3.one, Time.deltaTime * 5.0f);
            timeToHideMessage -= Time.deltaTime;
        }
        else
        {
            message.transform.localScale = Vector3.MoveTowards(message.transform.localScale, new Vector3(1.0f, 0.0f, 1.0f), Time.deltaTime * 5.0f);
        }
    }

    /// <summary>
    /// Formats as "placed/limit", e.g. 4 and 6 give "4/6".
    /// </summary>
    public void AvailableCellsTextUpdate(int currCells, int aCells)
    {
        availableCellsText.text = (currCells + "/" + aCells);
    }

    public void UpdateMoney()
    {
        // GoldCoins and SilverCoins animation
        float prevScoin = PlayerPrefs.GetInt("Silver", 2);
        // The saved totals are the starting point of the animation. When the keys are missing, the
        // defaults are 2 silver and 0 gold.
        float prevGcoin = PlayerPrefs.GetInt("Gold", 0);
        // Saves the new totals first, so the next call animates from these values.
        PlayerPrefs.SetInt("Silver", gameController.silverCoins);
        PlayerPrefs.SetInt("Gold", gameController.goldCoins);
        moneyProcess = false;
        // Passes the signed change. Example: saved silver 5 and current 3 give s = -2, so the text
        // starts at 3 - (-2) = 5 and eases down to 3.
        StartCoroutine(MoneyAnimation(gameController.silverCoins - prevScoin, gameController.goldCoins - prevGcoin));
    }

    /// <summary>
    /// s and g start as the change from the old totals and ease toward 0. The text shows the current
    /// total minus the part still left to go. Example: gold 10 from 0 shows 10 - g, which climbs
    /// toward 10. The loop ends once both truncate to 0, and the exact values are written at the end.
    /// </summary>
    IEnumerator MoneyAnimation(float s, float g)
    {
        moneyProcess = true;
        while (moneyProcess)
        {
            // Each frame keeps (1 - deltaTime * 6) of the remaining amount. At 60 fps that is 90
            // %, so a gap of 10 goes 9, 8.1, 7.29 and so on.
            s = Mathf.Lerp(s, 0.0f, Time.deltaTime * 6.0f);
            silverCoinsText[0].text = (gameController.silverCoins - (int)s) + "";
            silverCoinsText[1].text = (gameController.silverCoins - (int)s) + "";
            g = Mathf.Lerp(g, 0.0f, Time.deltaTime * 6.0f);
            goldCoinsText[0].text = (gameController.goldCoins - (int)g) + "";
            goldCoinsText[1].text = (gameController.goldCoins - (int)g) + "";
            if ((int)s == 0 && (int)g == 0)
            {
                moneyProcess = false;
            }
            yield return null;
        }
        silverCoinsText[0].text = gameController.silverCoins + "";
        silverCoinsText[1].text = gameController.silverCoins + "";
        goldCoinsText[0].text = gameController.goldCoins + "";
        goldCoinsText[1].text = gameController.goldCoins + "";
    }

    /// <summary>
    /// Linear search that returns the first icon whose race matches. If none matches, the Sprite
    /// created at the top is returned.
    /// </summary>
    public Sprite GetRaceIcon(CharController.Race race)
    {
        Sprite icon = new Sprite();
        for (int i = 0; i < raceIcons.Length; i++)
        {
            if (raceIcons[i].mainRace == race)
            {
                icon = raceIcons[i].mainIcon;
                break;
            }
        }
        return icon;
    }
    
    /// <summary>
    /// Same search as GetRaceIcon, keyed on class instead of race.
    /// </summary>
    public Sprite GetClassIcon(CharController.Class _class)
    {
        Sprite icon = new Sprite();
        for (int i = 0; i < classIcons.Length; i++)
        {
            if (classIcons[i].mainClass == _class)
            {
                icon = classIcons[i].mainIcon;
                break;
            }
        }
        return icon;
    }

    /// <summary>
    /// Calls Moving on each player unit and then on each enemy, one unit per frame. Example: 3
    /// player units and 2 enemies make one pass last 5 frames. Count is re-read on every iteration,
    /// so the pass reflects the lists as they change.
    /// </summary>
    IEnumerator MoveProgressor()
    {
        int i = 0;
        while (i < gameController.myCharsOnBoard.Count)
        {
            CharController current = gameController.myCharsOnBoard[i].GetComponent<CharController>();
            current.Moving();
            yield return new WaitForEndOfFrame();
            i++;
        }
        i = 0;
        while (i < gameController.enemyBoard.Count)
        {
            CharController current = gameController.enemyBoard[i].GetComponent<CharController>();
            current.Moving();
            yield return new WaitForEndOfFrame();
            i++;
        }
        // The check runs only after a full pass, so PlayDelay can set started just after starting
        // this coroutine. Once started is false, the chain ends after the current pass.
        if (gameController.started)
        {
            StartCoroutine(MoveProgressor());
        }
    }

    // Messages
    public void ShowMessage(string msg)
    {
        // Setting the timer is all that is needed to show it. Update handles the grow and shrink
        // animation.
        aSource.PlayOneShot(audioFx[1]);
        message.transform.GetChild(0).GetComponent<Text>().text = msg;
        timeToHideMessage = 1.5f;
    }

    // Shop
    public void OnOpenShop(bool open)
    {
        // Plays clip 3 whether opening or closing.
        aSource.PlayOneShot(audioFx[3]);
        shop.SetActive(open);
    }

    // Players play 
    public int PriceCompare(GameObject a, GameObject b)
    {
        return a.GetComponent<CharController>().price.CompareTo(b.GetComponent<CharController>().price);
    }

    /// <summary>
    /// Set only by OnPlayButton in this class. Once true, Update keeps the start button disabled.
    /// </summary>
    bool startbtntrap;
    public void OnPlayButton()
    {
        // Disables the button at once and sets the flag, so a second press during the 1.5 s delay
        // can't start another PlayDelay.
        gameController.aSource.PlayOneShot(gameController.audioFx[1]);
        startButton.interactable = false;
        startbtntrap = true;
        gameController.startedend = true;
        StartCoroutine(PlayDelay());
    }

    /// <summary>
    /// Builds the enemy budget enemyCosts, spends it on units, spawns them, and then starts the
    /// round. The first half of gameController.board is the player side and the second half is the
    /// enemy side.
    /// </summary>
    IEnumerator PlayDelay()
    {
        yield return new WaitForSeconds(1.5f);
        int enemyCosts = 0;
        // The threshold is max(3, 3 + round(level / 5)) with integer division. Replaying a level
        // that far below currLevel gives a fixed budget equal to the level. Example: level 12
        // gives threshold 3 + 2 = 5, so with currLevel 17 or more the budget is 12.
        if (gameController.level <= gameController.currLevel - Mathf.Clamp(3.0f +  Mathf.Round(gameController.level/5), 3.0f, 999.0f))
        {
            enemyCosts = gameController.level;
        }
        else
        {
            // Otherwise the budget starts from the total price of the units on the player's half
            // of the board.
            int myPriceSum = 0;
            for (int i = 0; i < gameController.board.Length / 2; i++)
            {
                if (gameController.board[i].insideCharacter != null)
                {
                    myPriceSum += gameController.board[i].insideCharacter.GetComponent<CharController>().price;
                }
            }
            if (gameController.level >= gameController.currLevel)
            {
                // At or past currLevel it adds 2 plus 2 per level of gap. Example: a sum of 10 at
                // level 6 with currLevel 4 gives 10 + 2 + 4 = 16.
                enemyCosts = myPriceSum + 2 + (gameController.level - gameController.currLevel) * 2;
            }
            else
            {
                // Below currLevel but inside the threshold, the negative gap is clamped to -1, so
                // a sum of 10 gives 9.
                enemyCosts = myPriceSum + Mathf.Clamp(gameController.level - gameController.currLevel, -1, 999);
            }
        }
        List<GameObject> enemyAvailableCharPool = new List<GameObject>();
        for (int i = 0; i < gameController.characterList.Count; i++)
        {
            // Only units priced at most levelMaxCosts for this level qualify. The level is clamped
            // to 0–39, so that table needs 40 entries.
            if (gameController.characterList[i].GetComponent<CharController>().price <= gameController.levelMaxCosts[Mathf.Clamp(gameController.level, 0, 39)])
            {
                enemyAvailableCharPool.Add(gameController.characterList[i]);
            }
        }
        enemyAvailableCharPool.Sort(PriceCompare);
        List<GameObject> _char = new List<GameObject>();
        // The merge level of each chosen unit, at the same index as in _char.
        List<int> _merge = new List<int>();
        int _cost = enemyCosts;
        int insideCells = 0;

        // Mirrors the player's merged units. Merge 1 costs 3× price and merge 2 costs 9× price,
        // and a merged copy is bought only if the remaining budget covers it. Example: a merge 1
        // unit priced 2 takes 6 from the budget.
        for (int i = 0; i < gameController.myCharsOnBoard.Count; i++)
        {
            if (gameController.myCharsOnBoard[i].GetComponent<CharController>().merge > 0)
            {
                int mergeCost = 0;
                switch (gameController.myCharsOnBoard[i].GetComponent<CharController>().merge)
                {
                    case 1:
                        mergeCost = gameController.myCharsOnBoard[i].GetComponent<CharController>().price * 3;
                        break;
                    case 2:
                        mergeCost = gameController.myCharsOnBoard[i].GetComponent<CharController>().price * 9;
                        break;
                }
                if (mergeCost <= _cost)
                {
                    List<GameObject> samePrice = new List<GameObject>();
                    for (int j = 0; j < enemyAvailableCharPool.Count; j++)
                    {
                        // The enemy copy is any pool unit with the same base price, not
                        // necessarily the same character.
                        if (enemyAvailableCharPool[j].GetComponent<CharController>().price == gameController.myCharsOnBoard[i].GetComponent<CharController>().price)
                        {
                            samePrice.Add(enemyAvailableCharPool[j]);
                        }
                    }
                    while (samePrice.Count > 1) samePrice.RemoveAt(Random.Range(0, samePrice.Count));
                    // This assumes the pool has at least one unit at this price. An empty
                    // samePrice throws here.
                    _char.Add(samePrice[0]);
                    insideCells++;
                    _merge.Add(gameController.myCharsOnBoard[i].GetComponent<CharController>().merge);
                    switch (gameController.myCharsOnBoard[i].GetComponent<CharController>().merge)
                    {
                        case 1:
                            _cost -= gameController.myCharsOnBoard[i].GetComponent<CharController>().price * 3; 
                            break;
                        case 2:
                            _cost -= gameController.myCharsOnBoard[i].GetComponent<CharController>().price * 9; 
                            break;
                    }
                }
            }
        }

        // Used only when merged copies left the budget at zero or below. It adds half the level
        // gap with integer division, e.g. a gap of 4 adds 2, and a negative gap leaves the budget
        // even lower, so no filler units are added.
        if (_cost < 1) _cost += (gameController.level - gameController.currLevel) / 2;
        // Fills the rest with random pool units at merge 0 until the budget drops to zero or
        // below. It can overshoot: a budget of 5 spent on two units priced 3 ends at -1.
        while (_cost > 0)
        {
            int rnd = Random.Range(0, enemyAvailableCharPool.Count);
            _char.Add(enemyAvailableCharPool[rnd]);
            _merge.Add(0);
            insideCells++;
            _cost -= enemyAvailableCharPool[rnd].GetComponent<CharController>().price;
        }
        List<CellController> _board = new List<CellController>();
        _board.AddRange(gameController.board);
        // Keeps only the enemy half of the board.
        _board.RemoveRange(0, gameController.board.Length / 2);
        // Randomly drops cells until there is one per chosen unit. If more units were chosen than
        // cells exist, the loop below stops at the last cell and the extra units are never
        // spawned.
        while (_board.Count > _char.Count)
        {
            _board.RemoveAt(Random.Range(0, _board.Count));
        }
        for (int i = 0; i < _board.Count; i++)
        {
            if (_char.Count == 0)
            {
                break;
            }
            // A random unit goes on each cell. _char and _merge are removed at the same index
            // below, so they stay paired.
            int tChar = Random.Range(0, _char.Count);
            // Spawned at height 1.15 with the rotation of board cell 32.
            _board[i].insideCharacter = Instantiate(_char[tChar], new Vector3(_board[i].transform.position.x, 1.15f, _board[i].transform.position.z), gameController.board[32].transform.rotation);
            // The merge level comes from _merge, not from the prefab. Each merge step doubles hp
            // and damage and adds 0.25 to the magic multiplier. Example: merge 2 gives 4x hp and
            // 4x damage, and +0.5 magic.
            _board[i].insideCharacter.GetComponent<CharController>().merge = _merge[tChar];
            if (_board[i].insideCharacter.GetComponent<CharController>().merge > 0)
            {
                _board[i].insideCharacter.GetComponent<CharController>().hp *= 2;
                _board[i].insideCharacter.GetComponent<CharController>().damage *= 2;
                _board[i].insideCharacter.GetComponent<CharController>().magicDamageMultiplicator += 0.25f;
                GameObject mergeCanvas = Instantiate(gameController.mergeCanvas, _board[i].insideCharacter.transform.position + gameController.mergeCanvas.transform.position, gameController.mergeCanvas.transform.rotation, _board[i].insideCharacter.transform);
                if (_board[i].insideCharacter.GetComponent<CharController>().merge > 1)
                {
                    _board[i].insideCharacter.GetComponent<CharController>().hp *= 2;
                    _board[i].insideCharacter.GetComponent<CharController>().damage *= 2;
                    _board[i].insideCharacter.GetComponent<CharController>().magicDamageMultiplicator += 0.25f;
                    mergeCanvas.transform.GetChild(1).gameObject.SetActive(true);
                }
                // Flags the spawned unit as merged for CharController.
                _board[i].insideCharacter.GetComponent<CharController>().merger = true;
            }
            _char.RemoveAt(tChar);
            _merge.RemoveAt(tChar);
        }

        // Collects every occupied cell on the enemy half, including anything already there, into
        // enemyBoard.
        for (int i = gameController.board.Length / 2; i < gameController.board.Length; i++)
        {
            if (gameController.board[i].insideCharacter != null)
            {
                gameController.enemyBoard.Add(gameController.board[i].insideCharacter);
            }
        }

        // Buffs are applied before targets are chosen and before movement begins.
        for (int i = 0; i < buffContainer.Count; i++)
        {
            buffContainer[i].GetComponent<ComboBuffController>().Buff();
        }
        for (int i = 0; i < gameController.enemyBoard.Count; i++)
        {
            gameController.enemyBoard[i].GetComponent<CharController>().GetTarget();
        }
        for (int i = 0; i < gameController.myCharsOnBoard.Count; i++)
        {
            gameController.myCharsOnBoard[i].GetComponent<CharController>().GetTarget();
        }

        // The coroutine runs to its first yield before started is set, and that is fine because it
        // checks started only at the end of a pass.
        StartCoroutine(MoveProgressor());
        gameController.started = true;
    }

    /// <summary>
    /// Moves the offered unit in slot buttonId into the first empty reserve cell, as long as silver
    /// covers its price.
    /// </summary>
    public void ChangeAvailableChar(int buttonId)
    {        
        if (gameController.silverCoins >= gameController.charAvailable[buttonId].GetComponent<CharController>().price)
        {
            // Only the first countOfAvailableFence reserve cells are searched, matching the number
            // turned on by the reserve upgrade.
            for (int i = 0; i < gameController.countOfAvailableFence; i++)
            {
                if (gameController.fence[i].insideCharacter == null)
                {
                    aSource.PlayOneShot(audioFx[0]);
                    gameController.fence[i].insideCharacter = gameController.charAvailable[buttonId];
                    gameController.fence[i].insideCharacter.transform.position = new Vector3(gameController.fence[i].transform.position.x, 1.15f, gameController.fence[i].transform.position.z);
                    gameController.fence[i].insideCharacter.transform.rotation = gameController.fence[i].transform.rotation;
                    // Iterating a Transform visits only its direct children. Each child moves to
                    // layer 0, while the root and deeper descendants keep their layers.
                    foreach(Transform v in gameController.fence[i].insideCharacter.transform)
                    {
                        v.gameObject.layer = 0;
                    }
                    // Hides the offer button, stops it taking clicks, and turns off the preview
                    // camera with the same index.
                    availableButtons[buttonId].GetComponent<CanvasGroup>().alpha = 0.0f;
                    availableButtons[buttonId].GetComponent<CanvasGroup>().blocksRaycasts = false;
                    gameController.cams[buttonId].GetComponent<Camera>().enabled = false;
                    // Saves the unit id and merge level under the reserve cell's id.
                    // OnRestartButton deletes these keys.
                    PlayerPrefs.SetInt("Cell" + gameController.fence[i].id, gameController.charAvailable[buttonId].GetComponent<CharController>().id);
                    PlayerPrefs.SetInt("CellMerge" + gameController.fence[i].id, gameController.charAvailable[buttonId].GetComponent<CharController>().merge);
                    gameController.silverCoins -= gameController.charAvailable[buttonId].GetComponent<CharController>().price;
                    // Empties the offer slot both in memory and in PlayerPrefs.
                    gameController.charAvailable[buttonId] = null;
                    PlayerPrefs.SetInt("cAvailable" + buttonId, 0);
                    UpdateMoney();
                    break;
                }
                else
                {
                    // The "NoSpace" message appears only after the last searched cell is also
                    // found occupied.
                    if (i == gameController.countOfAvailableFence - 1) ShowMessage(I2.Loc.LocalizationManager.GetTranslation("NoSpace"));
                }
            }
        }
        else
        {
            ShowMessage(I2.Loc.LocalizationManager.GetTranslation("NoMoney"));
        }
    }

    /// <summary>
    /// Toggles the line. The overlay canvas is turned on whenever the line is hidden, and the
    /// preview cameras follow the line's state. activeInHierarchy is read after SetActive, so these
    /// lines see the new state.
    /// </summary>
    public void ShowHideLine()
    {
        aSource.PlayOneShot(audioFx[3]);
        line.SetActive(!line.activeInHierarchy);
        overlayCanvas.GetComponent<Canvas>().enabled = !line.activeInHierarchy;
        characterPopup.SetActive(false);
        for (int i = 0; i < availableButtons.Length; i++)
        {
            gameController.cams[i].SetActive(line.activeInHierarchy);
        }
    }

    /// <summary>
    /// Enemies get prefab hpBar[1] and player units get hpBar[0]. The bar is placed at the target's
    /// screen position on the overlay canvas and linked to the target through HpBarController.
    /// </summary>
    public void ShowHpBar(CharController target, bool enemy)
    {
        if (enemy)
        {
            GameObject _hp = Instantiate(hpBar[1], Camera.main.WorldToScreenPoint(target.transform.position), Quaternion.identity, overlayCanvas);
            _hp.GetComponent<HpBarController>().target = target;
            hpBars.Add(_hp);
        }
        else
        {
            GameObject _hp = Instantiate(hpBar[0], Camera.main.WorldToScreenPoint(target.transform.position), Quaternion.identity, overlayCanvas);
            _hp.GetComponent<HpBarController>().target = target;
            hpBars.Add(_hp);
        }
    }

    /// <summary>
    /// Destroys and removes only the first bar linked to this target, then stops.
    /// </summary>
    public void HideHpBar(CharController target)
    {
        for (int i = 0; i < hpBars.Count; i++)
        {
            if (hpBars[i].GetComponent<HpBarController>().target == target)
            {
                Destroy(hpBars[i]);
                hpBars.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Criticals are drawn at 1.65× scale in criticalColor with a "!" suffix. Non-critical hits use
    /// enemyColor when isMine is true. In both cases damage of zero or less shows "miss!", and
    /// positive damage is truncated, so 12.9 shows "12".
    /// </summary>
    public void ShowDamageCloud(Vector3 pos, bool critical, float damage, bool isMine)
    {
        GameObject cloud = Instantiate(damageCloud, Camera.main.WorldToScreenPoint(pos), Quaternion.identity, overlayCanvas);
        if (critical)
        {
            cloud.transform.localScale = Vector3.one * 1.65f;
            cloud.GetComponentInChildren<Text>().color = criticalColor;
            if (damage > 0.0f)
            {
                cloud.GetComponentInChildren<Text>().text = (int)damage + "!";
            }
            else
            {
                cloud.GetComponentInChildren<Text>().text = "miss!";
            }
        }
        else
        {
            if (isMine)
            {
                cloud.GetComponentInChildren<Text>().color = enemyColor;
            }
            if (damage > 0.0f)
            {
                cloud.GetComponentInChildren<Text>().text = (int)damage + "";
            }
            else
            {
                cloud.GetComponentInChildren<Text>().text = "miss!";
            }
        }
    }

    /// <summary>
    /// Reuses the damage cloud prefab, tinted healingColor, with the value truncated to an integer.
    /// </summary>
    public void ShowHealCloud(Vector3 pos, float value)
    {
        GameObject cloud = Instantiate(damageCloud, Camera.main.WorldToScreenPoint(pos), Quaternion.identity, overlayCanvas);
        cloud.GetComponentInChildren<Text>().color = healingColor;
        cloud.GetComponentInChildren<Text>().text = (int)value + "";
    }

    /// <summary>
    /// For ids below 5, the text comes from a localization key built from "Ability" plus the race
    /// and class enum names of the offer in that slot. Higher ids are shown with whatever text they
    /// already hold.
    /// </summary>
    public void ShowAbilityInfoPopup(int id)
    {
        if (id < 5)
        {
            abilityInformationPopups[id].GetComponentInChildren<Text>().text = I2.Loc.LocalizationManager.GetTranslation("Ability" + gameController.charAvailable[id].GetComponent<CharController>().characterRace.ToString() + gameController.charAvailable[id].GetComponent<CharController>().characterClass.ToString());
        }
        abilityInformationPopups[id].SetActive(true);
    }
    /// <summary>
    /// Same pattern with the key "Combo" plus the race name.
    /// </summary>
    public void ShowRaceComboInfoPopup(int id)
    {
        if (id < 5)
        {
            abilityInformationPopups[id].GetComponentInChildren<Text>().text = I2.Loc.LocalizationManager.GetTranslation("Combo" + gameController.charAvailable[id].GetComponent<CharController>().characterRace.ToString());
        }
        abilityInformationPopups[id].SetActive(true);
    }
    /// <summary>
    /// Same pattern with the key "Combo" plus the class name.
    /// </summary>
    public void ShowClassComboInfoPopup(int id)
    {
        if (id < 5)
        {
            abilityInformationPopups[id].GetComponentInChildren<Text>().text = I2.Loc.LocalizationManager.GetTranslation("Combo" + gameController.charAvailable[id].GetComponent<CharController>().characterClass.ToString());
        }
        abilityInformationPopups[id].SetActive(true);
    }

    public void HideAbilityInfoPopup(int id)
    {
        abilityInformationPopups[id].SetActive(false);
    }


    public Text currLangText;
    /// <summary>
    /// Starts at 0 and is not synced with the language chosen at Start, so the first press selects
    /// index 1 of the list.
    /// </summary>
    int currLanguageId;
    /// <summary>
    /// Steps to the next language code and wraps to 0 after the last one, then updates the label.
    /// </summary>
    public void OnNextLanguage()
    {
        List<string> langs = I2.Loc.LocalizationManager.GetAllLanguagesCode(true, true);
        currLanguageId++;
        if(currLanguageId > langs.Count - 1)
        {
            currLanguageId = 0;
        }
        I2.Loc.LocalizationManager.CurrentLanguageCode = langs[currLanguageId];
        currLangText.text = I2.Loc.LocalizationManager.CurrentLanguageCode;
    }

    /// <summary>
    /// Resets the run: silver goes to 2 + StartCoin level, Level goes to 1, and the saved unit keys
    /// of every board and reserve cell are deleted. The best level is stored if it was beaten. Gold
    /// is awarded as level × (1 + 0.2 × GoldBonus), truncated; e.g. level 7 with GoldBonus 2 gives
    /// 9.8, so 9. UpdateMoney then saves the totals before the "Game" scene reloads.
    /// </summary>
    public void OnRestartButton()
    {
        gameController.silverCoins = 2 + PlayerPrefs.GetInt("StartCoin");
        PlayerPrefs.SetInt("Level", 1);
        for (int i = 0; i < gameController.board.Length; i++)
        {
            PlayerPrefs.DeleteKey("Cell" + gameController.board[i].id);
            PlayerPrefs.DeleteKey("CellMerge" + gameController.board[i].id);
        }
        for (int i = 0; i < gameController.fence.Length; i++)
        {
            PlayerPrefs.DeleteKey("Cell" + gameController.fence[i].id);
            PlayerPrefs.DeleteKey("CellMerge" + gameController.fence[i].id);
        }
        // CurrLevel only ever rises here, because it is written only when the finished level
        // exceeds it.
        if (gameController.level > gameController.currLevel)
        {
            PlayerPrefs.SetInt("CurrLevel", gameController.level);
        }
        gameController.goldCoins += (int)(gameController.level * (PlayerPrefs.GetInt("GoldBonus") * 0.2f + 1.0f));
        gameController.canvasController.UpdateMoney();
        SceneManager.LoadScene("Game");
    }
}
