/*
 * Drives one combo badge for either a character class or a race. Each GetParameters call adds one
 * to count, which picks a tier: none below 2, then 2–3, 4–5, and 6 or more. The tier sets the
 * badge tint and lights its level markers. Buff then walks the player's half of
 * gameController.board and applies that tier's stat changes to every fighter of the badge's class
 * or race; Undead weakens the opposite half instead, and SteelBlade favours one random fighter.
 * ShowPopup and HidePopup show localized text in a popup shared by all badges. GetParameters must
 * run first, since it is what fills gameController.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The same GameObject must carry an Image, because GetParameters tints the badge through
/// GetComponent&lt;Image&gt;() on every call.
/// </summary>
public class ComboBuffController : MonoBehaviour {

    /// <summary>
    /// Receives the class or race icon from canvasController each time GetParameters runs.
    /// </summary>
    public Image buffIcon;
    /// <summary>
    /// Shows the raw count, not the tier, so a badge can read 3 while still sitting in tier 1.
    /// </summary>
    public Text countText;
    /// <summary>
    /// Tier markers switched on cumulatively from index 0, so at least three entries are needed
    /// once count reaches 6.
    /// </summary>
    public GameObject[] levels;
    /// <summary>
    /// Badge tints for tiers 1 to 3 at indices 0, 1 and 2; an untiered badge is plain white and
    /// uses none of them.
    /// </summary>
    public Color[] activateColors;
    /// <summary>
    /// Only the one of classBuff and raceBuff that matches thisClassBuff is read by Buff and
    /// ShowPopup.
    /// </summary>
    public CharController.Class classBuff;
    public CharController.Race raceBuff;
    /// <summary>
    /// thisClassBuff selects the class branch in Buff and ShowPopup; GetParameters sets it on the
    /// class path and leaves it as it was on the race path. onBoard is set by GetParameters.
    /// </summary>
    public bool thisClassBuff, onBoard;

    /// <summary>
    /// Serialized, so an inspector value is the starting point; every tier switch in this class
    /// reads it, e.g. 3 gives tier 1 and 7 gives tier 3.
    /// </summary>
    [SerializeField]
    int count = 0;

    /// <summary>
    /// Filled by a tag lookup in GetParameters; Buff, ShowPopup and HidePopup dereference it, so
    /// calling them before GetParameters throws a NullReferenceException.
    /// </summary>
    GameController gameController;
    /// <summary>
    /// Counts one more character for this badge: takes its class or race from _char, swaps in the
    /// matching icon, raises count and redraws the tint and markers for the new tier.
    /// </summary>
    public void GetParameters(CharController _char, bool _thisClassBuff)
    {
        gameController = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>();
        // All markers are cleared first, so the switch below only has to turn on the ones the new
        // tier needs.
        for (int i = 0; i < levels.Length; i++)
        {
            levels[i].SetActive(false);
        }
        // classBuff or raceBuff is overwritten from _char on every call, so the badge follows the
        // latest character passed in.
        if (_thisClassBuff) {
            classBuff = _char.characterClass;
            buffIcon.sprite = gameController.canvasController.GetClassIcon(classBuff);
            thisClassBuff = true;
        }
        else {
            raceBuff = _char.characterRace;
            buffIcon.sprite = gameController.canvasController.GetRaceIcon(raceBuff);
        }
        // Incremented before the switch, so the first call shows 1 and stays untiered; the second
        // makes 2 and lights levels[0] with activateColors[0].
        count++;
        countText.text = count.ToString();
        switch (count) {
            case 0:
            case 1:
                // Tier 0: plain white tint, and no markers are lit because all were cleared above.
                GetComponent<Image>().color = Color.white;
                break;
            case 2:
            case 3:
                GetComponent<Image>().color = activateColors[0];
                levels[0].SetActive(true);
                break;
            case 4:
            case 5:
                GetComponent<Image>().color = activateColors[1];
                levels[0].SetActive(true);
                levels[1].SetActive(true);
                break;
            // Any count of 6 or more falls here and lights all three markers.
            default:
                GetComponent<Image>().color = activateColors[2];
                levels[0].SetActive(true);
                levels[1].SetActive(true);
                levels[2].SetActive(true);
                break;
        }
        onBoard = true;
    }
    /// <summary>
    /// Applies the current tier once per call. Additive changes stack if Buff runs again with the
    /// same count, while the assigned ones (AttackSpeed, knightShieldChance, mana) just overwrite.
    /// </summary>
    public void Buff() {
        if (!thisClassBuff)
        {
            // Set only inside the scan and applied once afterwards, so several Undead fighters do
            // not multiply the debuff.
            float undeadArmorDebuff = 0;
            // Every SteelBlade cell on the player's side, one of which gets the bonus after the scan.
            List<int> steelBladePositions = new List<int>();
            // Scans the first half of the board; a 16-cell board gives indices 0 to 7, and an odd
            // length rounds the half down.
            for(int i = 0; i < gameController.board.Length/2; i++)
            {
                if(gameController.board[i].insideCharacter != null)
                {
                    if(gameController.board[i].insideCharacter.GetComponent<CharController>().characterRace == raceBuff) {
                        switch (raceBuff) {
                            case CharController.Race.Orc:
                                // Flat hp bonus of 100, 250 or 500 by tier, added on top of
                                // whatever hp the fighter already has.
                                switch (count) {
                                    case 0:
                                    case 1:
                                        break;
                                    case 2:
                                    case 3:
                                        gameController.board[i].insideCharacter.GetComponent<CharController>().hp += 100;
                                        break;
                                    case 4:
                                    case 5:
                                        gameController.board[i].insideCharacter.GetComponent<CharController>().hp += 250;
                                        break;
                                    default:
                                        gameController.board[i].insideCharacter.GetComponent<CharController>().hp += 500;
                                        break;
                                }
                                break;
                            // Undead fighters are not changed themselves; they only record the
                            // debuff that the other half receives after the scan.
                            case CharController.Race.Undead:
                                switch (count) {
                                    case 0:
                                    case 1:
                                        break;
                                    case 2:
                                    case 3:
                                        undeadArmorDebuff = 3;
                                        break;
                                    case 4:
                                    case 5:
                                        undeadArmorDebuff = 5;
                                        break;
                                    default:
                                        undeadArmorDebuff = 7;
                                        break;
                                }
                                break;
                            case CharController.Race.Viking:
                                switch (count) {
                                    case 0:
                                    case 1:
                                        break;
                                    case 2:
                                    case 3:
                                        // Damage grows by a share of its own current value, e.g.
                                        // 200 at tier 1 becomes 210; a repeat call compounds on
                                        // 210.
                                        gameController.board[i].insideCharacter.GetComponent<CharController>().damage += gameController.board[i].insideCharacter.GetComponent<CharController>().damage * 0.05f;
                                        break;
                                    case 4:
                                    case 5:
                                        gameController.board[i].insideCharacter.GetComponent<CharController>().damage += gameController.board[i].insideCharacter.GetComponent<CharController>().damage * 0.1f;
                                        break;
                                    default:
                                        gameController.board[i].insideCharacter.GetComponent<CharController>().damage += gameController.board[i].insideCharacter.GetComponent<CharController>().damage * 0.15f;
                                        break;
                                }
                                break;
                            case CharController.Race.Diligence:
                                switch (count) {
                                    case 0:
                                    case 1:
                                        break;
                                    case 2:
                                    case 3:
                                        // The Animator parameter is set, not added, to the tier
                                        // value, so it does not build up across calls.
                                        gameController.board[i].insideCharacter.GetComponent<Animator>().SetFloat("AttackSpeed", 0.05f);
                                        break;
                                    case 4:
                                    case 5:
                                        gameController.board[i].insideCharacter.GetComponent<Animator>().SetFloat("AttackSpeed", 0.1f);
                                        break;
                                    default:
                                        gameController.board[i].insideCharacter.GetComponent<Animator>().SetFloat("AttackSpeed", 0.15f);
                                        break;
                                }
                                break;
                            case CharController.Race.Pirate:
                                switch (count) {
                                    case 0:
                                    case 1:
                                        break;
                                    case 2:
                                    case 3:
                                        // The tier value is passed to CharController.PiratesCombo,
                                        // which decides what it changes.
                                        gameController.board[i].insideCharacter.GetComponent<CharController>().PiratesCombo(0.05f);
                                        break;
                                    case 4:
                                    case 5:
                                        gameController.board[i].insideCharacter.GetComponent<CharController>().PiratesCombo(0.1f);
                                        break;
                                    default:
                                        gameController.board[i].insideCharacter.GetComponent<CharController>().PiratesCombo(0.15f);
                                        break;
                                }
                                break;
                            case CharController.Race.SunEmpire:
                                switch (count) {
                                    case 0:
                                    case 1:
                                        break;
                                    case 2:
                                    case 3:
                                        // criticalChance gains 0.15, 0.2 or 0.25 on top of its
                                        // current value.
                                        gameController.board[i].insideCharacter.GetComponent<CharController>().criticalChance += 0.15f;
                                        break;
                                    case 4:
                                    case 5:
                                        gameController.board[i].insideCharacter.GetComponent<CharController>().criticalChance += 0.2f;
                                        break;
                                    default:
                                        gameController.board[i].insideCharacter.GetComponent<CharController>().criticalChance += 0.25f;
                                        break;
                                }
                                break;
                            case CharController.Race.Kingdom:
                                switch (count) {
                                    case 0:
                                    case 1:
                                        break;
                                    case 2:
                                    case 3:
                                        // Flat armor bonus of 4, 8 or 12 by tier.
                                        gameController.board[i].insideCharacter.GetComponent<CharController>().armor += 4;
                                        break;
                                    case 4:
                                    case 5:
                                        gameController.board[i].insideCharacter.GetComponent<CharController>().armor += 8;
                                        break;
                                    default:
                                        gameController.board[i].insideCharacter.GetComponent<CharController>().armor += 12;
                                        break;
                                }
                                break;
                            case CharController.Race.SteelBlade:
                                // SteelBlade fighters get nothing in the scan; their cell index is
                                // kept for the single pick below.
                                steelBladePositions.Add(i);
                                break;
                        }
                    }
                }
            }
            // The guard avoids Random.Range(0, 0) on an empty list; the int overload excludes its
            // maximum, so 3 candidates give a pick from index 0 to 2.
            if (steelBladePositions.Count > 0) {
                int rnd = steelBladePositions[Random.Range(0, steelBladePositions.Count)];
                switch (count) {
                    case 0:
                    case 1:
                        break;
                    case 2:
                    case 3:
                        gameController.board[rnd].insideCharacter.GetComponent<CharController>().armor += 5;
                        // Tier 1: +5 armor and half again the current damage, so 40 becomes 60.
                        gameController.board[rnd].insideCharacter.GetComponent<CharController>().damage += gameController.board[rnd].insideCharacter.GetComponent<CharController>().damage * 0.5f;
                        break;
                    case 4:
                    case 5:
                        gameController.board[rnd].insideCharacter.GetComponent<CharController>().armor += 10;
                        gameController.board[rnd].insideCharacter.GetComponent<CharController>().damage += gameController.board[rnd].insideCharacter.GetComponent<CharController>().damage * 0.75f;
                        break;
                    default:
                        gameController.board[rnd].insideCharacter.GetComponent<CharController>().armor += 15;
                        // The top tier adds damage to itself, doubling it, e.g. 40 becomes 80.
                        gameController.board[rnd].insideCharacter.GetComponent<CharController>().damage += gameController.board[rnd].insideCharacter.GetComponent<CharController>().damage;
                        break;
                }
            }
            // Runs only when an Undead tier was reached; each occupied cell in the second half
            // loses the value once, e.g. count 4 takes 5 armor from each.
            if(undeadArmorDebuff > 0) {
                for (int i = gameController.board.Length/2; i < gameController.board.Length; i++)
                {
                    if (gameController.board[i].insideCharacter != null)
                    {
                        gameController.board[i].insideCharacter.GetComponent<CharController>().armor -= undeadArmorDebuff;
                    }
                }
            }
        }
        else if(thisClassBuff == true)
        {
            // The class path scans the same first half as the race path.
            for (int i = 0; i < gameController.board.Length/2; i++)
            {
                // Only fighters whose class matches classBuff are changed.
                if (gameController.board[i].insideCharacter != null && gameController.board[i].insideCharacter.GetComponent<CharController>().characterClass == classBuff) {
                    switch (classBuff) {
                        case CharController.Class.Warrior:
                            switch (count) {
                                case 0:
                                case 1:
                                    break;
                                case 2:
                                case 3:
                                    // stunChance gains 0.05, 0.1 or 0.15 per call.
                                    gameController.board[i].insideCharacter.GetComponent<CharController>().stunChance += 0.05f;
                                    break;
                                case 4:
                                case 5:
                                    gameController.board[i].insideCharacter.GetComponent<CharController>().stunChance += 0.1f;
                                    break;
                                default:
                                    gameController.board[i].insideCharacter.GetComponent<CharController>().stunChance += 0.15f;
                                    break;
                            }
                            break;
                        case CharController.Class.Assassin:
                            switch (count) {
                                case 0:
                                case 1:
                                    break;
                                case 2:
                                case 3:
                                    // dodgeChance gains 0.15, 0.2 or 0.25 per call.
                                    gameController.board[i].insideCharacter.GetComponent<CharController>().dodgeChance += 0.15f;
                                    break;
                                case 4:
                                case 5:
                                    gameController.board[i].insideCharacter.GetComponent<CharController>().dodgeChance += 0.2f;
                                    break;
                                default:
                                    gameController.board[i].insideCharacter.GetComponent<CharController>().dodgeChance += 0.25f;
                                    break;
                            }
                            break;
                        case CharController.Class.Mage:
                            switch (count) {
                                case 0:
                                case 1:
                                    break;
                                case 2:
                                case 3:
                                    // magicDamageMultiplicator gains 0.1, 0.15 or 0.2 per call.
                                    gameController.board[i].insideCharacter.GetComponent<CharController>().magicDamageMultiplicator += 0.1f;
                                    break;
                                case 4:
                                case 5:
                                    gameController.board[i].insideCharacter.GetComponent<CharController>().magicDamageMultiplicator += 0.15f;
                                    break;
                                default:
                                    gameController.board[i].insideCharacter.GetComponent<CharController>().magicDamageMultiplicator += 0.2f;
                                    break;
                            }
                            break;
                        case CharController.Class.Hunter:
                            switch (count) {
                                case 0:
                                case 1:
                                    break;
                                case 2:
                                case 3:
                                    // Proportional, like the Viking bonus: 100 damage at tier 1
                                    // becomes 110.
                                    gameController.board[i].insideCharacter.GetComponent<CharController>().damage += gameController.board[i].insideCharacter.GetComponent<CharController>().damage * 0.1f;
                                    break;
                                case 4:
                                case 5:
                                    gameController.board[i].insideCharacter.GetComponent<CharController>().damage += gameController.board[i].insideCharacter.GetComponent<CharController>().damage * 0.15f;
                                    break;
                                default:
                                    gameController.board[i].insideCharacter.GetComponent<CharController>().damage += gameController.board[i].insideCharacter.GetComponent<CharController>().damage * 0.2f;
                                    break;
                            }
                            break;
                        case CharController.Class.Knight:
                            switch (count) {
                                case 0:
                                case 1:
                                    break;
                                case 2:
                                case 3:
                                    // Assigned rather than added, so tiers replace each other
                                    // instead of stacking.
                                    gameController.board[i].insideCharacter.GetComponent<CharController>().knightShieldChance = 0.15f;
                                    break;
                                case 4:
                                case 5:
                                    gameController.board[i].insideCharacter.GetComponent<CharController>().knightShieldChance = 0.2f;
                                    break;
                                default:
                                    gameController.board[i].insideCharacter.GetComponent<CharController>().knightShieldChance = 0.25f;
                                    break;
                            }
                            break;
                        case CharController.Class.Shaman:
                            switch (count) {
                                case 0:
                                case 1:
                                    break;
                                case 2:
                                case 3:
                                    // mana is set outright to 25, 50 or 75, discarding whatever
                                    // mana the fighter had.
                                    gameController.board[i].insideCharacter.GetComponent<CharController>().mana = 25;
                                    break;
                                case 4:
                                case 5:
                                    gameController.board[i].insideCharacter.GetComponent<CharController>().mana = 50;
                                    break;
                                default:
                                    gameController.board[i].insideCharacter.GetComponent<CharController>().mana = 75;
                                    break;
                            }
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Puts this badge's text into popup slot 6. The key is "Combo" plus the enum name from
    /// classBuff or raceBuff, chosen by thisClassBuff, e.g. "ComboWarrior" or "ComboOrc".
    /// </summary>
    public void ShowPopup()
    {
        if (thisClassBuff) {
            // The text goes to the popup's first child, which must carry a Text component.
            gameController.canvasController.abilityInformationPopups[6].transform.GetChild(0).GetComponent<Text>().text = LocalizationManager.GetTranslation("Combo" + classBuff);
        }
        else {
            gameController.canvasController.abilityInformationPopups[6].transform.GetChild(0).GetComponent<Text>().text = LocalizationManager.GetTranslation("Combo" + raceBuff);
        }
        // The popup is shown only after its text is set, so it opens with this badge's wording
        // rather than the last badge's.
        gameController.canvasController.abilityInformationPopups[6].SetActive(true);
    }

    /// <summary>
    /// Hides slot 6 whichever badge opened it, since every badge writes to the same index.
    /// </summary>
    public void HidePopup()
    {
        gameController.canvasController.abilityInformationPopups[6].SetActive(false);
    }

}
