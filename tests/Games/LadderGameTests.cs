/*
 * Plays one ladder game level. The scene callback fills the floor resources of a TrialResources
 * object and gives the controller floor and bell prefabs, a floors holder, a ghost, and one sprite
 * for both right and wrong items. Each of six trials checks that the current floor's items stand
 * one per ladder with the target among them. On odd trials a wrong tap must make the ghost fall;
 * then the target must lift the ghost one floor. A bell must appear at the end.
 */
using System.Linq;
using QuateVia.ingame;
using QuateVia.ingame.laddergame;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    public class LadderGameTests : TrialGameRun
    {
        // Each trial puts its target and distractors on the ladders of the ghost's floor; a right answer takes the
        // ghost up a floor, a wrong one makes it fall and be stunned first. At the end the ghost climbs to the top
        // and goes to the bell.
        [Fact]
        public void TheGhostClimbsAFloorATrialToTheBell()
        {
            LadderGame game = null;
            Start("Games:LadderGame", scene => game = Controller<LadderGame>(g =>
            {
                var resources = new GameObject("TrialResources").AddComponent<TrialResources>();
                // Serialized with no value reads the named field, here the floor resources held by
                // the new TrialResources.
                var floors = (FloorResources)Serialized(resources, "floorResources");
                floors.ladderResource = Resources.Load<GameObject>("ingame/laddergame/Ladder");
                floors.floorResource = Resources.Load<GameObject>("ingame/laddergame/Plank");
                floors.wallLeftResource = floors.wallRightResource = floors.wallTopLeftResource = floors.wallTopRightResource =
                    Resources.Load<GameObject>("ingame/laddergame/Wall");
                g.trialResources = resources;
                g.floorPrefab = Resources.Load<GameObject>("ingame/laddergame/Floor");
                g.bellPrefab = Resources.Load<GameObject>("ingame/laddergame/Bell");
                Serialized(g, "floorsHolder", new GameObject("Floors").transform);
                g.ghost = Object.Instantiate(Resources.Load<Ghost>("ingame/laddergame/Ghost"));
                g.ghost.game = g;
                var items = g.GetComponent<SpriteItemFactory>();
                items.correctSprite = items.wrongSprite = Resources.Load<Sprite>("graphics/ItemBase");
            }, typeof(SpriteItemFactory), typeof(LadderGameItemBehaviour), typeof(LadderGameTrialBehaviour)));

            for (int trial = 0; trial < 6; trial++)
            {
                NextTrial(game);
                int floor = game.CurrentFloorId;
                var ladders = game.GetFloor(floor).ladders.Select(l => l.transform.position.x).ToList();
                // Every item stands within 0.001 of some ladder's x; the distinct count below then
                // rules out two items on one ladder.
                Assert.All(game.CurrentFloorItems, i => Assert.Contains(ladders, x => Mathf.Abs(x - i.transform.position.x) < 0.001f));
                Assert.Equal(game.CurrentFloorItems.Count, game.CurrentFloorItems.Select(i => i.transform.position.x).Distinct().Count());
                Assert.Contains(game.CurrentFloorItems, i => i.item == game.TargetItem);
                if (trial % 2 == 1)
                {
                    Tap(game.trialBehaviour.GetTargetAnswerObject(false).gameObject);
                    Assert.True(RunUntil(() => game.ghost.State == Ghost.GhostState.FALLING), "the ghost does not fall");
                }
                BaseTrialObject target = Target<BaseTrialObject>(game);
                Tap(target.gameObject);
                // The floor id is read before the taps, so the climb is checked as exactly one
                // floor more.
                Assert.True(RunUntil(() => game.CurrentFloorId == floor + 1), "the ghost does not climb");
            }
            // Instantiated copies take the prefab's name plus (Clone), which is how the bell is
            // found.
            Assert.True(RunUntil(() => GameObject.Find("Bell(Clone)") != null), "no bell at the top");
            AssertLevelPlayed(game, "Games:LadderGame", 3, 3);
        }
    }
}
