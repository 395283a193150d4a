using System.Collections.Generic;
using System.Linq;
using GameLogic;
using Xunit;

// The player as the game makes it for a new game: its actions (started as the action icons start them), their
// interruptions, and its needs over game time. Each game runs in a domain of its own.
public class CharactersTests
{
    /// <summary>
    /// Read and written only inside game.eval, by the handlers that listen() adds.
    /// </summary>
    static string s_log = "";

    // A new game as the user starts it, past its narration and its guide.
    static Game newGame()
    {
        Game game = Game.start();
        // Each click names an object that must be on screen by then; the waits let the narration
        // and guide reach it.
        game.run("click NewGame", "wait 1", "click AsideCurtain(Clone)", "click AsideCurtain(Clone)", "wait 2", "click AsideCurtain(Clone)",
            "click AsideCurtain(Clone)", "wait 6", "click Page1", "wait 1", "click Page2", "wait 1", "click Page3", "wait 1");
        return game;
    }

    static Player player { get { return GameWorldManager.instance.player; } }

    static void listen()
    {
        player.actController.registerActionStartEvent(a => s_log += "start " + a.data.Name + " ");
        player.actController.registerActionEndedEvent((a, type) => s_log += "end " + a.data.Name + " " + type + " ");
    }

    static bool doPackAction(int actionId)
    {
        // First throws when the pack has no such action, so the item giving it must be created
        // first.
        return player.doAction(player.getPackEnabledActList().First(a => a.data.ActionId == actionId));
    }

    // The current action, amusement and exercise, and what the action handlers heard.
    static string acting()
    {
        Action act = player.actController.currentAct;
        return (act == null ? "-" : act.data.Name) + " " + player.info.Amusement.value + " " + player.getAttributeByEnum(15).value + " | " + s_log;
    }

    [Fact]
    public void anActionStartsRunsItsEffectsEachGameMinuteAndEndsByItselfWhenItsBreakConditionHolds()
    {
        using (Game game = newGame())
        {
            Assert.True(game.eval(() =>
            {
                listen();
                // Amusement rises 16 a game minute (500, 516, 532) and exercise 2 (2, 4); hunger
                // from 203 reaches 200 and ends the action as Compel.
                player.createItem(1003); // 皮球: 玩球 gives 娱乐值 +10 (+6 by its zeal) and 运动值 +2 a game minute, and stops when 饱食度 <= 200
                player.info.Amusement.value = 500;
                player.info.Hunger.value = 203;
                return doPackAction(101);
            }));
            // Half-minute offsets keep each check between two minute ticks.
            game.run("wait 1.5");
            Assert.Equal("玩球 516 2 | start 玩球 ", game.eval(() => acting()));
            game.run("wait 3");
            Assert.Equal("- 532 4 | start 玩球 end 玩球 Compel ", game.eval(() => acting()));
        }
    }

    [Fact]
    public void anActionInterruptedByItsGoodsWornOutOrByAForcedStopTellsTheEndedHandlersWhy()
    {
        using (Game game = newGame())
        {
            game.eval(() =>
            {
                listen();
                player.createItem(1003);
                player.createItem(1004);
                return doPackAction(101);
            });
            game.run("wait 1");
            game.eval(() =>
            {
                // The wear is set before 102 is asked for, so the ended handler hears GoodsUseUp
                // for the ball before 看故事书 starts.
                player.goodsPack.findItemGoods(1003).durability = 0; // the ball worn out, as a wear effect (AttributeFunction type 10) leaves it
                return doPackAction(102);
            });
            game.run("wait 1");
            // the logic's forced stop, as events and buffs call it
            game.eval(() => LogicManager.buildFunctionEntry(new List<string> { "主角" }, Player.NAME_FUNC_StopAction, "").operate());
            Assert.EndsWith("| start 玩球 end 玩球 GoodsUseUp start 看故事书 end 看故事书 Compel ", game.eval(() => acting()));
        }
    }

    // 饱食度 and the buffs on the player.
    static string needs()
    {
        return player.info.Hunger.value + " " + string.Join(",", player.buffController.buffs.Select(b => b.tblData.Name).ToArray());
    }

    [Fact]
    public void hungerFallsEachGameMinuteAndTheHourlyCheckGivesTheHungryBuffOnlyWhenHungerIsLow()
    {
        using (Game game = newGame())
        {
            // No hungry buff yet: the hourly check passes while hunger is still high.
            game.run("wait 61");
            Assert.Equal("439 ", game.eval(() => needs()));
            // 150 less one a game minute for 60 minutes is 90, low enough for the hourly check to
            // give 饥饿.
            game.eval(() => player.info.Hunger.value = 150);
            game.run("wait 60");
            Assert.Equal("90 饥饿", game.eval(() => needs()));
        }
    }

    [Fact]
    public void aChildLeftHungryLosesASurvivalPointEachGameMinuteAndDiesOfHunger()
    {
        using (Game game = newGame())
        {
            game.run("type Command 生命值 5", "wait 2");
            Assert.Equal(5, game.eval(() => player.info.Survival.value));   // hunger in its second grade: no loss
            // Survival falls one a minute from here: 5, then 3 after two minutes, then 0 within
            // three more, which ends the game.
            game.run("type Command 饱食度 150", "wait 2");
            Assert.Equal(3, game.eval(() => player.info.Survival.value));
            string screen = game.run("wait 3", "show");
            Assert.StartsWith("stage: GameStartupStage\n", screen);
            Assert.Contains("DeathAside(Clone)/AsideCurtain/Cause: 饥饿\n", screen);
        }
    }

    // The player's attribute functions: a fall with a floor stops at the floor, and a change to the goods of the scene of
    // a kind (his home) reaches that scene while he is in another.
    [Fact]
    public void aFallWithAFloorStopsThereAndAChangeToTheGoodsOfHisHomeReachesThemFromTheStore()
    {
        using (Game game = Game.newGame())
        {
            game.run("type Command scene 2", "wait 2");
            Assert.Equal("100 False True", game.eval(() =>
            {
                Dictionary<int, TBL_AttributeFunction> rows = TableDataManager<TBL_AttributeFunction>.instance.getTbls();
                TBL_AttributeFunction row = rows[111];          // 吃点心: 饱食度 +100
                // Hunger 120 less 50 would be 70, but the floor of 100 holds it at 100.
                row.Value1_1 = -50;
                row.Value1_2 = 100;                             // down to 100 at the least
                rows[9001] = row;
                player.info.Hunger.value = 120;
                player.AttributeRevise(9001);
                // His home is looked up while he stands in scene 2, so the change has to reach a
                // scene he is not in.
                Goods table = GameWorldManager.instance.sceneManager.findScene(player.homeId).goods.First(g => g.partName == "桌子");
                row.MainType1 = 8;                              // the goods of a scene: action 102 for the table of his home
                row.SubType1 = 0;
                row.Value1_1 = 0;
                row.Value1_2 = 1;
                row.Value1_3 = table.classID;
                row.Value1_4 = table.index;
                row.Value1_5 = 102;
                row.Value1_6 = 0;
                rows[9002] = row;
                bool before = table.actionIDList.Contains(102);
                player.AttributeRevise(9002);
                return player.info.Hunger.value + " " + before + " " + table.actionIDList.Contains(102);
            }));
        }
    }

    // An NPC without a timetable stays away through a game's start and its minutes.
    [Fact]
    public void anNpcWithoutATimetableStaysAwayThroughTheStartAndTheMinutes()
    {
        using (Game game = Game.newGame())
            Assert.False(game.eval(() =>
            {
                Npc npc = PrefabFactory.instance.create<Npc>(DataPathManager.resPrefabLoadPath + "Character/Npc");
                npc.cId = 9999;
                npc.init();
                npc.resetInfo();
                npc.onGameStart(true);
                // Two hours of game time, and it must still be inactive.
                npc.onGameTimeUpdate(60);
                npc.onGameTimeUpdate(60);
                return npc.gameObject.activeSelf;
            }));
    }
}
