using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CombatTests : PlayTest
{
    [Fact]
    public void EveryUnitMovesFightsAndCastsItsAbility()
    {
        // Each pair of units fights twice against the enemy team that its budget draws; a cast is
        // seen as the caster's mana falling. A unit that fills its mana may die before the attack
        // that casts, so the seeds are ones under which every unit gets to cast.
        HashSet<string> cast = new HashSet<string>();
        HashSet<Color> clouds = new HashSet<Color>();
        bool moved = false;
        for (int fight = 0; fight < 40; fight++)
        {
            int pair = fight % 20;
            Start(pair + 1 + fight / 20, "Level=10", "CurrLevel=" + (10 + fight / 20), "Cell11=" + pair, "Cell12=" + (pair + 20));
            GameController game = Game;
            Vector3 start = Unit("Cell11").transform.position;
            Dictionary<CharController, float> mana = new Dictionary<CharController, float>();
            Do("click Play");
            for (int step = 0; step < 1500 && game; step++)
            {
                foreach (CharController unit in game.myCharsOnBoard.Concat(game.enemyBoard).Select(u => u.GetComponent<CharController>()))
                {
                    if (mana.TryGetValue(unit, out float before) && unit.mana < before)
                    {
                        cast.Add(unit.characterRace + "" + unit.characterClass);
                    }
                    mana[unit] = unit.mana;
                }
                moved |= game.myCharsOnBoard[0].transform.position != start;
                clouds.UnionWith(Named("Damage").Select(t => t.GetComponent<Text>().color));
                Engine.Run(0.1f);
            }
            Assert.False(game);
        }
        Assert.Equal(Game.characterList.Select(u => u.name).OrderBy(n => n), cast.OrderBy(n => n));
        Assert.True(moved);
        Assert.Superset(new HashSet<Color> { Color.white, Game.canvasController.enemyColor, Game.canvasController.criticalColor, Game.canvasController.healingColor }, clouds);
    }

    [Fact]
    public void AUnitWithNoFreeCellToStepOnHoldsItsCell()
    {
        Start(1, "Level=1", "CurrLevel=10", "Cell0=0", "Cell1=15", "Cell8=25", "Cell9=35");
        CharController hemmed = Unit("Cell0");
        // Stunned, the neighbours hold their cells.
        Unit("Cell1").stun = Unit("Cell8").stun = Unit("Cell9").stun = true;
        Vector3 cell = hemmed.transform.position;
        Do("click Play");
        Do("wait 2");
        Assert.Equal((cell.x, cell.z), (hemmed.transform.position.x, hemmed.transform.position.z));
    }
}
