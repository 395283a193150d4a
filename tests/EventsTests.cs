using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Random events, buffs, skills, the people of the world, thinking and speech, as the host runs the game (the Main
// scene, a new game past its narration and guide, the user's commands).
public class EventsTests
{
    // A new game in its first scene, the world's time running.
    static Game play()
    {
        Game game = Game.start();
        game.run("click NewGame", "wait 1", "click AsideCurtain(Clone)", "click AsideCurtain(Clone)", "wait 2",
            "click AsideCurtain(Clone)", "click AsideCurtain(Clone)", "wait 6", "click Page1", "wait 1", "click Page2",
            "wait 1", "click Page3", "wait 1");
        return game;
    }

    static string command(Game game, string text)
    {
        return game.run("type Command " + text, "wait 0.1");
    }

    static Player player { get { return GameWorldManager.instance.player; } }
    static GameEventManager events { get { return GameWorldManager.instance.eventManager; } }

    // The buffs on the player: name x count.
    static string buffs()
    {
        return string.Join(" ", player.buffController.buffs.Select(b => b.tblData.Name + "x" + b.count).ToArray());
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
            Assert.Equal("07:00 True 500", game.eval(() => GameWorldManager.instance.gameTime.hour.ToString("00") + ":"
                + GameWorldManager.instance.gameTime.minute.ToString("00") + " " + events.onEvent + " " + player.info.Feeling.value));
            // the second option's condition fails: a tap on it does nothing
            Assert.DoesNotContain("Event/Result", game.run("tap 960 300", "show"));
            screen = game.run("tap 960 390", "show");
            Assert.Contains("Event/Result/Story: 新的一天开始了，精神饱满。\n", screen);
            game.run("click Result/Close", "wait 1");
            Assert.Equal("False 650 精神饱满x1 1", game.eval(() => events.onEvent + " " + player.info.Feeling.value + " " + buffs()
                + " " + events.getTriggerCount("1")));
            // a day later at the same hour: its count is used up
            command(game, "season 1");
            Assert.Equal("False 1", game.run("wait 1") + game.eval(() => events.onEvent + " " + events.getTriggerCount("1")));
        }
    }

    [Fact]
    public void thePocketMoneyEventWaitsForItsConditionAndTheCooldownAndTheCommandLineOpensAnEventById()
    {
        using (Game game = play())
        {
            // money under 10 but the cooldown of the start runs: no event
            Assert.Equal("True False", game.eval(() => (events.CDTimer > 1000) + " " + events.onEvent));
            game.run("wait 10");
            Assert.False(game.eval(() => events.onEvent));
            game.eval(() => { events.clear(); return 0; });
            game.run("wait 10");
            Assert.Contains("Event/Main/Name: 零花钱\n", game.run("show"));
            game.run("tap 960 390", "click Result/Close", "wait 1");
            Assert.Equal("10 True 1", game.eval(() => player.money + " " + (events.CDTimer > 0) + " " + events.getTriggerCount("2")));
            // in the cooldown with no money again: no event; an unknown id opens nothing, a known one opens at once
            command(game, "money 0");
            command(game, "event 99");
            game.run("wait 10");
            Assert.False(game.eval(() => events.onEvent));
            command(game, "event 2");
            Assert.Contains("Event/Main/Name: 零花钱\n", game.run("wait 0.1", "show"));
        }
    }

    [Fact]
    public void anEventsSceneTimeAndConditionsAreCheckedWhenItComesAndItsProbabilityFollowsItsWeight()
    {
        using (Game game = play())
        {
            Assert.Equal("1 0.5", game.eval(() => events.eventDataDict["1"].probability + " " + events.eventDataDict["2"].probability));
            // a pushed event opens only while its time, scene and conditions hold
            Assert.Equal("False True", game.eval(() =>
            {
                events.pushEvent("1");
                events.update(0);
                bool early = events.onEvent;
                GameWorldManager.instance.gameTime.hour = 7;
                events.pushEvent("1");
                events.update(0);
                return early + " " + events.onEvent;
            }));
            Assert.Equal("False", game.eval(() =>
            {
                events.clear();
                player.changeHome(1002);
                events.pushEvent("1");
                events.update(0);
                return events.onEvent.ToString();
            }));
            Assert.Equal("False True", game.eval(() =>
            {
                player.money = 10;
                events.pushEvent("2");
                events.update(0);
                bool rich = events.onEvent;
                player.money = 9;
                events.pushEvent("2");
                events.update(0);
                return rich + " " + events.onEvent;
            }));
        }
    }
}
