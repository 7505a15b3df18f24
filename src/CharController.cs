/*
 * Drives one fighter in an automatic grid battle: it picks an opponent, hops from cell to cell
 * toward it, trades hits, and fills a 0 to 100 mana bar that triggers an ability chosen by its
 * race and class. GetTarget must run first, because it finds the shared GameController, resets
 * current health and damage, and lets Update start targeting and turning. Moving and Attack act on
 * the chosen target, and every hit ends in GetDamage, GetMagicDamage or GetKillDamage on the
 * victim, which may start Corpse. Units read and write each other's public fields (stun, silence,
 * armor, currDamage) and the cell occupancy kept on CellController. The last Corpse to find a side
 * wiped out decides victory or defeat and stores progress in PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CharController : MonoBehaviour
{
    /// <summary>
    /// Abilities are picked by testing the pair of race and class together, never either value
    /// alone.
    /// </summary>
    public enum Race { Orc, Undead, Viking, Diligence, Pirate, SunEmpire, Kingdom, SteelBlade }
    public enum Class { Warrior, Assassin, Mage, Hunter, Knight, Shaman }

    public int id;
    public int price;
    public Race characterRace;
    public Class characterClass;

    public Sprite skillIcon;

    /// <summary>
    /// Base stats for the fight: hp and damage stay fixed, while GetTarget copies them into currHp
    /// and currDamage, which the fight then changes.
    /// </summary>
    public float hp;
    /// <summary>
    /// Reduces physical damage in GetDamage along a curve that never reaches full immunity, and
    /// negative values raise damage instead. Armor of 100 or more also stops mana gain from
    /// physical hits.
    /// </summary>
    public float armor;
    public float damage;
    public float attackSpeed;
    /// <summary>
    /// Added to a fixed 1.5 to give the distance at which the unit stops moving and attacks. Any
    /// value above zero also makes Attack fire a projectile instead of striking directly.
    /// </summary>
    public float attackRange;

    [Header("   Character   ")]
    public AudioClip[] attacksAudio;
    public AudioClip addAudio;

    /// <summary>
    /// Side flag: true for units in gameController.myCharsOnBoard and false for those in
    /// enemyBoard, and every search for opponents or allies branches on it.
    /// </summary>
    public bool isMine;
    /// <summary>
    /// Set only after the three-second corpse delay in Corpse, and the end-of-battle count uses
    /// this flag rather than currHp.
    /// </summary>
    public bool dead;

    public float currDamage;
    public float currHp;
    /// <summary>
    /// Every gain is capped at 100, and reaching exactly 100 is what makes Attack use the ability
    /// instead of gaining more mana.
    /// </summary>
    public float mana;
    /// <summary>
    /// Probability in 0..1 that GetDamage turns a physical hit into zero damage.
    /// </summary>
    public float dodgeChance;
    // The fighter's own dodge chance, saved by the cell whose trap overrides it.
    public float currMissChance;
    public bool trap;

    public Transform hpBarPivot;
    public GameObject effect;
    public GameObject addEffect;
    public GameObject attackEffect;
    public Transform attackSpawnPoint;

    /// <summary>
    /// While true, Update stops the attack animation and Moving does nothing. Timed effects set it
    /// and clear it again after their delay.
    /// </summary>
    public bool stun;
    /// <summary>
    /// True from the start of Corpse until a revival in OrcMage clears it. A unit in this state has
    /// no health but is not yet dead, and this is the window the Orc shaman looks for.
    /// </summary>
    public bool startCorpse;
    /// <summary>
    /// Blocks every mana gain, so such a unit never fills its bar from hits or attacks.
    /// </summary>
    public bool noMana;
    /// <summary>
    /// While set, blocks ability use in Attack and the Undead knight revival.
    /// </summary>
    public bool silence;
    public bool merger;

    /// <summary>
    /// Probabilities in 0..1 compared against a roll from Random.Range(0, 1). A critical hit deals
    /// 1.5 times currDamage.
    /// </summary>
    public float criticalChance;
    public float stunChance;
    /// <summary>
    /// Chance on each physical hit of switching knightShield on, after which each later physical
    /// hit is halved.
    /// </summary>
    public float knightShieldChance;

    public int merge;

    /// <summary>
    /// Scales ability magic damage only, and plain attacks ignore it.
    /// </summary>
    public float magicDamageMultiplicator = 1;
    /// <summary>
    /// Speed in units per second of plain ranged projectiles and of the SteelBlade hunter volley.
    /// </summary>
    public float arrowSpeed = 5;

    /// <summary>
    /// Number of upcoming melee attacks forced to be critical. The Kingdom assassin ability sets it
    /// to 5, and Attack counts it down.
    /// </summary>
    int countCriticalAttacks;

    bool startFight;
    /// <summary>
    /// True while a Move coroutine runs, including any pause inside it, so Moving cannot start a
    /// second hop.
    /// </summary>
    bool moveProcess;
    /// <summary>
    /// Guards abilities that last over time, so Attack does not restart them while mana stays at
    /// 100. Some abilities set it and never clear it, which makes them single-use.
    /// </summary>
    bool abilityProcess;
    /// <summary>
    /// While true, Update spins the unit in place instead of turning it toward the target.
    /// </summary>
    bool rotator;
    /// <summary>
    /// Once GetDamage sets this, nothing in this class clears it.
    /// </summary>
    bool knightShield;

    /// <summary>
    /// GameObject of the current opponent. It is cleared once that opponent has no health, so
    /// Update can choose a new one.
    /// </summary>
    GameObject target;
    GameController gameController;
    CellController charCell;
    /// <summary>
    /// Fallen ally chosen by OrcShamanSearch and revived when OrcMage runs for an Orc shaman.
    /// </summary>
    CharController currAbilityTarget;
    AudioSource aSource;

    /// <summary>
    /// Cells this unit has stepped on during the current approach. Moving skips them so the unit
    /// does not bounce back and forth, and the list is emptied when the target is reached or lost,
    /// or after more than 12 entries.
    /// </summary>
    List<Collider> currCell = new List<Collider>();
    /// <summary>
    /// Opponents already hit by the SteelBlade warrior armor shred, so each one is shredded only
    /// once.
    /// </summary>
    List<CharController> oneTimeChars = new List<CharController>();

    /// <summary>
    /// Cleared after each attack and set again 0.2 seconds later by Cooldown, which limits how
    /// often Attack can act.
    /// </summary>
    bool canAttack = true;

    #region System methods
    private void Start()
    {
        aSource = GetComponent<AudioSource>();
    }

    /// <summary>
    /// Each frame picks a target when none is held and turns the unit to face it, without dealing
    /// damage or moving.
    /// </summary>
    private void Update()
    {
        // A stunned unit drops its attack animation every frame and skips both targeting and
        // turning.
        if (stun)
        {
            GetComponent<Animator>().SetBool("Attack", false);
            return;
        }

        // The damage methods use <= 0 for death, so a unit at exactly 0 health stops here too.
        if (!startFight || currHp <= 0)
            return;

        // A new target is chosen only when none is held, because Attack and Moving clear the
        // target once it has no health.
        if (!target)
        {
            // Non-assassins take the nearest living opponent. The strict < keeps the first of
            // equally near units, so the direction of the scan decides ties.
            if (characterClass != Class.Assassin)
            {
                if (isMine)
                {
                    for (int i = 0; i < gameController.enemyBoard.Count; i++)
                    {
                        if (gameController.enemyBoard[i].GetComponent<CharController>().currHp > 0)
                        {
                            if (target != null)
                            {
                                if (Vector3.Distance(transform.position, gameController.enemyBoard[i].transform.position) < Vector3.Distance(transform.position, target.transform.position))
                                    target = gameController.enemyBoard[i];
                            }
                            else
                                target = gameController.enemyBoard[i];
                        }
                    }
                }
                else
                {
                    // Enemy units scan the player's list from the end, so among equally near units
                    // the one with the highest index wins.
                    for (int i = (gameController.myCharsOnBoard.Count - 1); i > -1; i--)
                    {
                        if (gameController.myCharsOnBoard[i].GetComponent<CharController>().currHp > 0)
                        {
                            if (target != null)
                            {
                                if (Vector3.Distance(transform.position, gameController.myCharsOnBoard[i].transform.position) < Vector3.Distance(transform.position, target.transform.position))
                                    target = gameController.myCharsOnBoard[i];
                            }
                            else
                                target = gameController.myCharsOnBoard[i];
                        }
                    }
                }
            }
            else if (isMine)
            {
                // Assassins do the opposite and take the farthest living opponent, using >.
                // Example: opponents at distances 2, 7 and 5 give the one at 7.
                for (int i = gameController.enemyBoard.Count - 1; i > -1; i--)
                {
                    if (gameController.enemyBoard[i].GetComponent<CharController>().currHp > 0)
                    {
                        if (target != null)
                        {
                            if (Vector3.Distance(transform.position, gameController.enemyBoard[i].transform.position) > Vector3.Distance(transform.position, target.transform.position))
                                target = gameController.enemyBoard[i];
                        }
                        else
                            target = gameController.enemyBoard[i];
                    }
                }
            }
            else
            {
                for (int i = 0; i < gameController.myCharsOnBoard.Count; i++)
                {
                    if (gameController.myCharsOnBoard[i].GetComponent<CharController>().currHp > 0)
                    {
                        if (target != null)
                        {
                            if (Vector3.Distance(transform.position, gameController.myCharsOnBoard[i].transform.position) > Vector3.Distance(transform.position, target.transform.position))
                                target = gameController.myCharsOnBoard[i];
                        }
                        else
                            target = gameController.myCharsOnBoard[i];
                    }
                }
            }
        }

        // Both points of the look direction sit at height 1.15, so the unit turns only about the
        // vertical axis, at up to 135 degrees per second.
        if (target)
        {
            // During the Sun Empire knight storm the unit spins at 1500 degrees per second
            // instead.
            if (rotator)
                transform.Rotate(new Vector3(0, -1500, 0) * Time.deltaTime);
            else
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(new Vector3(target.transform.position.x, 1.15f, target.transform.position.z) - new Vector3(transform.position.x, 1.15f, transform.position.z)), Time.deltaTime * 135);
        }
    }
    #endregion

    #region Health changings
    /// <summary>
    /// Applies a physical hit in a fixed order: armor reduction, dodge, knight shield, then mana
    /// gain and the floating number, and finally death handling.
    /// </summary>
    public void GetDamage(float _damage, bool critical)
    {
        // Hits on a unit with no health are ignored, which also keeps a falling corpse from
        // starting Corpse twice.
        if (currHp <= 0)
            return;

        // Armor curve: armor 10 gives a factor of 1 - 0.5 / 1.5 = 0.667, so a 30 hit becomes 20.
        // Armor -10 gives 1 + 0.5 / 1.5 = 1.333, raising 30 to 40, and armor 9999 leaves about 0.2
        // percent.
        float defensePercent = 1 - 0.05f * armor / (1 + 0.05f * Mathf.Abs(armor));
        _damage *= defensePercent;

        // A dodge zeroes the hit, but the unit still shows a cloud and still gains mana below.
        if (dodgeChance > 0 && Random.Range(0f, 1f) <= dodgeChance)
            _damage = 0;

        // A shield that is already up halves the hit. Otherwise this hit may raise the shield, so
        // the hit that raises it is not halved itself.
        if (knightShield)
            _damage /= 2;
        else if (Random.Range(0f, 1f) < knightShieldChance)
            knightShield = true;

        currHp -= _damage;

        // Being hit gives 5 to 7 mana, because the integer upper bound is exclusive, capped at
        // 100. Armor of 100 or more, as during the Kingdom knight ability, gives none.
        if (!noMana && armor < 100)
        {
            mana += Random.Range(5, 8);
            if (mana > 100)
                mana = 100;
        }

        gameController.canvasController.ShowDamageCloud(transform.position, critical, _damage, isMine);

        // An Undead knight with a full, unsilenced mana bar revives through UndeadKnightAbility
        // instead of entering Corpse. Every other unit plays its death animation and starts
        // Corpse.
        if (currHp <= 0)
        {
            if (characterRace == Race.Undead && characterClass == Class.Knight && !silence)
            {
                if (mana == 100)
                    StartCoroutine(UndeadKnightAbility());
                else
                {
                    GetComponent<Animator>().SetBool("Dead", true);
                    StartCoroutine(Corpse());
                }
            }
            else
            {
                GetComponent<Animator>().SetBool("Dead", true);
                StartCoroutine(Corpse());
            }
        }
    }

    /// <summary>
    /// Removes exactly the remaining health, skipping armor, dodge and shield, and always shows the
    /// number as critical. The Pirate assassin execute uses it.
    /// </summary>
    public void GetKillDamage()
    {
        if (currHp <= 0)
            return;

        float _damage = currHp;

        currHp -= _damage;

        // Unlike GetDamage, this gains mana whatever the armor value.
        if (!noMana)
        {
            mana += Random.Range(5, 8);
            if (mana > 100)
                mana = 100;
        }

        gameController.canvasController.ShowDamageCloud(transform.position, true, _damage, isMine);

        // currHp is now exactly 0, so this branch always runs, with the same death handling as
        // GetDamage.
        if (currHp <= 0)
        {
            if (characterRace == Race.Undead && characterClass == Class.Knight && !silence)
            {
                if (mana == 100)
                    StartCoroutine(UndeadKnightAbility());
                else
                {
                    GetComponent<Animator>().SetBool("Dead", true);
                    StartCoroutine(Corpse());
                }
            }
            else
            {
                GetComponent<Animator>().SetBool("Dead", true);
                StartCoroutine(Corpse());
            }
        }
    }

    /// <summary>
    /// Adds health up to the maximum. A unit already at full health gets no cloud at all.
    /// </summary>
    public void GetHeal(float value)
    {
        if (currHp == hp)
            return;

        currHp += value;
        
        // The cloud shows the requested amount, not the part actually applied: healing 10 at 95 of
        // 100 health ends at 100 but shows 10.
        if (currHp > hp)
            currHp = hp;

        gameController.canvasController.ShowHealCloud(transform.position, value);
    }

    /// <summary>
    /// Applies ability damage straight to health, with no armor, dodge or shield step, and gains
    /// mana even at high armor. Death handling matches GetDamage.
    /// </summary>
    public void GetMagicDamage(float _damage, bool critical)
    {
        if (currHp <= 0)
            return;

        currHp -= _damage;

        if (!noMana)
        {
            mana += Random.Range(5, 8);
            if (mana > 100)
                mana = 100;
        }

        gameController.canvasController.ShowDamageCloud(transform.position, critical, _damage, isMine);

        if (currHp <= 0)
        {
            if (characterRace == Race.Undead && characterClass == Class.Knight && !silence)
            {
                if (mana == 100)
                    StartCoroutine(UndeadKnightAbility());
                else
                {
                    GetComponent<Animator>().SetBool("Dead", true);
                    StartCoroutine(Corpse());
                }
            }
            else
            {
                GetComponent<Animator>().SetBool("Dead", true);
                StartCoroutine(Corpse());
            }
        }
    }

    /// <summary>
    /// Runs the death sequence and, at its end, checks whether either side has been wiped out.
    /// </summary>
    IEnumerator Corpse()
    {
        // The Diligence warrior detonates on death. Its mana is zeroed, and abilityProcess, which
        // the bomb sets, limits it to one detonation.
        if (characterRace == Race.Diligence && characterClass == Class.Warrior && !abilityProcess)
        {
            mana = 0;
            StartCoroutine(DiligenceWarriorProcess());
        }

        // Marks the three-second window in which an Orc shaman may revive this unit. A revival
        // clears the flag, and the check after the wait then skips the burial.
        startCorpse = true;

        yield return new WaitForSeconds(3);

        if (startCorpse)
        {
            dead = true;
            gameController.canvasController.HideHpBar(this);
            // The corpse sinks to height 0 at 2 units per second, and its cell stays occupied
            // until the sinking ends.
            while (transform.position.y > 0)
            {
                transform.position = Vector3.MoveTowards(transform.position, new Vector3(transform.position.x, 0, transform.position.z), Time.deltaTime * 2);
                yield return null;
            }
            // A ray cast down from the sunk body finds the cell it lay on and frees that cell for
            // movement and summons.
            if (Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit))
            {
                if (hit.collider.GetComponent<CellController>())
                    hit.collider.GetComponent<CellController>().insideCharacter = null;
            }
        }

        #region CheckEnd

        // The end check runs after every Corpse, revived or not. Because it counts the dead flag,
        // a unit still in its corpse window counts as alive.
        int myAlive = 0;
        for (int i = 0; i < gameController.myCharsOnBoard.Count; i++)
        {
            if (!gameController.myCharsOnBoard[i].GetComponent<CharController>().dead)
                myAlive++;
        }

        int enemyAlive = 0;
        for (int i = 0; i < gameController.enemyBoard.Count; i++)
        {
            if (!gameController.enemyBoard[i].GetComponent<CharController>().dead)
                enemyAlive++;
        }

        // The ended flag means only the first Corpse to find a wiped-out side pays out and reloads
        // the scene.
        if (!gameController.ended)
        {
            if (enemyAlive == 0)
            {
                gameController.ended = true;
                gameController.canvasController.ShowMessage("Victory!");
                // Victory pays silver equal to the level clamped to 1..3, so level 5 pays 3. It
                // then stores the next level and reloads the Game scene one second later.
                gameController.silverCoins += Mathf.Clamp(gameController.level, 1, 3);
                PlayerPrefs.SetInt("Level", gameController.level + 1);
                gameController.canvasController.UpdateMoney();
                yield return new WaitForSeconds(1);
                SceneManager.LoadScene("Game");
            }
            else if (myAlive == 0)
            {
                gameController.aSource.PlayOneShot(gameController.audioFx[2]);
                gameController.ended = true;
                gameController.canvasController.ShowMessage("Defeat!");
                // Defeat resets silver to 2 plus the StartCoin bonus, sets Level back to 1 and
                // clears Lock.
                gameController.silverCoins = 2 + PlayerPrefs.GetInt("StartCoin");
                PlayerPrefs.SetInt("Lock", 0);
                PlayerPrefs.SetInt("Level", 1);
                // Deletes the saved unit and merge entries of every board and fence cell, so the
                // next run starts with an empty layout.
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
                // CurrLevel keeps the highest level reached, and it is updated only when this run
                // went past the saved value.
                if (gameController.level > gameController.currLevel)
                    PlayerPrefs.SetInt("CurrLevel", gameController.level);
                // The gold reward is the level times (1 + 0.2 per GoldBonus), truncated: level 3
                // with GoldBonus 5 gives 3 * 2 = 6.
                gameController.goldCoins += (int)(gameController.level * (PlayerPrefs.GetInt("GoldBonus") * 0.2f + 1));
                gameController.canvasController.UpdateMoney();
                PlayerPrefs.SetInt("OpenMenu", 1);
                yield return new WaitForSeconds(1);
                SceneManager.LoadScene("Game");
            }
        }
        #endregion
    }
    #endregion

    #region Move and Attack
    /// <summary>
    /// Hops to _t in three phases: rise to height 1.5, glide across at 20 units per second, then
    /// settle at 1.15. MoveTowards lands exactly on its goal, which is what lets the exact
    /// comparisons end each loop.
    /// </summary>
    IEnumerator Move(Vector3 _t)
    {
        moveProcess = true;
        // The attack animation is stopped for the duration of the hop.
        GetComponent<Animator>().SetBool("Attack", false);

        while (transform.position.y != 1.5f)
        {
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(transform.position.x, 1.5f, transform.position.z), Time.deltaTime * 15);
            yield return null;
        }

        while (transform.position != _t)
        {
            transform.position = Vector3.MoveTowards(transform.position, _t, Time.deltaTime * 20);
            yield return null;
        }

        while (transform.position.y != 1.15f)
        {
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(transform.position.x, 1.15f, transform.position.z), Time.deltaTime * 15);
            yield return null;
        }

        // If the hop ends in range, the unit starts attacking and forgets its visited cells.
        if (target != null && Vector3.Distance(transform.position, target.transform.position) < 1.5f + attackRange)
        {
            GetComponent<Animator>().SetBool("Attack", true);
            currCell.Clear();
        }

        // Records the landing cell so Moving will not step back onto it during this approach.
        if (Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit))
        {
            if (hit.collider.GetComponent<CellController>())
            {
                currCell.Add(hit.collider);
                // After more than 12 recorded cells, the unit waits 3 seconds with moveProcess
                // still true and then starts over with an empty list. A unit that cannot reach its
                // target therefore pauses instead of cycling.
                if (currCell.Count > 12)
                {
                    yield return new WaitForSeconds(3);
                    currCell.Clear();
                }
            }
        }

        moveProcess = false;
    }

    /// <summary>
    /// Sort comparison that orders colliders by distance to the current target, nearest first. It
    /// reads target, so it is used only after Moving has checked that target is set.
    /// </summary>
    public int DistanceCompare(Collider a, Collider b)
    {
        return (Vector3.Distance(a.transform.position, target.transform.position).CompareTo(Vector3.Distance(b.transform.position, target.transform.position)));
    }

    /// <summary>
    /// Takes one step toward the target. It does nothing while busy, dead or stunned, drops a
    /// target with no health, and starts attacking within 1.5 plus attackRange; otherwise it moves
    /// to the neighbouring free cell nearest the target. It has no caller in this class.
    /// </summary>
    public void Moving()
    {
        if (moveProcess || currHp <= 0 || stun)
            return;

        if (target != null)
        {
            if (target.GetComponent<CharController>().currHp <= 0)
            {
                currCell.Clear();
                target = null;
                return;
            }

            if (Vector3.Distance(transform.position, target.transform.position) < 1.5f + attackRange)
            {
                GetComponent<Animator>().SetBool("Attack", true);
                currCell.Clear();
                return;
            }
        }
        else
            return;

        // Gathers every collider within a box reaching one unit from the unit's centre on each
        // axis, then sorts them so the first usable cell is the one closest to the target.
        Collider[] hitColliders = Physics.OverlapBox(transform.position, Vector3.one);
        List<Collider> tempCol = new List<Collider>();
        tempCol.AddRange(hitColliders);
        if (tempCol.Count > 0)
            tempCol.Sort(DistanceCompare);

        // With no free cell to step on, the hop lands back on the unit's own cell.
        Vector3 _t = new Vector3(transform.position.x, 1.5f, transform.position.z);
        for (int i = 0; i < tempCol.Count; i++)
        {
            // A usable cell is a non-fence board cell with no occupant that this unit has not
            // visited during the current approach. The unit's own cell is occupied by itself, so
            // it is skipped.
            if (tempCol[i].GetComponent<CellController>() && !tempCol[i].GetComponent<CellController>().fence && tempCol[i].GetComponent<CellController>().insideCharacter == null)
            {
                bool check = false;
                for (int j = 0; j < currCell.Count; j++)
                {
                    if (currCell[j] == tempCol[i])
                    {
                        check = true;
                        break;
                    }
                }

                if (!check)
                {
                    _t = new Vector3(tempCol[i].transform.position.x, 1.5f, tempCol[i].transform.position.z);
                    // The destination is reserved before the hop starts, so another unit moving in
                    // the same frame sees it as occupied. The cell under this unit is released at
                    // once.
                    tempCol[i].GetComponent<CellController>().insideCharacter = gameObject;

                    if (Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit))
                    {
                        if (hit.collider.GetComponent<CellController>())
                            hit.collider.GetComponent<CellController>().insideCharacter = null;
                    }

                    break;
                }
            }
        }

        StartCoroutine(Move(_t));
    }

    /// <summary>
    /// Performs one attack on the target, then either gains mana or, at full mana and not silenced,
    /// triggers the ability for this race and class, and a 0.2 second cooldown follows. It has no
    /// caller in this class.
    /// </summary>
    public void Attack()
    {
        if (!canAttack)
            return;

        if (target == null)
        {
            GetComponent<Animator>().SetBool("Attack", false);
            return;
        }

        // A target with no health is dropped so Update can pick a new one next frame.
        if (target.GetComponent<CharController>().currHp <= 0)
        {
            GetComponent<Animator>().SetBool("Attack", false);
            target = null;
            return;
        }

        if (attacksAudio.Length > 0)
            aSource.PlayOneShot(attacksAudio[Random.Range(0, attacksAudio.Length)]);

        // Ranged units fire a projectile that deals damage on arrival, and they do not use
        // countCriticalAttacks.
        if (attackRange > 0)
            StartCoroutine(RangeAttack());
        else if (countCriticalAttacks > 0)
        {
            // Forced critical hits from the Kingdom assassin ability skip the normal critical and
            // stun rolls.
            countCriticalAttacks--;
            target.GetComponent<CharController>().GetDamage(currDamage * 1.5f, true);
        }
        else
        {
            // Example: a criticalChance of 0.25 gives a critical on about one attack in four,
            // hitting for 1.5 times currDamage.
            if (Random.Range(0, 1.00f) < criticalChance)
                target.GetComponent<CharController>().GetDamage(currDamage * 1.5f, true);
            else
                target.GetComponent<CharController>().GetDamage(currDamage, false);

            // The stun roll is separate from the critical roll, so one attack can do both.
            if (Random.Range(0, 1.00f) < stunChance)
                StartCoroutine(NativeStunProcess());
        }

        // Below 100 mana the attack earns mana, and at 100 it triggers the ability instead of
        // gaining more. Race and class pairs not listed below only raise the Ability animator
        // flag.
        if (mana < 100)
        {
            if (!noMana)
            {
                int levelBonus = 0;

                // Enemy units get 3 extra mana per level that level is above currLevel: level 7
                // with currLevel 5 adds 6, so each attack gives 12 to 15.
                if (!isMine && gameController.level - gameController.currLevel > 0)
                    levelBonus += (gameController.level - gameController.currLevel) * 3;

                mana += Random.Range(6, 10) + levelBonus;
                if (mana > 100)
                    mana = 100;
            }
        }
        else if (!silence)
        {
            // The SteelBlade warrior shreds armor only on opponents not yet in oneTimeChars. At
            // full mana against an already shredded target nothing fires, and mana stays at 100.
            if (characterRace == Race.SteelBlade && characterClass == Class.Warrior)
            {
                bool check = true;
                for (int i = 0; i < oneTimeChars.Count; i++)
                {
                    if (target.GetComponent<CharController>() == oneTimeChars[i])
                    {
                        check = false;
                        break;
                    }
                }

                if (check)
                    SteelBladeWarrior();
            }
            else if (characterRace == Race.SunEmpire && characterClass == Class.Knight)
            {
                // Abilities that run over time start only while abilityProcess is clear, so
                // staying at 100 mana during them does not restart them.
                if (!abilityProcess)
                    StartCoroutine(SunEmpireKnightProcess());
            }
            else if (characterRace == Race.Orc && characterClass == Class.Shaman)
            {
                if (!abilityProcess)
                    StartCoroutine(OrcShamanSearch());
            }
            else if (characterRace == Race.Undead && characterClass == Class.Mage)
            {
                // The Undead mage and hunter coroutines zero mana as their first step, so each
                // full bar starts them once.
                StartCoroutine(UndeadMageProcess());
            }
            else if (characterRace == Race.Undead && characterClass == Class.Hunter)
            {
                StartCoroutine(UndeadHunterProcess());
            }
            else if (characterRace == Race.Viking && characterClass == Class.Shaman)
            {
                if (!abilityProcess)
                    VikingShaman();
            }
            else if (characterRace == Race.Diligence && characterClass == Class.Knight)
            {
                if (!abilityProcess)
                    DiligenceKnight();
            }
            else if (characterRace == Race.SunEmpire && characterClass == Class.Warrior)
            {
                if (!abilityProcess)
                    StartCoroutine(SunEmpireWarriorProcess());
            }
            else
                GetComponent<Animator>().SetBool("Ability", true);
        }

        // The hit above may have killed the target, and dropping it now lets Update choose a new
        // one next frame.
        if (target.GetComponent<CharController>().currHp <= 0)
        {
            GetComponent<Animator>().SetBool("Attack", false);
            target = null;
        }

        canAttack = false;
        StartCoroutine(Cooldown());
    }

    /// <summary>
    /// Flies attackEffect at arrowSpeed to where the target stood at launch, then applies a normal
    /// attack to whatever target is held on arrival.
    /// </summary>
    IEnumerator RangeAttack()
    {
        GameObject _a = Instantiate(attackEffect, attackSpawnPoint.position, attackSpawnPoint.rotation);
        Vector3 _t = new Vector3(target.transform.position.x, _a.transform.position.y, target.transform.position.z);
        while (_a.transform.position != _t)
        {
            _a.transform.position = Vector3.MoveTowards(_a.transform.position, _t, Time.deltaTime * arrowSpeed);
            yield return null;
        }
        Destroy(_a);
        // The target may have been cleared during the flight, in which case the shot does nothing.
        if (target != null)
        {
            if (Random.Range(0, 1.00f) < criticalChance)
                target.GetComponent<CharController>().GetDamage(currDamage * 1.5f, true);
            else
                target.GetComponent<CharController>().GetDamage(currDamage, false);

            if (Random.Range(0, 1.00f) < stunChance)
                StartCoroutine(NativeStunProcess());
        }
    }

    /// <summary>
    /// Stuns the current target for 1.5 seconds. The victim is captured first, so the stun is
    /// lifted from the same unit even if target changes.
    /// </summary>
    IEnumerator NativeStunProcess()
    {
        CharController _t = target.GetComponent<CharController>();
        _t.stun = true;
        Instantiate(gameController.stunEffect, target.transform.position + Vector3.up * 1.8f, gameController.stunEffect.transform.rotation, target.transform);
        yield return new WaitForSeconds(1.5f);
        _t.stun = false;
    }

    IEnumerator Cooldown()
    {
        yield return new WaitForSeconds(0.2f);
        canAttack = true;
    }
    #endregion

    #region SpawnStats
    /// <summary>
    /// Prepares the unit for battle and must run before anything else. It looks up the
    /// GameController by tag on first use, restores full health and base damage, shows the hp bar,
    /// and lets Update start targeting.
    /// </summary>
    public void GetTarget()
    {
        if (gameController == null)
            gameController = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>();

        currHp = hp;
        currDamage = damage;
        gameController.canvasController.ShowHpBar(this, !isMine);

        startFight = true;
    }
    #endregion

    #region Race abilities
    /// <summary>
    /// Each call starts its own endless healing loop.
    /// </summary>
    public void PiratesCombo(float value) => StartCoroutine(PiratesComboProcess(value));

    /// <summary>
    /// Every 3 seconds, heals a share of current health, not maximum: at 40 health with _v 0.1 it
    /// heals 4. The loop restarts itself forever and skips the heal only while health is at or
    /// below 0.
    /// </summary>
    IEnumerator PiratesComboProcess(float _v)
    {
        yield return new WaitForSeconds(3);
        if (currHp > 0)
            GetHeal(currHp * _v);
        StartCoroutine(PiratesComboProcess(_v));
    }
    #endregion

    #region Class abilities
    /// <summary>
    /// Keeps the effect attached while forced critical hits remain, checking every 0.1 seconds.
    /// </summary>
    IEnumerator KingdomAssassinProcess()
    {
        GameObject _e = Instantiate(effect, transform.position, effect.transform.rotation, transform);
        while (countCriticalAttacks > 0)
        {
            yield return new WaitForSeconds(0.1f);
        }
        Destroy(_e);
    }

    /// <summary>
    /// Raises armor to 9999 for 5 seconds, which cuts physical hits to about 0.2 percent and stops
    /// mana gain from them. It then restores the saved value, overwriting any armor change made
    /// during the window.
    /// </summary>
    IEnumerator KingdomKnightProcess()
    {
        Instantiate(effect, transform.position + Vector3.up, effect.transform.rotation, transform);
        float _ca = armor;
        armor = 9999;
        yield return new WaitForSeconds(5);
        armor = _ca;
    }
    #endregion

    #region OrcClasses
    /// <summary>
    /// Ability entry for four race and class pairs: Kingdom knight, Kingdom assassin, Orc warrior
    /// and Undead warrior. Each branch empties mana and clears the Ability animator flag, and other
    /// pairs do nothing.
    /// </summary>
    public void OrcWarrior()
    {
        if (characterRace == Race.Kingdom && characterClass == Class.Knight)
        {
            mana = 0;
            GetComponent<Animator>().SetBool("Ability", false);
            StartCoroutine(KingdomKnightProcess());
        }
        else if (characterRace == Race.Kingdom && characterClass == Class.Assassin)
        {
            mana = 0;
            GetComponent<Animator>().SetBool("Ability", false);
            countCriticalAttacks = 5;
            StartCoroutine(KingdomAssassinProcess());
        }
        else if (characterRace == Race.Orc && characterClass == Class.Warrior)
        {
            StartCoroutine(OrcWarriorProcess());
            mana = 0;
            GetComponent<Animator>().SetBool("Ability", false);
        }
        else if (characterRace == Race.Undead && characterClass == Class.Warrior)
        {
            mana = 0;
            GetComponent<Animator>().SetBool("Ability", false);
            // The Undead warrior's gain of 10 armor lasts for the rest of the fight.
            armor += 10;
            Instantiate(effect, transform.position + Vector3.up, effect.transform.rotation, transform);
        }
    }

    /// <summary>
    /// Raises the currDamage of every living Orc on the caster's side by 10 percent of its base
    /// damage for 5 seconds, so base 50 adds 5. The bonus is removed only from Orcs still alive at
    /// the end.
    /// </summary>
    IEnumerator OrcWarriorProcess()
    {
        aSource.PlayOneShot(addAudio);

        if (isMine)
        {
            for (int i = 0; i < gameController.myCharsOnBoard.Count; i++)
            {
                if (gameController.myCharsOnBoard[i].GetComponent<CharController>().currHp > 0 && gameController.myCharsOnBoard[i].GetComponent<CharController>().characterRace == Race.Orc)
                {
                    Instantiate(effect, gameController.myCharsOnBoard[i].transform.position, effect.transform.rotation, gameController.myCharsOnBoard[i].transform);
                    gameController.myCharsOnBoard[i].GetComponent<CharController>().currDamage += gameController.myCharsOnBoard[i].GetComponent<CharController>().damage * 0.1f;
                }
            }
        }
        else
        {
            for (int i = 0; i < gameController.enemyBoard.Count; i++)
            {
                if (gameController.enemyBoard[i].GetComponent<CharController>().currHp > 0 && gameController.enemyBoard[i].GetComponent<CharController>().characterRace == Race.Orc)
                {
                    Instantiate(effect, gameController.enemyBoard[i].transform.position, effect.transform.rotation, gameController.enemyBoard[i].transform);
                    gameController.enemyBoard[i].GetComponent<CharController>().currDamage += gameController.enemyBoard[i].GetComponent<CharController>().damage * 0.1f;
                }
            }
        }

        yield return new WaitForSeconds(5);

        if (isMine)
        {
            for (int i = 0; i < gameController.myCharsOnBoard.Count; i++)
            {
                if (gameController.myCharsOnBoard[i].GetComponent<CharController>().currHp > 0 && gameController.myCharsOnBoard[i].GetComponent<CharController>().characterRace == Race.Orc)
                    gameController.myCharsOnBoard[i].GetComponent<CharController>().currDamage -= gameController.myCharsOnBoard[i].GetComponent<CharController>().damage * 0.1f;
            }
        }
        else
        {
            for (int i = 0; i < gameController.enemyBoard.Count; i++)
            {
                if (gameController.enemyBoard[i].GetComponent<CharController>().currHp > 0 && gameController.enemyBoard[i].GetComponent<CharController>().characterRace == Race.Orc)
                {
                    gameController.enemyBoard[i].GetComponent<CharController>().currDamage -= gameController.enemyBoard[i].GetComponent<CharController>().damage * 0.1f;
                }
            }
        }
    }

    /// <summary>
    /// The Orc assassin permanently lowers the target's armor by 5, and the Sun Empire assassin
    /// throws a dagger at another opponent. Both need a target.
    /// </summary>
    public void OrcAssassin()
    {
        if (characterRace == Race.Orc && characterClass == Class.Assassin)
        {
            if (target == null)
                return;

            mana = 0;
            GetComponent<Animator>().SetBool("Ability", false);
            Instantiate(effect, target.transform.position + Vector3.up, effect.transform.rotation, target.transform);
            target.GetComponent<CharController>().armor -= 5;
        }
        else if (characterRace == Race.SunEmpire && characterClass == Class.Assassin)
        {
            if (target == null)
                return;

            mana = 0;
            GetComponent<Animator>().SetBool("Ability", false);
            StartCoroutine(SunEmpireAssassinProcess());
        }
    }

    /// <summary>
    /// Picks another living opponent at random in up to 50 tries, keeping the current target if
    /// none turns up. The dagger flies to that unit at 8 units per second and hits for 3 times
    /// currDamage as a physical critical.
    /// </summary>
    IEnumerator SunEmpireAssassinProcess()
    {
        aSource.PlayOneShot(addAudio);
        GameObject _a = Instantiate(effect, attackSpawnPoint.position, attackSpawnPoint.rotation);

        CharController _target = target.GetComponent<CharController>();

        for (int i = 0; i < 50; i++)
        {
            if (isMine)
            {
                int ran = Random.Range(0, gameController.enemyBoard.Count);
                if (_target != gameController.enemyBoard[ran].GetComponent<CharController>() && gameController.enemyBoard[ran].GetComponent<CharController>().currHp > 0 && !gameController.enemyBoard[ran].GetComponent<CharController>().dead)
                {
                    _target = gameController.enemyBoard[ran].GetComponent<CharController>();
                    break;
                }
            }
            else
            {
                int ran = Random.Range(0, gameController.myCharsOnBoard.Count);
                if (_target != gameController.myCharsOnBoard[ran].GetComponent<CharController>() && gameController.myCharsOnBoard[ran].GetComponent<CharController>().currHp > 0 && !gameController.myCharsOnBoard[ran].GetComponent<CharController>().dead)
                {
                    _target = gameController.myCharsOnBoard[ran].GetComponent<CharController>();
                    break;
                }
            }
        }

        Vector3 _t = new Vector3(_target.transform.position.x, _a.transform.position.y, _target.transform.position.z);
        while (_a.transform.position != _t)
        {
            _a.transform.position = Vector3.MoveTowards(_a.transform.position, _t, Time.deltaTime * 8);
            yield return null;
        }
        Destroy(_a);
        _target.GetDamage(currDamage * 3, true);
    }

    /// <summary>
    /// Silences living opponents in the box around the caster for 3 seconds. The cloud is placed on
    /// the target, but the affected area is centred on the caster, and the list releases the same
    /// units later even if they have moved.
    /// </summary>
    IEnumerator SunEmpireShaman()
    {
        GameObject cloud = Instantiate(effect, target.transform.position + Vector3.up * 0.5f, effect.transform.rotation);
        Collider[] col = Physics.OverlapBox(transform.position, Vector3.one);
        List<CharController> _chars = new List<CharController>();

        foreach (Collider col2 in col)
        {
            if (col2.GetComponent<CellController>() && col2.GetComponent<CellController>().insideCharacter != null && col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().currHp > 0 && !col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().startCorpse && col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().isMine != isMine)
            {
                col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().silence = true;
                _chars.Add(col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>());
            }
        }

        yield return new WaitForSeconds(3);
        // Stopping the particle system together with its children lets the cloud fade out rather
        // than vanish.
        cloud.GetComponent<ParticleSystem>().Stop(true);

        foreach (CharController _c in _chars)
        {
            _c.silence = false;
        }
    }

    /// <summary>
    /// Drops a projectile from 5 units above the target's position at cast time, at 11 units per
    /// second. It then deals 3 times currDamage as magic to every living opponent on a cell in the
    /// box around the impact.
    /// </summary>
    IEnumerator KingdomMageProcess()
    {
        GameObject _a = Instantiate(effect, transform.position + Vector3.up * 5, effect.transform.rotation);
        Vector3 _t = target.transform.position;
        while (_a.transform.position != _t)
        {
            _a.transform.position = Vector3.MoveTowards(_a.transform.position, _t, Time.deltaTime * 11);
            yield return null;
        }
        Instantiate(addEffect, new Vector3(_a.transform.position.x, 1.25f, _a.transform.position.z), addEffect.transform.rotation);
        Collider[] col = Physics.OverlapBox(_a.transform.position, Vector3.one);
        foreach (Collider col2 in col)
        {
            if (col2.GetComponent<CellController>() && col2.GetComponent<CellController>().insideCharacter != null && col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().currHp > 0 && !col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().startCorpse && col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().isMine != isMine)
                col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().GetMagicDamage(currDamage * 3 * magicDamageMultiplicator, true);
        }
        Destroy(_a);
    }

    /// <summary>
    /// Turns the target into another model for 3 seconds: it hides every active child, attaches the
    /// effect model and stuns the unit. Afterwards it destroys the model and shows the hidden
    /// children again, skipping any destroyed in the meantime.
    /// </summary>
    IEnumerator KingdomShamanProcess()
    {
        GameObject tar = target;
        Instantiate(addEffect, tar.transform.position + Vector3.up, tar.transform.rotation);
        List<GameObject> objects = new List<GameObject>();
        for (int i = 0; i < tar.transform.childCount; i++)
        {
            if (tar.transform.GetChild(i).gameObject.activeInHierarchy)
            {
                tar.transform.GetChild(i).gameObject.SetActive(false);
                objects.Add(tar.transform.GetChild(i).gameObject);
            }
        }
        GameObject chicken = Instantiate(effect, tar.transform.position, tar.transform.rotation);
        chicken.transform.SetParent(tar.transform, true);

        tar.GetComponent<CharController>().stun = true;
        yield return new WaitForSeconds(3);

        Destroy(chicken);
        foreach (GameObject _o in objects)
        {
            if (_o != null)
                _o.SetActive(true);
        }
        tar.GetComponent<CharController>().stun = false;
    }

    /// <summary>
    /// Ability entry for eight race and class pairs, each in its own branch. Most of them need a
    /// target, empty mana and clear the Ability animator flag.
    /// </summary>
    public void OrcMage()
    {
        if (characterRace == Race.SteelBlade && characterClass == Class.Shaman)
        {
            if (target == null)
                return;

            mana = 0;
            GetComponent<Animator>().SetBool("Ability", false);
            Instantiate(effect, target.transform.position, effect.transform.rotation);
            // The SteelBlade shaman drains 20 percent of the target's maximum health as magic and
            // heals itself by the same amount: a target with 500 health loses 100 before the
            // multiplier.
            float _a = target.GetComponent<CharController>().hp * 0.2f;
            target.GetComponent<CharController>().GetMagicDamage(_a * magicDamageMultiplicator, true);
            Instantiate(addEffect, transform.position, addEffect.transform.rotation);
            GetHeal(_a * magicDamageMultiplicator);
        }
        else if (characterRace == Race.Kingdom && characterClass == Class.Shaman)
        {
            if (target == null)
                return;

            mana = 0;
            GetComponent<Animator>().SetBool("Ability", false);
            StartCoroutine(KingdomShamanProcess());
        }
        else if (characterRace == Race.Kingdom && characterClass == Class.Mage)
        {
            if (target == null)
                return;

            mana = 0;
            GetComponent<Animator>().SetBool("Ability", false);
            StartCoroutine(KingdomMageProcess());
        }
        else if (characterRace == Race.SunEmpire && characterClass == Class.Shaman)
        {
            if (target == null)
                return;

            mana = 0;
            GetComponent<Animator>().SetBool("Ability", false);
            StartCoroutine(SunEmpireShaman());
        }
        else if (characterRace == Race.SunEmpire && characterClass == Class.Mage)
        {
            if (target == null)
                return;

            mana = 0;
            GetComponent<Animator>().SetBool("Ability", false);
            CharController _t = target.GetComponent<CharController>();

            // Uses the same random pick as the Sun Empire assassin. The chosen unit's animator
            // speed drops to 0.65, and nothing in this class restores it.
            for (int i = 0; i < 50; i++)
            {
                if (isMine)
                {
                    int ran = Random.Range(0, gameController.enemyBoard.Count);
                    if (_t != gameController.enemyBoard[ran].GetComponent<CharController>() && gameController.enemyBoard[ran].GetComponent<CharController>().currHp > 0 && !gameController.enemyBoard[ran].GetComponent<CharController>().dead)
                    {
                        _t = gameController.enemyBoard[ran].GetComponent<CharController>();
                        break;
                    }
                }
                else
                {
                    int ran = Random.Range(0, gameController.myCharsOnBoard.Count);
                    if (_t != gameController.myCharsOnBoard[ran].GetComponent<CharController>() && gameController.myCharsOnBoard[ran].GetComponent<CharController>().currHp > 0 && !gameController.myCharsOnBoard[ran].GetComponent<CharController>().dead)
                    {
                        _t = gameController.myCharsOnBoard[ran].GetComponent<CharController>();
                        break;
                    }
                }
            }

            Instantiate(effect, _t.transform.position + Vector3.up * 0.1f, effect.transform.rotation, _t.transform);
            _t.GetComponent<Animator>().speed = 0.65f;
        }
        else if (characterRace == Race.Diligence && characterClass == Class.Shaman)
        {
            DiligenceShaman();
        }
        else if (characterRace == Race.Orc && characterClass == Class.Mage)
        {
            // The Orc mage adds 0.3 to the AttackSpeed animator value of a random living ally on
            // its side, which may be the caster itself.
            mana = 0;
            GetComponent<Animator>().SetBool("Ability", false);

            if (isMine)
            {
                bool check = false;
                while (!check)
                {
                    int ran = Random.Range(0, gameController.myCharsOnBoard.Count);
                    if (gameController.myCharsOnBoard[ran].GetComponent<CharController>().currHp > 0)
                    {
                        Instantiate(effect, gameController.myCharsOnBoard[ran].transform.position + Vector3.up / 2, effect.transform.rotation, gameController.myCharsOnBoard[ran].transform);
                        gameController.myCharsOnBoard[ran].GetComponent<Animator>().SetFloat("AttackSpeed", gameController.myCharsOnBoard[ran].GetComponent<Animator>().GetFloat("AttackSpeed") + 0.3f);
                        break;
                    }
                }
            }
            else
            {
                bool check = false;
                while(!check)
                {
                    int ran = Random.Range(0, gameController.enemyBoard.Count);
                    if (gameController.enemyBoard[ran].GetComponent<CharController>().currHp > 0)
                    {
                        Instantiate(effect, gameController.enemyBoard[ran].transform.position + Vector3.up / 2, effect.transform.rotation, gameController.enemyBoard[ran].transform);
                        gameController.enemyBoard[ran].GetComponent<Animator>().SetFloat("AttackSpeed", gameController.enemyBoard[ran].GetComponent<Animator>().GetFloat("AttackSpeed") + 0.3f);
                        break;
                    }
                }
            }
        }
        else if (characterRace == Race.Orc && characterClass == Class.Shaman)
        {
            // The Orc shaman revives the ally found by OrcShamanSearch at 30 percent of its
            // maximum health. Clearing startCorpse stops that ally's Corpse from marking it dead
            // and burying it, and the search has already zeroed mana.
            currAbilityTarget.startCorpse = false;
            Instantiate(effect, currAbilityTarget.transform.position, effect.transform.rotation, currAbilityTarget.transform);
            currAbilityTarget.GetComponent<Animator>().SetBool("Dead", false);
            currAbilityTarget.currHp = currAbilityTarget.hp * 0.3f;
            GetComponent<Animator>().SetBool("Ability", false);
        }
        else if (characterRace == Race.Viking && characterClass == Class.Mage)
        {
            mana = 0;
            GetComponent<Animator>().SetBool("Ability", false);
            if (target != null)
                StartCoroutine(VikingMageProcess());
        }
    }

    /// <summary>
    /// Every half second, looks for an ally in its corpse window (no health, startCorpse set, not
    /// yet dead), stores it and raises the Ability flag. The search ends when an ally is found or
    /// the caster has no health, and abilityProcess stops Attack from starting a second search
    /// meanwhile.
    /// </summary>
    IEnumerator OrcShamanSearch()
    {
        abilityProcess = true;
        bool use = false;

        while (!use)
        {
            if (currHp <= 0)
                use = true;
            else
            {
                if (isMine)
                {
                    for (int i = 0; i < gameController.myCharsOnBoard.Count; i++)
                    {
                        if (gameController.myCharsOnBoard[i].GetComponent<CharController>().currHp <= 0 && gameController.myCharsOnBoard[i].GetComponent<CharController>().startCorpse && !gameController.myCharsOnBoard[i].GetComponent<CharController>().dead)
                        {
                            currAbilityTarget = gameController.myCharsOnBoard[i].GetComponent<CharController>();
                            mana = 0;
                            GetComponent<Animator>().SetBool("Ability", true);
                            use = true;
                            break;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < gameController.enemyBoard.Count; i++)
                    {
                        if (gameController.enemyBoard[i].GetComponent<CharController>().currHp <= 0 && gameController.enemyBoard[i].GetComponent<CharController>().startCorpse && !gameController.enemyBoard[i].GetComponent<CharController>().dead)
                        {
                            currAbilityTarget = gameController.enemyBoard[i].GetComponent<CharController>();
                            mana = 0;
                            GetComponent<Animator>().SetBool("Ability", true);
                            use = true;
                            break;
                        }
                    }
                }
                yield return new WaitForSeconds(0.5f);
            }
        }

        abilityProcess = false;
    }

    /// <summary>
    /// The Orc hunter stuns the target for 2 seconds, and the SteelBlade assassin hits it for 3.5
    /// times currDamage as a physical critical.
    /// </summary>
    public void OrcHunter()
    {
        if (characterRace == Race.Orc && characterClass == Class.Hunter)
        {
            if (target == null)
                return;

            mana = 0;
            GetComponent<Animator>().SetBool("Ability", false);
            StartCoroutine(OrcHunterProcess());
        }
        else if (characterRace == Race.SteelBlade && characterClass == Class.Assassin)
        {
            if (target == null)
                return;

            mana = 0;
            GetComponent<Animator>().SetBool("Ability", false);
            target.GetComponent<CharController>().GetDamage(currDamage * 3.5f, true);
            Instantiate(effect, target.transform.position + Vector3.up, effect.transform.rotation);
        }
    }
    IEnumerator OrcHunterProcess()
    {
        CharController _t = target.GetComponent<CharController>();
        _t.stun = true;
        Instantiate(effect, target.transform.position + Vector3.up * 1.8f, effect.transform.rotation, target.transform);
        yield return new WaitForSeconds(2);
        _t.stun = false;
    }
    #endregion

    #region UndeadClasses
    /// <summary>
    /// Empties mana even without a target, then stuns the target for 2 seconds.
    /// </summary>
    public void UndeadAssassin()
    {
        mana = 0;
        GetComponent<Animator>().SetBool("Ability", false);
        if (target != null)
            StartCoroutine(UndeadAssassinProcess());
    }

    IEnumerator UndeadAssassinProcess()
    {
        CharController _t = target.GetComponent<CharController>();
        _t.stun = true;
        Instantiate(effect, target.transform.position + Vector3.up * 2, effect.transform.rotation, target.transform);
        yield return new WaitForSeconds(2);
        _t.stun = false;
    }

    /// <summary>
    /// Fires attackEffect at 5 units per second, and on arrival deals 2 times currDamage as magic
    /// to the target held at that moment.
    /// </summary>
    IEnumerator UndeadMageProcess()
    {
        mana = 0;
        GameObject _a = Instantiate(attackEffect, attackSpawnPoint.position, attackSpawnPoint.rotation);
        Vector3 _t = new Vector3(target.transform.position.x, _a.transform.position.y, target.transform.position.z);
        while (_a.transform.position != _t)
        {
            _a.transform.position = Vector3.MoveTowards(_a.transform.position, _t, Time.deltaTime * 5);
            yield return null;
        }
        Destroy(_a);
        if (target != null)
        {
            Instantiate(effect, target.transform.position + Vector3.up, effect.transform.rotation);
            target.GetComponent<CharController>().GetMagicDamage(currDamage * 2 * magicDamageMultiplicator, true);
        }
    }

    /// <summary>
    /// Flies like the mage shot but uses the ability effect and deals 3 times currDamage as a
    /// physical critical, so armor, dodge and shield apply.
    /// </summary>
    IEnumerator UndeadHunterProcess()
    {
        aSource.PlayOneShot(addAudio);
        mana = 0;
        GameObject _a = Instantiate(effect, attackSpawnPoint.position, attackSpawnPoint.rotation);
        Vector3 _t = new Vector3(target.transform.position.x, _a.transform.position.y, target.transform.position.z);
        while (_a.transform.position != _t)
        {
            _a.transform.position = Vector3.MoveTowards(_a.transform.position, _t, Time.deltaTime * 5);
            yield return null;
        }
        Destroy(_a);
        if (target != null)
            target.GetComponent<CharController>().GetDamage(currDamage * 3, true);
    }

    /// <summary>
    /// Revives the Undead knight. Health stays at or below 0 for 2 seconds, so Update idles and
    /// further hits are ignored, and then health returns to half the maximum. Zeroing mana means a
    /// second death before the bar refills is final.
    /// </summary>
    IEnumerator UndeadKnightAbility()
    {
        GetComponent<Animator>().SetBool("Dead", true);
        yield return new WaitForSeconds(2);
        mana = 0;
        Instantiate(effect, transform.position, effect.transform.rotation, transform);
        GetComponent<Animator>().SetBool("Dead", false);
        currHp = hp * 0.5f;
    }
    #endregion

    #region VikingClasses
    /// <summary>
    /// Hits every opponent on a cell in the box around the caster for 2 times currDamage as a
    /// physical critical. Units with no health ignore the hit in GetDamage.
    /// </summary>
    public void VikingWarrior()
    {
        mana = 0;
        GetComponent<Animator>().SetBool("Ability", false);
        Instantiate(effect, transform.position + Vector3.up, effect.transform.rotation);
        Collider[] col = Physics.OverlapBox(transform.position, Vector3.one);
        foreach (Collider col2 in col)
        {
            if (col2.GetComponent<CellController>())
            {
                if(isMine)
                {
                    if (col2.GetComponent<CellController>().insideCharacter != null && !col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().isMine)
                        col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().GetDamage(currDamage * 2, true);
                }
                else
                {
                    if (col2.GetComponent<CellController>().insideCharacter != null && col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().isMine)
                        col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().GetDamage(currDamage * 2, true);
                }
            }
        }
    }

    IEnumerator VikingMageProcess()
    {
        CharController _t = target.GetComponent<CharController>();
        _t.stun = true;
        Instantiate(effect, target.transform.position, effect.transform.rotation, target.transform);
        yield return new WaitForSeconds(2);
        _t.stun = false;
    }

    public void VikingHunter()
    {
        mana = 0;
        GetComponent<Animator>().SetBool("Ability", false);
        if (target != null)
        {
            StartCoroutine(VikingHunterProcess());
        }
    }

    /// <summary>
    /// After the projectile lands, stuns the current target for 2 seconds and shows attackEffect
    /// above it, dealing no damage.
    /// </summary>
    IEnumerator VikingHunterProcess()
    {
        GameObject _a = Instantiate(effect, attackSpawnPoint.position, attackSpawnPoint.rotation);
        Vector3 _t = new Vector3(target.transform.position.x, _a.transform.position.y, target.transform.position.z);
        while (_a.transform.position != _t)
        {
            _a.transform.position = Vector3.MoveTowards(_a.transform.position, _t, Time.deltaTime * 5);
            yield return null;
        }
        Destroy(_a);
        if (target != null)
        {
            CharController tar = target.GetComponent<CharController>();
            tar.stun = true;
            Instantiate(attackEffect, tar.transform.position + Vector3.up * 1.8f, effect.transform.rotation, tar.transform);
            yield return new WaitForSeconds(2);
            tar.stun = false;
        }
    }

    /// <summary>
    /// The Viking knight deals 2 times currDamage as magic to the target at once, while the Pirate
    /// knight calls down a strike through PirateKnightProcess.
    /// </summary>
    public void VikingKnight()
    {
        if (characterRace == Race.Viking && characterClass == Class.Knight)
        {
            mana = 0;
            GetComponent<Animator>().SetBool("Ability", false);
            if (target != null)
            {
                target.GetComponent<CharController>().GetMagicDamage(currDamage * 2 * magicDamageMultiplicator, true);
                Instantiate(effect, target.transform.position, effect.transform.rotation);
            }
        }
        else if (characterRace == Race.Pirate && characterClass == Class.Knight)
        {
            mana = 0;
            GetComponent<Animator>().SetBool("Ability", false);
            if (target != null)
                StartCoroutine(PirateKnightProcess());
        }
    }

    /// <summary>
    /// abilityProcess is set here and nothing clears it, so the healing aura starts only once per
    /// fight.
    /// </summary>
    public void VikingShaman()
    {
        mana = 0;
        abilityProcess = true;
        StartCoroutine(VikingShamanProcess());
    }

    /// <summary>
    /// Once per second while the caster is not dead, heals each living ally on a cell in the box
    /// around it by 5 percent of that ally's maximum health, which can include the caster. An ally
    /// with 200 health gets 10.
    /// </summary>
    IEnumerator VikingShamanProcess()
    {
        GameObject _e = Instantiate(effect, transform.position + Vector3.up * 0.05f, effect.transform.rotation, transform);
        while (!dead)
        {
            Collider[] col = Physics.OverlapBox(transform.position, Vector3.one);
            foreach (Collider col2 in col)
            {
                if (col2.GetComponent<CellController>())
                {
                    if (isMine)
                    {
                        if (col2.GetComponent<CellController>().insideCharacter != null && col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().isMine && col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().currHp > 0 && !col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().startCorpse)
                            col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().GetHeal(col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().hp * 0.05f);
                    }
                    else
                    {
                        if (col2.GetComponent<CellController>().insideCharacter != null && !col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().isMine && col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().currHp > 0 && !col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().startCorpse)
                            col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().GetHeal(col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().hp * 0.05f);
                    }
                }
            }
            yield return new WaitForSeconds(1);
        }
        Destroy(_e);
    }
    #endregion

    #region DiligenceClasses
    /// <summary>
    /// Waits 2 seconds after death, then deals currDamage as magic to each living opponent around
    /// the body. abilityProcess stays set, so this happens only once.
    /// </summary>
    IEnumerator DiligenceWarriorProcess()
    {
        abilityProcess = true;
        GameObject bomb = Instantiate(effect, transform.position, effect.transform.rotation);
        yield return new WaitForSeconds(2);
        Destroy(bomb);
        Instantiate(addEffect, transform.position + Vector3.up, addEffect.transform.rotation);
        Collider[] col = Physics.OverlapBox(transform.position, Vector3.one);
        foreach (Collider col2 in col)
        {
            if (col2.GetComponent<CellController>() && col2.GetComponent<CellController>().insideCharacter != null && col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().currHp > 0 && !col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().startCorpse && col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().isMine != isMine)
                col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().GetMagicDamage(currDamage, true);
        }
    }

    public void DiligenceAssassin()
    {
        mana = 0;
        GetComponent<Animator>().SetBool("Ability", false);
        StartCoroutine(DiligenceAssassinProcess());
    }

    /// <summary>
    /// Adds 0.25 miss chance for the caster's side to every cell in the box around it for 5
    /// seconds, then removes it from the same cells. Overlapping casts stack, so two give 0.5.
    /// </summary>
    IEnumerator DiligenceAssassinProcess()
    {
        Instantiate(effect, transform.position, effect.transform.rotation);
        Collider[] col = Physics.OverlapBox(transform.position, Vector3.one);
        foreach (Collider col2 in col)
        {
            if (col2.GetComponent<CellController>())
            {
                if(isMine)
                    col2.GetComponent<CellController>().cellMissChanceForMe += 0.25f;
                else
                    col2.GetComponent<CellController>().cellMissChanceForEnemy += 0.25f;
            }
        }
        yield return new WaitForSeconds(5);
        foreach (Collider col2 in col)
        {
            if (col2.GetComponent<CellController>())
            {
                if (isMine)
                    col2.GetComponent<CellController>().cellMissChanceForMe -= 0.25f;
                else
                    col2.GetComponent<CellController>().cellMissChanceForEnemy -= 0.25f;
            }
        }
    }

    /// <summary>
    /// Deals 3 times base damage rather than currDamage, so temporary damage buffs do not raise it.
    /// </summary>
    public void DiligenceHunter()
    {
        mana = 0;
        GetComponent<Animator>().SetBool("Ability", false);
        Instantiate(effect, attackSpawnPoint.position, attackSpawnPoint.rotation);
        if (target != null)
            target.GetComponent<CharController>().GetDamage(damage * 3, true);
    }

    /// <summary>
    /// Starts a 1.5 second burst, and abilityProcess keeps Attack from restarting it.
    /// </summary>
    public void DiligenceKnight()
    {
        abilityProcess = true;
        StartCoroutine(DiligenceKnightProcess());
    }

    /// <summary>
    /// For 1.5 seconds, sets the AttackSpeed animator value to 2 and currDamage to half of base
    /// damage, then restores the saved values. Mana is zeroed only at the end, so during the burst
    /// Attack sees 100 mana, gains none and, blocked by abilityProcess, starts nothing.
    /// </summary>
    IEnumerator DiligenceKnightProcess()
    {
        float _sp = GetComponent<Animator>().GetFloat("AttackSpeed");
        float _cd = currDamage;
        GetComponent<Animator>().SetFloat("AttackSpeed", 2);
        currDamage = damage / 2;
        yield return new WaitForSeconds(1.5f);
        GetComponent<Animator>().SetFloat("AttackSpeed", _sp);
        currDamage = _cd;
        mana = 0;
        abilityProcess = false;
    }

    /// <summary>
    /// Summons up to two copies of the effect unit on free board cells, trying up to 60 random
    /// cells. Each copy has a quarter of the caster's health and base damage, so a caster with 400
    /// health and 40 damage summons units with 100 and 10.
    /// </summary>
    public void DiligenceShaman()
    {
        mana = 0;
        GetComponent<Animator>().SetBool("Ability", false);

        int _count = 2;
        for(int i = 0; i < 60; i++)
        {
            int ran = 0;
            // Half the draws take an index from 0 to 8 and half from 56 to 63, because the integer
            // upper bound is exclusive.
            if (Random.Range(0, 2) > 0)
                ran = Random.Range(0, 9);
            else
                ran = Random.Range(56, 64);
            if (gameController.board[ran].insideCharacter == null)
            {
                GameObject _ch = Instantiate(effect, new Vector3(gameController.board[ran].transform.position.x, 1.15f, gameController.board[ran].transform.position.z), gameController.board[ran].transform.rotation);
                // The cell is marked occupied and the summon joins the caster's side list, so
                // targeting and the end check include it.
                gameController.board[ran].insideCharacter = _ch;
                if (isMine)
                {
                    _ch.GetComponent<CharController>().isMine = true;
                    gameController.myCharsOnBoard.Add(_ch);
                }
                else
                {
                    _ch.GetComponent<CharController>().isMine = false;
                    gameController.enemyBoard.Add(_ch);
                }
                _ch.GetComponent<CharController>().hp = hp * 0.25f;
                _ch.GetComponent<CharController>().damage = damage * 0.25f;
                // hp and damage must be set before GetTarget, because it copies them into currHp
                // and currDamage.
                _ch.GetComponent<CharController>().GetTarget();
                _count--;
                if (_count == 0)
                    break;
            }
        }
    }
    #endregion

    #region PirateClasses
    /// <summary>
    /// Stuns every living opponent around the caster for 2 seconds, each with its own marker.
    /// </summary>
    IEnumerator SteelBladeKnightProcess()
    {
        Instantiate(effect, transform.position, effect.transform.rotation);
        Collider[] col = Physics.OverlapBox(transform.position, Vector3.one);
        List<CharController> chars = new List<CharController>();
        foreach (Collider col2 in col)
        {
            if (col2.GetComponent<CellController>() && col2.GetComponent<CellController>().insideCharacter != null && col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().isMine != isMine && col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().currHp > 0 && !col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().dead)
            {
                col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().stun = true;
                Instantiate(addEffect, col2.GetComponent<CellController>().insideCharacter.transform.position + Vector3.up * 1.8f, effect.transform.rotation, col2.GetComponent<CellController>().insideCharacter.transform);
                chars.Add(col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>());
            }
        }
        yield return new WaitForSeconds(2);
        foreach(CharController _c in chars)
        {
            _c.stun = false;
        }
    }

    public void PirateWarrior()
    {
        if (characterRace == Race.SteelBlade && characterClass == Class.Knight)
        {
            mana = 0;
            GetComponent<Animator>().SetBool("Ability", false);
            StartCoroutine(SteelBladeKnightProcess());
        }
        else if (characterRace == Race.Pirate && characterClass == Class.Warrior)
        {
            mana = 0;
            GetComponent<Animator>().SetBool("Ability", false);
            StartCoroutine(PirateWarriorProcess());
        }
    }

    /// <summary>
    /// Works like the SteelBlade knight stun but over a box reaching 2.5 units on each axis, and it
    /// leaves out the caster.
    /// </summary>
    IEnumerator PirateWarriorProcess()
    {
        Instantiate(effect, transform.position, effect.transform.rotation);
        Collider[] col = Physics.OverlapBox(transform.position, Vector3.one * 2.5f);
        List<CharController> _chars = new List<CharController>();
        foreach (Collider col2 in col)
        {
            if (col2.GetComponent<CellController>() && col2.GetComponent<CellController>().insideCharacter != null && col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().currHp > 0 && !col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().startCorpse && col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>() != this && col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().isMine != isMine)
            {
                col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().stun = true;
                Instantiate(addEffect, col2.GetComponent<CellController>().insideCharacter.transform.position + Vector3.up * 1.8f, addEffect.transform.rotation, col2.GetComponent<CellController>().insideCharacter.transform);
                _chars.Add(col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>());
            }
        }
        yield return new WaitForSeconds(2);
        foreach (CharController _c in _chars)
        {
            _c.stun = false;
        }
    }

    /// <summary>
    /// Hits for 2 times currDamage without a critical. If that leaves the target under a quarter of
    /// its maximum health, GetKillDamage finishes it: with 200 maximum health, a target left at 49
    /// is killed and one at 50 is not.
    /// </summary>
    public void PirateAssassin()
    {
        mana = 0;
        GetComponent<Animator>().SetBool("Ability", false);
        if (target == null)
            return;

        target.GetComponent<CharController>().GetDamage(currDamage * 2, false);
        if (target.GetComponent<CharController>().currHp < target.GetComponent<CharController>().hp * 0.25f)
        {
            target.GetComponent<CharController>().GetKillDamage();
            Instantiate(addEffect, attackSpawnPoint.position, attackSpawnPoint.rotation);
        }
        else
            Instantiate(effect, attackSpawnPoint.position, attackSpawnPoint.rotation);
    }

    /// <summary>
    /// Adds 15 percent of base damage to every living Pirate ally around the caster, which can
    /// include the caster. Nothing in this class takes the bonus away, so repeated casts stack.
    /// </summary>
    public void PirateMage()
    {
        mana = 0;
        GetComponent<Animator>().SetBool("Ability", false);
        Instantiate(effect, transform.position, effect.transform.rotation);
        Collider[] col = Physics.OverlapBox(transform.position, Vector3.one);
        foreach (Collider col2 in col)
        {
            if (col2.GetComponent<CellController>() && col2.GetComponent<CellController>().insideCharacter != null && col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().currHp > 0 && !col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().startCorpse && col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().isMine == isMine && col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().characterRace == Race.Pirate)
            {
                col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().currDamage += col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().damage * 0.15f;
                Instantiate(addEffect, col2.GetComponent<CellController>().insideCharacter.transform.position + Vector3.up * 1.8f, addEffect.transform.rotation, col2.GetComponent<CellController>().insideCharacter.transform);
            }
        }
    }

    public void PirateHunter()
    {
        mana = 0;
        GetComponent<Animator>().SetBool("Ability", false);
        if (target != null)
            StartCoroutine(PirateHunterProcess());
    }

    /// <summary>
    /// The shot is launched from the hp bar pivot. On arrival it stuns the target, deals 2 times
    /// currDamage as magic and lifts the stun 2 seconds later.
    /// </summary>
    IEnumerator PirateHunterProcess()
    {
        GameObject _a = Instantiate(effect, hpBarPivot.position, hpBarPivot.rotation);
        Vector3 _t = new Vector3(target.transform.position.x, _a.transform.position.y, target.transform.position.z);
        while (_a.transform.position != _t)
        {
            _a.transform.position = Vector3.MoveTowards(_a.transform.position, _t, Time.deltaTime * 5);
            yield return null;
        }
        Destroy(_a);
        if (target != null)
        {
            CharController tar = target.GetComponent<CharController>();
            tar.stun = true;
            tar.GetMagicDamage(currDamage * 2 * magicDamageMultiplicator, true);
            Instantiate(addEffect, tar.transform.position + Vector3.up * 1.8f, addEffect.transform.rotation, tar.transform);
            yield return new WaitForSeconds(2);
            tar.stun = false;
        }
    }

    /// <summary>
    /// Works like the Kingdom mage strike but falls slower, at 8 units per second, and deals 2.5
    /// times currDamage as magic around the impact.
    /// </summary>
    IEnumerator PirateKnightProcess()
    {
        GameObject _a = Instantiate(effect, target.transform.position + Vector3.up * 5, effect.transform.rotation);
        Vector3 _t = target.transform.position;
        while (_a.transform.position != _t)
        {
            _a.transform.position = Vector3.MoveTowards(_a.transform.position, _t, Time.deltaTime * 8);
            yield return null;
        }
        Instantiate(addEffect, new Vector3(_a.transform.position.x, 1.25f, _a.transform.position.z), addEffect.transform.rotation);
        Collider[] col = Physics.OverlapBox(_a.transform.position, Vector3.one);
        foreach (Collider col2 in col)
        {
            if (col2.GetComponent<CellController>() && col2.GetComponent<CellController>().insideCharacter != null && col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().currHp > 0 && !col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().startCorpse && col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().isMine != isMine)
                col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().GetMagicDamage(currDamage * 2.5f * magicDamageMultiplicator, true);
        }
        Destroy(_a);
    }
    #endregion

    #region SunEmpireClasses
    /// <summary>
    /// Sets attack animation speed to 2 for 2.5 seconds. As with the Diligence knight, mana is
    /// zeroed only at the end, so during it Attack neither gains mana nor restarts the ability.
    /// </summary>
    IEnumerator SunEmpireWarriorProcess()
    {
        abilityProcess = true;
        Instantiate(effect, transform.position + Vector3.up, effect.transform.rotation);
        float _sp = GetComponent<Animator>().GetFloat("AttackSpeed");
        GetComponent<Animator>().SetFloat("AttackSpeed", 2);
        yield return new WaitForSeconds(2.5f);
        GetComponent<Animator>().SetFloat("AttackSpeed", _sp);
        mana = 0;
        abilityProcess = false;
    }

    /// <summary>
    /// Spins the caster for four ticks a second apart, each dealing currDamage as a physical
    /// critical to opponents around it. The Ability flag is raised here rather than cleared.
    /// </summary>
    IEnumerator SunEmpireKnightProcess()
    {
        abilityProcess = true;
        GetComponent<Animator>().SetBool("Ability", true);
        mana = 0;
        GameObject _storm = Instantiate(effect, transform.position + Vector3.up, effect.transform.rotation, transform);
        rotator = true;
        for (int i = 0; i < 4; i++)
        {
            // Setting i to 4 ends the loop after this tick, which still deals its damage.
            if (currHp <= 0)
                i = 4;

            Collider[] col = Physics.OverlapBox(transform.position, Vector3.one);
            foreach (Collider col2 in col)
            {
                if (col2.GetComponent<CellController>())
                {
                    if (isMine)
                    {
                        if (col2.GetComponent<CellController>().insideCharacter != null && !col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().isMine)
                            col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().GetDamage(currDamage, true);
                    }
                    else
                    {
                        if (col2.GetComponent<CellController>().insideCharacter != null && col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().isMine)
                            col2.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().GetDamage(currDamage, true);
                    }
                }
            }
            yield return new WaitForSeconds(1);
        }
        // The storm's particles stop first, and the object is destroyed a second later once they
        // have faded.
        _storm.GetComponent<ParticleSystem>().Stop(true);
        GetComponent<Animator>().SetBool("Ability", false);
        rotator = false;
        yield return new WaitForSeconds(1);
        Destroy(_storm);
        abilityProcess = false;
    }
    #endregion

    #region SteelBladeClasses
    /// <summary>
    /// Flies to the given unit rather than to target, so each shot of the volley keeps its own
    /// victim, and deals 1.5 times currDamage as a physical critical.
    /// </summary>
    IEnumerator SteelBladeHunterProcess(CharController targetPoint)
    {
        aSource.PlayOneShot(addAudio);
        GameObject _a = Instantiate(effect, attackSpawnPoint.position, effect.transform.rotation);
        Vector3 _t = new Vector3(targetPoint.transform.position.x, _a.transform.position.y, targetPoint.transform.position.z);
        while (_a.transform.position != _t)
        {
            _a.transform.position = Vector3.MoveTowards(_a.transform.position, _t, Time.deltaTime * arrowSpeed);
            yield return null;
        }
        Destroy(_a);
        targetPoint.GetDamage(currDamage * 1.5f, true);
    }

    /// <summary>
    /// The SteelBlade hunter fires at up to two random living opponents chosen in 50 draws, and the
    /// same unit can be drawn twice. The Kingdom hunter fires a piercing shot instead.
    /// </summary>
    public void KingdomHunter()
    {
        if (characterRace == Race.SteelBlade && characterClass == Class.Hunter)
        {
            if (target == null)
                return;

            mana = 0;
            GetComponent<Animator>().SetBool("Ability", false);
            List<CharController> chars = new List<CharController>();
            for (int i = 0; i < 50; i++)
            {
                if (chars.Count == 2)
                    break;

                if (isMine)
                {
                    int ran = Random.Range(0, gameController.enemyBoard.Count);
                    if (gameController.enemyBoard[ran].GetComponent<CharController>().currHp > 0 && !gameController.enemyBoard[ran].GetComponent<CharController>().dead)
                        chars.Add(gameController.enemyBoard[ran].GetComponent<CharController>());
                }
                else
                {
                    int ran = Random.Range(0, gameController.myCharsOnBoard.Count);
                    if (gameController.myCharsOnBoard[ran].GetComponent<CharController>().currHp > 0 && !gameController.myCharsOnBoard[ran].GetComponent<CharController>().dead)
                        chars.Add(gameController.myCharsOnBoard[ran].GetComponent<CharController>());
                }
            }

            for (int i = 0; i < chars.Count; i++)
            {
                StartCoroutine(SteelBladeHunterProcess(chars[i]));
            }
        }
        else if (characterRace == Race.Kingdom && characterClass == Class.Hunter)
        {
            if (target == null)
                return;

            mana = 0;
            GetComponent<Animator>().SetBool("Ability", false);
            StartCoroutine(KingdomHunterProcess());
        }
    }
    /// <summary>
    /// Sends a shot 15 units along the caster's facing at 15 units per second. Each frame a ray
    /// cast down finds the cell below the shot, and each opponent on those cells takes 1.5 times
    /// currDamage as magic once.
    /// </summary>
    IEnumerator KingdomHunterProcess()
    {
        GameObject _a = Instantiate(effect, attackSpawnPoint.position, effect.transform.rotation);
        Vector3 _t = attackSpawnPoint.position + transform.forward * 15;
        List<CharController> chars = new List<CharController>();
        while (_a.transform.position != _t)
        {
            _a.transform.position = Vector3.MoveTowards(_a.transform.position, _t, Time.deltaTime * 15);
            if(Physics.Raycast(_a.transform.position, Vector3.down, out RaycastHit hit))
            {
                if(hit.collider.GetComponent<CellController>())
                {
                    if (hit.collider.GetComponent<CellController>().insideCharacter != null && hit.collider.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().isMine != isMine)
                    {
                        bool check = true;
                        for(int i = 0; i < chars.Count; i++)
                        {
                            if(chars[i] == hit.collider.GetComponent<CellController>().insideCharacter.GetComponent<CharController>())
                            {
                                check = false;
                                break;
                            }
                        }
                        if (check)
                        {
                            hit.collider.GetComponent<CellController>().insideCharacter.GetComponent<CharController>().GetMagicDamage(currDamage * 1.5f * magicDamageMultiplicator, true);
                            chars.Add(hit.collider.GetComponent<CellController>().insideCharacter.GetComponent<CharController>());
                        }
                    }
                }
            }
            yield return null;
        }
        Destroy(_a);
    }

    /// <summary>
    /// Permanently lowers the target's armor by 15 and records the target, so Attack will not shred
    /// it again.
    /// </summary>
    public void SteelBladeWarrior()
    {
        if (target == null)
            return;

        mana = 0;
        GetComponent<Animator>().SetBool("Ability", false);
        Instantiate(effect, target.transform.position, effect.transform.rotation, target.transform);
        target.GetComponent<CharController>().armor -= 15;
        oneTimeChars.Add(target.GetComponent<CharController>());
    }
    #endregion
}
