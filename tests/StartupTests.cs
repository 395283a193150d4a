/*
 * Starts the Main scene at its title and checks the title screen, a new game's narration and
 * guide, the timing of the title show, the settings and their file, and exiting the program.
 * newFolder and save build a temp folder with a Save directory and paths in it, such as data.sav
 * and config.ini. startupShow runs inside eval and reports the title show's alpha. Tests that make
 * a folder delete it at their end; the others start with Game.start() and pass none.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The start of the game as the host runs it (the Main scene, the user's commands): the title screen, a new game with
// its narration and guide, the settings and the end of the program. Each game runs in a domain of its own.
public class StartupTests
{
    // A save folder kept over several games (a game given none deletes its own at the end).
    static string newFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Path.GetRandomFileName());
        Directory.CreateDirectory(Path.Combine(folder, "Save"));
        return folder;
    }

    /// <summary>
    /// The file name is a parameter because these tests touch both data.sav and config.ini.
    /// </summary>
    static string save(string folder, string file)
    {
        return Path.Combine(folder, "Save", file);
    }

    [Fact]
    public void theTitleOffersContinueOnlyWhenTheSaveHoldsData()
    {
        string folder = newFolder();
        using (Game game = Game.start("Main", folder))
        {
            string screen = game.run("show");
            Assert.StartsWith("stage: GameStartupStage\n", screen);
            Assert.Contains("button MainGame/GameStartupStage/GameStartupUI/NewGame\n", screen);
            Assert.DoesNotContain("Continue", screen);
            // An existing but empty data.sav, written between the two starts, must still leave the
            // title without Continue.
            File.WriteAllText(save(folder, "data.sav"), "");
        }
        using (Game game = Game.start("Main", folder))
            Assert.DoesNotContain("Continue", game.run("show"));
        Directory.Delete(folder, true);
    }

    [Fact]
    public void aNewGameWithoutASaveStartsAtOnceNarratesThenShowsTheGuideUntilItsLastPage()
    {
        using (Game game = Game.start())
        {
            // With no save, NewGame goes straight into the game scene without asking.
            string screen = game.run("click NewGame", "show");
            Assert.StartsWith("stage: GameSceneStage\n", screen);
            Assert.Contains(": 你三岁了。\n", screen);
            // The opening narration counts as one open aside.
            Assert.True(game.eval(() => GameWorldManager.instance.gameAsideCount == 1));
            game.run("wait 1", "click AsideCurtain(Clone)", "click AsideCurtain(Clone)", "wait 2");
            Assert.Contains(": 照顾好自己，长大吧。\n", game.run("show"));
            game.run("click AsideCurtain(Clone)", "click AsideCurtain(Clone)", "wait 6");
            // After the narration the guide is shown and the game stays paused until it closes.
            Assert.True(game.eval(() => GameWorldManager.instance.gameAsideCount == 0 && GameWorldManager.instance.system.pause));
            Assert.Contains("GameGuide(Clone)/Frame/Page1\n", game.run("show"));
            game.run("click Page1", "wait 1", "click Page2", "wait 1");
            Assert.DoesNotContain("GameGuide", game.run("click Page3", "wait 1", "show"));
            // Closing the guide after its last page clears both the pause and the guide flag.
            Assert.False(game.eval(() => GameWorldManager.instance.system.pause || GameWorldManager.instance.system.ui_newGameGuide));
        }
    }

    // The title's show on screen: its alpha, or none.
    static string startupShow()
    {
        // FindObjectOfType returns null when no show object is active, which is reported as
        // "none"; an alpha of 1 prints as "1".
        GameStartupShow show = Object.FindObjectOfType<GameStartupShow>();
        return show == null ? "none" : show.GetComponent<Image>().color.a.ToString();
    }

    [Fact]
    public void leftOnTheTitleTheShowFadesInAfterItsWaitEndsAfterItsPlayTimeComesAgainAndGoesWithTheTitle()
    {
        using (Game game = Game.start())
        {
            // Counted from the start, the show is absent at 11.5 s, fully shown at 13 s, still
            // shown at 111.5 s, gone at 113 s and back by 125 s.
            game.run("wait 11.5");
            Assert.Equal("none", game.eval(() => startupShow()));
            game.run("wait 1.5");
            Assert.Equal("1", game.eval(() => startupShow()));
            game.run("wait 98.5");
            Assert.Equal("1", game.eval(() => startupShow()));
            game.run("wait 1.5");
            Assert.Equal("none", game.eval(() => startupShow()));
            game.run("wait 12");
            Assert.NotEqual("none", game.eval(() => startupShow()));
            Assert.StartsWith("stage: GameSceneStage\n", game.run("click NewGame", "show"));
            // Right after exiting back to the title, the show is gone.
            game.run("type Command exit");
            Assert.Equal("none", game.eval(() => startupShow()));
        }
    }

    // A page turned while the page before it still fades out takes its place at once (a fade that outlasts the turn).
    [Fact]
    public void aGuidePageTurnedWhileThePageBeforeStillFadesHidesThatPage()
    {
        using (Game game = Game.start())
        {
            game.run("key Escape", "click ReviewGuide", "click Back", "wait 1");
            // A one-second fade makes Page1 still fading while Page2 is turned.
            game.eval(() => Object.FindObjectOfType<UI_Book>().pageFadeOutTime = 1);
            game.run("click Page1", "wait 1", "click Page2", "wait 1.5");
            string screen = game.run("show");
            Assert.DoesNotContain("Frame/Page1", screen);
            Assert.DoesNotContain("Frame/Page2", screen);
            Assert.Contains("Frame/Page3\n", screen);
        }
    }

    [Fact]
    public void escapeOpensTheSettingsWhoseValuesTakeEffectAndAreReadBackAtTheNextStart()
    {
        string folder = newFolder();
        using (Game game = Game.start("Main", folder))
        {
            // A fresh folder has no config.ini, so the settings open on the default Bgm of 10.
            Assert.Contains("slider GameSetting(Clone)/Bgm: 10\n", game.run("key Escape", "show"));
            game.run("slide Bgm 3", "slide SoundEffect 6.6", "slide UIZoom 1.1", "slide HorizonZoom 1.2", "click GameGuide");
            // Slider values are stored as fractions of 10 and snapped to whole steps, so 3 becomes
            // 0.3 and 6.6 becomes 0.7; zoom values pass through unchanged, and the guide toggle is
            // now off.
            Assert.Equal("0.3 0.7 1.1 1.2 False 6.48", game.eval(() =>
            {
                GameWorldManager.SystemConfig s = GameWorldManager.instance.system;
                return string.Join(" ", s.audio_BgmVolume, s.audio_SoundEffectVolume, s.ui_zoomRate, s.horizon_zoomRate,
                    s.ui_newGameGuide, Camera.main.orthographicSize);
            }));
            Assert.DoesNotContain("GameSetting", game.run("key Escape", "show"));
            // Closing the settings writes config.ini, which holds the slider scale, such as bgm =
            // 3 and soundEffect = 7, rather than the fractions.
            Assert.Equal("[System]|bgm = 3|soundEffect = 7|uiZoom = 1.1|horizonZoom = 1.2|speedUpBottom = 0|gameGuide = 0",
                string.Join("|", File.ReadAllLines(save(folder, "config.ini"))));
        }
        using (Game game = Game.start("Main", folder))
        {
            // On the next start the same values come back into the settings from config.ini.
            string screen = game.run("key Escape", "show");
            Assert.Contains("Bgm: 3\n", screen);
            Assert.Contains("HorizonZoom: 1.2\n", screen);
            Assert.Contains("toggle GameSetting(Clone)/GameGuide: off\n", screen);
            Assert.DoesNotContain("GameSetting", game.run("click Back", "show"));
        }
        Directory.Delete(folder, true);
    }

    [Fact]
    public void aSettingsFileOutOfRangeOrWithoutValuesIsClampedOrKeepsTheDefaults()
    {
        string folder = newFolder();
        // bgm 15 is clamped to 1.0, the empty soundEffect keeps its default of 1, uiZoom 9 is
        // clamped to 1.6, the absent horizonZoom keeps 0.7, and gameGuide 0 turns the guide off.
        File.WriteAllText(save(folder, "config.ini"), "[System]\nbgm = 15\nsoundEffect =\nuiZoom = 9\ngameGuide = 0\n");
        using (Game game = Game.start("Main", folder))
            Assert.Equal("1 1 1.6 0.7 False", game.eval(() =>
            {
                GameWorldManager.SystemConfig s = GameWorldManager.instance.system;
                return string.Join(" ", s.audio_BgmVolume, s.audio_SoundEffectVolume, s.ui_zoomRate, s.horizon_zoomRate, s.ui_newGameGuide);
            }));
        Directory.Delete(folder, true);
    }

    [Fact]
    public void exitInTheSettingsSavesAndEndsTheProgramThenANewGameAsksBeforeOverwritingTheSave()
    {
        string folder = newFolder();
        using (Game game = Game.start("Main", folder))
        {
            // Exit in the settings ends the program and writes both data.sav and config.ini.
            game.run("click NewGame", "wait 1", "key Escape", "click Exit");
            Assert.True(game.quit);
            Assert.Contains("<GameData currentScene=\"Home100", File.ReadAllText(save(folder, "data.sav")));
            Assert.True(File.Exists(save(folder, "config.ini")));
        }
        using (Game game = Game.start("Main", folder))
        {
            // Once a save exists, NewGame asks for confirmation instead of overwriting it, and No
            // returns to the title.
            string screen = game.run("click NewGame", "show");
            Assert.Contains("button MainGame/GameStartupStage/GameStartupUI/Continue\n", screen);
            Assert.Contains("NewGameConfirm/No\n", screen);
            screen = game.run("click No", "show");
            Assert.StartsWith("stage: GameStartupStage\n", screen);
            Assert.DoesNotContain("NewGameConfirm", screen);
        }
        Directory.Delete(folder, true);
    }
}
