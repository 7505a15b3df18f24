/*
 * Buys each shop upgrade with gold and checks its price, its effect on the screen and its saved
 * level. It then checks refusals for too little gold and for the top level.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests : PlayTest
{
    [Fact]
    public void EachUpgradeIsPaidWithGoldAndTakesEffect()
    {
        Start(1, "Gold=100");
        Do("click OpenShop");
        Assert.True(Clickable("CloseShop"));
        // The upgrade costs seen here are 3, 2, 3, 4 and 5 gold. The board upgrade raises the
        // limit from 3 to 4 and its next price from 3 to 6.
        Do("click Upgrade0");
        Assert.Equal("97", Shown("Gold"));
        Assert.Equal("0/4", Shown("AvailableCells"));
        Assert.Equal(4, Game.ac);
        Assert.Equal("6", Shown("BoardLimitPrice"));
        Assert.Equal(Game.canvasController.upgradeColor, Game.canvasController.boardLimit.transform.GetChild(0).GetChild(3).GetChild(0).GetComponent<Image>().color);
        Do("click Upgrade1");
        Assert.Equal("95", Shown("Gold"));
        // The fourth reserve cell becomes active and shows "-" while it is empty.
        Assert.Equal(4, Game.fence.Count(f => f.gameObject.activeSelf));
        Assert.Equal("Fence3: -", screen.Split('\n').First(l => l.StartsWith("Fence3")));
        Do("click Upgrade2");
        Assert.Equal("92", Shown("Gold"));
        Assert.Equal("3", Shown("Silver"));
        Do("click Upgrade3");
        Assert.Equal("88", Shown("Gold"));
        Do("click Upgrade4");
        Assert.Equal("83", Shown("Gold"));
        Assert.Equal(new[] { 1, 1, 1, 1, 1 }, new[] { "Acells", "Fence", "StartCoin", "BetterDraw", "GoldBonus" }.Select(k => PlayerPrefs.GetInt(k)));
        Do("click CloseShop");
        Assert.False(Clickable("CloseShop"));
        Assert.Null(Shown("ShopGold"));
    }

    [Fact]
    public void UpgradesWithoutGoldOrPastTheLastLevelAreRefused()
    {
        // Two gold is below the first board upgrade's price of 3.
        Start(1, "Gold=2");
        Do("click OpenShop");
        Do("click Upgrade0");
        Assert.Equal("Not enough gold", Shown("MessageText"));
        Assert.Equal("2", Shown("Gold"));
        Assert.Equal(0, PlayerPrefs.GetInt("Acells"));

        // At Acells=5 the price reads Max and the limit is 3 + 5 = 8; a click changes neither the
        // gold nor the saved level.
        Start(1, "Gold=50", "Acells=5");
        Do("click OpenShop");
        Assert.Equal("Max", Shown("BoardLimitPrice"));
        Do("click Upgrade0");
        Assert.Equal("50", Shown("Gold"));
        Assert.Equal("0/8", Shown("AvailableCells"));
        Assert.Equal(5, PlayerPrefs.GetInt("Acells"));
    }
}
