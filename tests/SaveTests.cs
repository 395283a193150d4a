/*
 * Drives the game through its host, where Game.start opens the Main scene on a save folder, run
 * plays scripted commands and returns the screen text, and eval runs a lambda inside the game and
 * hands back its result. newFolder and save give a test a fresh folder and the path of its
 * data.sav. newGame starts a game there with its narration and guide off, adds a hook that appends
 * exception messages to s_log, and clicks NewGame. world and asides read state through eval, so a
 * world captured before a restart can be compared with the one Continue brings back. Each test
 * given a folder deletes it at its end.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The save as the host runs the game: written on the game's own occasions, taken back by Continue after a restart,
// a save that does not load; the way back to the title; the end of a life; the narrations of the years. Each game
// runs in a domain of its own; a save folder is kept over the games of a test.
public class SaveTests
{
    /// <summary>
    /// Filled by the handler that newGame adds and read back through eval, so the value checked is
    /// the one inside the running game; the end-of-life test expects it to stay empty.
    /// </summary>
    static string s_log = "";

    static string newFolder()
    {
        // The random file name keeps folders of different tests apart; Save is created up front so
        // that save() points into an existing directory.
        string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Path.GetRandomFileName());
        Directory.CreateDirectory(Path.Combine(folder, "Save"));
        return folder;
    }

    static string save(string folder)
    {
        return Path.Combine(folder, "Save", "data.sav");
    }

    // A new game without its narration and guide; the exceptions the game logs go to s_log.
    static Game newGame(string folder)
    {
        // The two settings are turned off before NewGame is clicked so that the new game starts
        // without them; only LogType.Exception messages reach s_log, and other log types are
        // dropped.
        Game game = Game.start("Main", folder);
        game.eval(() =>
        {
            MainGame.instance.OnOffTextList = false;
            MainGame.instance.setNewGameGuideEnabled(false);
            Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Exception) s_log += message + "\n"; };
            // eval must return a value, so the lambda ends with a dummy 0.
            return 0;
        });
        // The half second lets the new game come up before the caller sends its commands.
        game.run("click NewGame", "wait 0.5");
        return game;
    }

    // What a save keeps: the scene and the player's place, the clock, attributes, money, pack, buffs, skills and event
    // counts, the NPCs, and each scene's lights, floor items and goods' packs.
    static string world(Game game)
    {
        // Everything is joined into one string, so a single differing field fails an equality
        // check. Items read as name, count, "@" and durability, so an item X with count 2 and
        // durability 100 gives "X2@100". Lists and dictionaries are written in their enumeration
        // order, so two worlds match only if they enumerate in the same order.
        return game.eval(() =>
        {
            GameWorldManager w = GameWorldManager.instance;
            Player p = w.player;
            GameWorldManager.GameTime t = w.gameTime;
            System.Func<GoodsPack, string> pack = k => string.Join(",", k.itemList.Select(i => i.itemName + i.count + "@" + i.durability).ToArray());
            return string.Join(" ", w.sceneManager.currentScene.name, p.transform.position, t.year, t.season, t.day, t.hour, t.minute,
                p.info.Age.value, p.money, p.info.Constitution.value, pack(p.goodsPack),
                string.Join(",", p.buffController.buffs.Select(b => b.tblData.Name + b.count + ":" + b.timer).ToArray()),
                string.Join(",", p.skillManager.skillDict.Values.Select(k => k.skillName + k.currentExp).ToArray()),
                string.Join(",", p.flagData.eventCount.Select(e => e.Key + ":" + e.Value.count).ToArray()),
                string.Join(",", w.characterManager.npcList.Select(n => n.name + n.info.EI).ToArray()),
                string.Join("|", w.sceneManager.scenes.Values.Select(s => s.name + ":" + s.GetComponent<LightManager>().powerOnLightData + " "
                    + pack(s.goodsPack) + " " + string.Join(" ", s.goods.Select(g => g.uId + ":" + pack(g.goodsPack)).ToArray())).ToArray()));
        });
    }

    static int asides(Game game)
    {
        // Counts the narrations still open; the tests expect 0 once all of them have been clicked
        // away.
        return game.eval(() => GameWorldManager.instance.gameAsideCount);
    }

    [Fact]
    public void theGameSavesOnEachActionsStartAndEndAtEachSeasonAndAtQuit()
    {
        string folder = newFolder();
        using (Game game = newGame(folder))
        {
            Assert.False(File.Exists(save(folder)));
            game.run("type Command item 1003", "type Command 饱食度 203");   // a ball: playing stops when hunger is down to 200
            // The player's position, raised half a unit, is turned into screen pixels and passed
            // as "x y" to tap.
            game.run("tap " + game.eval(() =>                           // a tap on the player: his items' actions
            {
                Vector3 s = Camera.main.WorldToScreenPoint(GameWorld.Player.transform.position + new Vector3(0, 0.5f, 0));
                return s.x + " " + s.y;
            }), "click ActIcon(Clone)");
            Assert.Contains("<item id=\"1003\" ", File.ReadAllText(save(folder)));
            // The file is removed so that the next existence check proves a second save, written
            // when the action ends.
            File.Delete(save(folder));
            // Four and a half seconds are enough for hunger to fall from 203 to 200 and end the
            // act, as the next assertion checks.
            game.run("wait 4.5");
            Assert.True(game.eval(() => GameWorldManager.instance.player.actController.currentAct == null));
            Assert.True(File.Exists(save(folder)));
            // Setting the season saves; quit then saves money 40.
            game.run("type Command season 1");
            Assert.Contains(" season=\"1\" ", File.ReadAllText(save(folder)));
            game.run("type Command money 40", "quit");
            Assert.Contains("<金钱 static=\"40\" ", File.ReadAllText(save(folder)));
        }
        Directory.Delete(folder, true);
    }

    [Fact]
    public void exitAndTheSaveButtonSaveAndGoBackToTheTitleWhoseContinueBringsTheWorldBackAfterARestart()
    {
        string folder = newFolder();
        string before;
        using (Game game = newGame(folder))
        {
            // These commands move many parts of the world off their new-game values, so that
            // world() has something to compare in each field.
            game.run("type Command scene 2", "wait 2", "type Command hour 20", "type Command age 5", "type Command money 50",
                "type Command 体质 300", "type Command item 1003", "type Command item 1001", "type Command item ~ 1001",
                "type Command buff 3", "type Command 阅读 30", "wait 0.5");
            game.eval(() =>                                             // (a new game's chances are the same in each test)
            {
                foreach (Npc n in GameWorldManager.instance.characterManager.npcList) n.info.EI = 7;
                GameWorld.Player.flagData.eventCount["1"] = new CharacterFlagData.EventTriggerCount(2);
                // The assignment's value is returned only because eval needs a result; zeroing the
                // seconds keeps the clock comparable after loading.
                return GameWorldManager.instance.gameTime.second = 0;
            });
            before = world(game);
            Assert.Contains("Store:0,", before);                        // the lights of the evening
            // Exit saves and returns to the title, which now offers Continue.
            string screen = game.run("type Command exit", "show");
            Assert.StartsWith("stage: GameStartupStage\n", screen);
            Assert.Contains("GameStartupUI/Continue\n", screen);
            // The world is continued, changed to money 70, and then saved with SaveBtn, which
            // overwrites the exit save.
            game.run("click Continue", "type Command money 70");
            Assert.Contains("GameStartupUI/Continue\n", game.run("click SaveBtn", "show"));
        }
        // A second start on the same folder stands for a restart, with nothing kept in memory from
        // the first game.
        using (Game game = Game.start("Main", folder))
        {
            game.run("click Continue");
            // Only the money should differ; the Replace assumes " 50 " appears in the string only
            // as the money field.
            Assert.Equal(before.Replace(" 50 ", " 70 "), world(game));
        }
        Directory.Delete(folder, true);
    }

    [Fact]
    public void aSaveCutShortStartsANewGameWithoutAnythingOfTheSave()
    {
        string folder = newFolder();
        using (Game game = newGame(folder))
            game.run("type Command item 1003", "type Command item ~ 1003", "type Command season 2", "type Command exit");
        string text = File.ReadAllText(save(folder));
        Assert.Contains("<scenePackData num=\"1\">", text);           // the ball lies at home
        // Dropping the last 20 characters leaves the save file incomplete.
        File.WriteAllText(save(folder), text.Substring(0, text.Length - 20));
        using (Game game = Game.start("Main", folder))
        {
            string screen = game.run("click Continue", "show");
            Assert.StartsWith("stage: GameSceneStage\n", screen);
            Assert.Contains(": 你三岁了。\n", screen);                     // the narration of a new game
            // A season of 0 and no floor items in any scene show that nothing from the broken save
            // came through.
            Assert.Equal("0 0", game.eval(() => GameWorldManager.instance.gameTime.season + " " +
                GameWorldManager.instance.sceneManager.scenes.Values.Sum(s => s.goodsPack.itemList.Count)));
            Assert.False(File.Exists(save(folder)));
        }
        Directory.Delete(folder, true);
    }

    [Fact]
    public void atTwelveAtNoSurvivalAndOnDiedTheLifeEndsWithItsNarrationTheSaveGoesAndTheTitleHasNoContinue()
    {
        string folder = newFolder();
        // Each pair is a command that ends a life and a line its end screen must show; the three
        // games share one folder, each starting from the state the one before it left.
        foreach (string[] end in new[] {
            new[] { "age 12", "/Text(Clone): 你十二岁了。\n" },
            new[] { "生命值 0", "/Cause: 饥饿\n" },
            new[] { "died 车祸", "/Cause: 车祸\n" } })
            using (Game game = newGame(folder))
            {
                game.run("type Command 饱食度 0", "type Command season 1");   // a save; the season's narration is up
                Assert.True(File.Exists(save(folder)));
                string screen = game.run("type Command " + end[0], "wait 0.1", "show");
                Assert.StartsWith("stage: GameStartupStage\n", screen);
                Assert.DoesNotContain("Continue", screen);
                Assert.Contains(end[1], screen);
                // The age 12 end is skipped here because that player is no longer 3.
                if (end[0] != "age 12") Assert.Contains("/Age: 3 岁\n", screen);
                Assert.False(File.Exists(save(folder)));
                // The taps on the screen centre dismiss the end screen, after which no narration
                // may remain and no exception may have been logged.
                game.run("tap 960 540", "tap 960 540", "wait 2");
                Assert.DoesNotContain("Aside", game.run("show"));
                Assert.Equal(0, asides(game));
                Assert.Equal("", game.eval(() => s_log));
            }
        Directory.Delete(folder, true);
    }

    [Fact]
    public void aNewYearNarratesTheSeasonAndTheBirthdayWhileTheClockStandsUntilItIsClickedAway()
    {
        // A null folder is passed because this test reads nothing from disk.
        using (Game game = newGame(null))
        {
            // Eight seconds lets the new year's narration come up with its season and birthday
            // lines.
            string screen = game.run("type Command year 1", "wait 8", "show");
            foreach (string s in new[] { "Season: 春\n", "Age: 你4岁了\n", "AgeText: 4岁了，又长大了一些。\n" })
                Assert.Contains("TimeUpdateAside(Clone)/AsideCurtain/" + s, screen);
            System.Func<string> clock = () => game.eval(() => GameWorldManager.instance.gameTime.hour + ":" + GameWorldManager.instance.gameTime.minute);
            string time = clock();
            // While the narration is shown, three seconds must leave hour and minute unchanged.
            game.run("wait 3");
            Assert.Equal(time, clock());
            game.run("tap 960 540", "wait 2");
            Assert.DoesNotContain("TimeUpdateAside", game.run("show"));
            Assert.Equal(0, asides(game));
            // Once the narration is gone, the same wait must move the clock.
            game.run("wait 3");
            Assert.NotEqual(time, clock());
        }
    }
}
