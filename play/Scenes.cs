// The "Loading" and "Game" scenes and the prefabs, built in code from the real classes with blank
// placeholder art, as the Unity scenes and assets would hold them.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// BuildGame runs on every load of the Game scene and makes fresh scene objects. The prefabs in the
/// static fields come from MakePrefabs only once and are shared by every load.
/// </summary>
public static class Scenes
{
    // The ability event of each unit's ability clip, a row a race in the order of the Race enum and
    // a column a class in the order of the Class enum: "." no such unit, "-" no event.
    static readonly string[] AbilityEvents =
    {
        "OrcWarrior OrcAssassin OrcMage OrcHunter . OrcMage",
        "OrcWarrior UndeadAssassin - - - .",
        "VikingWarrior . OrcMage VikingHunter VikingKnight -",
        "- DiligenceAssassin . DiligenceHunter - OrcMage",
        "PirateWarrior PirateAssassin PirateMage PirateHunter VikingKnight .",
        "- OrcAssassin OrcMage . - OrcMage",
        ". OrcWarrior OrcMage KingdomHunter OrcWarrior OrcMage",
        "- OrcHunter . KingdomHunter PirateWarrior OrcMage",
    };

    /// <summary>
    /// The unit prefabs, in AbilityEvents order. Each unit's id is its index here, which
    /// GameController relies on when it saves a unit by id and restores characterList[id].
    /// </summary>
    static List<GameObject> units;
    /// <summary>
    /// Set once by MakePrefabs and kept across Game loads, so every load hands GameController and
    /// CanvasController the same prefab objects.
    /// </summary>
    static GameObject mergeCanvas, stunEffect, comboPanel, damageCloud;
    static GameObject[] hpBars;

    /// <summary>
    /// Must run before SceneManager.LoadScene("Loading"), as Session does, so that both scene names
    /// have builders.
    /// </summary>
    public static void Register()
    {
        SceneManager.Register("Loading", BuildLoading);
        SceneManager.Register("Game", BuildGame);
    }

    static void BuildLoading()
    {
        new GameObject("Loading").AddComponent<Loading>();
        GameObject audio = new GameObject("Audio");
        audio.AddComponent<AudioController>();
        audio.AddComponent<AudioSource>();
    }

    static void BuildGame()
    {
        // Comes first because the GameController and CanvasController fields below take the
        // prefabs; after the first Game load it returns at once.
        MakePrefabs();
        // Tagged MainCamera so Camera.main finds it; 20 above the board and pitched 90 degrees, it
        // looks straight down.
        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        // The z of -1.5 shifts the view toward the reserve. With the stub camera's 720-pixel
        // height at 40 pixels a unit, the screen spans z from -10.5 to 7.5, taking in the fence
        // row at -8.25 and the top board row at 5.075.
        camera.transform.position = new Vector3(0, 20, -1.5f);
        camera.transform.rotation = Quaternion.Euler(90, 0, 0);

        // Tagged GameController so Session.Screen can find it with FindGameObjectWithTag.
        GameController gc = new GameObject("GameController") { tag = "GameController" }.AddComponent<GameController>();
        gc.aSource = gc.gameObject.AddComponent<AudioSource>();
        gc.audioFx = Clips(3);
        gc.characterList = units;
        gc.mergeCanvas = mergeCanvas;
        gc.stunEffect = stunEffect;
        gc.levelMaxCosts = new int[40];
        for (int i = 0; i < 40; i++)
        {
            // Maps a level index to the highest offer price: 0-2 give 1, 3-5 give 2, 6-9 give 3,
            // 10-14 give 4 and 15-39 give 5. GameController clamps its level into 0-39 before
            // reading, so the starting level 1 offers only price-1 units.
            gc.levelMaxCosts[i] = i < 3 ? 1 : i < 6 ? 2 : i < 10 ? 3 : i < 15 ? 4 : 5;
        }
        // The enemy half (32-63) is turned to face the player; every cell starts raised and lands.
        // Cells stand 1.45 apart, so that a melee unit's reach (< 1.5) takes in the next cell even while one unit is in the air.
        gc.board = new CellController[64];
        for (int i = 0; i < 64; i++)
        {
            // Cell i sits at column i % 8 and row i / 8, centred on the origin: cell 0 is at x and
            // z -5.075, and cell 63 at 5.075. Its id is i, which names its saved keys.
            gc.board[i] = Cell("Cell" + i, i, new Vector3((i % 8 - 3.5f) * 1.45f, 5, (i / 8 - 3.5f) * 1.45f));
            // GameController refuses any drop onto these cells, so only cells 0-31 can take the
            // player's units.
            gc.board[i].boardCantBuild = i >= 32;
            gc.board[i].transform.rotation = Quaternion.Euler(0, i >= 32 ? 180 : 0, 0);
        }
        gc.fence = new CellController[8];
        for (int i = 0; i < 8; i++)
        {
            // Reserve cells take ids 64-71 so their saved Cell keys never collide with the board's
            // 0-63. They form one row at z -8.25, below the bottom board row at -5.075.
            gc.fence[i] = Cell("Fence" + i, 64 + i, new Vector3((i - 3.5f) * 1.45f, 5, -8.25f));
            // The fence flag is what GameController's drop rule and merge choice test to tell
            // reserve from board.
            gc.fence[i].fence = true;
        }
        gc.cams = new GameObject[5];
        for (int i = 0; i < 5; i++)
        {
            // One preview camera per offer, 10 apart from x 100 on, far from the board.
            // GameController.Start stands offer i in front of cams[i], so there must be at least
            // as many cameras as charAvailable's five slots.
            gc.cams[i] = new GameObject("PreviewCamera" + i);
            gc.cams[i].AddComponent<Camera>();
            gc.cams[i].transform.position = new Vector3(100 + 10 * i, 1, 0);
            gc.cams[i].SetActive(false);
        }

        GameObject canvas = new GameObject("Canvas");
        CanvasController cc = canvas.AddComponent<CanvasController>();
        cc.aSource = canvas.AddComponent<AudioSource>();
        gc.canvasController = cc;
        cc.gameController = gc;
        cc.audioFx = Clips(5);
        cc.terrainMat = new Material();
        cc.whiteCellMat = new Material();
        cc.blackCellMat = new Material();
        cc.worldParts = new World[2];
        for (int i = 0; i < 2; i++)
        {
            // Two colour sets for terrain and cells, varied by i: set 0 has terrain (0.2, 0.6,
            // 0.2) and set 1 has (0.6, 0.6, 0.2). Each gets a hidden obstacle group holding one
            // Rock.
            cc.worldParts[i] = new World { terrainColor = new Color(0.2f + 0.4f * i, 0.6f, 0.2f), whiteCellColor = new Color(0.9f, 0.9f, 0.8f - 0.3f * i), blackCellColor = new Color(0.3f, 0.2f + 0.2f * i, 0.1f), obstacles = new GameObject("Obstacles" + i) };
            Child("Rock", cc.worldParts[i].obstacles.transform);
            cc.worldParts[i].obstacles.SetActive(false);
        }
        cc.enemyColor = new Color(1, 0.2f, 0.2f);
        cc.criticalColor = new Color(1, 0.8f, 0);
        cc.healingColor = new Color(0.2f, 1, 0.2f);
        cc.upgradeColor = new Color(1, 0.8f, 0);
        // Index 0 is the player's bar and index 1 the enemy's, the order MakePrefabs builds them
        // in.
        cc.hpBar = hpBars;
        cc.damageCloud = damageCloud;
        cc.buffPart = comboPanel;
        // One entry per enum value, in enum order, each with a blank sprite, so every race and
        // class has an icon.
        cc.classIcons = Array.ConvertAll((CharController.Class[])Enum.GetValues(typeof(CharController.Class)), c => new ClassIcons { mainClass = c, mainIcon = new Sprite() });
        cc.raceIcons = Array.ConvertAll((CharController.Race[])Enum.GetValues(typeof(CharController.Race)), r => new RaceIcons { mainRace = r, mainIcon = new Sprite() });
        cc.classColors = new ClassColors[0];
        cc.raceColors = new RaceColors[0];
        cc.canvases = new CanvasGroup[0];
        // Each cost list has five entries, matching the five pips built for each shop item below.
        cc.boardLimitCosts = new[] { 3, 6, 9, 12, 15 };
        cc.reserveLimitCosts = new[] { 2, 4, 6, 8, 10 };
        cc.startingCoinCosts = new[] { 3, 6, 9, 12, 15 };
        cc.betterDrawCosts = new[] { 4, 8, 12, 16, 20 };
        cc.goldBonusCosts = new[] { 5, 10, 15, 20, 25 };

        Transform overlay = Child("Overlay", canvas.transform).transform;
        overlay.gameObject.AddComponent<Canvas>();
        cc.overlayCanvas = overlay;
        cc.buffStatusLayout = Child("BuffStatus", overlay).transform;
        cc.levelTitle = Label("LevelTitle", overlay);
        cc.availableCellsText = Label("AvailableCells", overlay);
        cc.currLangText = Label("LanguageCode", overlay);
        cc.message = Child("Message", overlay);
        // A y scale of 0 hides the message. Session.Screen skips any text with a zero-scaled
        // ancestor, so MessageText prints only once the message is scaled up.
        cc.message.transform.localScale = new Vector3(1, 0, 1);
        Label("MessageText", cc.message.transform);
        cc.startButton = Button("Play", overlay, cc, "OnPlayButton");
        // OnOpenShop gets true here and false from CloseShop below, so one handler both opens and
        // closes the shop.
        Button("OpenShop", overlay, cc, "OnOpenShop", true);
        Button("Language", overlay, cc, "OnNextLanguage");
        Button("Restart", overlay, cc, "OnRestartButton");
        // Slot 0 is the overlay's label; slot 1 is filled with the shop's label once the shop
        // exists below.
        cc.silverCoinsText = new[] { Label("Silver", overlay), null };
        cc.goldCoinsText = new[] { Label("Gold", overlay), null };

        Button("Line", canvas.transform, cc, "ShowHideLine");
        cc.line = Child("OfferLine", canvas.transform);
        // Hidden at start; the offer buttons are its children, so none is active or clickable
        // until the Line button shows it.
        cc.line.SetActive(false);
        cc.characterPopup = Child("CharacterPopup", canvas.transform);
        cc.availableButtons = new GameObject[5];
        cc.abilityInformationPopups = new GameObject[7];
        for (int i = 0; i < 7; i++)
        {
            cc.abilityInformationPopups[i] = Child("InfoPopup" + i, canvas.transform);
            Label("InfoText" + i, cc.abilityInformationPopups[i].transform);
            cc.abilityInformationPopups[i].SetActive(false);
            // Seven popups, but only the first five, one per offer, get a hide button and an offer
            // button. The index i is passed to each handler to say which offer or popup it means.
            if (i < 5)
            {
                Button("HideInfo" + i, cc.abilityInformationPopups[i].transform, cc, "HideAbilityInfoPopup", i);
                cc.availableButtons[i] = Button("Offer" + i, cc.line.transform, cc, "ChangeAvailableChar", i).gameObject;
                // The CanvasGroup lets an offer be switched off as a whole: Session.Clickable
                // rejects a button when any ancestor's group stops blocking raycasts, which also
                // covers the three info buttons under it.
                cc.availableButtons[i].AddComponent<CanvasGroup>();
                Button("AbilityInfo" + i, cc.availableButtons[i].transform, cc, "ShowAbilityInfoPopup", i);
                Button("RaceInfo" + i, cc.availableButtons[i].transform, cc, "ShowRaceComboInfoPopup", i);
                Button("ClassInfo" + i, cc.availableButtons[i].transform, cc, "ShowClassComboInfoPopup", i);
            }
        }

        // Each shop item: child(0) the upgrade button, holding child(2).child(0) the price and child(3) five pips.
        cc.shop = Child("Shop", canvas.transform);
        cc.silverCoinsText[1] = Label("ShopSilver", cc.shop.transform);
        cc.goldCoinsText[1] = Label("ShopGold", cc.shop.transform);
        Button("CloseShop", cc.shop.transform, cc, "OnOpenShop", false);
        string[] items = { "BoardLimit", "ReserveLimit", "StartingCoin", "BetterDraw", "GoldBonus" };
        GameObject[] shopItems = new GameObject[5];
        for (int i = 0; i < 5; i++)
        {
            shopItems[i] = Child(items[i], cc.shop.transform);
            Transform upgrade = Button("Upgrade" + i, shopItems[i].transform, cc, "OnUpgradeShop", i).transform;
            // The four children are made in this order, so Title, Icon, Cost and Pips are children
            // 0 to 3 of the upgrade button; the indexes in the comment above depend on it.
            Child(items[i] + "Title", upgrade);
            Child(items[i] + "Icon", upgrade).AddComponent<Image>();
            Label(items[i] + "Price", Child(items[i] + "Cost", upgrade).transform);
            Transform pips = Child(items[i] + "Pips", upgrade).transform;
            for (int j = 0; j < 5; j++)
            {
                Child("Pip" + j, pips).AddComponent<Image>();
            }
        }
        cc.boardLimit = shopItems[0];
        cc.reserveLimit = shopItems[1];
        cc.startingCoin = shopItems[2];
        cc.betterDraw = shopItems[3];
        cc.goldBonus = shopItems[4];
        // Hidden only after its children are built. While inactive, it keeps every shop label and
        // button out of Session.Screen.
        cc.shop.SetActive(false);
    }

    static void MakePrefabs()
    {
        // A second call keeps the first prefabs, so the ids saved in PlayerPrefs still name the
        // same units.
        if (units != null)
        {
            return;
        }
        // The three effects are shared: every unit prefab points at the same Effect, AddEffect and
        // AttackEffect.
        GameObject effect = Effect("Effect"), addEffect = Effect("AddEffect"), attackEffect = Effect("AttackEffect");
        units = new List<GameObject>();
        for (int race = 0; race < AbilityEvents.Length; race++)
        {
            string[] events = AbilityEvents[race].Split(' ');
            // Prices restart at 1 in each race row and rise only for units that exist. In the row
            // "OrcWarrior OrcAssassin OrcMage OrcHunter . OrcMage", columns 0-3 cost 1-4, column 4
            // is skipped and column 5 costs 5.
            int price = 1;
            for (int cls = 0; cls < events.Length; cls++)
            {
                if (events[cls] != ".")
                {
                    // units.Count is read before Add, so the new unit's id equals its index in
                    // units.
                    units.Add(Unit((CharController.Race)race, (CharController.Class)cls, price++, units.Count, events[cls], effect, addEffect, attackEffect));
                }
            }
        }
        // The Diligence Shaman summons a Diligence Warrior; the Kingdom Shaman turns its target into a chicken.
        GameObject diligenceWarrior = units.Find(u => u.name == "DiligenceWarrior");
        CharController warrior = diligenceWarrior.GetComponent<CharController>();
        units.Find(u => u.name == "DiligenceShaman").GetComponent<CharController>().effect = Unit(warrior.characterRace, warrior.characterClass, warrior.price, warrior.id, "-", effect, addEffect, attackEffect);
        units.Find(u => u.name == "KingdomShaman").GetComponent<CharController>().effect = Effect("Chicken");

        hpBars = new GameObject[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject bar = new GameObject(i == 0 ? "HpBar" : "EnemyHpBar");
            bar.AddComponent<Image>();
            // The Fill child's Image is what HpBarController sets fillAmount on.
            bar.AddComponent<HpBarController>().fill = Child("Fill", bar.transform).AddComponent<Image>();
            hpBars[i] = Engine.MakePrefab(bar);
        }
        damageCloud = new GameObject("DamageCloud");
        Label("Damage", damageCloud.transform);
        Engine.MakePrefab(damageCloud);
        mergeCanvas = new GameObject("MergeCanvas");
        mergeCanvas.AddComponent<Canvas>();
        // MergeStep adds this position to the unit's, so the stars float 2.5 above the unit.
        mergeCanvas.transform.position = new Vector3(0, 2.5f, 0);
        Child("Star0", mergeCanvas.transform).AddComponent<Image>();
        Child("Star1", mergeCanvas.transform).AddComponent<Image>();
        // Star1 starts hidden; MergeStep's second step shows child 1 of the unit's canvas.
        mergeCanvas.transform.GetChild(1).gameObject.SetActive(false);
        Engine.MakePrefab(mergeCanvas);
        stunEffect = Effect("StunEffect");

        comboPanel = new GameObject("ComboPanel");
        comboPanel.AddComponent<Image>();
        ComboBuffController combo = comboPanel.AddComponent<ComboBuffController>();
        combo.buffIcon = Child("Icon", comboPanel.transform).AddComponent<Image>();
        combo.countText = Label("Count", comboPanel.transform);
        combo.levels = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            combo.levels[i] = Child("Level" + i, comboPanel.transform);
        }
        combo.activateColors = new[] { new Color(0.8f, 0.5f, 0.2f), new Color(0.8f, 0.8f, 0.8f), new Color(1, 0.8f, 0) };
        Button("ComboInfo", comboPanel.transform, combo, "ShowPopup");
        Button("ComboHide", comboPanel.transform, combo, "HidePopup");
        Engine.MakePrefab(comboPanel);
    }

    static GameObject Unit(CharController.Race race, CharController.Class cls, int price, int id, string abilityEvent, GameObject effect, GameObject addEffect, GameObject attackEffect)
    {
        // The name is race then class, such as DiligenceWarrior, which is how MakePrefabs finds
        // units by name.
        GameObject unit = new GameObject(race.ToString() + cls);
        CharController c = unit.AddComponent<CharController>();
        c.id = id;
        c.price = price;
        c.characterRace = race;
        c.characterClass = cls;
        // Stats grow with price: a price-3 unit has 750 hp and 60 damage, and one merge step
        // doubles them to 1500 and 120.
        c.hp = 300 + 150 * price;
        c.damage = 30 + 10 * price;
        // Knights and Warriors get armor 6, all other classes 3.
        c.armor = cls == CharController.Class.Knight || cls == CharController.Class.Warrior ? 6 : 3;
        // Hunters, Mages and Shamans get range 3, the other classes 0.
        c.attackRange = cls == CharController.Class.Hunter || cls == CharController.Class.Mage || cls == CharController.Class.Shaman ? 3 : 0;
        c.attacksAudio = Clips(1);
        c.addAudio = new AudioClip();
        c.skillIcon = new Sprite();
        c.effect = effect;
        c.addEffect = addEffect;
        c.attackEffect = attackEffect;
        Animator animator = unit.AddComponent<Animator>();
        // The stub Animator scales attack clip time by this float and reads an unset float as 0,
        // so without it Attack would never fire.
        animator.SetFloat("AttackSpeed", 1);
        // "-" becomes null, and the stub Animator then falls back to the attack clip even while
        // Ability is set.
        animator.abilityEvent = abilityEvent == "-" ? null : abilityEvent;
        unit.AddComponent<AudioSource>();
        Child("Body", unit.transform);
        c.hpBarPivot = Child("HpBarPivot", unit.transform).transform;
        // HpBarController keeps the bar on this point's screen position, 2 above the unit.
        c.hpBarPivot.localPosition = new Vector3(0, 2, 0);
        c.attackSpawnPoint = Child("AttackSpawnPoint", unit.transform).transform;
        c.attackSpawnPoint.localPosition = new Vector3(0, 1, 0.5f);
        return Engine.MakePrefab(unit);
    }

    static GameObject Effect(string name)
    {
        GameObject effect = new GameObject(name);
        effect.AddComponent<ParticleSystem>();
        return Engine.MakePrefab(effect);
    }

    static CellController Cell(string name, int id, Vector3 position)
    {
        GameObject cell = new GameObject(name);
        cell.transform.position = position;
        BoxCollider box = cell.AddComponent<BoxCollider>();
        // Only cells get a BoxCollider here, so the mouse raycast can land only on a cell. At 1.5
        // wide on a 1.45 spacing, neighbouring boxes overlap in a 0.05 strip.
        box.size = new Vector3(1.5f, 1, 1.5f);
        CellController c = cell.AddComponent<CellController>();
        c.id = id;
        return c;
    }

    static AudioClip[] Clips(int count)
    {
        AudioClip[] clips = new AudioClip[count];
        for (int i = 0; i < count; i++)
        {
            clips[i] = new AudioClip();
        }
        return clips;
    }

    static GameObject Child(string name, Transform parent)
    {
        GameObject child = new GameObject(name);
        // Passing false keeps the local transform, so positions set afterwards are relative to the
        // parent.
        child.transform.SetParent(parent, false);
        return child;
    }

    static Text Label(string name, Transform parent) => Child(name, parent).AddComponent<Text>();

    static Button Button(string name, Transform parent, UnityEngine.Object target, string method, object argument = null)
    {
        Button button = Child(name, parent).AddComponent<Button>();
        button.onClick.AddPersistentListener(target, method, argument);
        return button;
    }
}
