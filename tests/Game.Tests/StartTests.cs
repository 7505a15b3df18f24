/*
 * Starts the game from saved prefs and checks what the scenes and screen show. The Game scene
 * replaces Loading, with a single Audio object that outlives a restart. The round, coins, limits,
 * terrain colours and shop prices come from the saved run. The tests also cover the language
 * switch and a restart that clears the run.
 */
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class StartTests : PlayTest
{
    [Fact]
    public void LoadingLoadsGameAndOneAudioObjectLivesOn()
    {
        Start(1);
        Assert.Equal("Game", SceneManager.activeScene);
        Assert.Empty(Named("Loading"));
        GameObject audio = Assert.Single(Named("Audio"));
        Do("click Restart");
        Assert.Same(audio, Assert.Single(Named("Audio")));
    }

    [Fact]
    public void GameSceneIsSetUpFromTheSavedRun()
    {
        // Acells=2 gives a board limit of 3 + 2 = 5, a board upgrade price of 9 and two lit pips
        // out of five.
        Start(2, "Level=4", "Acells=2", "Gold=7", "Silver=5");
        Do("show");
        Assert.Contains("LevelTitle: Round 4", screen);
        Assert.Contains("LanguageCode: en", screen);
        Assert.Contains("Silver: 5", screen);
        Assert.Contains("Gold: 7", screen);
        Assert.Contains("AvailableCells: 0/5", screen);
        CanvasController canvas = Game.canvasController;
        // Exactly one world part has its obstacles active, and the three shared materials take
        // that part's colours.
        World world = Assert.Single(canvas.worldParts, w => w.obstacles.activeSelf);
        Assert.Equal(world.terrainColor, canvas.terrainMat.colors["_Color"]);
        Assert.Equal(world.whiteCellColor, canvas.whiteCellMat.colors["_Color"]);
        Assert.Equal(world.blackCellColor, canvas.blackCellMat.colors["_Color"]);
        // With no Fence level saved, only the first three reserve cells are active.
        Assert.All(Game.board.Concat(Game.fence.Take(3)), cell => Assert.Equal(0f, cell.transform.position.y));
        Assert.Equal(3, Game.fence.Count(f => f.gameObject.activeSelf));

        Do("click OpenShop");
        Assert.Contains("BoardLimitPrice: 9", screen);
        Assert.Contains("ReserveLimitPrice: 2", screen);
        Assert.Contains("GoldBonusPrice: 5", screen);
        Transform pips = canvas.boardLimit.transform.GetChild(0).GetChild(3);
        Assert.Equal(new[] { true, true, false, false, false }, Enumerable.Range(0, 5).Select(i => pips.GetChild(i).GetComponent<Image>().color.Equals(canvas.upgradeColor)));
    }

    [Fact]
    public void LanguageCyclesAndTextsFollow()
    {
        Start(1);
        Do("click Line");
        Do("click AbilityInfo0");
        string english = Shown("InfoText0");
        // Language moves from en to es and back, and an info text must be clicked again to show in
        // the new language.
        Do("click Language");
        Assert.Equal("es", Shown("LanguageCode"));
        Do("click AbilityInfo0");
        Assert.NotEqual(english, Shown("InfoText0"));
        Assert.Equal(LocalizationManager.GetTranslation("Ability" + Game.charAvailable[0].GetComponent<CharController>().characterRace + Game.charAvailable[0].GetComponent<CharController>().characterClass), Shown("InfoText0"));
        Do("click Language");
        Assert.Equal("en", Shown("LanguageCode"));
        Do("click AbilityInfo0");
        Assert.Equal(english, Shown("InfoText0"));
    }

    [Fact]
    public void RestartResetsTheRunPaysGoldAndReloads()
    {
        // Restart returns to Round 1, raises gold from 1 to 8 and sets silver to 3. It also copies
        // Level into CurrLevel and deletes every saved unit key.
        Start(1, "Level=5", "CurrLevel=3", "GoldBonus=2", "Gold=1", "StartCoin=1", "Cell0=0", "Cell64=1", "CellMerge64=0");
        Assert.NotNull(Unit("Cell0"));
        Do("click Restart");
        Assert.Contains("LevelTitle: Round 1", screen);
        Assert.Contains("Gold: 8", screen);
        Assert.Contains("Silver: 3", screen);
        Assert.Null(Unit("Cell0"));
        Assert.Null(Unit("Fence0"));
        Assert.Equal(5, PlayerPrefs.GetInt("CurrLevel"));
        Assert.False(PlayerPrefs.HasKey("Cell0") || PlayerPrefs.HasKey("Cell64") || PlayerPrefs.HasKey("CellMerge64"));
    }
}
