using System.Linq;
using UnityEngine;
using Xunit;

public class FightTests : PlayTest
{
    static int EnemyPrice(bool merged) => Game.enemyBoard.Select(e => e.GetComponent<CharController>()).Where(e => (e.merge > 0) == merged).Sum(e => e.price);

    void Fight()
    {
        Do("click Play");
        Do("wait 1");
    }

    /// <summary>Plays the round out: waits until the title leaves the round the fight began in, then for the coin counters.</summary>
    void FightToTheEnd()
    {
        string round = Shown("LevelTitle");
        Do("click Play");
        for (int i = 0; i < 60 && Shown("LevelTitle") == round; i++)
        {
            Do("wait 1");
        }
        Do("wait 1");
    }

    [Fact]
    public void PlayBuildsTheEnemyTeamFromTheBudgetAndBuffsTheTeam()
    {
        // Far below the record, the budget is the level.
        Start(1, "Level=1", "CurrLevel=10", "Cell0=0", "Cell1=1");
        Fight();
        Assert.False(Clickable("Play"));
        Assert.True(Game.started);
        Assert.Equal(1, Assert.Single(Game.enemyBoard).GetComponent<CharController>().price);
        // Two Orcs reach the Orc combo's first tier: +100 health each.
        Assert.Equal(new float[] { 550, 700 }, Game.myCharsOnBoard.Select(u => u.GetComponent<CharController>().hp));
        Assert.Equal(550, Game.myCharsOnBoard[0].GetComponent<CharController>().currHp);
        Assert.Equal(2, Named("HpBar(Clone)").Length);
        Assert.Single(Named("EnemyHpBar(Clone)"));

        // The SteelBlade combo's armour and damage go to one of its fighters at random, here (by the seed) the second.
        Start(100000000, "Level=1", "CurrLevel=10", "Cell0=35", "Cell1=36");
        Fight();
        Assert.Equal(new float[] { 6, 3 + 5 }, Game.myCharsOnBoard.Select(u => u.GetComponent<CharController>().armor));

        // At or past the record: the player's prices + 2 + 2 a level past it; a merged unit is
        // mirrored by a merged enemy of its price, at 3 times that price.
        Start(1, "Level=3", "CurrLevel=1", "Cell0=0", "CellMerge0=1");
        Fight();
        CharController mirror = Assert.Single(Game.enemyBoard, e => e.GetComponent<CharController>().merge > 0).GetComponent<CharController>();
        Assert.Equal(1, mirror.price);
        Assert.Equal(900, mirror.hp);
        Assert.True(mirror.merger);
        Assert.InRange(EnemyPrice(false), 7 - 3, 7 - 3 + 1);

        // Below the record but near it: the player's prices less one; the mirror's merge stayed with its fight.
        Start(1, "Level=5", "CurrLevel=7", "Cell0=2");
        Fight();
        Assert.InRange(EnemyPrice(false), 2, 3);
        Assert.Equal(0, EnemyPrice(true));
    }

    [Fact]
    public void VictoryPaysSilverAndMovesOnWithTheTeam()
    {
        Start(1, "Level=1", "CurrLevel=10", "Silver=0", "Cell0=3", "CellMerge0=2", "Cell1=3", "CellMerge1=2");
        FightToTheEnd();
        Assert.Equal("Round 2", Shown("LevelTitle"));
        Assert.Equal("1", Shown("Silver"));
        Assert.Equal(2, Unit("Cell0").merge);
        Assert.Equal(3600, Unit("Cell1").hp);
        Assert.True(Clickable("Play"));
    }

    [Fact]
    public void DefeatResetsTheRunPaysGoldAndOpensTheShop()
    {
        Start(1, "Level=4", "CurrLevel=0", "GoldBonus=2", "StartCoin=1", "Silver=9", "Cell0=0", "Cell64=1");
        FightToTheEnd();
        Assert.Equal("Round 1", Shown("LevelTitle"));
        Assert.Equal("5", Shown("Gold"));
        Assert.Equal("3", Shown("Silver"));
        Assert.Equal(4, PlayerPrefs.GetInt("CurrLevel"));
        Assert.Null(Unit("Cell0"));
        Assert.Null(Unit("Fence0"));
        Assert.True(Clickable("CloseShop"));
        Assert.Equal(0, PlayerPrefs.GetInt("OpenMenu"));
        Do("click CloseShop");
        session = new Session(1);
        Assert.False(Clickable("CloseShop"));
    }

    [Fact]
    public void TwoMeleeUnitsReachEachOtherAndTheFightEnds()
    {
        // A merged Viking Warrior against its merged mirror: the next cell is in reach even while one of them is in the air.
        Start(2, "Level=10", "CurrLevel=10", "Cell11=10", "CellMerge11=1");
        Do("click Play");
        GameController game = Game;
        Do("wait 60");
        Assert.False(game);
    }

    [Fact]
    public void KnightShieldHalvesTheNextHits()
    {
        Start(1, "Level=1", "CurrLevel=10", "Cell0=13");
        CharController knight = Unit("Cell0");
        Fight();
        knight.knightShieldChance = 1;
        knight.armor = 0;
        float hp = knight.currHp;
        knight.GetDamage(100, false);
        knight.GetDamage(100, false);
        Assert.Equal(hp - 150, knight.currHp);
    }

    [Fact]
    public void AssassinDodgeLastsAndATrapsDodgeGoesBack()
    {
        Start(1, "Level=1", "CurrLevel=10", "Cell0=16", "Cell1=30");
        CharController diligence = Unit("Cell0"), kingdom = Unit("Cell1");
        // Stunned, they hold their cells.
        diligence.stun = kingdom.stun = true;
        Fight();
        Do("wait 1");
        Assert.Equal(0.15f, diligence.dodgeChance);
        Assert.Equal(0.15f, kingdom.dodgeChance);
        diligence.DiligenceAssassin();
        Do("show");
        Assert.Equal(0.25f, kingdom.dodgeChance);
        // A hop off the trap, as Moving makes it, gives the fighter its own dodge back.
        Named("Cell2")[0].GetComponent<CellController>().insideCharacter = kingdom.gameObject;
        Named("Cell1")[0].GetComponent<CellController>().insideCharacter = null;
        Do("show");
        Assert.Equal(0.15f, kingdom.dodgeChance);
        Do("wait 5");
        Assert.Equal(0.15f, diligence.dodgeChance);
        Assert.Equal(0.15f, kingdom.dodgeChance);
    }

    [Fact]
    public void DiligenceShamanSummonsLandOnBothEndsOfTheBoard()
    {
        Start(1, "Level=1", "CurrLevel=10", "Cell20=19");
        CharController shaman = Unit("Cell20");
        Fight();
        for (int i = 0; i < 3; i++)
        {
            shaman.DiligenceShaman();
        }
        Assert.Contains(Game.board.Take(9), c => c.insideCharacter != null && c.insideCharacter.GetComponent<CharController>() != shaman && Game.myCharsOnBoard.Contains(c.insideCharacter));
        Assert.Equal(7, Game.myCharsOnBoard.Count);
        Assert.All(Game.myCharsOnBoard.Skip(1), s => Assert.Equal(shaman.hp * 0.25f, s.GetComponent<CharController>().currHp));
    }
}
