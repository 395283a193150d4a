/*
 * Drives the scene editors and authoring tools through the host's commands (drag, tap, click,
 * type, choose, key, wait) and checks parts, positions and files through eval. SceneEditorEx runs
 * against a temporary save folder that holds a sample scene. The tools that write shipped data run
 * on a temporary copy of src/Assets, whose data path is set by reflection before the scene starts.
 * Files those tools write are then loaded again by the game, or checked directly, to show the
 * formats match.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Forms = System.Windows.Forms;

// The scene editors and the authoring tools, each started by the host from its own scene view.
// Screen points: 100 pixels a world unit, (960, 540) under the camera.
public class EditorsTests
{
    // SceneEditorEx with a save folder holding its sample scene: the roads Floor (0, -4), 36 long, and Ledge (4, 0), 4 long
    // (or, without the sample, no scene).
    static void sceneEditorEx(System.Action<Game> test, bool sample = true)
    {
        // A fresh folder under the temp directory for each test keeps saved scenes from one test
        // out of the others.
        string folder = Path.Combine(Path.GetTempPath(), "editor-test-" + Path.GetRandomFileName());
        Directory.CreateDirectory(Path.Combine(folder, "Save"));
        // The editor finds the sample in its Save folder; without it, the scene list is empty.
        if (sample) File.Copy("Data/SceneEditorEx/default.scene", Path.Combine(folder, "Save", "default.scene"));
        using (Game game = Game.start("SceneEditorEx", folder))
            test(game);
        // The folder is removed once the game has been disposed.
        Directory.Delete(folder, true);
    }

    // A copy of src/Assets (views and shipped data) for a tool that writes the shipped data.
    static string assetsCopy()
    {
        // The copy mirrors the path under src/Assets, so the tool finds Resources and
        // StreamingAssets where it expects them.
        string src = Path.GetFullPath("../../../../src/Assets"), dst = Path.Combine(Path.GetTempPath(), "assets-test-" + Path.GetRandomFileName());
        foreach (string dir in new[] { "Resources", "StreamingAssets" })
            foreach (string file in Directory.GetFiles(Path.Combine(src, dir), "*", SearchOption.AllDirectories))
            {
                string to = dst + file.Substring(src.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to);
            }
        return dst;
    }

    // A tool started on a copy of src/Assets.
    static Game start(string scene, string assets)
    {
        Game game = Game.bare();
        // dataPath has a non-public setter, reached with GetSetMethod(true). Invoke returns null
        // for a void setter, so the comparison gives eval a true value.
        game.eval((string a) => typeof(Application).GetProperty("dataPath").GetSetMethod(true).Invoke(null, new object[] { a }) == null, assets);
        game.startScene(scene);
        return game;
    }

    /// <summary>
    /// Lists each part of SceneEditorEx by name and world position, in list order.
    /// </summary>
    static string parts(Game game)
    {
        return game.eval(() => string.Join(" ", Object.FindObjectOfType<SceneEditorEx>().parts.Select(p => p.name + p.transform.position)));
    }

    static string at(Game game, string name)
    {
        // Gives the player's position for "Player" and the main camera's for any other name.
        return game.eval((string n) => (n == "Player" ? (Component)Object.FindObjectOfType<Player>() : Camera.main).transform.position.ToString(), name);
    }

    [Fact]
    public void sceneEditorExSavesAPartMovedByDragUnderANameAndOpensItFromTheList()
    {
        sceneEditorEx(game =>
        {
            // Screen (1360, 540) is 400 pixels right of centre, so world (4, 0), which is Ledge.
            // Dragging to 740 moves it 200 pixels up, and Ledge ends at (4, 2).
            game.run("drag 1360 540 1360 740", "click Save", "type SceneName Moved", "click SaveOk");
            Assert.Equal("Floor(0.0, -4.0, 0.0) Ledge(4.0, 2.0, 0.0)", parts(game));
            Assert.True(File.Exists(Path.Combine(game.saveFolder, "Save", "Moved.scene")));
            // Opening default brings Ledge back to (4, 0); opening Moved puts it at (4, 2) again.
            game.run("click Open", "choose SceneList default", "click LoadOk");
            Assert.Equal("Floor(0.0, -4.0, 0.0) Ledge(4.0, 0.0, 0.0)", parts(game));
            game.run("click Open", "choose SceneList Moved", "click LoadOk");
            Assert.Equal("Floor(0.0, -4.0, 0.0) Ledge(4.0, 2.0, 0.0)", parts(game));
            // After two loads there are still only 2 parts under PartsGroup, so loading a scene
            // replaces the parts instead of adding to them.
            Assert.Equal(2, game.eval(() => GameObject.Find("PartsGroup").transform.childCount));
        });
    }

    // A scene saved under a name with a dot opens under the whole name, which a later save keeps.
    [Fact]
    public void sceneEditorExOpensASceneNamedWithADotUnderItsWholeName()
    {
        sceneEditorEx(game =>
        {
            // After the save, the open and the second Save, the name field must still hold the
            // whole of Ledge.2, with nothing cut at the dot.
            game.run("click Save", "type SceneName Ledge.2", "click SaveOk", "click Open", "choose SceneList Ledge.2", "click LoadOk", "click Save");
            Assert.Equal("Ledge.2", game.eval(() => GameObject.Find("SceneName").GetComponent<UnityEngine.UI.InputField>().text));
        });
    }

    // With no scene in the save folder, OK in the open panel loads nothing and the editor still takes its input.
    [Fact]
    public void sceneEditorExOpenPanelWithNoSceneToChooseLeavesTheEditorWorking()
    {
        sceneEditorEx(game =>
        {
            // Open, OK, Back with nothing in the list must not produce an exception.
            Assert.DoesNotContain("Exception", game.run("click Open", "click LoadOk", "click LoadBack"));
            // The pan afterwards shows that input still reaches the editor.
            game.run("key LeftControl down", "drag 960 300 760 300", "key LeftControl up");
            Assert.Equal("(2.0, 0.0, -10.0)", at(game, "MainCamera"));
        }, false);
    }

    [Fact]
    public void sceneEditorExDeletesAPartDraggedOntoTheRecycleBin()
    {
        sceneEditorEx(game =>
        {
            // (1820, 100) is where the test expects the recycle bin, and only Floor is left
            // afterwards.
            game.run("drag 1360 540 1820 100");
            Assert.Equal("Floor(0.0, -4.0, 0.0)", parts(game));
            Assert.Equal(1, game.eval(() => GameObject.Find("PartsGroup").transform.childCount));
        });
    }

    // A touch on a part that the device cancels ends its press: the part is let go, and the next touch is a new one.
    [Fact]
    public void sceneEditorExLetsGoOfAPartWhenItsTouchIsCancelled()
    {
        sceneEditorEx(game =>
        {
            game.run("tap 1360 540 down");
            // Input.setTouches is a non-public static method, reached through reflection, that
            // puts a cancelled touch on the pressed part.
            game.eval(() => typeof(Input).GetMethod("setTouches", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .Invoke(null, new object[] { new[] { new Touch { position = new Vector2(1360, 540), phase = TouchPhase.Canceled } } }) == null);
            // A drag that does not start on a part must leave both parts where they were, so the
            // cancelled press holds nothing.
            game.run("wait 0.5", "drag 960 300 760 300");
            Assert.Equal("Floor(0.0, -4.0, 0.0) Ledge(4.0, 0.0, 0.0)", parts(game));
        });
    }

    [Fact]
    public void sceneEditorExPansWithLeftControlHeldAndADoubleTapCentresOnThePlayer()
    {
        sceneEditorEx(game =>
        {
            // A 200-pixel drag to the left with LeftControl held moves the camera 2 units to the
            // right, to x = 2, and leaves the parts in place.
            game.run("key LeftControl down", "drag 960 300 760 300", "key LeftControl up");
            Assert.Equal("(2.0, 0.0, -10.0)", at(game, "MainCamera"));
            Assert.Equal("Floor(0.0, -4.0, 0.0) Ledge(4.0, 0.0, 0.0)", parts(game));
            // A double tap moves the camera to (-4, -0.6).
            game.run("tap 960 800", "tap 960 800", "wait 0.5");
            Assert.Equal("(-4.0, -0.6, -10.0)", at(game, "MainCamera"));
        });
    }

    [Fact]
    public void sceneEditorExShowsThePathMapOfItsRoads()
    {
        sceneEditorEx(game =>
        {
            game.run("click ShowPath");
            // The expected result is an active viewer holding 2 lines and 4 sprites for the
            // sample's two roads.
            Assert.Equal("True 2 4", game.eval(() =>
            {
                PathsViewer pv = Object.FindObjectOfType<SceneEditorEx>().pathsViewer;
                return pv.gameObject.activeSelf + " " + pv.GetComponentsInChildren<LineRenderer>().Length + " " + pv.GetComponentsInChildren<SpriteRenderer>().Length;
            }));
            // a viewer gone no longer draws the roads the map gets
            game.eval(() => { Object.Destroy(Object.FindObjectOfType<SceneEditorEx>().pathsViewer.gameObject); return 0; });
            // With the viewer destroyed, dragging a part still works and no line renderer is left
            // anywhere.
            game.run("drag 1360 540 1360 740");
            Assert.Equal("Floor(0.0, -4.0, 0.0) Ledge(4.0, 2.0, 0.0) 0", parts(game) + " " + game.eval(() => Object.FindObjectsOfType<LineRenderer>().Length));
        });
    }

    [Fact]
    public void sceneEditorExTestStageWalksThePlayerWhereTheGroundIsTappedThenGoesBackToEditing()
    {
        sceneEditorEx(game =>
        {
            // Test switches the stage to SceneTestStageEx.
            Assert.StartsWith("stage: SceneTestStageEx\n", game.run("click Test", "wait 0.5", "show"));
            // The player walks to (2, -3.5) on the ground, with the camera at (2, -0.6), and Edit
            // switches back to SceneEditStageEx.
            game.run("tap 1560 340", "wait 4");
            Assert.Equal("(2.0, -3.5, 0.0)", at(game, "Player"));
            Assert.Equal("(2.0, -0.6, -10.0)", at(game, "MainCamera"));
            Assert.StartsWith("stage: SceneEditStageEx\n", game.run("click Edit", "show"));
        });
    }

    // A road's and a background's colour, saved in the game's scene data and loaded again where the decimal separator is a comma.
    [Fact]
    public void roadAndBackgroundKeepTheirColourInTheSceneDataUnderACommaDecimalCulture()
    {
        using (Game game = Game.start())
            Assert.Equal("0.5 0.25 1 0.75, 0.5 0.25 1 0.75", game.eval(() =>
            {
                System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                // Under a comma-decimal culture, the colour has to go through saveData and
                // loadData unchanged.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                try
                {
                    return string.Join(", ", new[] { "Road", "Background" }.Select(n =>
                    {
                        // Two instances of each prefab are made: part is coloured and saved, and
                        // copy loads that data.
                        Part part = Object.Instantiate(Resources.Load<Part>("Prefabs/Parts/" + n)), copy = Object.Instantiate(Resources.Load<Part>("Prefabs/Parts/" + n));
                        part.GetComponent<SpriteRenderer>().color = new Color(0.5f, 0.25f, 1f, 0.75f);
                        Part.BaseData bd = new Part.BaseData();
                        part.saveData(ref bd);
                        copy.loadData(bd);
                        Color c = copy.GetComponent<SpriteRenderer>().color;
                        // The components are printed invariantly so that the expected string does
                        // not depend on the culture.
                        return string.Join(" ", new[] { c.r, c.g, c.b, c.a }.Select(f => f.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                    }));
                }
                finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            }));
    }

    // An editor of the GameEditor kind, with no work of its own, to be opened on a stage.
    class StagesEditor : GameEditor
    {
        /// <summary>
        /// Each override either does nothing or reports success, so the test depends only on how
        /// GameEditor chooses a stage.
        /// </summary>
        public override string sName { get { return "StagesEditor"; } }
        protected override bool onOpen(string stage) { return true; }
        protected override bool _onInit() { return true; }
        protected override void _onRelease() { }
        protected override void _onUpdate(float deltaTime) { }
        protected override void _onPause() { }
        protected override void _onResume() { }
        protected override void _onQuit() { }
    }

    // A GameEditor opens on the stage it is asked for, or on its default stage when none is named.
    [Fact]
    public void gameEditorOpensOnTheStageNamedOrItsDefaultStage()
    {
        using (Game game = Game.bare())
            Assert.Equal("True SceneMenuStage, True SceneMenuStage", game.eval(() =>
            {
                // The editor and its stage each get a Canvas, and the stage sits under the editor
                // as defaultStage.
                StagesEditor editor = new GameObject("Editor").AddComponent<StagesEditor>();
                editor.gameObject.AddComponent<Canvas>();
                GameObject menu = new GameObject("Menu");
                menu.transform.SetParent(editor.transform);
                menu.AddComponent<Canvas>();
                editor.defaultStage = menu.AddComponent<SceneMenuStage>();
                editor.init();
                editor.close();
                // The null-conditional gives an empty name rather than throwing when no stage is
                // current.
                string named = editor.open(0, "SceneMenuStage") + " " + editor.currentStage?.sName;
                return named + ", " + editor.open(0) + " " + editor.currentStage?.sName;
            }));
    }

    [Fact]
    public void sceneEditorSavesTheScenesOfItsSceneManagerInTheGamesFormatWhichTheGameLoads()
    {
        // The copy's Scene folder is deleted, so every scene the game loads afterwards must have
        // been written by the editor.
        string assets = assetsCopy(), scenes = Path.Combine(assets, "StreamingAssets/Scene");
        Directory.Delete(scenes, true);
        using (Game editor = Game.start("SceneEditor"))
        {
            // The editor saves every scene of its manager into its own save folder, and that Save
            // folder then replaces the copy's Scene folder.
            editor.eval(() => { Object.FindObjectOfType<SceneEditor>().sceneManager.saveDataFileNameDict(); return true; });
            Directory.Move(Path.Combine(editor.saveFolder, "Save"), scenes);
        }
        using (Game game = start("Main", assets))
            Assert.Equal("Room 2901 房间 1,Yard 2902 院子 2", game.eval(() => string.Join(",",
                GameWorldManager.instance.sceneManager.scenes.Values.Select(gs => gs.name + " " + gs.sceneID + " " + gs.sceneName + " " + (gs.buildScene(true) ? gs.roads.Count : 0)))));
        Directory.Delete(assets, true);
    }

    [Fact]
    public void sceneEditorSwitchesScenesFromTheListAndWalksThePlayerByClick()
    {
        using (Game game = Game.start("SceneEditor"))
        {
            // The player starts at (-10, -3.5), and a tap 500 pixels right of centre walks it to x
            // = -1.4 within 4 seconds.
            Assert.Equal("(-10.0, -3.5, 0.0)", at(game, "Player"));
            game.run("tap 1460 340", "wait 4");
            Assert.Equal("(-1.4, -3.5, 0.0)", at(game, "Player"));
            // Choosing Yard in the list switches the current scene, and the player is placed at
            // (12, -3.5).
            game.run("choose SceneList Yard");
            Assert.Equal("Yard (12.0, -3.5, 0.0)", game.eval(() => Object.FindObjectOfType<SceneEditor>().sceneManager.currentScene.name + " " + Object.FindObjectOfType<Player>().transform.position));
        }
    }

    // In the game: the open file dialog, once shown, is given the picture's folder, then its name, with Open pressed each time
    // (the timer runs on while the dialog's loop does, which wakes it to take the presses).
    static bool answerFileDialog(string file)
    {
        // Every 200 ms, any open form with an accept button gets the next answer: the folder
        // first, then the file name.
        Forms.Timer timer = new Forms.Timer { Interval = 200 };
        string[] answers = { Path.GetDirectoryName(file), Path.GetFileName(file) };
        int step = 0;
        timer.Tick += (s, e) =>
        {
            foreach (Forms.Form f in Forms.Application.OpenForms)
                if (f.AcceptButton != null && step < answers.Length)
                {
                    // Only a plain ComboBox in DropDown style is taken, since subclasses are left
                    // out by the exact type check.
                    f.Controls.OfType<Forms.ComboBox>().First(c => c.GetType() == typeof(Forms.ComboBox) && c.DropDownStyle == Forms.ComboBoxStyle.DropDown).Text = answers[step++];
                    // BeginInvoke queues the click, so it runs after the tick handler returns, on
                    // the dialog's own loop.
                    f.BeginInvoke((System.Action)(() => ((Forms.IButtonControl)f.AcceptButton).PerformClick()));
                }
        };
        timer.Start();
        // eval needs a result; the timer does the actual work.
        return true;
    }

    [Fact]
    public void pictureLoaderShowsThePictureChosenInTheFileDialogAndSavesItAsAJpegInTheEventPictures()
    {
        string assets = assetsCopy();
        using (Game game = start("PictureLoader", assets))
        {
            string picture = Path.Combine(game.saveFolder, "1.jpg");
            // An 8x4 JPEG is written to the save folder before Load opens the dialog that the
            // timer answers.
            game.eval((string p) => { File.WriteAllBytes(p, new Texture2D(8, 4).EncodeToJPG()); return answerFileDialog(p); }, picture);
            game.run("click Load", "wait 0.1", "click Save");
            Assert.Equal("8x4", game.eval(() => { Sprite s = Object.FindObjectOfType<Scene_Editor.PictureLoader>().image.sprite; return s.texture.width + "x" + s.texture.height; }));
            byte[] saved = File.ReadAllBytes(Path.Combine(assets, "StreamingAssets/Event/res/1.jpg"));
            // A saved file that begins with FF D8, the JPEG start-of-image marker, was written as
            // a JPEG.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, saved.Take(2));
            Assert.Equal("8x4", game.eval((byte[] b) => { Texture2D t = new Texture2D(1, 1); t.LoadImage(b); return t.width + "x" + t.height; }, saved));   // over the shipped blank
        }
        Directory.Delete(assets, true);
    }

    [Fact]
    public void gameSceneMakerRebuildsItsSceneFromThePrefabsSavesItForTheGameAndShowsItsPaths()
    {
        string assets = assetsCopy();
        using (Game game = start("GameSceneMaker", assets))
        {
            Assert.Equal("NewGameScene 2999 新场景 True 2, paths 2 lines 2", game.eval((string file) =>
            {
                // The scene is built from the prefab, just as the game builds it, out of the file
                // the tool saved.
                GameScene gs = Object.Instantiate(Resources.Load<GameScene>("Prefabs/Scenes/BaseGameScene"));
                // The expected result is NewGameScene, id 2999, with 2 roads, 2 map paths and 2
                // drawn lines.
                bool ok = gs.loadConfigData("NewGameScene", File.ReadAllBytes(file)) && gs.buildScene(true);
                return gs.name + " " + gs.sceneID + " " + gs.sceneName + " " + ok + " " + gs.roads.Count + ", paths " + Map.instance.paths.Count
                    + " lines " + Object.FindObjectOfType<PathsViewer>().GetComponentsInChildren<LineRenderer>().Length;
            }, Path.Combine(assets, "StreamingAssets/Scene/NewGameScene.scene")));
            Assert.Equal("(-12.0, -3.5, 0.0)", at(game, "Player"));
            game.run("tap 1560 340", "wait 5");
            // From (-12, -3.5), a tap 600 pixels right of centre walks the player to x = -0.4
            // within 5 seconds.
            Assert.Equal("(-0.4, -3.5, 0.0)", at(game, "Player"));
        }
        Directory.Delete(assets, true);
    }

    [Fact]
    public void gameLogicObjDictWritesTheNameDictionariesTheGameLoads()
    {
        string assets = assetsCopy();
        // Each name dictionary in the copy is overwritten, so whatever loads afterwards must have
        // been written by GameLogicObjDict.
        foreach (string dict in Directory.GetFiles(Path.Combine(assets, "StreamingAssets/Dict")))
            File.WriteAllBytes(dict, new byte[4]);
        // Main and the tool are loaded together, so the tool can read the game's scenes, items,
        // buffs and actions.
        using (Game game = start("Main+GameLogicObjDict", assets))
            Assert.Equal("-1 自己家 -2 自己学校 1 路上: True True True True", game.eval(() =>
            {
                GameLogic.LogicManager lm = GameLogic.LogicManager.instance;
                lm.loadDicts(DataPathManager.dict);
                // The scene dictionary holds every scene plus the two entries -1 and -2. The item
                // count matches the Item table, the buff count matches the buff factory and is
                // nonzero, and the action count matches the distinct ClassId values in the Action
                // table.
                return string.Join(" ", new[] { "-1", "-2", "1" }.Select(id => id + " " + lm.sceneNameDict[id].name)) + ": "
                    + (lm.sceneNameDict.Count == 2 + GameWorldManager.instance.sceneManager.scenes.Count) + " "
                    + (lm.itemNameDict.Count == TableDataManager<TBL_Item>.instance.getTbls(0).Count) + " "
                    + (lm.buffNameDict.Count == BuffFactory.instance.buffDataDict.Count && lm.buffNameDict.Count > 0) + " "
                    + (lm.actionNameDict.Count == TableDataManager<TBL_Action>.instance.getTbls(0).Values.Select(a => a.ClassId).Distinct().Count());
            }));
        Directory.Delete(assets, true);
    }
}
