/*
 * Drives the running game through its command console, taps, clicks and keys, then reads the
 * world's state back with eval to check events, buffs, skills, the neighbour's timetable and
 * speech bubbles. Most tests start from play(), and each disposes its game with using. The helpers
 * buffs, feel, skill and npc fold several values into one short string, so each assertion checks
 * one line. Some steps skip waiting and call the event manager's hour and update steps directly
 * inside eval, on the shared GameWorldManager instance.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Act = Action;

// Random events, buffs, skills, the people of the world, thinking and speech, as the host runs the game (the Main
// scene, a new game past its narration and guide, the user's commands).
public class EventsTests
{
    // A new game (no narration, no guide) at home at 05:18, the world's time running, the player four (the events'
    // age).
    static Game play()
    {
        // Game.newGame skips the narration and guide. The age command is needed because the events
        // here test the player's age: at age 3 they stay shut.
        Game game = Game.newGame();
        game.run("type Command age 4");
        return game;
    }

    /// <summary>
    /// The short wait after typing gives the game time to apply the command before the caller reads
    /// any state.
    /// </summary>
    static string command(Game game, string text)
    {
        return game.run("type Command " + text, "wait 0.1");
    }

    static Player player { get { return GameWorldManager.instance.player; } }
    static GameEventManager events { get { return GameWorldManager.instance.eventManager; } }

    // The buffs of these tests on the player (not the hunger's): name x count.
    static string buffs()
    {
        // Buff ids below 10 are left out, so the hunger buffs the game adds on its own never shift
        // the expected strings. With no buffs left the result is empty, which is why feel() can
        // end in a bare space, as in "500 100 ".
        return string.Join(" ", player.buffController.buffs.Where(b => b.tblData.BuffId >= 10).Select(b => b.tblData.Name + "x" + b.count).ToArray());
    }

    [Fact]
    public void theMorningEventOpensAtSevenPausesTheWorldAndItsOptionRunsItsFunctionsOnce()
    {
        using (Game game = play())
        {
            command(game, "hour 6");
            command(game, "minute 59");
            string screen = game.run("wait 2", "show");
            Assert.Contains("Event/Main/Name: 早安\n", screen);
            Assert.Contains("EventOption(Clone)/Name: 再睡一会\n", screen);
            Assert.Contains("Condition:     <color=red>睡眠值低于600</color>\n", screen);
            // Both reads happen after the two-second wait. The clock still showing 07:00 and
            // onEvent being true show that the open event holds the world's time.
            Assert.Equal("07:00 True 500", game.eval(() => GameWorldManager.instance.gameTime.hour.ToString("00") + ":"
                + GameWorldManager.instance.gameTime.minute.ToString("00") + " " + events.onEvent + " " + player.info.Feeling.value));
            // the second option's condition fails: a click on it does nothing
            Assert.DoesNotContain("Event/Result", game.run("click EventOption(Clone)#2", "show"));
            // The first option's choice moves feeling from 500 to 650 and adds one layer of 精神饱满.
            // The next assertion reads both after the result frame closes.
            screen = game.run("click EventOption(Clone)#1", "show");
            Assert.Contains("Event/Result/Story: 新的一天开始了，精神饱满。\n", screen);
            game.run("click Result/Close", "wait 1");
            Assert.Equal("False 650 精神饱满x1 1", game.eval(() => events.onEvent + " " + player.info.Feeling.value + " " + buffs()
                + " " + events.getTriggerCount("1")));
            // its count is used up: the next check at seven opens nothing
            Assert.Equal("False 1", game.eval(() =>
            {
                // Calling the hour step and then update(0) runs the trigger check without waiting
                // in the game. The trigger count stays at 1 because the event's count is spent.
                events.onHourUpdate(1);
                events.update(0);
                return events.onEvent + " " + events.getTriggerCount("1");
            }));
        }
    }

    [Fact]
    public void thePocketMoneyEventWaitsForItsConditionAndTheCooldownAndTheCommandLineOpensAnEventById()
    {
        using (Game game = play())
        {
            // money under 10 but the cooldown of the start runs: no event
            Assert.Equal("True False", game.eval(() => (events.CDTimer > 1000) + " " + events.onEvent));
            // Ten seconds under the start cooldown is not enough for the pocket-money event,
            // although money is under 10.
            game.run("wait 10");
            Assert.False(game.eval(() => events.onEvent));
            // clear() lets the event open within the next ten seconds, which shows the start
            // cooldown no longer blocks it.
            game.eval(() => { events.clear(); return 0; });
            game.run("wait 10");
            Assert.Contains("Event/Main/Name: 零花钱\n", game.run("show"));
            game.run("click EventOption(Clone)#1", "click Result/Close");
            Assert.Contains("PlayerGetSomeTips(Clone)/Desc: 获得零花钱10元\n", game.run("wait 1", "show"));
            // The option pays 10, so money reads 10. A new cooldown starts at once, and trigger
            // count 1 records this one opening.
            Assert.Equal("10 True 1", game.eval(() => player.money + " " + (events.CDTimer > 0) + " " + events.getTriggerCount("2")));
            // in the cooldown with no money again: no event; an unknown id opens nothing, a known one opens at once
            command(game, "money 0");
            // With money back to 0, only the cooldown stops the random check. The later "event 2"
            // command opens the event despite that cooldown.
            command(game, "event 99");
            game.run("wait 10");
            Assert.False(game.eval(() => events.onEvent));
            command(game, "event 2");
            Assert.Contains("Event/Main/Name: 零花钱\n", game.run("wait 0.1", "show"));
        }
    }

    [Fact]
    public void thePocketMoneyEventsThanksGrantTheStoreSoTheMapOpensWithIt()
    {
        using (Game game = play())
        {
            Assert.DoesNotContain("Map/Sites", game.run("key M", "show"));   // only his home: the map stays shut
            command(game, "event 2");
            game.run("wait 0.1", "click EventOption(Clone)#1", "click Result/Close", "wait 1");
            string screen = game.run("key M", "show");
            Assert.Contains("PlayerGetSomeTips(Clone)/Desc: 解锁场景商店\n", screen);
            Assert.Contains("Map/Sites/Store/Text: 商店\n", screen);
        }
    }

    [Fact]
    public void anEventsSceneTimeAndConditionsAreCheckedWhenItComesAndItsProbabilityFollowsItsWeight()
    {
        using (Game game = play())
        {
            // Events 1 and 2 read back probabilities of 1 and 0.5.
            Assert.Equal("1 0.5", game.eval(() => events.eventDataDict["1"].probability + " " + events.eventDataDict["2"].probability));
            // a pushed event opens only while its time, scene and conditions hold
            Assert.Equal("False True", game.eval(() =>
            {
                // At the start time of 05:18 the morning event is pushed but does not open. The
                // time set to 7 below stays in force for the later blocks.
                events.pushEvent("1");
                events.update(0);
                bool early = events.onEvent;
                GameWorldManager.instance.gameTime.hour = 7;
                events.pushEvent("1");
                events.update(0);
                return early + " " + events.onEvent;
            }));
            Assert.Equal("False False", game.eval(() =>
            {
                // clear() shuts the event that opened at seven in the block above. Without it
                // onEvent would still read true, and neither the age nor the scene check could be
                // seen.
                events.clear();
                player.info.Age.value = 3;
                events.pushEvent("1");
                events.update(0);
                bool young = events.onEvent;
                player.info.Age.value = 4;
                player.changeHome(player.subInfo.homeId == 1001 ? 1002 : 1001);   // a home other than the one he stands in
                events.pushEvent("1");
                events.update(0);
                return young + " " + events.onEvent;
            }));
            Assert.Equal("False False True", game.eval(() =>
            {
                player.info.Age.value = 3;
                events.pushEvent("2");
                events.update(0);
                bool young = events.onEvent;
                player.info.Age.value = 4;
                player.money = 10;
                events.pushEvent("2");
                events.update(0);
                bool rich = events.onEvent;
                // With money at 10 the event stays shut and at 9 it opens, so its money condition
                // is "under 10".
                player.money = 9;
                events.pushEvent("2");
                events.update(0);
                return young + " " + rich + " " + events.onEvent;
            }));
        }
    }

    // An event's chance by its check: a season list left empty is every season, and the hours of its time ranges count
    // their parts.
    [Fact]
    public void anEventsChanceSpreadsOverEverySeasonWhenItNamesNoneAndOverThePartHoursOfItsTimes()
    {
        // The save folder is passed into eval as its argument. Event files are written there,
        // DataPathManager.eventData is pointed at them, and init() reloads the table, so only
        // these five events exist afterwards.
        using (Game game = Game.newGame())
            Assert.Equal("0.5 0.25 0.1667 0.5 0.0007", game.eval(folder =>
            {
                // by its check: weight, its unit, seasons (all four or none), time range in minutes from 7:00 (0: none)
                EventCheckType[] checks = { EventCheckType.Season, EventCheckType.Hour, EventCheckType.Hour, EventCheckType.Hour, EventCheckType.Minute };
                // In the first row, weight 2 with weight unit 1 and an empty season list reads
                // back 0.5. The last row, under a Minute check, reads back 0.0007.
                int[][] rows = { new[] { 2, 1, 0, 0 }, new[] { 4, 2, 0, 0 }, new[] { 1, 0, 4, 90 }, new[] { 1, 0, 4, 30 }, new[] { 1, 1, 0, 0 } };
                List<string> names = new List<string>();
                Directory.CreateDirectory(folder + "/Event");
                for (int i = 0; i < rows.Length; i++)
                {
                    EventData ed = new EventData { id = "t" + i, checkType = checks[i], weight = rows[i][0], weightUnit = rows[i][1] };
                    for (int season = 0; season < rows[i][2]; season++) ed.triggerCond.seasonList.Add(season);
                    // A value of 90 builds TimeRange(7, 0, 8, 30), since 90 / 60 = 1 and 90 % 60 =
                    // 30. A value of 30 builds 7:00 to 7:30.
                    if (rows[i][3] > 0) ed.triggerCond.timeList.Add(new TimeRange(7, 0, 7 + rows[i][3] / 60, rows[i][3] % 60));
                    ed.writeData(folder + "/Event/" + ed.id);
                    names.Add(ed.id);
                }
                EventData.saveDataNameDict(folder + "/Event/EventName.dict", names);
                DataPathManager.eventData = folder + "/Event/";
                events.init();
                // The format keeps at most four decimals, and the invariant culture keeps the
                // decimal mark a dot on any machine.
                return string.Join(" ", names.Select(n => events.eventDataDict[n].probability.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture)).ToArray());
            }, game.saveFolder));
    }

    // A save that holds buffs no longer in the table loads without them: the rest of the buffs come back, and their
    // classes take new buffs.
    [Fact]
    public void aSavedBuffNoLongerInTheTableIsLeftOutAndTheOtherBuffsAndItsClassStillWork()
    {
        using (Game game = play())
        {
            command(game, "buff 11");
            command(game, "buff 14");
            command(game, "exit");
            // "exit" writes the save, and the buffs appear in it as buff elements with an id and a
            // count.
            string save = Path.Combine(game.saveFolder, "Save", "data.sav");
            string text = File.ReadAllText(save);
            Assert.Contains("<buff id=\"11\" count=\"1\"", text);
            File.WriteAllText(save, text.Replace("<buff id=\"11\"", "<buff id=\"99\""));   // 开心, with its effect kept
            // After Continue loads the edited save, the buff with id 99 is absent while 崴脚 (14)
            // remains.
            game.run("click Continue", "wait 0.1");
            Assert.Equal("崴脚x1", game.eval(buffs));
            command(game, "buff 12");
            Assert.Equal("崴脚x1 非常开心x1", game.eval(buffs));
        }
    }

    // The player's feeling (心情值) and energy rate (精力系数) and his buffs.
    static string feel()
    {
        return player.info.Feeling.value + " " + player.info.EnergyRate.value + " " + buffs();
    }

    [Fact]
    public void aBuffStacksUpToItsMostOrGivesWayToAHigherLevelOfItsClassAndARemovalTakesItsLayers()
    {
        using (Game game = play())
        {
            // The fourth 开心 finds three layers already and adds none. Each layer adds 20 to the
            // base feeling of 500, so three layers give 560.
            foreach (string c in new[] { "buff 11", "buff 11", "buff 11", "buff 11" }) command(game, c);
            Assert.Equal("560 100 开心x3", game.eval(feel));
            // Taking away 2 of the 3 layers lowers feeling by 40, leaving one layer at 520.
            command(game, "buff -11 2");
            Assert.Equal("520 100 开心x1", game.eval(feel));
            // 非常开心 replaces the 开心 layer instead of joining it. Feeling becomes 600, and the 开心
            // part is not kept.
            command(game, "buff 12");
            Assert.Equal("600 100 非常开心x1", game.eval(feel));
            // A lower level of the same class is refused while the higher one holds.
            command(game, "buff 11");
            Assert.Equal("600 100 非常开心x1", game.eval(feel));
            Assert.Contains("BuffBtnGroup/非常开心\n", game.run("show"));
            // "-c 11" takes away the class as a whole. The higher-level 非常开心 goes too, and feeling
            // returns to 500.
            command(game, "buff -c 11");
            Assert.Equal("500 100 ", game.eval(feel));
        }
    }

    [Fact]
    public void anItemsBuffWorksWhileItsConditionHoldsAndGoesByItsRemovalConditionAndATimedBuffEndsOnTime()
    {
        using (Game game = play())
        {
            command(game, "money 100");
            command(game, "hour 9");
            command(game, "item 1201");
            // At 09:00 with money 100, the item puts on 戴小红花.
            Assert.Equal("500 100 戴小红花x1", game.eval(feel));
            command(game, "心情值 700");
            // At feeling 700 the buff's effect lifts the energy rate to 120. At 300 the rate drops
            // back to 100 while the buff stays; at 50 the buff's removal condition takes it away.
            Assert.Equal("700 120 戴小红花x1", game.run("wait 1") + game.eval(feel));
            command(game, "心情值 300");
            Assert.Equal("300 100 戴小红花x1", game.run("wait 1") + game.eval(feel));
            command(game, "心情值 50");
            Assert.Equal("50 100 ", game.run("wait 1") + game.eval(feel));
            // half an hour: one cycle; two hours: the end, its lift gone
            command(game, "buff 10");
            command(game, "speed 30");
            // At speed 30 the timed 精神饱满 has lifted feeling from 50 to 155. After three more
            // seconds it has ended and feeling reads 70.
            game.run("wait 1.1");
            Assert.Equal("155 100 精神饱满x1", game.eval(feel));
            game.run("wait 3");
            Assert.Equal("70 ", game.eval(() => player.info.Feeling.value + " " + buffs()));
        }
    }

    [Fact]
    public void aBuffsStateBitsStopWalkingOrLeavingTheHomeUntilItEndsByDaysOrYears()
    {
        using (Game game = play())
        {
            // 崴脚 blocks walking, so the tap on x 6 leaves the player at his start of x -12. Once
            // it is removed, the same tap walks him there.
            command(game, "buff 14");
            tap(game, 6, -2);
            game.run("wait 3");
            Assert.Equal(-12, game.eval(() => Mathf.RoundToInt(player.transform.position.x)));
            command(game, "buff -14");
            tap(game, 6, -2);
            game.run("wait 6");
            Assert.Equal(6, game.eval(() => Mathf.RoundToInt(player.transform.position.x)));
            // Adding scene 2 gives the map somewhere to go, so the refusal that follows comes from
            // the buffs' state bits.
            game.eval(() => player.addScene(2));
            command(game, "buff 13");
            command(game, "buff 15");
            Assert.Contains("SpeakFrame/Text: 现在哪也不能去,还是算了...\n", game.run("key M", "show"));
            // The Constitution buffer of 100 stays while 长高了 alone is left and reads 0 once it
            // goes. So the season change ends 感冒, and the year change ends 长高了.
            Assert.Equal("感冒x1 长高了x1 100", game.eval(() => buffs() + " " + player.info.Constitution.bufferValue));
            command(game, "season 2");
            Assert.Equal("长高了x1 100", game.eval(() => buffs() + " " + player.info.Constitution.bufferValue));
            command(game, "year 1");
            Assert.Equal(" 0", game.eval(() => buffs() + " " + player.info.Constitution.bufferValue));
        }
    }

    [Fact]
    public void aSkillRisesALevelAtEachThresholdStopsAtItsTopAndDecaysByTheYearsWithoutEnoughPractice()
    {
        using (Game game = play())
        {
            // Level 0 needs 50 experience, so 49 + 1 gives 1:0. Level 1 needs 100, so 99 + 1 gives
            // 2:0. At level 2, adding 1000 stops at 149. Taking 200 from 149 leaves -51, which
            // falls back into level 1's 100 and gives 1:49.
            Assert.Equal("0:49 1:0 1:99 2:0 2:149 1:49", game.eval(() =>
            {
                Skill sk = player.skillManager.getSkill(2002);
                string r = "";
                foreach (int exp in new[] { 49, 1, 99, 1, 1000, -200 })
                {
                    sk.levelObj.addExp(exp);
                    r += " " + sk.level + ":" + sk.currentExp;
                }
                return r.Trim();
            }));
            // level 1 keeps with 20 exp gathered in the year and loses 30 a year short of it; at level 0 nothing decays
            Assert.Equal("1:49 1:19 0:39 0:39", game.eval(() =>
            {
                Skill sk = player.skillManager.getSkill(2002);
                string r = "";
                foreach (int years in new[] { 1, 1, 1, 3 })
                {
                    // A year short of practice takes 30. So 1:49 becomes 1:19, and 19 - 30 = -11
                    // falls into level 0's 50, giving 0:39.
                    sk.onTimeNodeChanged(years);
                    r += " " + sk.level + ":" + sk.currentExp;
                }
                return r.Trim();
            }));
        }
    }

    [Fact]
    public void jumpingRopeFromThePackGivesSkillExperienceLevelsWithTheNoticeAndStarsAndThePracticeOfAYearKeepsIt()
    {
        using (Game game = play())
        {
            // Item 1200 gives the jump-rope action. The tap on x -12, the player's own spot, opens
            // its icon.
            command(game, "item 1200");
            tap(game, -12, -2.3f);
            game.run("wait 0.2", "click ActIcon(Clone)", "wait 5.5");
            // After 5.5 seconds the jumping has reached level 1 with 0 experience, shown with one
            // level-up notice. Meanwhile the think bubble is open and 开心 has stacked to three.
            Assert.Equal("跳绳 True 1:0 开心x3 1", game.eval(() => player.actController.currentAct.data.Name + " "
                + player.thinker.thinkBox.gameObject.activeSelf + " " + skill() + " " + buffs() + " "
                + player.canvas.GetComponentsInChildren<Transform>().Count(t => t.name == "SkillLvUp(Clone)")));
            string screen = game.run("key S", "show");
            Assert.Contains("Skill/Grid/SkillItem(Clone)/UI_Text_SkillName: 运动\n", screen);
            Assert.Contains("image MainGame/GameWorldManager/Player/Canvas/Thinker/ThinkBox: JumpRope\n", screen);
            // Exactly one first-star line shows for the skill's single level.
            Assert.Single(screen.Split('\n'), l => l.Contains("/UI_StarArea/Star1(Clone): Star1"));
            tap(game, 6, -2);
            Assert.Equal("False 1:0", game.run("wait 1") + game.eval(() => player.thinker.thinkBox.gameObject.activeSelf + " " + skill()));
            command(game, "饱食度消耗 0");   // not hungry over the two years, or he dies of it
            command(game, "year 1");
            command(game, "year 2");
            // The skill stood at 1:0. One loss of 30 gives -30, which falls into level 0's 50 and
            // leaves 0:20. The other year step costs nothing.
            Assert.Equal("0:20", game.eval(() => skill()));
        }
    }

    static string skill()
    {
        Skill sk = player.skillManager.getSkill(2002);
        return sk.level + ":" + sk.currentExp;
    }

    [Fact]
    public void theNeighboursChildComesAtNoonPlaysAtTheBedItBringsGreetsThePlayerAndLeavesThroughTheGatewayAtFive()
    {
        using (Game game = play())
        {
            // The player is set to live in and stand in home 1001, the scene npc() reads the bed
            // from.
            game.eval(() => { player.changeHome(1001); GameWorldManager.instance.sceneManager.changeScene(1001); return 0; });   // the home he visits
            command(game, "money 100");
            command(game, "speed 30");
            // At speed 30 an event opens on the way and is answered with its first option, so the
            // world runs on until the child arrives.
            game.run("wait 3.5", "click EventOption(Clone)#1", "click Result/Close", "wait 9.6");
            command(game, "speed 1");
            // Feeling of 400 is the only action listed on the bed while the child is there.
            Assert.Equal("True 小明 嗨！我是小明，住在隔壁。 400", game.run("wait 12") + game.eval(() => npc()));
            game.run("wait 10");
            Assert.Matches("^True 小明 8 跳绳 (我来找你玩啦！|一起跳绳吧！) 400$", game.eval(() => npc(true)));
            command(game, "speed 30");
            game.run("wait 9.7");
            command(game, "speed 1");
            // The trailing " $" matches an empty action list, so the bed's action leaves with the
            // child. The -12 is his position at the gateway.
            Assert.Matches("^False 小明 -12 离开 .* $", game.run("wait 12") + game.eval(() => npc(true)));
        }
    }

    // The child of the timetable: shown, [position, action,] what he said last, and the actions of the bed at home.
    static string npc(bool where = false)
    {
        Npc n = GameWorldManager.instance.characterManager.findNpc(1010);
        Act act = n.actController.currentAct;
        // The position and current action are added only when where is true; an idle child shows
        // "-". The bed is the goods of id 2010 and index 1 in scene 1001.
        return n.gameObject.activeSelf + " " + n.name + " " + (where ? Mathf.RoundToInt(n.transform.position.x) + " " + (act == null ? "-" : act.data.Name) + " " : "")
            + n.uiSpeakText.text + " "
            + string.Join(",", GameWorldManager.instance.sceneManager.findScene(1001).findGoods(2010, 1).actionIDList.Select(i => i.ToString()).ToArray());
    }

    [Fact]
    public void sayOpensTheSpeechFrameForAWhileAndThinkOpensTheBubbleOfAKnownPictureUntilThinkCloses()
    {
        using (Game game = play())
        {
            // The frame is read in the same run as the command, before any wait, since it closes
            // within a second.
            Assert.Contains("Player/Canvas/SpeakFrame/Text: 你好\n", game.run("type Command say 你好", "show"));
            Assert.DoesNotContain("SpeakFrame", game.run("wait 1", "show"));
            command(game, "think JumpRope");
            Assert.Equal("True JumpRope", game.eval(() => player.thinker.thinkBox.gameObject.activeSelf + " " + player.thinker.thinkImage.sprite.name));
            // A bare "think" leaves the bubble as it was; only "think Nothing" closes it.
            command(game, "think");
            command(game, "think Nothing");
            Assert.False(game.eval(() => player.thinker.thinkBox.gameObject.activeSelf));
        }
    }

    // A tap on a point of the world where the camera shows it now.
    static void tap(Game game, float x, float y)
    {
        // The world point goes into eval as a float array and comes back as screen x and y under
        // the current camera, so the tap lands on that point wherever the camera has moved.
        game.run("tap " + game.eval((float[] p) =>
        {
            Vector3 s = Camera.main.WorldToScreenPoint(new Vector3(p[0], p[1], 0));
            return s.x + " " + s.y;
        }, new[] { x, y }));
    }
}
