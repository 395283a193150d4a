/*
 * Runs the game's data and logic classes against the shipped data and the configuration files, one
 * isolated game per test, since the layer keeps its state in statics. The attributes helper
 * rebuilds the player's attributes without the scene, in the order the game uses: paths, config
 * file, registration with the logic manager, binding the needs to their coefficients, reset, and
 * the expression variables. The tests then work those attributes through function and condition
 * entries, expressions, grades, levels and value arrays. Each test checks one space-joined string
 * built up from its steps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GameLogic;
using UnityEngine;
using Xunit;

// The data and logic layer on the shipped data, each test in a game of its own (the layer keeps its state in statics).
public class DataLogicTests
{
    /// <summary>
    /// Collects the log lines the load test treats as failures; shared by every test here, but each
    /// game runs apart.
    /// </summary>
    static string s_log = "";

    [Fact]
    public void theGameLoadsTheShippedDataAtItsStartWithoutAnErrorLogged()
    {
        // A bare game has no scene yet, so the log handler can be attached before any data is
        // loaded.
        using (Game game = Game.bare())
        {
            game.eval(() =>
            {
                // warnings, errors, exceptions, and a table that does not load ("Load <file>failed!")
                Application.logMessageReceived += (text, stack, type) => { if (type != LogType.Log || text.Contains("failed")) s_log += type + ": " + text + "\n"; };
                // eval needs a value back; the handler attached above is all that matters.
                return 0;
            });
            // Starting the scene loads every shipped table and config, and any warning, error or
            // "failed" message lands in s_log.
            game.startScene();
            // An empty log means the whole load produced no warning, error, exception or failed
            // table.
            Assert.Equal("", game.eval(() => s_log));
        }
    }

    // The player's attributes as the game builds them: the data folders, attribute.dat, registered with the logic
    // manager (Player.init), the needs bound to their coefficients (Player.initAttributes), reset for a new game.
    static Dictionary<string, AttributeObject> attributes(string saveFolder)
    {
        // The property's setter is reached through reflection so that each game's saves go to its
        // own folder.
        typeof(Application).GetProperty("persistentDataPath").SetValue(null, saveFolder);
        // Must follow the line above so that the data folders are derived from this game's save
        // folder.
        DataPathManager.init();
        Dictionary<string, AttributeObject> atts = AttributeObject.CreateByConfig(DataPathManager.logicData + "attribute.dat");
        LogicManager lm = LogicManager.instance;
        foreach (AttributeObject att in atts.Values)
        {
            // Each attribute is registered before its logic data is initialised, so the attributes
            // can find each other through the manager.
            lm.registerLogicObject(att);
            att.onLogicDataInit(lm);
        }
        (atts["饱食度"] as AttributeGradeValue).bindCoeff(atts["饱食效率系数"] as AttributeValueArray);
        // The reset comes only after the binding, so each value starts from a state that already
        // uses its coefficients.
        foreach (AttributeObject att in atts.Values)
            att.reset();
        // Expressions such as "饱食度Max/2" look up their variables in this dictionary, so it has to
        // be filled before any expression is calculated.
        ExpressionCalculator.setVarObjDict(lm.logicVariateDist);
        return atts;
    }

    [Fact]
    public void attributesChangeClampAndReportGradeAndLevelAsConfigured()
    {
        using (Game game = Game.bare())
        {
            string result = game.eval(folder =>
            {
                var atts = attributes(folder);
                var age = atts["年龄"] as AttributeValue;
                var hunger = atts["饱食度"] as AttributeGradeValue;
                var job = atts["岗位等级"] as AttributeLevel;
                string r = "";
                // Per the expected string, setting 3.6 reads back as 4, and adding 500 stops at
                // 100, the cap of 年龄.
                age.value = 3.6;
                r += age.value + " ";
                age.addValue(500);
                r += age.value + " ";
                // At 500, 饱食度 is in grade 2 with coefficient 1; once 2000 is added it stops at
                // 1000, in grade 3 with coefficient 1.2, so each grade takes its own coefficient.
                hunger.value = 500;
                r += hunger.grade + ":" + hunger.getCoeff() + " ";
                hunger.addValue(2000);
                r += hunger.value + ":" + hunger.grade + ":" + hunger.getCoeff() + " ";
                // Setting a value below the floor reads back as 0, which is grade 1.
                hunger.value = -5;
                r += hunger.value + ":" + hunger.grade + " ";
                // 150 experience gives level 1 with 50 left over, so the first level costs 100.
                // The next 1000 reaches level 2 with 299 left.
                job.addExp(150);
                r += job.level + ":" + job.exp + " ";
                job.addExp(1000);
                r += job.level + ":" + job.exp;
                return r;
            }, game.saveFolder);
            Assert.Equal("4 100 2:1 1000:3:1.2 0:1 1:50 2:299", result);
        }
    }

    [Fact]
    public void aFunctionFromABuffRowAndAConditionFromTheMethodListRunOnTheAttributes()
    {
        using (Game game = Game.bare())
        {
            string result = game.eval(folder =>
            {
                var atts = attributes(folder);
                LogicManager lm = LogicManager.instance;
                // The method list's extensions are loaded before any entry that uses them is
                // built.
                lm.loadLobjMethodEx(Application.streamingAssetsPath + "/Config/" + "LobjMethodEx.cfg");
                // Hooks 年龄 into the logic tree so that conditions naming it can find it.
                atts["年龄"].createIndexNode().setParent(lm.root);
                (atts["年龄"] as AttributeValue).value = 3;

                // 有玩具: 心情值 临时增加, as BuffData builds it
                TableReader reader = new TableReader(File.ReadAllBytes(DataPathManager.tbls + "Buff.tbl"));
                Table tbl = new Table();
                tbl.load(reader);
                TBL_Buff buff;
                // Row 0 of Buff.tbl is read the same way BuffData reads it, giving its revise mode
                // and description.
                tbl.loadRow(0, out buff);
                AttributeObject feeling = atts["心情值"];
                // The buff's revise mode number is turned into a method name of the 心情值 attribute,
                // which lets a table row drive a function entry.
                FunctionEntry fe = LogicManager.buildFunctionEntry(feeling.titleName, LogicObjectMethodEnum.getMethodNameByEnum(feeling, buff.T_ReviseMode1), buff.T_ReviseDesc1);
                ConditionEntry feelingHigh = LogicManager.buildConditionEntry(feeling.titleName, "大于等于", "50");
                // "3,5" is an inclusive age band. In the expected string its description is
                // "年龄在3~5岁", and it passes at age 3.
                ConditionEntry ageRange = LogicManager.buildConditionEntry(new List<string> { "年龄" }, "年龄段", "3,5");
                FunctionEntry growUp = LogicManager.buildFunctionEntry(new List<string> { "年龄" }, "长大", "3");

                string r = feelingHigh.check() + " ";
                FunctionEntry undo = new FunctionEntry();
                // Run as a temporary change, the function records its reverse into undo. The
                // trace: 心情值 rises from 0 to 100, which passes the at-least-50 condition, and undo
                // brings it back to 0.
                fe.operate(2, undo);
                r += feeling.value + ":" + feelingHigh.check() + " ";
                undo.operate();
                r += feeling.value + ":" + feelingHigh.check() + " ";
                r += ageRange.check() + ":" + ageRange.desc + " ";
                // 长大 by 3 takes 年龄 from 3 to 6, which falls outside the 3–5 band.
                growUp.operate();
                r += atts["年龄"].value + ":" + ageRange.check();
                return r;
            }, game.saveFolder);
            Assert.Equal("False 100:True 0:False True:年龄在3~5岁 6:False", result);
        }
    }

    [Fact]
    public void anExpressionOverLogicVariablesComputes()
    {
        using (Game game = Game.bare())
        {
            string result = game.eval(folder =>
            {
                var atts = attributes(folder);
                (atts["年龄"] as AttributeValue).value = 4;
                (atts["内向-外向"] as AttributeValue).value = -30;

                // With 年龄 = 4: (4+1)*-20/2 = -50, and 饱食度Max/2 - (-50) = 550, so Max is 1000. "*-"
                // reads as multiplying by a negative number.
                FunctionEntry fe = LogicManager.buildFunctionEntry("饱食度", "置为", "饱食度Max/2-(年龄+1)*-20/2");
                fe.operate();
                string r = atts["饱食度"].value + " ";
                // "内向-外向" is read as one variable name, not as a subtraction. -30 minus its Min of
                // -100 gives 70.
                r += ExpressionCalculator.Calucate("内向-外向-内向-外向Min") + " ";
                // An expression with an unclosed bracket throws FormatException rather than
                // returning a value.
                try { ExpressionCalculator.Calucate("年龄*(2+"); }
                catch (FormatException) { r += "bad"; }
                return r;
            }, game.saveFolder);
            Assert.Equal("550 70 bad", result);
        }
    }

    // Dotted numbers in arguments and expressions read alike where the decimal comma is the custom.
    [Fact]
    public void numbersInArgumentsAndExpressionsReadAlikeUnderACommaDecimalCulture()
    {
        using (Game game = Game.bare())
        {
            string result = game.eval(folder =>
            {
                // Under de-DE the decimal separator is a comma. The expected 10 (4*2.5) and 0.5
                // show the dots are still read as decimal points, not as group marks.
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                var atts = attributes(folder);
                (atts["年龄"] as AttributeValue).value = 4;
                LogicManager.buildFunctionEntry("饱食度", "置为", "年龄*2.5").operate();
                string r = atts["饱食度"].value.ToString(CultureInfo.InvariantCulture) + " ";
                LogicManager.buildFunctionEntry("饱食度", "置为", "0.5").operate();
                return r + atts["饱食度"].value.ToString(CultureInfo.InvariantCulture);
            }, game.saveFolder);
            Assert.Equal("10 0.5", result);
        }
    }

    // A method of no arguments keeps its whole description, and an extension of it builds and runs.
    [Fact]
    public void aMethodWithoutArgumentsKeepsItsWholeDescriptionAndAnExtensionOfItRuns()
    {
        using (Game game = Game.start())
        {
            string result = game.eval(folder =>
            {
                string cfg = Path.Combine(folder, "LobjMethodEx.cfg");
                // A one-item extension file: the player's 别玩了 runs the method 中断行为, and showDesc
                // is set.
                File.WriteAllText(cfg, "<Root><Item name=\"主角\"><Func name=\"别玩了\" method=\"中断行为\" showDesc=\"true\"/></Item></Root>");
                LogicManager.instance.loadLobjMethodEx(cfg);
                // With no arguments, the description is the object name followed by the whole
                // method name, with nothing cut off.
                FunctionEntry stop = LogicManager.buildFunctionEntry(new List<string> { "主角" }, "中断行为", "");
                // Built by the extension's name, the entry shows that name in its description, and
                // operate reports true on a started game.
                FunctionEntry enough = LogicManager.buildFunctionEntry(new List<string> { "主角" }, "别玩了", "");
                return stop.desc + " " + enough.desc + " " + enough.operate();
            }, game.saveFolder);
            Assert.Equal("主角中断行为 主角别玩了 True", result);
        }
    }

    // A condition or function by an extension of the method list resolves alike each time: checked again when its object
    // comes later, and when its event is written and read back.
    [Fact]
    public void anExtendedMethodResolvesAlikeWhenCheckedAgainAndWhenItsEventIsWrittenAndReadBack()
    {
        using (Game game = Game.start())
        {
            string result = game.eval(() =>
            {
                // The condition is built on a node with no object yet; the object is attached
                // afterwards, as happens when it is created later.
                IndexNode<ILogicObject> later = new IndexNode<ILogicObject>("睡眠值");
                ConditionEntry sleepy = new ConditionEntry(true, later, "困了", "600");
                later.obj = GameWorldManager.instance.player.info.Sleep;
                GameWorldManager.instance.player.info.Sleep.value = 500;
                string r = "";
                // Checked twice, the condition gives the same result and the same description,
                // 睡眠值低于600, both times. It holds because 500 is below 600.
                for (int i = 0; i < 2; i++)
                    r += sleepy.check() + ":" + sleepy.desc + ":" + sleepy.showDesc + " ";
                foreach (EventData ed in GameWorldManager.instance.eventManager.eventDataDict.Values)
                {
                    MemoryStream ms = new MemoryStream();
                    // Each event is written to bytes and read back under the same id. The expected
                    // descriptions and showDesc flags show that extended methods such as 困了 still
                    // resolve after the round trip.
                    ed.Write(new BinaryWriter(ms));
                    EventData back = EventData.readData(ed.id, ms.ToArray());
                    foreach (EventResult res in back.resultList)
                        r += string.Join(" ", res.condList.Select(c => c.desc + ":" + c.showDesc).Concat(res.funcList.Select(f => f.desc + ":" + f.showDesc)).ToArray()) + " ";
                }
                return r.Trim();
            });
            Assert.Equal("True:睡眠值低于600:True True:睡眠值低于600:True 心情值增加50:False 添加1层精神饱满Buff:False 睡眠值低于600:True "
                + "睡眠值增加100:False 心情值增加-20:False 获得零花钱10元:True 解锁场景商店:True 心情值增加20:False", result);
        }
    }

    // The utilities' chance and shuffle, and the overlap of two roads on one line that run in opposite directions.
    [Fact]
    public void aFullChanceAlwaysPassesAShuffleCanKeepTheFirstInPlaceAndOppositeCollinearRoadsOverlapBetweenTheirInnerEnds()
    {
        using (Game game = Game.bare())
        {
            string result = game.eval(() =>
            {
                int passed = 0, firstKept = 0;
                // At 100 out of 100, all 1000 draws pass.
                for (int i = 0; i < 1000; i++)
                    if (Func.ChancePass(100, 100)) passed++;
                // Over 50 shuffles of two items, the first stays in place at least once, so the
                // shuffle does not force every item to move.
                for (int i = 0; i < 50; i++)
                    if (Func.RandomList(new List<int> { 1, 2 })[0] == 1) firstKept++;
                Vector2[] overlap;
                // Both segments lie on the x axis and run in opposite directions. (0,0)–(10,0) and
                // (6,0)–(-4,0) overlap from 6 back to 0, given in the order of the second
                // segment's direction.
                Func.CrossType type = Func.isTwoLineIntersect(new Vector2(0, 0), new Vector2(10, 0), new Vector2(6, 0), new Vector2(-4, 0), out overlap);
                // With (14,0)–(4,0) the overlap runs from 4 to 10, between the two inner ends.
                Func.isTwoLineIntersect(new Vector2(0, 0), new Vector2(10, 0), new Vector2(14, 0), new Vector2(4, 0), out Vector2[] overlap2);
                return passed + " " + (firstKept > 0) + " " + type + " " + overlap[0] + overlap[1] + " " + overlap2[0] + overlap2[1];
            });
            Assert.Equal("1000 True COLLINEAR (6.0, 0.0)(0.0, 0.0) (4.0, 0.0)(10.0, 0.0)", result);
        }
    }

    // A graded value whose locked Max is above its last grade point: the top point moves by what is added to it, also
    // after a new grade list, and the dynamic reset goes back to the static points, not to those of the config.
    [Fact]
    public void aGradedValueKeepsItsTopGradePointAndItsStaticPointsAboveTheConfiguredOnes()
    {
        using (Game game = Game.bare())
        {
            string result = game.eval(folder =>
            {
                // Max 1200 lies above the last grade point, 1000, so there is a separate top point
                // above the listed ones.
                File.WriteAllText(folder + "/grade.dat", "[体力]\nType=GradeValue\nMin=0\nMax=1200\nGradeList=200,600,1000\n");
                var strength = AttributeObject.CreateByConfig(folder + "/grade.dat")["体力"] as AttributeGradeValue;
                // Lowering point 4, the top one, by 100 puts it at 1100 while the listed points
                // stay put.
                strength.addRange(4, -100);
                string r = strength.valueString + " ";
                // A new point list keeps the moved top point, 1100, instead of returning it to
                // Max.
                strength.setRange(new double[] { 0, 300, 700, 900 });
                strength.addRange(4, -100);
                r += strength.valueString + " ";
                // After a dynamic change to point 1 and a reset, the points go back to the static
                // 300, not to the config's 200.
                strength.addDynamicRange(1, 50, null);
                strength.resetAllDynamicRange();
                return r + strength.valueString;
            }, game.saveFolder);
            Assert.Equal("0:1 (200,600,1000,1100) 0:1 (300,700,900,1100) 0:1 (300,700,900,1100)", result);
        }
    }

    // A level saved without indentation loads its experience ranges back, and a shorter range list lowers the level.
    [Fact]
    public void aLevelLoadsAnUnindentedSaveAndTakesAShorterExperienceList()
    {
        using (Game game = Game.bare())
        {
            string result = game.eval(folder =>
            {
                var atts = attributes(folder);
                var job = atts["岗位等级"] as AttributeLevel;
                // Adding 50 to range 1 raises the first level's cost. After 150 experience the
                // expected result is level 1 with 50 experience and a maxExp of 250.
                job.addExpRange(1, 50);
                job.addExp(150);
                StringWriter text = new StringWriter();
                // XmlTextWriter writes without indentation by default, which is the unindented
                // save the loader has to read.
                System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(text);
                writer.WriteStartElement("Player");
                job.xml_save(writer);
                // A second attribute follows in the same element, so the loader meets a sibling
                // right after the level's own data.
                atts["性别"].xml_save(writer);
                writer.WriteEndElement();
                writer.Flush();
                // The reset clears the level, so whatever the load restores must come from the
                // XML.
                job.reset();
                System.Xml.XmlReader reader = new System.Xml.XmlTextReader(new StringReader(text.ToString()));
                // Moves the reader onto the Player element before the level reads its part.
                reader.Read();
                string r;
                // Expects "1:50:250": the load brings back the level, the experience and the
                // raised range.
                try { job.xml_load(reader); r = job.level + ":" + job.exp + ":" + job.maxExp + " "; }
                catch (Exception e) { r = e.Message + " "; }
                // A list with a single range lowers the level to 0 while the 50 experience stays.
                try { job.setExpRange(new List<int> { 100 }); r += job.level + ":" + job.exp; }
                catch (Exception e) { r += e.GetType().Name; }
                return r;
            }, game.saveFolder);
            Assert.Equal("1:50:250 0:50", result);
        }
    }

    // A value array keeps a value set on it through later additions, and a temporary addition is undone on its own slot.
    [Fact]
    public void aValueArrayKeepsASetValueAndUndoesATemporaryAdditionOnItsSlot()
    {
        using (Game game = Game.bare())
        {
            string result = game.eval(folder =>
            {
                var coeff = attributes(folder)["饱食效率系数"] as AttributeValueArray;
                // Slots are numbered from 1. Slot 1 is set to 2, and slot 2 goes from 1 to 1.5.
                // Slot 3 keeps its configured 1.2.
                coeff.setValue(1, 2);
                coeff.addValue(2, 0.5);
                string r = coeff.valueString + " ";
                FunctionEntry undo = new FunctionEntry();
                // The temporary 0.5 takes slot 3 to 1.7, and undo brings only that slot back to
                // 1.2.
                coeff.addDynamicValue(3, 0.5, undo);
                r += coeff.valueString + " ";
                undo.operate();
                return r + coeff.valueString;
            }, game.saveFolder);
            Assert.Equal("2,1.5,1.2 2,1.5,1.7 2,1.5,1.2", result);
        }
    }

    // A flag takes back the text it shows.
    [Fact]
    public void aFlagTakesBackTheTextItShows()
    {
        using (Game game = Game.bare())
        {
            double result = game.eval(folder =>
            {
                AttributeObject sex = attributes(folder)["性别"];
                sex.value = 1;
                // The shown text is fed back through the valueString setter, which turns it into
                // the value 1 again.
                string shown = sex.valueString;
                sex.value = 0;
                sex.valueString = shown;
                return sex.value;
            }, game.saveFolder);
            Assert.Equal(1, result);
        }
    }

    // A zeal that falls to a lower grade recovers at that grade's rate.
    [Fact]
    public void aZealRecoversAtTheRateOfTheGradeItFellTo()
    {
        using (Game game = Game.bare())
        {
            string result = game.eval(folder =>
            {
                var zeal = attributes(folder)["儿童节目热情值"] as AttributeZeal;
                // With three grades, a value of 5 and one up step, the expected result is 5.17 in
                // grade 1, the rate of the grade the value is in.
                zeal.initMaxGrade(3);
                zeal.value = 5;
                zeal.up();
                return Math.Round(zeal.value, 2) + ":" + zeal.grade;
            }, game.saveFolder);
            Assert.Equal("5.17:1", result);
        }
    }
}
