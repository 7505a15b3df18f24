/*
 * Drives the board through the Session's text commands and checks placing, swapping and merging
 * units against both the screen lines and the saved PlayerPrefs. Each test calls Start with a seed
 * and pref lines, and each Do refreshes the screen text that Shown and Clickable read. The asserts
 * show reserve cell k saved under key Cell(64+k) and board cell n under key Celln, so moving a
 * unit rewrites both keys.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BoardTests : PlayTest
{
    /// <summary>
    /// Reads the combo panel at that position in the canvas's buff container; the asserts below
    /// depend on the order of the panels.
    /// </summary>
    static ComboBuffController Panel(int index) => Game.canvasController.buffContainer[index].GetComponent<ComboBuffController>();

    [Fact]
    public void PlacingUnitsSavesThemAndBuildsTheComboPanels()
    {
        // Three units wait in the reserve and the board is empty, so Play is not yet among the
        // clickable buttons.
        Start(1, "Cell64=0", "Cell65=5", "Cell66=16");
        Assert.False(Clickable("Play"));
        CharController orc = Unit("Fence0");
        // The drop lifts the unit to height 1.15 over the cell's x and z, moves its save from
        // Cell64 to Cell3 and counts it against the board limit of three.
        Do("drag Fence0 Cell3");
        Assert.Same(orc, Unit("Cell3"));
        Assert.Equal(new Vector3(Named("Cell3")[0].transform.position.x, 1.15f, Named("Cell3")[0].transform.position.z), orc.transform.position);
        Assert.Null(Unit("Fence0"));
        Assert.Equal("1/3", Shown("AvailableCells"));
        Assert.Equal(0, PlayerPrefs.GetInt("Cell3", -1));
        Assert.False(PlayerPrefs.HasKey("Cell64"));
        Assert.True(Clickable("Play"));
        // One unit already gives two panels, and a second Warrior adds only one more, so it shares
        // exactly one panel with the first unit.
        Assert.Equal(2, Game.canvasController.buffContainer.Count);

        // A second Warrior lifts the Warrior panel to its first tier.
        Do("drag Fence1 Cell4");
        Assert.Equal("2/3", Shown("AvailableCells"));
        Assert.Equal(3, Game.canvasController.buffContainer.Count);
        ComboBuffController warriors = Panel(1);
        Assert.True(warriors.thisClassBuff);
        Assert.Equal("2", warriors.countText.text);
        // At two Warriors the panel takes the first activation colour and lights only the first of
        // its three tier markers.
        Assert.Equal(warriors.activateColors[0], warriors.GetComponent<Image>().color);
        Assert.Equal(new[] { true, false, false }, warriors.levels.Select(l => l.activeSelf));
        Assert.Equal("1", Panel(0).countText.text);
        Do("click ComboInfo 2");
        Assert.StartsWith("Warriors: 2/4/6", Shown("InfoText6"));
        Do("click ComboHide 2");
        Assert.Null(Shown("InfoText6"));

        // An occupied cell swaps the two units.
        CharController assassin = Unit("Fence2");
        // A drop on an occupied board cell trades places: each save key takes the other unit's id,
        // and the board count stays at two.
        Do("drag Fence2 Cell3");
        Assert.Same(assassin, Unit("Cell3"));
        Assert.Same(orc, Unit("Fence2"));
        Assert.Equal(16, PlayerPrefs.GetInt("Cell3"));
        Assert.Equal(0, PlayerPrefs.GetInt("Cell66"));
        Assert.Equal("2/3", Shown("AvailableCells"));
    }

    [Fact]
    public void DropsOutsideTheRulesChangeNothing()
    {
        Start(1, "Cell0=0", "Cell1=1", "Cell2=5", "Cell64=10", "Cell65=16");
        CharController viking = Unit("Fence0");
        // Cell40 and another reserve cell are refused as targets, and Cell99 names no object, so
        // the reply lists the commands; in all three cases the unit stays in Fence0.
        Do("drag Fence0 Cell40");
        Do("drag Fence0 Fence5");
        Assert.StartsWith("Commands:", Do("drag Fence0 Cell99"));
        Assert.Same(viking, Unit("Fence0"));
        Assert.Null(Unit("Cell40"));

        // A full board refuses a unit from the reserve, yet allows a swap.
        Do("drag Fence0 Cell5");
        Assert.Equal("No free space", Shown("MessageText"));
        Assert.Same(viking, Unit("Fence0"));
        Assert.Null(Unit("Cell5"));
        Do("drag Fence0 Cell1");
        Assert.Same(viking, Unit("Cell1"));
        Assert.Equal("3/3", Shown("AvailableCells"));
    }

    [Fact]
    public void ThreeCopiesMergeOnTheBoardUnitsCell()
    {
        // Three copies of unit 0, one on Cell3 and two in the reserve, merge on the next refresh
        // into the board copy. Merge 1 doubles the Orc health of 450 seen in FightTests to 900,
        // and the reserve copies and their save keys are removed.
        Start(1, "Cell64=0", "Cell65=0", "Cell3=0", "CellMerge3=0");
        Do("show");
        CharController merged = Unit("Cell3");
        Assert.Equal(1, merged.merge);
        Assert.Equal(900, merged.hp);
        Assert.Equal(80, merged.damage);
        Assert.Equal(1.25f, merged.magicDamageMultiplicator);
        Assert.Null(Unit("Fence0"));
        Assert.Null(Unit("Fence1"));
        Assert.False(PlayerPrefs.HasKey("Cell64") || PlayerPrefs.HasKey("Cell65"));
        Assert.Equal(1, PlayerPrefs.GetInt("CellMerge3"));
        Transform stars = merged.GetComponentInChildren<Canvas>().transform;
        // The star canvas lights one star per merge level, so merge 1 shows only the first star.
        Assert.Equal(new[] { true, false }, new[] { stars.GetChild(0).gameObject.activeSelf, stars.GetChild(1).gameObject.activeSelf });

        // Two more merged copies make the second merge, with the second star.
        Start(1, "Cell64=0", "Cell65=0", "Cell3=0", "Cell66=0", "CellMerge66=1", "Cell67=0", "CellMerge67=1", "Fence=2");
        Do("show");
        merged = Unit("Cell3");
        Assert.Equal(2, merged.merge);
        Assert.Equal(1800, merged.hp);
        Assert.Equal(160, merged.damage);
        Assert.True(merged.GetComponentInChildren<Canvas>().transform.GetChild(1).gameObject.activeSelf);
        Assert.Single(Game.fence.Concat(Game.board), c => c.insideCharacter != null);

        // The saved merged unit comes back with its stats after a reload.
        session = new Session(1);
        merged = Unit("Cell3");
        Assert.Equal(2, merged.merge);
        Assert.Equal(1800, merged.hp);
        Assert.True(merged.merger);
        Assert.True(merged.GetComponentInChildren<Canvas>().transform.GetChild(1).gameObject.activeSelf);
    }
}
