using UnityEngine;
using Xunit;

public class WorldUiTests
{
    static string s_log = "";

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
