/*
 * Checks the offer line: five offers shown and hidden together with their cameras, prices drawn
 * under the BetterDraw level, and buying or inspecting an offer through its Offer, info and hide
 * buttons. Purchases are read back from the shown silver, the reserve cell the unit lands in and
 * its saved keys.
 */
using System.Linq;
using I2.Loc;
using UnityEngine;
using Xunit;

public class OfferTests : PlayTest
{
    [Fact]
    public void LineShowsAndHidesTheFiveOffersWithTheirCameras()
    {
        Start(1);
        // With no Level saved, every offer costs 1, and the offer buttons stay off the clickable
        // list until Line is clicked.
        Assert.All(Game.charAvailable, offer => Assert.Equal(1, offer.GetComponent<CharController>().price));
        Assert.False(Clickable("Offer0"));
        Do("click Line");
        Assert.True(Clickable("Offer4"));
        Assert.All(Game.cams, cam => Assert.True(cam.activeSelf));
        // While the offers are shown, the overlay canvas is turned off.
        Assert.False(Game.canvasController.overlayCanvas.GetComponent<Canvas>().enabled);
        Do("click Line");
        Assert.False(Clickable("Offer4"));
        Assert.All(Game.cams, cam => Assert.False(cam.activeSelf));
    }

    [Fact]
    public void BetterDrawFavoursPricierOffers()
    {
        // Each slot adds up ten per-seed mean prices, each divided by ten, so it ends as the mean
        // over ten seeds. BetterDraw 5 must beat BetterDraw 0 by more than one.
        double[] average = new double[2];
        for (int draw = 0; draw < 2; draw++)
        {
            for (int seed = 0; seed < 10; seed++)
            {
                Start(seed, "Level=10", "BetterDraw=" + draw * 5);
                Assert.All(Game.charAvailable, offer => Assert.InRange(offer.GetComponent<CharController>().price, 1, 4));
                average[draw] += Game.charAvailable.Average(offer => offer.GetComponent<CharController>().price) / 10;
            }
        }
        Assert.True(average[1] > average[0] + 1, $"{average[0]} {average[1]}");
    }

    [Fact]
    public void BuyingPaysSilverAndFillsTheFirstFreeReserveCell()
    {
        // Fence0 holds a saved unit, so the bought offer goes to Fence1 and is saved under Cell65
        // with merge 0. It costs one silver, so 3 becomes 2.
        Start(1, "Silver=3", "Cell64=10", "CellMerge64=0");
        Do("click Line");
        CharController offer = Game.charAvailable[0].GetComponent<CharController>();
        Do("click Offer0");
        Assert.Equal("2", Shown("Silver"));
        Assert.Same(offer, Unit("Fence1"));
        Assert.Equal(new Vector3(Named("Fence1")[0].transform.position.x, 1.15f, Named("Fence1")[0].transform.position.z), offer.transform.position);
        Assert.Equal(offer.id, PlayerPrefs.GetInt("Cell65"));
        Assert.Equal(0, PlayerPrefs.GetInt("CellMerge65", -1));
        // A sold offer's line reads "sold", and its button leaves the clickable list.
        Assert.Equal("Offer0: sold", screen.Split('\n').First(l => l.StartsWith("Offer0:")));
        Assert.Contains("Can't click", Do("click Offer0"));
    }

    [Fact]
    public void BuyingWithoutSilverOrSpaceIsRefused()
    {
        Start(1, "Silver=0");
        Do("click Line");
        Do("click Offer0");
        Assert.Equal("Not enough silver", Shown("MessageText"));
        Assert.Null(Unit("Fence0"));

        // There is enough silver, but all three reserve cells are full, so the refusal keeps both
        // the silver and the offer.
        Start(1, "Silver=5", "Cell64=10", "Cell65=11", "Cell66=12");
        Do("click Line");
        Do("click Offer0");
        Assert.Equal("No free space", Shown("MessageText"));
        Assert.Equal("5", Shown("Silver"));
        Assert.NotNull(Game.charAvailable[0]);
    }

    [Fact]
    public void InfoPopupsShowTheOffersTextsAndHide()
    {
        // Each info button fills the popup of the same index with the translation for that offer's
        // ability, race or class key, and HideInfo clears it.
        Start(3);
        Do("click Line");
        CharController offer = Game.charAvailable[2].GetComponent<CharController>();
        Do("click AbilityInfo2");
        Assert.Equal(LocalizationManager.GetTranslation("Ability" + offer.characterRace + offer.characterClass), Shown("InfoText2"));
        Do("click RaceInfo2");
        Assert.Equal(LocalizationManager.GetTranslation("Combo" + offer.characterRace), Shown("InfoText2"));
        Do("click ClassInfo2");
        Assert.Equal(LocalizationManager.GetTranslation("Combo" + offer.characterClass), Shown("InfoText2"));
        Assert.StartsWith(offer.characterClass + "s: 2/4/6", Shown("InfoText2"));
        Do("click HideInfo2");
        Assert.Null(Shown("InfoText2"));
    }
}
