using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The narration curtains and the clicks of the UI, as the host's pointer sends them.
public class WorldUiTests
{
    static string s_log = "";
    static int s_ended;

    // The texts of the narration on screen with their alpha, and the asides that hold the world's time.
    static string narration()
    {
        GameAside aside = Object.FindObjectOfType<GameAside>();
        if (aside == null) return "ended " + s_ended;
        return string.Join(" ", aside.GetComponentsInChildren<Text>().Select(t => t.text + ":" + Mathf.Round(t.color.a)).ToArray())
            + " asides " + GameWorldManager.instance.gameAsideCount;
    }

    [Fact]
    public void aNarrationPlaysItsTextsInTurnThenEachCurtainLeavesOnAClickAndItEndsOnce()
    {
        using (Game game = Game.bare())
        {
            game.eval(() =>
            {
                GameObject world = new GameObject("GameWorldManager");
                new GameObject("MainLightAudioPlayer").AddComponent<AudioPlayer>().transform.SetParent(world.transform);
                world.AddComponent<GameWorldManager>().system = new GameWorldManager.SystemConfig();
                GameAside aside = Object.Instantiate(Resources.Load<GameAside>("Prefabs/GameElement/GameAside"));
                aside.registerAsideEvent(() => s_ended++);
                aside.start();
                return 0;
            });
            game.run("wait 2");
            Assert.Equal("你三岁了。:1 家里的人都很忙。:0 asides 1", game.eval(() => narration()));
            game.run("wait 8");
            Assert.Equal("你三岁了。:1 家里的人都很忙。:1 asides 1", game.eval(() => narration()));
            game.run("tap 960 540", "wait 2", "tap 960 540");
            Assert.Equal("照顾好自己，长大吧。:1 asides 1", game.eval(() => narration()));
            game.run("tap 960 540");
            Assert.Equal("照顾好自己，长大吧。:1 asides 0", game.eval(() => narration()));
            game.run("wait 2", "tap 960 540", "wait 1");
            Assert.Equal("ended 1", game.eval(() => narration()));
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
            Assert.Equal("down up click", game.eval(() => s_log));
        }
    }
}
