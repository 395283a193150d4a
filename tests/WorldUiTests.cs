using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The narration curtains and the clicks of the UI, as the host's pointer sends them.
public class WorldUiTests
{
    /// <summary>
    /// These statics are the copies in the game's domain, where the eval code runs.
    /// </summary>
    static string s_log = "";
    static int s_ended;

    // The texts of the narration on screen with their alpha, and the asides that hold the world's time.
    static string narration()
    {
        GameAside aside = Object.FindObjectOfType<GameAside>();
        // The aside is destroyed once it ends.
        if (aside == null) return "ended " + s_ended;
        // Alpha is rounded so a text is either hidden (0) or shown (1).
        return string.Join(" ", aside.GetComponentsInChildren<Text>().Select(t => t.text + ":" + Mathf.Round(t.color.a)).ToArray())
            + " asides " + GameWorldManager.instance.gameAsideCount;
    }

    // The opening narration with the world whose time it holds; its end counts in s_ended.
    static GameAside newAside()
    {
        // A bare game has no scene, so the world whose time the aside holds is built here by hand.
        GameObject world = new GameObject("GameWorldManager");
        new GameObject("MainLightAudioPlayer").AddComponent<AudioPlayer>().transform.SetParent(world.transform);
        world.AddComponent<GameWorldManager>().system = new GameWorldManager.SystemConfig();
        GameAside aside = Object.Instantiate(Resources.Load<GameAside>("Prefabs/GameElement/GameAside"));
        aside.registerAsideEvent(() => s_ended++);
        return aside;
    }

    [Fact]
    public void aNarrationPlaysItsTextsInTurnThenEachCurtainLeavesOnAClickAndItEndsOnce()
    {
        using (Game game = Game.bare())
        {
            game.eval(() =>
            {
                newAside().start();
                return 0;
            });
            game.run("wait 2");
            // At 2 s only the first text is shown; by 10 s the second has faded in.
            Assert.Equal("你三岁了。:1 家里的人都很忙。:0 asides 1", game.eval(() => narration()));
            game.run("wait 8");
            Assert.Equal("你三岁了。:1 家里的人都很忙。:1 asides 1", game.eval(() => narration()));
            game.run("tap 960 540", "wait 2", "tap 960 540");
            Assert.Equal("照顾好自己，长大吧。:1 asides 1", game.eval(() => narration()));
            game.run("tap 960 540");
            // The count drops to 0 when the last curtain leaves, before the end is reported.
            Assert.Equal("照顾好自己，长大吧。:1 asides 0", game.eval(() => narration()));
            game.run("wait 2", "tap 960 540", "wait 1");
            // The end event runs once.
            Assert.Equal("ended 1", game.eval(() => narration()));
        }
    }

    // A curtain whose data has no text is left out; the curtains after it still leave in turn and the narration ends once.
    [Fact]
    public void aNarrationLeavesOutACurtainWithoutTextsAndStillEndsOnce()
    {
        using (Game game = Game.bare())
        {
            game.eval(() =>
            {
                GameAside aside = newAside();
                // A curtain with no texts is inserted second.
                aside.asideCurtainDataList.Insert(1, new GameAside.AsideCurtainData { asideTextList = new List<GameAside.AsideTextData>() });
                aside.start();
                return 0;
            });
            game.run("wait 10", "tap 960 540", "wait 2", "tap 960 540", "tap 960 540");
            Assert.Equal("照顾好自己，长大吧。:1 asides 0", game.eval(() => narration()));
            game.run("wait 2");
            Assert.Equal("ended 1", game.eval(() => narration()));
        }
    }

    // A mover's callback at half its way runs when half the way is gone, going to its end and coming back.
    [Fact]
    public void aMoverCallsBackAtHalfItsWayThereAndBack()
    {
        using (Game game = Game.bare())
        {
            game.eval(() =>
            {
                UI_Mover mover = new GameObject("Mover").AddComponent<UI_Mover>();
                mover.to = new Vector3(100, 0, 0);
                mover.totalTime = 1;
                // Half of 1 s is half of the way, x 50 of 100. The false flag fires going out, and
                // the true flag fires coming back.
                mover.register(() => s_log += "there " + Mathf.Round(mover.transform.localPosition.x) + " ", 0.5f, false);
                mover.register(() => s_log += "back " + Mathf.Round(mover.transform.localPosition.x), 0.5f, true);
                mover.goTo();
                return 0;
            });
            game.run("wait 1.5");
            game.eval(() => { Object.FindObjectOfType<UI_Mover>().goBack(); return 0; });
            game.run("wait 1.5");
            Assert.Equal("there 50 back 50", game.eval(() => s_log));
        }
    }

    [Fact]
    public void aClickOnAListenersObjectRunsItsDownUpAndClick()
    {
        using (Game game = Game.bare())
        {
            game.eval(() =>
            {
                EventTriggerListener listener = EventTriggerListener.Get(new GameObject("Button"));
                listener.onDown += () => s_log += "down ";
                listener.onUp += () => s_log += "up ";
                listener.onClick = () => s_log += "click";
                return 0;
            });
            game.run("click Button");
            // The order is down, then up, then click.
            Assert.Equal("down up click", game.eval(() => s_log));
        }
    }
}
