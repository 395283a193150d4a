using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// In the world, as the host runs it: walking, the clock, travel over the world map, the game screen and the
// command line; then the rules of the walk graph and of the clock.
public class WorldTests
{
    /// <summary>
    /// Code passed to eval runs in the game's domain, so this static there is the game's copy, not
    /// this one.
    /// </summary>
    static string s_log;

    static string eval(Game game, string what)
    {
        return game.eval((string w) =>
        {
            GameWorldManager world = GameWorldManager.instance;
            GameSceneUI2 ui = MainGame.instance.GetComponentInChildren<GameSceneStage>().gameUI;
            switch (w)
            {
                case "player": return world.sceneManager.currentScene.name + " " + world.player.transform.position;
                // Minutes since the start of the season. For example, season 1 at 00:00 gives
                // 1440. The day is not counted.
                case "minutes": return (world.gameTime.season * 1440 + world.gameTime.hour * 60 + world.gameTime.minute).ToString();
                case "tips": return string.Join("|", ui.uiTips.GetComponentsInChildren<Text>(true).Select(t => t.text).ToArray());
                // Any other key: whether the map is open, and the scene curtain's alpha.
                default: return ui.uiMap.gameObject.activeSelf + " " + ui.uiSceneCurtain.color.a;
            }
        }, what);
    }

    static int minutes(Game game)
    {
        return int.Parse(eval(game, "minutes"));
    }

    // A tap on a point of the world where the camera shows it now.
    static void tap(Game game, float x, float y)
    {
        // The screen point is worked out inside the game, where the camera is.
        game.run("tap " + game.eval((float[] p) =>
        {
            Vector3 s = Camera.main.WorldToScreenPoint(new Vector3(p[0], p[1], 0));
            return s.x + " " + s.y;
        }, new[] { x, y }));
    }

    [Fact]
    public void aTapOnTheGroundWalksThroughTheDoorAndUpTheStairsButATapOnTheScreenDoesNot()
    {
        using (Game game = Game.newGame())
        {
            tap(game, 6, -2);
            game.run("wait 6");
            // The tap was at y -2, but the player stays on the ground line at -2.5.
            Assert.EndsWith(" (6.0, -2.5, 0.0)", eval(game, "player"));
            game.run("tap 58 768", "wait 3");   // the hunger icon, over the ground left of the player
            Assert.EndsWith(" (6.0, -2.5, 0.0)", eval(game, "player"));
            Assert.Contains("当前状态", eval(game, "tips"));
            // Scene 1003 has the door and the stairs the walk must cross.
            game.eval(() => { GameWorldManager.instance.sceneManager.changeScene(1003); return 0; });
            tap(game, -8, 2.5f);                // upstairs: from the gateway over the door at -4 and up the stairs at 8
            game.run("wait 12");
            Assert.Equal("Home1003 (-8.0, 2.0, 0.0)", eval(game, "player"));
        }
    }

    [Fact]
    public void theClockRunsAMinuteASecondStopsInThePauseAndTheSeasonNarrationAndSpeedsUp()
    {
        using (Game game = Game.newGame())
        {
            int m = minutes(game);
            game.run("wait 10");
            // One game minute per second, with one minute of slack either way for frame timing.
            Assert.InRange(minutes(game) - m, 9, 11);
            m = minutes(game);
            game.run("key Escape", "wait 10", "key F2");   // the settings pause the world; no speed-up then
            Assert.Equal(m, minutes(game));
            game.run("key Escape", "drag 1842 78 1842 78"); // the hour button held a third of a second
            // Holding the hour button speeds the clock up: 20 to 25 minutes pass in a third of a
            // second.
            Assert.InRange(minutes(game) - m, 20, 25);
            game.run("type Command hour 20", "wait 1");
            // At 20:00 the dial shows night, the night music plays, and the main light is on.
            Assert.Equal("Night Bgm_Night True", game.eval(() => MainGame.instance.GetComponentInChildren<UI_DialPlate>().mainImg.sprite.name
                + " " + MainGame.instance.GetComponent<AudioSource>().clip.name + " " + (GameWorldManager.instance.mainLightValue > 0)));
            game.run("type Command hour 23", "type Command minute 59", "key F2");
            m = minutes(game);                                  // over midnight: summer
            // Passing midnight moves the season on, so the count starts again near 1440.
            Assert.InRange(m, 1440, 1442);
            Assert.Contains("TimeUpdateAside(Clone)/AsideCurtain/Season: 夏\n", game.run("wait 11", "show"));
            // While the season narration shows, the clock stands.
            Assert.Equal(m, minutes(game));
            game.run("click AsideCurtain", "wait 3");          // the narration leaves, the world goes on
            Assert.InRange(minutes(game) - m, 2, 4);
        }
    }

    [Fact]
    public void theMapTakesThePlayerOverTheRoadToAnotherSceneOnceHeMayGoThere()
    {
        using (Game game = Game.newGame())
        {
            game.run("key M");
            // With only the home scene open to the player, the map does not open.
            Assert.StartsWith("False", eval(game, "map"));     // only his home: the map stays shut
            game.eval(() => GameWorldManager.instance.player.addScene(2));
            game.run("wait 0.1", "key M", "click Store");
            int m = minutes(game);
            game.run("click MoveBtn", "wait 0.5");
            // On the road the map is shut and the curtain is fully dark.
            Assert.Equal("False 1", eval(game, "map"));
            Assert.StartsWith("OnTheRoad ", eval(game, "player"));
            game.run("wait 1");
            Assert.Equal("Store (-12.0, -2.5, 0.0)", eval(game, "player"));
            Assert.Equal("False 0", eval(game, "map"));
            // The trip costs about an hour of game time.
            Assert.InRange(minutes(game) - m, 60, 65);
        }
    }

    [Fact]
    public void theGameScreenShowsAgeTimeAttributesNeedsAndBuffsWithTheirTipsAndOpensItsPanels()
    {
        using (Game game = Game.newGame())
        {
            string screen = game.run("type Command buff 3", "type Command 体质 3000", "wait 0.1", "show");
            foreach (string s in new[] { "Age: 3岁\n", "Season: 春\n", "Time: 05:", "Constitution: 1\n", "BuffBtnGroup/饥饿\n" })
                Assert.Contains(s, screen);
            Assert.Equal(4, game.eval(() => MainGame.instance.GetComponentInChildren<GameSceneStage>().gameUI.uiConstitutionStar.transform.childCount));
            foreach (string[] press in new[] { new[] { "饥饿", "肚子饿了" }, new[] { "Wisdom", "智慧值" }, new[] { "NeedSleep", "睡眠" } })
            {
                game.run("click " + press[0]);
                Assert.Contains(press[1], eval(game, "tips"));
            }
            game.run("key S", "key B", "click SettingBtn");  // no skill yet: its button is off
            Assert.Equal("False True True", game.eval(() =>
            {
                GameSceneUI2 ui = MainGame.instance.GetComponentInChildren<GameSceneStage>().gameUI;
                return ui.uiSkill.gameObject.activeSelf + " " + ui.uiPack.gameObject.activeSelf + " " + MainGame.instance.gameSetting.opened;
            }));
        }
    }

    [Fact]
    public void aTipShowsWhileItsIconIsHeldAndATapAnywhereInsideAButtonHitsThatButton()
    {
        using (Game game = Game.newGame())
        {
            Assert.Contains("GameSceneUI/Tips/Text(Clone): 饱食度\n", game.run("tap 58 768 down", "show"));
            Assert.DoesNotContain("GameSceneUI/Tips/", game.run("tap 58 768 up", "show"));
            string screen = game.run("tap 1790 985", "show");  // the lower left corner of SettingBtn, just above SaveBtn
            Assert.StartsWith("stage: GameSceneStage\n", screen);
            Assert.Contains("slider GameSetting(Clone)/Bgm: ", screen);
        }
    }

    [Fact]
    public void eachCommandDoesItsJobAndAnUnknownOneOrABadArgumentChangesNothing()
    {
        using (Game game = Game.newGame())
        {
            // Time is stopped so that two readings of the state can be compared.
            game.run("type Command speed 0");   // the world's time stands
            System.Func<string> state = () => game.eval(() =>
            {
                Player p = GameWorldManager.instance.player;
                GameWorldManager.GameTime t = GameWorldManager.instance.gameTime;
                return string.Join(" ", p.info.Age.value, p.money, t.season, t.hour, t.minute, p.info.Constitution.value,
                    GameWorldManager.instance.system.rate_gameTime, p.goodsPack.itemList.Count, p.buffController.buffs.Count(),
                    GameWorldManager.instance.sceneManager.currentScene.name, p.uiSpeakText.text);
            });
            string before = state();
            // The commands are an unknown name, a non-number, an unknown scene, an unknown item
            // and an unknown buff; none may change anything.
            game.run("type Command foo 1", "type Command hour abc", "type Command scene 999", "type Command item 9999", "type Command buff 99");
            Assert.Equal(before, state());
            game.run("type Command age 5", "type Command money 50", "type Command season 2", "type Command hour 20",
                "type Command minute 30", "type Command 体质 300", "type Command item 1001", "type Command buff 3", "type Command say 你好",
                "type Command speed 10");
            // The minute is 3x because speed 10 is set after minute 30. The player may be in any
            // of the home scenes.
            Assert.Matches("^5 50 2 20 3[0-9] 300 10 1 1 Home100[123] 你好$", state());
            game.run("type Command scene 2", "wait 2");
            Assert.Contains(" Store ", state());
            // Exit in the game returns to the title; it does not end the program.
            Assert.Contains("stage: GameStartupStage\n", game.run("type Command exit", "show"));
        }
    }

    [Fact]
    public void theWalkGraphGoesOverAStairAClosedDoorBlocksItAndALoneRoadHasNoRoute()
    {
        using (Game game = Game.bare())
            Assert.Equal("(-8.0, 0.0, 0.0) (4.0, 0.0, 0.0) (0.0, 4.0, 0.0) (-8.0, 4.0, 0.0)|none|none", game.eval(() =>
            {
                Map map = Map.instance;
                map.addMainPathByLine(new Vector2(-10, 0), new Vector2(10, 0));   // the ground
                map.addMainPathByLine(new Vector2(-10, 4), new Vector2(0, 4));    // upstairs
                map.addMainPathByLine(new Vector2(0, 4), new Vector2(4, 0));      // the stairs
                map.addMainPathByLine(new Vector2(20, 0), new Vector2(30, 0));    // a road of its own
                System.Func<float, float, float, float, string> route = (x0, y0, x1, y1) =>
                {
                    // The end nodes are taken out again after each route, so the graph keeps its
                    // roads.
                    Map.Node a = map.addSingleNode(new Vector2(x0, y0)), b = map.addSingleNode(new Vector2(x1, y1));
                    Vector3[] points;
                    bool found = map.getShortestPathPoints(a, b, out points, Vector2.zero);
                    map.removeSingleNode(a);
                    map.removeSingleNode(b);
                    return found ? string.Join(" ", points.Select(p => p.ToString()).ToArray()) : "none";
                };
                // The first route runs (-8,0) to (4,0), up the stairs to (0,4), then to (-8,4).
                // The lone road gives none.
                string s = route(-8, 0, -8, 4) + "|" + route(-8, 0, 25, 0);
                map.addSingleNode(new Vector2(-5, 0), true);                     // a closed door at -5 .. -4
                map.addSingleNode(new Vector2(-4, 0), true);
                // The closed door cuts the ground between the start and the stairs, so there is no
                // route.
                return s + "|" + route(-8, 0, -8, 4);
            }));
    }

    // The walk graph after changes: a road with a node put on it and taken away again is removed whole, and a road that
    // crosses one and begins at the end of another leads on from there over its own part.
    [Fact]
    public void aRoadWithANodeTakenAwayIsRemovedWholeAndARoadBeginningAtAnothersEndLeadsOnOverItsOwnPart()
    {
        using (Game game = Game.bare())
            Assert.Equal("0 0|(15.0, 5.0, 0.0) (10.0, 0.0, 0.0) (5.0, 0.0, 0.0) (5.0, 5.0, 0.0)", game.eval(() =>
            {
                Map map = Map.instance;
                map.addMainPathByLine(new Vector2(0, 0), new Vector2(10, 0));
                map.removeSingleNode(map.addSingleNode(new Vector2(5, 0)));
                map.removeMainPathByLine(new Vector2(0, 0), new Vector2(10, 0));
                // Taking the node away and then the road leaves no path and no node at all.
                string s = map.paths.Count + " " + map.nodes.Count + "|";
                map.addMainPathByLine(new Vector2(5, -5), new Vector2(5, 5));
                map.addMainPathByLine(new Vector2(10, 0), new Vector2(15, 5));
                map.addMainPathByLine(new Vector2(10, 0), new Vector2(0, 0));     // across the first, from the end of the second
                Vector3[] points;
                // The route runs (15,5), (10,0), (5,0), (5,5): the third road leads on from (10,0)
                // to where it crosses the first at (5,0).
                bool found = map.getShortestPathPoints(map.nodes[new Vector2(15, 5)], map.nodes[new Vector2(5, 5)], out points, Vector2.zero);
                return s + (found ? string.Join(" ", points.Select(p => p.ToString()).ToArray()) : "none");
            }));
    }

    // A walk that cannot be made starts nothing: to a point off every road, its call on arrival is dropped, not made when
    // an earlier walk ends; a walk of a single point ends there at once.
    [Fact]
    public void aWalkOffTheRoadsStartsNothingAndAWalkOfOnePointEndsThereAtOnce()
    {
        using (Game game = Game.newGame())
        {
            Assert.False(game.eval(() =>
            {
                Player p = GameWorld.Player;
                s_log = "";
                // This first walk is still going when the second is asked for.
                p.moveTo(p.transform.position + new Vector3(3, 0, 0));
                // y -100 is off every road, so the call returns false, and "arrived" must never be
                // logged, even when the first walk ends.
                return p.moveTo(new Vector2(p.transform.position.x, -100), o => s_log = "arrived");
            }));
            game.run("wait 3");
            // Three seconds is enough for the first walk to end.
            Assert.Equal("", game.eval(() => s_log));
            Vector3 to = game.eval(() =>
            {
                Player p = GameWorld.Player;
                p.GetComponent<PathMovementController>().move(new[] { p.transform.position + new Vector3(1, 0, 0) });
                return p.transform.position + new Vector3(1, 0, 0);
            });
            game.run("wait 0.5");
            // The scene name is cut off, and the player stands at the point with the controller
            // idle.
            Assert.Equal(to + " Idle", eval(game, "player").Split(new[] { ' ' }, 2)[1] + " "
                + game.eval(() => GameWorld.Player.GetComponent<PathMovementController>().state));
        }
    }

    [Fact]
    public void theClockRollsDaysIntoSeasonsAndFourSeasonsIntoAYear()
    {
        using (Game game = Game.newGame())
            Assert.Equal("0 0 1 0:0 day+1|0 1 0 0:0 season+1 day+1|1 0 0 0:0 year+1 season+3 day+6", game.eval(() =>
            {
                GameWorldManager world = GameWorldManager.instance;
                GameWorldManager.GameTime t = world.gameTime;
                // With two days to a season: reset to 23:59:30 on day 0. Plus 60 s gives day 1 at
                // 0:00. Plus one day gives season 1, day 0. Six more days are three seasons, so
                // year 1, season 0.
                world.system.ratio_dayToSeason = 2;
                t.setDayToSeasonRatio(2);
                t.reset(86400 - 30);
                t.registerYearChangedEvent(n => s_log += " year+" + n);
                t.registerSeasonChangedEvent(n => s_log += " season+" + n);
                t.registerDayChangedEvent(n => s_log += " day+" + n);
                string s = "";
                foreach (int seconds in new[] { 60, 86400, 86400 * 6 })
                {
                    s_log = "";
                    t.update(seconds);
                    s += "|" + t.year + " " + t.season + " " + t.day + " " + t.hour + ":" + t.minute + s_log;
                }
                return s.Substring(1);
            }));
    }

    // A restore time passed in one step of the clock over the end of an hour (in a speed-up) still restores the goods.
    [Fact]
    public void aRestoreTimePassedInOneStepOverTheEndOfAnHourStillRestoresTheGoods()
    {
        using (Game game = Game.newGame())
            Assert.Equal("50 100", game.eval(() =>
            {
                Goods g = GameWorldManager.instance.sceneManager.currentScene.goods.First(x => x.partName == "桌子");
                // The table's durables are restored at 6:59.
                g.lifeData.set(g.uId, 0, LifeData.LifeType.Durables, 100, 0, true, false);
                g.lifeDataRestorer.bind(g.lifeData);
                g.lifeDataRestorer.autoRestore = true;
                g.lifeDataRestorer.restoreHour = 6;
                g.lifeDataRestorer.restoreMinute = 59;
                g.lifeData.durability = 50;
                GameWorldManager.GameTime t = GameWorldManager.instance.gameTime;
                t.reset(6 * 3600 + 57 * 60);
                // 6:57 to 6:58: not yet restored.
                t.update(60);
                string s = g.lifeData.durability + " ";
                t.update(180);                                  // 6:58 to 7:01 in one step
                return s + g.lifeData.durability;
            }));
    }
}
