/*
 * Implements the player character. It holds the attributes, skills, buffs and per-character flags.
 * It answers condition checks and runs effect functions that the logic system and table data
 * request by name or by numeric code. It also drives the radial action menu shown over goods and
 * the pack. A static constructor registers named conditions and functions that every instance
 * shares. init caches typed attribute references in info, and onGameStart then hooks attribute
 * events that are re-raised to UI subscribers and that keep EnergyRate in step with the need
 * grades. Game-time callbacks tick buffs, timed updates and zeal, a season change saves the game,
 * and the XML save and load walk the same fixed section order, so the two must change together.
 */
using System;
using System.IO;
using System.Xml;
using UnityEngine;
using GameLogic;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// 主角
/// </summary>
public class Player : Character 
{
    /// <summary>
    /// Ceiling constants for survival and happiness. initAttributes starts the survival and
    /// happiness attributes at this same 10000.
    /// </summary>
    public const int MaxSurvival = 10000;
    public const int MaxHappiness = 10000;

    /// <summary>
    /// Typed shortcuts into attributeDict, assigned in init. Every field is null until init runs,
    /// and a field is also null if its attribute is missing or has another type, because the
    /// lookups use 'as'.
    /// </summary>
    public Attributes info;
    /// <summary>
    /// Created in the constructor. init, onGameStart, onGameEnded, _onResetInfo and the XML hooks
    /// forward to it, so it follows the same lifecycle as this object.
    /// </summary>
    public SkillManager skillManager;
    /// <summary>
    /// Holds home, school and company ids and the list of permitted scene ids. The constructor does
    /// not create it, so it stays null until _onResetInfo or xml_onLoad assigns it. homeId,
    /// schoolId, scenePermission and the scene conditions all dereference it.
    /// </summary>
    public CharacterSubData subInfo;
    /// <summary>
    /// Holds the scene-change and action lock counters, per-class action lock counts and event
    /// trigger counts. _onResetInfo replaces it wholesale, and xml_onSave writes it into its own
    /// sections.
    /// </summary>
    public CharacterFlagData flagData;
    /// <summary>
    /// Parent of the action buttons. setActionUIState toggles its GameObject, and _updateActionUI
    /// destroys and recreates its Button children.
    /// </summary>
    public Canvas actCanvas;

    /// <summary>
    /// The zeal attributes, collected in init so that _onMinuteChanged and initAttributes can walk
    /// them without scanning attributeDict.
    /// </summary>
    private List<AttributeZeal> m_zealList;
    /// <summary>
    /// The action controller, created in init; actController returns it and stays null before that.
    /// </summary>
    private PlayerActionController m_actController;
    private BuffController m_buffController;
    private CharacterOntimeUpdater m_ontimeUpdater;
    /// <summary>
    /// An action queued by _onImmediatelyMoveAndAct. The next onEnterGoods runs it once instead of
    /// opening the menu.
    /// </summary>
    private Action m_immediatelyAct;
    /// <summary>
    /// The action set the menu currently shows. Nothing means the canvas is hidden, and then the
    /// per-tick enabled-state checks are skipped.
    /// </summary>
    private ActionUIState m_actionUIState;

    /// <summary>
    /// Index-tree nodes whose obj is swapped as home, school and current scene change. They are
    /// built once in the constructor, so every tree from createIndexNode reuses these same
    /// instances.
    /// </summary>
    private IndexNode<ILogicObject> m_homeNode;
    private IndexNode<ILogicObject> m_schoolNode;
    private IndexNode<ILogicObject> m_currentSceneNode;

    /// <summary>
    /// Builds the containers that must exist before init. The controllers are created by init, and
    /// subInfo is created by _onResetInfo or loading.
    /// </summary>
    public Player()
    {
        info = new Player.Attributes();
        skillManager = new SkillManager();
        flagData = new CharacterFlagData();

        m_zealList = new List<AttributeZeal>();

        // The scene nodes start with a null obj; changeHome, changeSchool and _onSceneChanged fill
        // them later.
        m_homeNode = new IndexNode<ILogicObject>("家", null);
        m_schoolNode = new IndexNode<ILogicObject>("学校", null);
        m_currentSceneNode = new IndexNode<ILogicObject>("当前场景", null);
    }

    /// <summary>
    /// Runs once for the type and fills the shared tables that conditionDict and functionDict
    /// expose by name. Each lambda casts its target to Player. The names declared for income,
    /// school level, interest class, ChangeSchoolLevel, AddIncome and AddInterestClass get no entry
    /// here, so lookups by those names find nothing in these tables.
    /// </summary>
    static Player()
    {
        Dictionary<string, ConditionData> condDict = new Dictionary<string, ConditionData>();

        condDict.Add(NAME_COND_AgeInRange, new ConditionData(NAME_COND_AgeInRange, ValueArgs.Type.ValueArray,
            new List<ArgsInputType>() { ArgsInputType.UIntRange },
            (ILogicObject target, ValueArgs args) =>
            {
                // Both bounds are inclusive: with args [6, 12], ages 6 and 12 both pass and 13
                // fails.
                double age = (target as Player).info.Age.value;
                return age >= args.valueList[0] && age <= args.valueList[1];
            }, string.Empty, false));

        condDict.Add(NAME_COND_SceneJurisdiction, new ConditionData(NAME_COND_SceneJurisdiction, ValueArgs.Type.Index,
            new List<ArgsInputType>() { ArgsInputType.Scene },
            (ILogicObject target, ValueArgs args) =>
            {
                // True only when the scene id was granted through addScene or the permission
                // functions.
                List<int> sceneList = (target as Player).subInfo.sceneList;
                return sceneList.Contains(args.index);
            }, "拥有[0]场景权限", false));

        condDict.Add(NAME_COND_ActionID, new ConditionData(NAME_COND_ActionID, ValueArgs.Type.Index,
            new List<ArgsInputType>() { ArgsInputType.Action },
            (ILogicObject target, ValueArgs args) =>
            {
                // With no current action, every action-based condition returns false instead of
                // dereferencing null.
                Action act = (target as Player).actController.currentAct;
                return act != null && act.data.ActionId == args.index;
            }, string.Empty, false));

        condDict.Add(NAME_COND_ActionClass, new ConditionData(NAME_COND_ActionClass, ValueArgs.Type.Index,
            new List<ArgsInputType>() { ArgsInputType.ActionClass },
            (ILogicObject target, ValueArgs args) =>
            {
                Action act = (target as Player).actController.currentAct;
                return act != null && act.data.ClassId == args.index;
            }, string.Empty, false));

        // The level range is inclusive at both ends, like the age range.
        condDict.Add(NAME_COND_ActionLevelRange, new ConditionData(NAME_COND_ActionLevelRange, ValueArgs.Type.ValueArray,
            new List<ArgsInputType>() { ArgsInputType.UIntRange },
            (ILogicObject target, ValueArgs args) =>
            {
                Action act = (target as Player).actController.currentAct;
                return act != null && act.data.Level >= args.valueList[0] && act.data.Level <= args.valueList[1];
            }, string.Empty, false));

        condDict.Add(NAME_COND_GoodsID, new ConditionData(NAME_COND_GoodsID, ValueArgs.Type.Index,
            new List<ArgsInputType>() { ArgsInputType.Goods },
            (ILogicObject target, ValueArgs args) =>
            {
                // currentEnterGoods is the goods the player has entered. Outside any goods, both
                // goods conditions are false.
                Goods goods = (target as Player).currentEnterGoods;
                return goods != null && goods.partId == args.index;
            }, string.Empty, false));

        condDict.Add(NAME_COND_GoodsClass, new ConditionData(NAME_COND_GoodsClass, ValueArgs.Type.Index,
            new List<ArgsInputType>() { ArgsInputType.GoodsClass },
            (ILogicObject target, ValueArgs args) =>
            {
                Goods goods = (target as Player).currentEnterGoods;
                return goods != null && goods.classID == args.index;
            }, string.Empty, false));

        condDict.Add(NAME_COND_CurrentScene, new ConditionData(NAME_COND_CurrentScene, ValueArgs.Type.Index,
            new List<ArgsInputType>() { ArgsInputType.Scene },
            (ILogicObject target, ValueArgs args) =>
            {
                // isInScene also accepts -1 for the home scene and -2 for the school scene, so
                // data can name those without fixed ids.
                return (target as Player).isInScene(args.index);
            }, "在[0]", true));

        condDict.Add(NAME_COND_NotInScene, new ConditionData(NAME_COND_NotInScene, ValueArgs.Type.Index,
            new List<ArgsInputType>() { ArgsInputType.Scene },
            (ILogicObject target, ValueArgs args) =>
            {
                // The exact negation of the CurrentScene check, including the -1 and -2 aliases.
                return !(target as Player).isInScene(args.index);
            }, "不在[0]", true));

        _condDict = condDict;

        Dictionary<string, FunctionData> funcDict = new Dictionary<string, FunctionData>();

        funcDict.Add(NAME_FUNC_ChangeHome, new FunctionData(NAME_FUNC_ChangeHome, ValueArgs.Type.Index,
            new List<ArgsInputType>() { ArgsInputType.Scene },
            (ILogicObject target, ValueArgs args, int count, FunctionEntry buf) =>
            {
                // changeHome and changeSchool return true unconditionally, so these functions
                // always report success.
                return (target as Player).changeHome(args.index);
            }, string.Empty, false));

        funcDict.Add(NAME_FUNC_ChangeSchool, new FunctionData(NAME_FUNC_ChangeSchool, ValueArgs.Type.Index,
            new List<ArgsInputType>() { ArgsInputType.Scene },
            (ILogicObject target, ValueArgs args, int count, FunctionEntry buf) =>
            {
                return (target as Player).changeSchool(args.index);
            }, string.Empty, false));

        funcDict.Add(NAME_FUNC_AddSceneJurisdiction, new FunctionData(NAME_FUNC_AddSceneJurisdiction, ValueArgs.Type.Index,
            new List<ArgsInputType>() { ArgsInputType.Scene },
            (ILogicObject target, ValueArgs args, int count, FunctionEntry buf) =>
            {
                // Returns false when the scene is already permitted, which lets the caller tell a
                // repeat from a new grant.
                return (target as Player).addScene(args.index);
            }, "解锁场景[0]", true));

        funcDict.Add(NAME_FUNC_RemoveSceneJurisdiction, new FunctionData(NAME_FUNC_RemoveSceneJurisdiction, ValueArgs.Type.Index,
            new List<ArgsInputType>() { ArgsInputType.Scene },
            (ILogicObject target, ValueArgs args, int count, FunctionEntry buf) =>
            {
                // Returns false when the scene was not permitted in the first place.
                return (target as Player).removeScene(args.index);
            }, "移除[0]场景权限", false));

        funcDict.Add(NAME_FUNC_AddActionJurisdiction, new FunctionData(NAME_FUNC_AddActionJurisdiction, ValueArgs.Type.Index,
            new List<ArgsInputType>() { ArgsInputType.ActionClass },
            (ILogicObject target, ValueArgs args, int count, FunctionEntry buf) =>
            {
                // Adding a class permission removes one lock through unlockActClass, and removing
                // a permission adds one through lockActClass. A class stays hidden in the menu
                // until every lock on it is matched by an add.
                return (target as Player).unlockActClass(args.index);
            }, "添加[0]类行为权限", false));

        funcDict.Add(NAME_FUNC_RemoveActionJurisdiction, new FunctionData(NAME_FUNC_RemoveActionJurisdiction, ValueArgs.Type.Index,
            new List<ArgsInputType>() { ArgsInputType.ActionClass },
            (ILogicObject target, ValueArgs args, int count, FunctionEntry buf) =>
            {
                return (target as Player).lockActClass(args.index);
            }, "移除[0]类行为权限", false));

        funcDict.Add(NAME_FUNC_MoveToScene, new FunctionData(NAME_FUNC_MoveToScene, ValueArgs.Type.Index,
            new List<ArgsInputType>() { ArgsInputType.Scene },
            (ILogicObject target, ValueArgs args, int count, FunctionEntry buf) =>
            {
                // The move goes through the GameMap singleton. The target argument is not
                // consulted.
                return GameMap.instance.move(args.index);
            }, string.Empty, false));

        // Scene locks are counters. A positive value adds locks and a negative value releases
        // them, and canChangeScene holds only when the total is exactly 0, so two +1 calls need
        // two -1 calls.
        funcDict.Add(NAME_FUNC_AddSceneLock, new FunctionData(NAME_FUNC_AddSceneLock, ValueArgs.Type.Value,
            new List<ArgsInputType>() { ArgsInputType.Int },
            (ILogicObject target, ValueArgs args, int count, FunctionEntry buf) =>
            {
                (target as Player).flagData.canNotChangeScene += (int)args.value;
                return true;
            }, string.Empty, false));

        // Action locks work like scene locks, and canDoAct holds only when the counter is exactly
        // 0.
        funcDict.Add(NAME_FUNC_AddActionLock, new FunctionData(NAME_FUNC_AddActionLock, ValueArgs.Type.Value,
            new List<ArgsInputType>() { ArgsInputType.Int },
            (ILogicObject target, ValueArgs args, int count, FunctionEntry buf) =>
            {
                (target as Player).flagData.canNotDoAct += (int)args.value;
                return true;
            }, string.Empty, false));

        // args.index is the destination scene. The three values become goods class, goods index
        // and action class, stored in chageSceneTargetAct before the move starts, so the data is
        // already in place when the move begins.
        funcDict.Add(NAME_FUNC_MoveToSceneDoAction, new FunctionData(NAME_FUNC_MoveToSceneDoAction, ValueArgs.Type.IndexValueArray,
            new List<ArgsInputType>() { ArgsInputType.Scene, ArgsInputType.GoodsClass, ArgsInputType.GoodsIndex, ArgsInputType.ActionClass },
            (ILogicObject target, ValueArgs args, int count, FunctionEntry buf) =>
            {
                (target as Player).chageSceneTargetAct = new Character.ImmediatelyActData((int)args.valueList[0], (int)args.valueList[1], (int)args.valueList[2]);
                return GameMap.instance.move(args.index);
            }, "移动到[0]场景执行[3]行为", false));

        // The target takes no arguments; the current action is stopped with the Compel interrupt
        // type.
        funcDict.Add(NAME_FUNC_StopAction, new FunctionData(NAME_FUNC_StopAction, ValueArgs.Type.Null,
            new List<ArgsInputType>(),
            (ILogicObject target, ValueArgs args, int count, FunctionEntry buf) =>
            {
                (target as Player).actController.stopAction(ActionController.InterruptType.Compel, true);
                return true;
            }, string.Empty, false));

        // Ends the whole game, passing the string argument to MainGame. The target is not touched.
        funcDict.Add(NAME_FUNC_Died, new FunctionData(NAME_FUNC_Died, ValueArgs.Type.String,
            new List<ArgsInputType>() { ArgsInputType.String },
            (ILogicObject target, ValueArgs args, int count, FunctionEntry buf) =>
            {
                MainGame.instance.endGameDead(args.str);
                return true;
            }, string.Empty, false));

        _funcDict = funcDict;
    }

    /// <summary>
    /// This string also labels the root node that createIndexNode builds.
    /// </summary>
    public override string titleName
    {
        get
        {
            return "主角";
        }
    }

    #region Condition


    /// <summary>
    /// Static and shared by every Player. The static constructor fills both fields once.
    /// </summary>
    public static Dictionary<string, ConditionData> _condDict;
    public static Dictionary<string, FunctionData> _funcDict;


    /// <summary>
    /// These strings are the dictionary keys used by the condition and function tables. Renaming
    /// one breaks any data that refers to it by name.
    /// </summary>
    public const string NAME_COND_AgeInRange = "年龄范围";
    public const string NAME_COND_IncomeInRange = "家庭收入范围";
    public const string NAME_COND_SchoolLevelInRange = "学校水平范围";
    public const string NAME_COND_InterestClassInRange = "兴趣班数范围";
    public const string NAME_COND_SceneJurisdiction = "场景权限";
    public const string NAME_COND_ActionID = "当前行为ID";
    public const string NAME_COND_ActionClass = "当前行为类别";
    public const string NAME_COND_ActionLevelRange = "当前行为等级范围";
    public const string NAME_COND_GoodsID = "当前互动物品ID";
    public const string NAME_COND_GoodsClass = "当前互动物品类别";
    public const string NAME_COND_CurrentScene = "在场景里";
    public const string NAME_COND_NotInScene = "不在场景";

    public const string NAME_FUNC_ChangeHome = "家庭变动";
    public const string NAME_FUNC_ChangeSchool = "学校变动";
    public const string NAME_FUNC_ChangeSchoolLevel = "学校教学水平变动";
    public const string NAME_FUNC_AddIncome = "家庭收入增加";
    public const string NAME_FUNC_AddInterestClass = "兴趣班计数增加";
    public const string NAME_FUNC_AddSceneJurisdiction = "添加场景权限";
    public const string NAME_FUNC_RemoveSceneJurisdiction = "移除场景权限";
    public const string NAME_FUNC_AddActionJurisdiction = "添加某类行为权限";
    public const string NAME_FUNC_RemoveActionJurisdiction = "移除某类行为权限";
    public const string NAME_FUNC_MoveToScene = "移动到场景";
    public const string NAME_FUNC_AddSceneLock = "增加场景锁";
    public const string NAME_FUNC_AddActionLock = "增加行为锁";
    public const string NAME_FUNC_MoveToSceneDoAction = "移动到场景执行行为";
    public const string NAME_FUNC_StopAction = "中断行为";
    public const string NAME_FUNC_Died = "死亡";

    /// <summary>
    /// Every instance returns the same static table, so editing it affects all players.
    /// </summary>
    public override Dictionary<string, ConditionData> conditionDict
    {
        get
        {
            return _condDict;
        }
    }
    public override Dictionary<string, FunctionData> functionDict
    {
        get
        {
            return _funcDict;
        }
    }
    #endregion

    #region IndexTrie
    /// <summary>
    /// Builds a fresh index tree. The root points at this player. Attributes are grouped into
    /// category nodes, and skills, buffs, the pack and the home, school and scene nodes hang
    /// beneath the root. The category nodes are new on each call, while the three scene nodes are
    /// reused fields whose obj changes over time.
    /// </summary>
    public override IndexNode<ILogicObject> createIndexNode()
    {
        IndexNode<ILogicObject> root = new IndexNode<ILogicObject>(titleName, this);

        #region init child
        IndexNode<ILogicObject> mainAttNode = new IndexNode<ILogicObject>("主属性", null); // 主属性
        IndexNode<ILogicObject> subAttNode = new IndexNode<ILogicObject>("副属性", null); // 副属性
        IndexNode<ILogicObject> skillNode = new IndexNode<ILogicObject>("技能", null); // 技能
        IndexNode<ILogicObject> zealAttNode = new IndexNode<ILogicObject>("热情", null); // 热情
        IndexNode<ILogicObject> aptitudeAttNode = new IndexNode<ILogicObject>("资质", null); // 资质
        IndexNode<ILogicObject> coeffAttNode = new IndexNode<ILogicObject>("系数", null); // 系数
        #endregion

        // The buff and pack subtrees come from their own controllers, so they depend on init and
        // on goodsPack being set up first.
        IndexNode<ILogicObject> buffNode = buffController.createIndexNode(); // buff
        IndexNode<ILogicObject> packNode = goodsPack.createIndexNode(); // 背包节点

        #region assign child
        // The order of the tests decides the group: zeal type first, then titles containing 资质,
        // then 系数 or 消耗, then 家庭, 岗位 or 培训班, and everything else falls to main. So 饱食度消耗 lands
        // under the 系数 group because it contains 消耗, and 家庭收入 lands under the sub group.
        foreach (AttributeObject att in attributeDict.Values)
        {
            if (att is AttributeZeal)
            {
                att.createIndexNode().setParent(zealAttNode); // 热情
            }
            else if (att.titleName.Contains("资质"))
            {
                att.createIndexNode().setParent(aptitudeAttNode); // 资质
            }
            else if (att.titleName.Contains("系数") || att.titleName.Contains("消耗"))
            {
                att.createIndexNode().setParent(coeffAttNode); // 系数
            }
            else if (att.titleName.Contains("家庭")
                || att.titleName.Contains("岗位")
                || att.titleName.Contains("培训班"))
            {
                att.createIndexNode().setParent(subAttNode); // 副属性
            }
            else
            {
                att.createIndexNode().setParent(mainAttNode); // 主属性
            }
        }

        // Each skill contributes the node of its level object, not a node for the skill itself.
        foreach (Skill sk in skillManager.skillDict.Values)
        {
            sk.levelObj.createIndexNode().setParent(skillNode);
        }
        #endregion

        // Categories are attached in this order, which sets their order under the root if
        // setParent appends.
        mainAttNode.setParent(root);
        subAttNode.setParent(root);
        aptitudeAttNode.setParent(root);
        coeffAttNode.setParent(root);
        skillNode.setParent(root);
        zealAttNode.setParent(root);
        buffNode.setParent(root);
        packNode.setParent(root);

        // These same node instances are reparented to the newest root on every call.
        m_homeNode.setParent(root);
        m_schoolNode.setParent(root);
        m_currentSceneNode.setParent(root);

        return root;
    }
    #endregion

    #region property
    /// <summary>
    /// Reads and writes info.Money directly, so it requires init to have assigned that field.
    /// </summary>
    public double money
    {
        get
        {
            return info.Money.value;
        }
        set
        {
            info.Money.value = value;
        }
    }
    /// <summary>
    /// Null until init creates the PlayerActionController.
    /// </summary>
    public override ActionController actController
    {
        get
        {
            return m_actController;
        }
    }
    /// <summary>
    /// Null until init creates the controller; addBuff and the buff conditions go through it.
    /// </summary>
    public BuffController buffController
    {
        get
        {
            return m_buffController;
        }
    }
    public CharacterOntimeUpdater ontimeUpdater
    {
        get
        {
            return m_ontimeUpdater;
        }
    }
    /// <summary>
    /// homeId, schoolId and companyId read from subInfo, so they throw a NullReferenceException
    /// before subInfo is assigned.
    /// </summary>
    public override int homeId
    {
        get
        {
            return subInfo.homeId;
        }
    }
    public override int schoolId
    {
        get
        {
            return subInfo.schoolId;
        }
    }
    public override int companyId
    {
        get
        {
            return subInfo.companyId;
        }
    }
    /// <summary>
    /// Decides whether an action is offered as enabled. Gateway actions bypass the condition table,
    /// because their ids encode a scene as GameScene.actIdFlag plus the scene id. With actIdFlag +
    /// 5, the action is allowed only when scene 5 is in sceneList, and actIdFlag itself is always
    /// refused. Goods actions 2, 3 and 4 use seat checks. Every other action, including other goods
    /// actions, falls through to CheckCondition on its ConId, where 0 means no condition.
    /// </summary>
    public override bool canAct(Action act)
    {
        if (act.managerPart is Gateway)
        {
            if (act.data.ActionId == GameScene.actIdFlag) // 返回场景
            {
                return false;
            }
            else if (subInfo.sceneList.Contains(act.data.ActionId - GameScene.actIdFlag)) // 进入场景
            {
                return true;
            }
            return false;
        }
        else if (act.ownerPart is Goods)
        {
            Goods goods = act.ownerPart as Goods;
            // Taking an item is allowed only when the furniture's special place is assigned to
            // this character's id.
            if (act.data.ActionId == 4) // 从场景家具取物
            {
                if (goods.speciaPlace.userId == cId)
                {
                    return true;
                }
                return false;
            }
            else if (act.data.ActionId == 2 || act.data.ActionId == 3) // 使用/放回物品
            {
                // Using or returning an item is refused at a place that is not unmanned and has no
                // user seated. Unmanned places always allow it.
                if (!goods.speciaPlace.unmanned && goods.speciaPlace.userPlace.user == null)
                {
                    return false;
                }
                return true;
            }
        }
        // Reached for any action not settled above.
        return CheckCondition(act.data.ConId);
    }
    /// <summary>
    /// Always the scene manager's current scene.
    /// </summary>
    public override GameScene locatedScene
    {
        get
        {
            return GameWorldManager.instance.sceneManager.currentScene;
        }
    }
    /// <summary>
    /// Requires exactly zero, so a negative counter also blocks scene changes.
    /// </summary>
    public override bool canChangeScene
    {
        get
        {
            return flagData.canNotChangeScene == 0;
        }
    }
    /// <summary>
    /// Same rule as canChangeScene, applied to the action lock counter.
    /// </summary>
    public override bool canDoAct
    {
        get
        {
            return flagData.canNotDoAct == 0;
        }
    }

    #endregion

    #region delegate

    /// <summary>
    /// The gate event is raised from OnTriggerEnter2D when the player touches a Gate collider.
    /// </summary>
    public delegate void onIntoGateDelegate(Gate gt);
    private event onIntoGateDelegate _onIntoGateEvent;

    /// <summary>
    /// Raised by onBuffUpdate with no arguments.
    /// </summary>
    public delegate void onBuffUpdateDelegate();
    private event onBuffUpdateDelegate _onBuffUpdate;

    /// <summary>
    /// Constitution, wisdom and charisma handlers receive the change amount. The need handlers
    /// receive the value and the new grade.
    /// </summary>
    public delegate void onConstitutionChanged(double add);
    public delegate void onWisdomChanged(double add);
    public delegate void onCharismaChanged(double add);
    public delegate void onHungerChanged(double val, int grade);
    public delegate void onSleepChanged(double val, int grade);
    public delegate void onCleanChanged(double val, int grade);
    public delegate void onAmusementChanged(double val, int grade);
    public delegate void onFeelingChanged(double val, int grade);
    public delegate void onSexChanged(double val, int grade);
    public delegate void onSkillLvUp(Skill sk, int oldLv, int newLv);
    public delegate void onSkillExpAdded(Skill sk, int add);
    private event onConstitutionChanged _onConstitutionChangedEvent;
    private event onWisdomChanged _onWisdomChangedEvent;
    private event onCharismaChanged _onCharismaChangedEvent;
    private event onHungerChanged _onHungerChangedEvent;
    private event onSleepChanged _onSleepChangedEvent;
    private event onCleanChanged _onCleanChangedEvent;
    private event onAmusementChanged _onAmusementChangedEvent;
    private event onFeelingChanged _onFeelingChangedEvent;
    private event onSexChanged _onSexChangedEvent;
    private event onSkillLvUp _onSkillLvUpEvent;
    private event onSkillExpAdded _onSkillExpAddedEvent;

    /// <summary>
    /// Raised from _onMoneyChanged with the amount of the change.
    /// </summary>
    public delegate void onMoneyChanged(double addMoney);
    private event onMoneyChanged _onMoneyChangedEvent;

    /// <summary>
    /// A += with a null delegate adds nothing, and release needs the same delegate instance to
    /// unsubscribe.
    /// </summary>
    public void registerGateEvent(onIntoGateDelegate ig)
    {
        _onIntoGateEvent += ig;
    }
    public void releaseGateEvent(onIntoGateDelegate ig)
    {
        _onIntoGateEvent -= ig;
    }
    public void registerBuffEvent(onBuffUpdateDelegate del)
    {
        _onBuffUpdate += del;
    }
    public void releaseBuffEvent(onBuffUpdateDelegate del)
    {
        _onBuffUpdate -= del;
    }

    /// <summary>
    /// Subscribes eleven handlers in one call. releasePlayerInfoChangedEvent must receive the same
    /// delegate instances for each slot, or those handlers stay attached.
    /// </summary>
    public void registerPlayerInfoChangedEvent(
        onConstitutionChanged del0,
        onWisdomChanged del1,
        onCharismaChanged del2,
        onHungerChanged del3,
        onSleepChanged del4,
        onCleanChanged del5,
        onAmusementChanged del6,
        onFeelingChanged del7,
        onSexChanged del8,
        onSkillLvUp del9,
        onSkillExpAdded del10)
    {
        _onConstitutionChangedEvent += del0;
        _onWisdomChangedEvent += del1;
        _onCharismaChangedEvent += del2;
        _onHungerChangedEvent += del3;
        _onSleepChangedEvent += del4;
        _onCleanChangedEvent += del5;
        _onAmusementChangedEvent += del6;
        _onFeelingChangedEvent += del7;
        _onSexChangedEvent += del8;
        _onSkillLvUpEvent += del9;
        _onSkillExpAddedEvent += del10;
    }
    /// <summary>
    /// The counterpart of registerPlayerInfoChangedEvent; removing a delegate that was never added
    /// is a no-op.
    /// </summary>
    public void releasePlayerInfoChangedEvent(
        onConstitutionChanged del0,
        onWisdomChanged del1,
        onCharismaChanged del2,
        onHungerChanged del3,
        onSleepChanged del4,
        onCleanChanged del5,
        onAmusementChanged del6,
        onFeelingChanged del7,
        onSexChanged del8,
        onSkillLvUp del9,
        onSkillExpAdded del10)
    {
        _onConstitutionChangedEvent -= del0;
        _onWisdomChangedEvent -= del1;
        _onCharismaChangedEvent -= del2;
        _onHungerChangedEvent -= del3;
        _onSleepChangedEvent -= del4;
        _onCleanChangedEvent -= del5;
        _onAmusementChangedEvent -= del6;
        _onFeelingChangedEvent -= del7;
        _onSexChangedEvent -= del8;
        _onSkillLvUpEvent -= del9;
        _onSkillExpAddedEvent -= del10;
    }

    /// <summary>
    /// Subscribers receive the amount of the change.
    /// </summary>
    public void registerMoneyChanged(onMoneyChanged del)
    {
        _onMoneyChangedEvent += del;
    }
    public void releaseMoneyChanged(onMoneyChanged del)
    {
        _onMoneyChangedEvent -= del;
    }
    #endregion

    #region 初始化

    /// <summary>
    /// Creates the controllers and runs the base init. It then registers every attribute with the
    /// LogicManager, collects the zeal attributes and caches typed references in info, and
    /// skillManager.init runs last. A missing or differently typed attribute leaves its info field
    /// null, and that only shows up later when the field is used.
    /// </summary>
    public override void init()
    {
        m_buffController = new BuffController(this);
        m_actController = new PlayerActionController(this);
        // The timed updater is initialised before base.init, so it is ready by the time the base
        // class runs.
        m_ontimeUpdater = new CharacterOntimeUpdater(this);
        m_ontimeUpdater.init();

        base.init();

        LogicManager logicManager = LogicManager.instance;
        // Each attribute is registered before onLogicDataInit is called on it with the same
        // manager.
        foreach (AttributeObject att in attributeDict.Values)
        {
            logicManager.registerLogicObject(att);
            att.onLogicDataInit(logicManager);

            // Zeal attributes are also kept in m_zealList for the per-minute drift and the
            // starting roll.
            if (att is AttributeZeal)
            {
                m_zealList.Add(att as AttributeZeal);
            }
        }

        info.Age = getAttribute("年龄") as AttributeValue;
        info.Money = getAttribute("金钱") as AttributeValue;

        info.EnergyRate = getAttribute("精力系数") as AttributeValue;

        info.Constitution = getAttribute("体质") as AttributeGradeValue;
        info.Wisdom = getAttribute("智慧") as AttributeGradeValue;
        info.Charisma = getAttribute("魅力") as AttributeGradeValue;
        info.Z_Constitution = getAttribute("体质资质") as AttributeValue;
        info.Z_Wisdom = getAttribute("智慧资质") as AttributeValue;
        info.Z_Charisma = getAttribute("魅力资质") as AttributeValue;
        info.EI = getAttribute("内向-外向") as AttributeGradeValue;
        info.SN = getAttribute("现实-理想") as AttributeGradeValue;
        info.FT = getAttribute("感性-理性") as AttributeGradeValue;
        info.PJ = getAttribute("随性-决断") as AttributeGradeValue;
        info.Survival = getAttribute("生命值") as AttributeValue;
        info.Happiness = getAttribute("精神值") as AttributeValue;
        info.Nutrition = getAttribute("营养值") as AttributeGradeValue;
        info.Exercise = getAttribute("运动值") as AttributeGradeValue;
        info.HomeSalary = getAttribute("家庭收入") as AttributeGradeValue;
        info.HomeRelationship = getAttribute("家庭关系") as AttributeGradeValue;

        info.Hunger = getAttribute("饱食度") as AttributeGradeValue;
        info.HungerCost = getAttribute("饱食度消耗") as AttributeGradeValue;
        info.HungerExCost = getAttribute("饱食度特殊消耗") as AttributeValue;

        info.Sleep = getAttribute("睡眠值") as AttributeGradeValue;
        info.SleepCost = getAttribute("睡眠值消耗") as AttributeGradeValue;
        info.SleepExCost = getAttribute("睡眠值特殊消耗") as AttributeValue;

        info.Clean = getAttribute("清洁值") as AttributeGradeValue;
        info.CleanCost = getAttribute("清洁值消耗") as AttributeGradeValue;
        info.CleanExCost = getAttribute("清洁值特殊消耗") as AttributeValue;

        info.Amusement = getAttribute("娱乐值") as AttributeGradeValue;
        info.AmusementCost = getAttribute("娱乐值消耗") as AttributeGradeValue;
        info.AmusementExCost = getAttribute("娱乐值特殊消耗") as AttributeValue;
        info.AmusementLock = getAttribute("娱乐值消耗解锁") as AttributeBool;

        info.Feeling = getAttribute("心情值") as AttributeGradeValue;
        info.FeelingCost = getAttribute("心情值消耗") as AttributeGradeValue;
        info.FeelingExCost = getAttribute("心情值特殊消耗") as AttributeValue;
        info.FeelingLock = getAttribute("心情值消耗解锁") as AttributeBool;

        info.Sexuality = getAttribute("性欲值") as AttributeGradeValue;
        info.SexualityCost = getAttribute("性欲值消耗") as AttributeGradeValue;
        info.SexualityExCost = getAttribute("性欲值特殊消耗") as AttributeValue;
        info.SexualityLock = getAttribute("性欲值消耗解锁") as AttributeBool;

        // Skills initialise after the attributes are bound.
        skillManager.init();
    }

    


    /// <summary>
    /// Hooks the attribute events after the base start. It dereferences info fields, so it must
    /// follow init. Value events for charisma, wisdom and constitution carry the change amount.
    /// Grade events for the six needs carry the value and the old and new grades, which the
    /// handlers use to adjust EnergyRate.
    /// </summary>
    public override void onGameStart(bool isNewGame)
    {
        base.onGameStart(isNewGame);

        info.Charisma.onValueChangedEvent += _onCharismaUpdated;
        info.Wisdom.onValueChangedEvent += _onWisdomUpdated;
        info.Constitution.onValueChangedEvent += _onConstitutionUpdated;

        info.Hunger.onGradeChangedEvent += _onHungerGradeUpdated;
        info.Sleep.onGradeChangedEvent += _onSleepGradeUpdated;
        info.Clean.onGradeChangedEvent += _onCleanGradeUpdated;
        info.Amusement.onGradeChangedEvent += _onAmusementGradeUpdated;
        info.Feeling.onGradeChangedEvent += _onFeelingGradeUpdated;
        info.Sexuality.onGradeChangedEvent += _onSexualityGradeUpdated;

        // Money changes are forwarded to subscribers registered through registerMoneyChanged.
        info.Money.onValueChangedEvent += _onMoneyChanged;

        skillManager.onGameStart(isNewGame);
    }

    /// <summary>
    /// Removes the six need grade handlers and the money handler before skills end.
    /// </summary>
    public override void onGameEnded()
    {
        base.onGameEnded();

        info.Hunger.onGradeChangedEvent -= _onHungerGradeUpdated;
        info.Sleep.onGradeChangedEvent -= _onSleepGradeUpdated;
        info.Clean.onGradeChangedEvent -= _onCleanGradeUpdated;
        info.Amusement.onGradeChangedEvent -= _onAmusementGradeUpdated;
        info.Feeling.onGradeChangedEvent -= _onFeelingGradeUpdated;
        info.Sexuality.onGradeChangedEvent -= _onSexualityGradeUpdated;

        info.Money.onValueChangedEvent -= _onMoneyChanged;

        skillManager.onGameEnded();
    }

    /// <summary>
    /// Returns the player to a blank state. It closes the menu, resets each attribute, replaces
    /// subInfo and flagData with new objects, resets skills and clears buffs. changeHome(0) and
    /// changeSchool(0) then run on the fresh subInfo, so the home and school nodes hold whatever
    /// findScene(0) returns.
    /// </summary>
    protected override void _onResetInfo()
    {
        if (m_actionUIState != ActionUIState.Nothing)
        {
            setActionUIState(ActionUIState.Nothing);
        }

        foreach (AttributeObject att in attributeDict.Values)
        {
            att.reset();
        }

        // These are new instances, so any reference held elsewhere to the old subInfo or flagData
        // keeps the stale object.
        subInfo = new CharacterSubData(); // 子属性
        flagData = new CharacterFlagData(); // 标记性数据
        skillManager.reset();

        m_buffController.clear();

        // These must follow the new subInfo, because they write into it.
        changeHome(0);
        changeSchool(0);
    }
    #endregion

    #region 权限判断

    /// <summary>
    /// A null scene is refused rather than dereferenced.
    /// </summary>
    public override bool scenePermission(GameScene gs)
    {
        if (gs == null)
        {
            return false;
        }
        return subInfo.sceneList.Contains(gs.sceneID);
    }

    /// <summary>
    /// -1 and -2 are aliases for the current home and school ids, so isInScene(-1) follows
    /// changeHome. Example: with homeId 12 and the current scene 12, both isInScene(-1) and
    /// isInScene(12) are true.
    /// </summary>
    public bool isInScene(int sceneId)
    {
        int nowId = GameWorldManager.instance.sceneManager.currentScene.sceneID;

        if (sceneId == -1)
        {
            return nowId == subInfo.homeId; 
        }
        else if (sceneId == -2)
        {
            return nowId == subInfo.schoolId;
        }
        else
        {
            return nowId == sceneId;
        }
    }
    #endregion

    #region 每帧更新

    protected override void _onUpdate(float deltaTime)
    {

    }

    /// <summary>
    /// Buffs tick before the timed updater. While a menu is open, the enabled states are rechecked
    /// every tick, because canAct can change as time-driven conditions change.
    /// </summary>
    protected override void _onGameTimeUpdate(float gameDeltaTime)
    {
        m_buffController.update(gameDeltaTime);
        m_ontimeUpdater.update(gameDeltaTime);

        if (m_actionUIState != ActionUIState.Nothing)
        {
            _updateActList();
        }
    }

    /// <summary>
    /// On each scene change it closes the menu, drops any booking, stops the current action with
    /// the System interrupt type, goes idle, and points the current-scene node at the new scene.
    /// </summary>
    protected override void _onSceneChanged(GameScene scene)
    {
        if (m_actionUIState != ActionUIState.Nothing)
        {
            setActionUIState(ActionUIState.Nothing);
        }

        cancelBook();

        actController.stopAction(ActionController.InterruptType.System);
        idle();

        m_currentSceneNode.obj = scene;
    }



    /// <summary>
    /// Unlike _onSceneChanged, this stops the action with ActEnd and does not call idle.
    /// </summary>
    public void cancelAllAct()
    {
        cancelBook();

        actController.stopAction(ActionController.InterruptType.ActEnd);

        if (m_actionUIState != ActionUIState.Nothing)
        {
            setActionUIState(ActionUIState.Nothing);
        }

    }

    /// <summary>
    /// Converts the mouse position to world space with the main camera and walks there with no
    /// target.
    /// </summary>
    public void move() // 点击移动
    {
        Vector2 mousePoint = Camera.main.ScreenToWorldPoint((Vector2)Input.mousePosition);
        moveTo(mousePoint, null);
    }

    /// <summary>
    /// Does nothing unless the current stage is a GameSceneStage and the id resolves to a scene.
    /// Otherwise it switches at once through suddenChangeScene.
    /// </summary>
    public void goToScene(int sceneId) // 直接去某个场景
    {
        GameSceneStage stage = MainGame.instance.currentStage as GameSceneStage;
        if (stage == null)
        {
            return;
        }

        GameSceneManager sm = GameWorldManager.instance.sceneManager;
        GameScene gs = sm.findScene(sceneId);
        if (gs != null)
        {
            stage.suddenChangeScene(gs);
        }
    }

    /// <summary>
    /// Like goToScene, but the integer is cast straight to GameSceneManager.SceneType and resolved
    /// relative to this character.
    /// </summary>
    public void goToSceneByType(int type) // 直接去某个场景
    {
        GameSceneStage stage = MainGame.instance.currentStage as GameSceneStage;
        if (stage == null)
        {
            return;
        }

        GameSceneManager sm = GameWorldManager.instance.sceneManager;
        GameScene gs = sm.findScene((GameSceneManager.SceneType)type, this);
        if (gs != null)
        {
            stage.suddenChangeScene(gs);
        }
    }

    /// <summary>
    /// Unity physics callback. Only colliders that carry a Gate component raise the gate event.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        Gate gt = other.GetComponent<Gate>();
        if (gt != null)
        {
            if (_onIntoGateEvent != null)
            {
                _onIntoGateEvent(gt);
            }
        }
    }

    protected override void onMoveStart() { }
    protected override void onMoving() { }
    protected override void onMoveEnd() { }
    #endregion

    /// <summary>
    /// The buff and add-or-remove arguments are ignored; subscribers are simply told to refresh.
    /// </summary>
    public void onBuffUpdate(Buff buff, bool isAdd)
    {
        if (_onBuffUpdate != null)
        {
            _onBuffUpdate();
        }
    }

    #region Buff controller
    /// <summary>
    /// Passes the buff id and stack count straight to the controller's create and returns its
    /// result.
    /// </summary>
    public bool addBuff(int buffId, int count = 1)
    {
        return m_buffController.create(buffId, count);
    }

    /// <summary>
    /// The large default level and the count of -1 are passed to the buff controller unchanged.
    /// </summary>
    public bool removeBuff(int buffId, int level = 999999, int count = -1)
    {
        return m_buffController.removeBuff(buffId, level, count);
    }

    /// <summary>
    /// Removes by buff class rather than buff id, with the same defaults as removeBuff.
    /// </summary>
    public bool removeBuffsWithClass(int classId, int level = 999999, int count = -1)
    {
        return m_buffController.removeBuffWithClass(classId, level, count);
    }
    #endregion

    #region 玩家技能作用函数

    /// <summary>
    /// Stores the id and refreshes the home node's object. The result of findScene is stored even
    /// when it finds nothing.
    /// </summary>
    public bool changeHome(int sceneId)
    {
        subInfo.homeId = sceneId;
        m_homeNode.obj = GameWorldManager.instance.sceneManager.findScene(sceneId);
        return true;
    }

    /// <summary>
    /// Same as changeHome, for the school id and school node.
    /// </summary>
    public bool changeSchool(int sceneId)
    {
        subInfo.schoolId = sceneId;
        m_schoolNode.obj = GameWorldManager.instance.sceneManager.findScene(sceneId);
        return true;
    }

    /// <summary>
    /// Reference-counted: each call adds one lock on the class. _updateActionUI hides that class's
    /// actions while the count is above zero.
    /// </summary>
    public bool lockActClass(int classId)
    {
        if (!flagData.actClassLockDict.ContainsKey(classId))
        {
            flagData.actClassLockDict[classId] = 0;
        }
        flagData.actClassLockDict[classId]++;
        return true;
    }

    /// <summary>
    /// Returns false when the class has no locks. Otherwise it removes one lock and drops the key
    /// at zero, so the dictionary holds only locked classes. Example: lock, lock, unlock leaves a
    /// count of 1, and the class is still hidden.
    /// </summary>
    public bool unlockActClass(int classId)
    {
        if (!flagData.actClassLockDict.ContainsKey(classId))
        {
            return false;
        }
        flagData.actClassLockDict[classId]--;
        if (flagData.actClassLockDict[classId] == 0)
        {
            flagData.actClassLockDict.Remove(classId);
        }
        return true;
    }

    /// <summary>
    /// A scene id appears at most once in sceneList because of this check.
    /// </summary>
    public bool addScene(int scene)
    {
        if (subInfo.sceneList.Contains(scene))
        {
            return false;
        }
        subInfo.sceneList.Add(scene);
        return true;
    }

    public bool removeScene(int scene)
    {
        if (!subInfo.sceneList.Contains(scene))
        {
            return false;
        }
        subInfo.sceneList.Remove(scene);
        return true;
    }

    /// <summary>
    /// Action ids above 100 release the speed-up lock that onEnterGoods set, before the action
    /// controller runs the action.
    /// </summary>
    public bool doAction(Action act)
    {
        if (act.data.ActionId > 100)
        {
            GameWorldManager.instance.system.speedUpLock = false;
        }
        return m_actController.doAction(act);
    }

    #endregion

    #region 进行交互游戏逻辑

    /// <summary>
    /// An item's buff is granted when the item is added in play but not while loading, because the
    /// buff controller restores its own saved state in xml_onLoad. An open menu is rebuilt so the
    /// new item's actions appear.
    /// </summary>
    protected override void _onAddItem(ItemGoods ig, bool isLoadData)
    {
        if (!isLoadData)
        {
            if (ig.itemData.BuffId > 0)
            {
                addBuff(ig.itemData.BuffId);
            }
        }

        if (m_actionUIState != ActionUIState.Nothing)
        {
            _updateActionUI();
        }
    }

    /// <summary>
    /// Removes the item's buff with the default level and count and rebuilds an open menu. If the
    /// current action belongs to this item, it is stopped with Compel.
    /// </summary>
    protected override void _onRemoveItem(ItemGoods ig)
    {
        if (ig.itemData.BuffId > 0)
        {
            removeBuff(ig.itemData.BuffId);
        }

        if (m_actionUIState != ActionUIState.Nothing)
        {
            _updateActionUI();
        }


        if (actController.currentAct != null && actController.currentAct.ownerPart == ig)
        {
            actController.stopAction(ActionController.InterruptType.Compel);
        }
    }

    protected override void _onClearPack()
    {

    }


    /// <summary>
    /// A queued immediate action takes priority: it runs at once, is cleared, and no menu opens.
    /// Otherwise the speed-up lock is set, and the menu shows the goods actions, plus pack actions
    /// when the goods allow them.
    /// </summary>
    public override void onEnterGoods(Goods goods)
    {
        if (m_immediatelyAct != null)
        {
            m_actController.doAction(m_immediatelyAct);
            m_immediatelyAct = null;
            return;
        }

        GameWorldManager.instance.system.speedUpLock = true;
        setActionUIState(goods.userPackActionEnabled ? ActionUIState.GoodsAndPack : ActionUIState.Goods);
    }

    /// <summary>
    /// Always releases the speed-up lock when leaving goods, even if no menu was open.
    /// </summary>
    public override void onLeaveGoods(Goods goods)
    {
        GameWorldManager.instance.system.speedUpLock = false;

        if (m_actionUIState != ActionUIState.Nothing)
        {
            setActionUIState(ActionUIState.Nothing);
        }
    }

    /// <summary>
    /// Drops the booking and shows the speech text for a duration of 1, in whatever unit say uses.
    /// </summary>
    public override void onGoodsEngaged(Goods goods)
    {
        cancelBook();
        say("没位置了...", 1);
    }

    /// <summary>
    /// Called when the goods in use updates its actions. An action in progress is stopped if its id
    /// is no longer in the goods' actionDict, and nothing else happens while acting. When idle,
    /// failing the goods' use condition makes the player leave, and passing it reopens the menu.
    /// </summary>
    public override void onUsedGoodsActUpdate(Goods goods)
    {
        if (actController.currentAct != null)
        {
            if (!goods.actionDict.ContainsKey(actController.currentAct.data.ActionId))
            {
                actController.stopAction(ActionController.InterruptType.Compel);
            }
            return;
        }

        if (!CheckCondition(goods.useCondition))
        {
            leaveGoods();
            return;
        }

        setActionUIState(goods.userPackActionEnabled ? ActionUIState.GoodsAndPack : ActionUIState.Goods);
    }
    #endregion

    #region immediately
    /// <summary>
    /// Only stores the action; onEnterGoods runs it later.
    /// </summary>
    protected override void _onImmediatelyMoveAndAct(Action act)
    {
        m_immediatelyAct = act;
    }
    #endregion

    #region 时间变化

    /// <summary>
    /// Age grows first, so that _updateMainValueGrade reads the star table row for the new age.
    /// Skills, buffs and timed updates follow with the same year count.
    /// </summary>
    protected override void _onYearChanged(int addYear)
    {
        info.Age.addValue(addYear);
        _updateMainValueGrade();
        skillManager.onTimeNodeChanged(addYear);
        m_buffController.onYearUpdate(addYear);
        m_ontimeUpdater.onYearUpdate(addYear);
    }

    /// <summary>
    /// Every season change writes the save file through MainGame.
    /// </summary>
    protected override void _onSeasonChanged(int addSeason)
    {
        m_ontimeUpdater.onSeasonUpdate(addSeason);
        MainGame.instance.xml_saveGameData();
    }

    /// <summary>
    /// Days tick buffs and timed updates but not skills or zeal.
    /// </summary>
    protected override void _onDayChanged(int addDay)
    {
        m_buffController.onDayUpdate(addDay);
        m_ontimeUpdater.onDayUpdate(addDay);
    }

    protected override void _onHourChanged(int addHour)
    {
        m_ontimeUpdater.onHourUpdate(addHour);
    }

    /// <summary>
    /// Each minute an active zeal drops one step. An inactive zeal below its maximum rises one
    /// step, and an inactive zeal at its maximum stays put.
    /// </summary>
    protected override void _onMinuteChanged(int addMinute)
    {
        // 更新buff
        m_buffController.onMinuteUpdate(addMinute);

        // 刷新定时行为
        m_ontimeUpdater.onMinuteUpdate(addMinute);

        // 更新斗志
        foreach (AttributeZeal zl in m_zealList)
        {
            if (zl.active)
            {
                zl.down();
            }
            else if (zl.value < zl.maxValue)
            {
                zl.up();
            }
        }

    }

    #endregion

    #region 数据变化

    /// <summary>
    /// Each of these private handlers forwards its event to the matching public event only when
    /// subscribers exist.
    /// </summary>
    private void _onConstitutionUpdated(double add)
    {
        if (_onConstitutionChangedEvent != null)
        {
            _onConstitutionChangedEvent(add);
        }
    }

    private void _onWisdomUpdated(double add)
    {
        if (_onWisdomChangedEvent != null)
        {
            _onWisdomChangedEvent(add);
        }
    }

    private void _onCharismaUpdated(double add)
    {
        if (_onCharismaChangedEvent != null)
        {
            _onCharismaChangedEvent(add);
        }
    }

    /// <summary>
    /// Keeps EnergyRate's dynamic part equal to the sum of the current grade coefficients of the
    /// six needs, by removing the old grade's coefficient and adding the new one. Example: if grade
    /// 2 has -10 and grade 3 has 5, moving from 2 to 3 adds 15. Subscribers receive only the value
    /// and the new grade.
    /// </summary>
    private void _onHungerGradeUpdated(double val, int oldGrade, int newGrade)
    {
        info.EnergyRate.addDynamicValue(-info.Hunger.getCoeff(oldGrade) + info.Hunger.getCoeff(newGrade));
        if (_onHungerChangedEvent != null)
        {
            _onHungerChangedEvent(val, newGrade);
        }
    }

    /// <summary>
    /// Same coefficient swap as hunger, using the sleep coefficient table bound in initAttributes.
    /// </summary>
    private void _onSleepGradeUpdated(double val, int oldGrade, int newGrade)
    {
        info.EnergyRate.addDynamicValue(-info.Sleep.getCoeff(oldGrade) + info.Sleep.getCoeff(newGrade));
        if (_onSleepChangedEvent != null)
        {
            _onSleepChangedEvent(val, newGrade);
        }
    }

    /// <summary>
    /// Same coefficient swap, using the clean coefficient table.
    /// </summary>
    private void _onCleanGradeUpdated(double val, int oldGrade, int newGrade)
    {
        info.EnergyRate.addDynamicValue(-info.Clean.getCoeff(oldGrade) + info.Clean.getCoeff(newGrade));
        if (_onCleanChangedEvent != null)
        {
            _onCleanChangedEvent(val, newGrade);
        }
    }

    /// <summary>
    /// Same coefficient swap, using the amusement coefficient table.
    /// </summary>
    private void _onAmusementGradeUpdated(double val, int oldGrade, int newGrade)
    {
        info.EnergyRate.addDynamicValue(-info.Amusement.getCoeff(oldGrade) + info.Amusement.getCoeff(newGrade));
        if (_onAmusementChangedEvent != null)
        {
            _onAmusementChangedEvent(val, newGrade);
        }
    }

    /// <summary>
    /// Same coefficient swap, using the feeling coefficient table.
    /// </summary>
    private void _onFeelingGradeUpdated(double val, int oldGrade, int newGrade)
    {
        info.EnergyRate.addDynamicValue(-info.Feeling.getCoeff(oldGrade) + info.Feeling.getCoeff(newGrade));
        if (_onFeelingChangedEvent != null)
        {
            _onFeelingChangedEvent(val, newGrade);
        }
    }

    /// <summary>
    /// Same coefficient swap, using the sexuality coefficient table, raised through the sex event.
    /// </summary>
    private void _onSexualityGradeUpdated(double val, int oldGrade, int newGrade)
    {
        info.EnergyRate.addDynamicValue(-info.Sexuality.getCoeff(oldGrade) + info.Sexuality.getCoeff(newGrade));
        if (_onSexChangedEvent != null)
        {
            _onSexChangedEvent(val, newGrade);
        }
    }

    /// <summary>
    /// Public so that skill code can forward level-ups; it only re-raises them to subscribers.
    /// </summary>
    public void _onSkillLevelUpgraded(Skill sk, int oldLv, int newLv)
    {
        if (_onSkillLvUpEvent != null)
        {
            _onSkillLvUpEvent(sk, oldLv, newLv);
        }
    }

    /// <summary>
    /// Public so that skill code can forward experience gains to subscribers.
    /// </summary>
    public void _onSkillExpAdded(Skill sk, int add)
    {
        if (_onSkillExpAddedEvent != null)
        {
            _onSkillExpAddedEvent(sk, add);
        }
    }

    /// <summary>
    /// Handler for info.Money's value event; it forwards the change amount.
    /// </summary>
    private void _onMoneyChanged(double add)
    {
        if (_onMoneyChangedEvent != null)
        {
            _onMoneyChangedEvent(add);
        }
    }
    #endregion

    #region action ui

    public enum ActionUIState
    {
        Nothing,
        Goods,
        Pack,
        GoodsAndPack,
    }

    /// <summary>
    /// Showing a menu rebuilds the buttons only when the state actually changes, so calling it
    /// again with the same state just reactivates the canvas. Example: Goods then Goods keeps the
    /// existing buttons, and Goods then GoodsAndPack rebuilds them. Setting Nothing hides the
    /// canvas but leaves its buttons in place until the next rebuild.
    /// </summary>
    public void setActionUIState(ActionUIState state)
    {
        bool isDirty = m_actionUIState != state;

        m_actionUIState = state;

        if (m_actionUIState == ActionUIState.Nothing)
        {
            actCanvas.gameObject.SetActive(false);
        }
        else
        {
            actCanvas.gameObject.SetActive(true);

            if (isDirty)
            {
                _updateActionUI();
            }
        }
    }

    /// <summary>
    /// Compares the enabled state cached for each shown action with what canAct says now. The first
    /// mismatch or missing key triggers a full rebuild and ends that loop. In GoodsAndPack both
    /// loops run, so a single tick can rebuild twice.
    /// </summary>
    private void _updateActList()
    {
        switch (m_actionUIState)
        {
            case ActionUIState.Goods:
                {
                    foreach (int key in currentEnterGoods.actionDict.Keys)
                    {
                        if (!actEnabledDict_Goods.ContainsKey(key)
                            || actEnabledDict_Goods[key] != canAct(currentEnterGoods.actionDict[key]))
                        {
                            _updateActionUI();
                            break;
                        }
                    }
                }
                break;
            case ActionUIState.Pack:
                {
                    foreach (Action act in m_itemActs)
                    {
                        if (!actEnabledDict_Pack.ContainsKey(act.data.ActionId)
                            || actEnabledDict_Pack[act.data.ActionId] != canAct(act))
                        {
                            _updateActionUI();
                            break;
                        }
                    }
                }
                break;
            case ActionUIState.GoodsAndPack:
                {
                    foreach (int key in currentEnterGoods.actionDict.Keys)
                    {
                        if (!actEnabledDict_Goods.ContainsKey(key)
                            || actEnabledDict_Goods[key] != canAct(currentEnterGoods.actionDict[key]))
                        {
                            _updateActionUI();
                            break;
                        }
                    }
                    foreach (Action act in m_itemActs)
                    {
                        if (!actEnabledDict_Pack.ContainsKey(act.data.ActionId)
                            || actEnabledDict_Pack[act.data.ActionId] != canAct(act))
                        {
                            _updateActionUI();
                            break;
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Rebuilds the menu from scratch. It destroys the existing buttons, collects enabled actions
    /// for the current state, filters them, lays them out on a sector and creates one icon per
    /// action. It returns early with no buttons when the state is Nothing or nothing survives
    /// filtering.
    /// </summary>
    private void _updateActionUI()
    {
        foreach (Button btn in actCanvas.transform.GetComponentsInChildren<Button>())
        {
            // Unity defers Destroy until the end of the frame, so the old buttons still exist
            // while the new ones are created.
            Destroy(btn.gameObject);
        }

        GameWorldManager gwm = GameWorldManager.instance;

        List<Action> actList = new List<Action>();

        switch (m_actionUIState)
        {
            case ActionUIState.Goods:
                actList.AddRange(currentEnterGoods.getEnabledActList(this));
                break;
            case ActionUIState.Pack:
                actList.AddRange(getPackEnabledActList());
                break;
            case ActionUIState.GoodsAndPack:
                {
                    actList.AddRange(currentEnterGoods.getEnabledActList(this));
                    actList.AddRange(getPackEnabledActList());
                }
                break;
            default:
                return;
        }

        // 剔除被锁住的指令
        for (int i = actList.Count - 1; i >= 0; i--)
        {
            // The loop walks backward so removals do not shift entries it has not reached yet.
            // Actions of a class with a positive lock count are dropped, and actions from a
            // damaged item are dropped as well.
            Action act = actList[i];

            TBL_Action tbl = act.data;

            int actClass = tbl.ClassId;

            if (flagData.actClassLockDict.ContainsKey(actClass)
                && flagData.actClassLockDict[actClass] > 0)
            {
                actList.Remove(act);
                continue;
            }
            else if (act.ownerPart is ItemGoods)
            {
                ItemGoods item = act.ownerPart as ItemGoods;
                if (item.isDamaged)
                {
                    actList.Remove(act);
                }
            }
        }

        // Returns before layout, so an empty list leaves the canvas active with no buttons.
        if (actList.Count == 0)
        {
            return;
        }

        float offsetAngle;
        // Func.posAllotWithSector returns one position per action and passes an offset angle back
        // through the out parameter.
        Vector2[] actPos = Func.posAllotWithSector(actList.Count, gwm.system.goods_actGroupAngle,
                                     gwm.system.goods_actGroupSpacing, gwm.system.goods_actGroupRadius,
                                     gwm.system.goods_actGroupSpacing, out offsetAngle);

        float xOffset = 0f;
        float yOffset = 0f;

        // Gateways get extra offsets. y moves down by 500 times the gateway's viewport height, so
        // a viewport y of 0.4 gives -200. x takes the offset angle, negated for gateways that are
        // not on the right.
        if (currentEnterGoods != null && currentEnterGoods is Gateway)
        {
            Vector3 viewPos = Camera.main.WorldToViewportPoint(currentEnterGoods.transform.position);
            yOffset = -viewPos.y * 500;
            Gateway gt = currentEnterGoods as Gateway;
            if (gt.isRight)
            {
                xOffset = offsetAngle;
            }
            else
            {
                xOffset = -offsetAngle;
            }
        }

        for (int i = 0; i < actList.Count; ++i)
        {
            // Declared inside the loop, so each click delegate captures its own action rather than
            // the last one.
            Action act = actList[i];

            RectTransform rt = PrefabFactory.instance.create<RectTransform>(DataPathManager.resPrefabLoadPath + "UI/ActIcon");
            Text text = rt.FindChild("Text").GetComponent<Text>();
            // The position is set before SetParent with worldPositionStays false, so it is
            // interpreted against the prefab's original parent rather than the canvas.
            rt.transform.position = new Vector3(actPos[i].x + xOffset, actPos[i].y + yOffset, rt.transform.position.z);
            rt.SetParent(actCanvas.transform, false);
            text.text = act.data.Name;
            EventTriggerListener.Get(rt.gameObject).onClick += delegate ()
            {
                _onActButtonClicked(act);
            };
            Text itemText = rt.FindChild("ItemName").GetComponent<Text>();
            Text packText = rt.FindChild("PackName").GetComponent<Text>();
            itemText.text = string.Empty;
            // Item actions show the item name and its pack name in brackets, green for this
            // player's own pack and teal for any other. Other actions show the owner part's name.
            if (act.ownerPart is ItemGoods)
            {
                ItemGoods itemG = act.ownerPart as ItemGoods;
                if (itemG.ownerPack == goodsPack)
                {
                    packText.color = new Color(0, 0.8f, 0);
                }
                else
                {
                    packText.color = new Color(0, 0.8f, 0.8f);
                }

                itemText.text = itemG.itemName;
                packText.text = "[" + itemG.ownerPack.packName + "]";
            }
            else
            {
                packText.text = string.Empty;
                itemText.text = act.ownerPart.partName;
            }

            // Adds one star image per action level under the icon's grid layout.
            if (act.data.Level > 0)
            {
                Vector3 oldPos = text.rectTransform.localPosition;
                text.rectTransform.localPosition = oldPos;
                for (int j = 0; j < act.data.Level; j++)
                {
                    GridLayoutGroup gg = rt.GetComponentInChildren<GridLayoutGroup>();
                    Image img = PrefabFactory.instance.create<Image>(DataPathManager.resPrefabLoadPath + "UI/Star");
                    img.rectTransform.SetParent(gg.transform, false);
                }
            }
        }
    }

    /// <summary>
    /// Negates the canvas's x scale on each call, so two calls restore the original scale.
    /// </summary>
    protected override void _onUIDirectionUpdate()
    {
        Vector3 scale = actCanvas.transform.localScale;
        scale.x *= -1;
        actCanvas.transform.localScale = scale;
    }

    /// <summary>
    /// Hides the menu first, then acts only when the player is inside goods or the action belongs
    /// to an item. Otherwise the click just closes the menu.
    /// </summary>
    private void _onActButtonClicked(Action act)
    {
        setActionUIState(ActionUIState.Nothing);

        if (currentEnterGoods != null)
        {
            doAction(act);
        }
        else if (act.ownerPart is ItemGoods)
        {
            doAction(act);
        }
    }
    #endregion

    #region reaction

    /// <summary>
    /// Looks up the reaction row and speaks the text of the first MBTI group that matches the
    /// player. Only that group is tried: if its text is empty or the chance roll fails, it returns
    /// false without checking later groups. It returns true only when something was said, and an
    /// unknown id returns false.
    /// </summary>
    public override bool reaction(int id, float SayChance = 100)
    {
        Dictionary<int, TBL_Reaction> tblDict = TableDataManager<TBL_Reaction>.instance.getTbls();

        if (!tblDict.ContainsKey(id))
        {
            return false;
        }

        TBL_Reaction tbl = tblDict[id];

        if (_checkMBTI(tbl.MBTI1))
        {
            // The text is spoken with a duration of 5 only when it is non-empty and the SayChance
            // roll out of 100 passes.
            if (tbl.PlayerText1 != string.Empty && Func.ChancePass(SayChance, 100))
            {
                say(tbl.PlayerText1, 5);
                return true;
            }
        }
        else if (_checkMBTI(tbl.MBTI2))
        {
            if (tbl.PlayerText2 != string.Empty && Func.ChancePass(SayChance, 100))
            {
                say(tbl.PlayerText2, 5);
                return true;
            }
        }
        else if (_checkMBTI(tbl.MBTI3))
        {
            if (tbl.PlayerText3 != string.Empty && Func.ChancePass(SayChance, 100))
            {
                say(tbl.PlayerText3, 5);
                return true;
            }
        }
        else if (_checkMBTI(tbl.MBTI4))
        {
            if (tbl.PlayerText4 != string.Empty && Func.ChancePass(SayChance, 100))
            {
                say(tbl.PlayerText4, 5);
                return true;
            }
        }

        return false;
    }

    #endregion

    #region 玩家测试部分
    //进行MBTI人格测试，输入MBTI四位对应的掩码值，返回真或假
    public bool _checkMBTI(int MBTIMask)
    {
        // Mask 0 never matches. Each flag demands a sign: 1 needs EI below 0 and 2 needs EI above
        // 0, 4 and 8 do the same for SN, 16 and 32 for FT, 64 and 128 for PJ. An axis value of
        // exactly 0 fails both of its flags. Example: mask 5 matches only when EI and SN are both
        // negative, and mask 3 can never match.
        if( MBTIMask == 0 )
        {
            return false;
        }
        if( Func.IsSomeValueInMask(MBTIMask, 1) && (info.EI.value >= 0) )
        {
            return false;
        }
        if( Func.IsSomeValueInMask(MBTIMask, 2) && (info.EI.value <= 0) )
        {
            return false;
        }
        if( Func.IsSomeValueInMask(MBTIMask, 4) && (info.SN.value >= 0) )
        {
            return false;
        }
        if( Func.IsSomeValueInMask(MBTIMask, 8) && (info.SN.value <= 0) )
        {
            return false;
        }
        if( Func.IsSomeValueInMask(MBTIMask, 16) && (info.FT.value >= 0) )
        {
            return false;
        }
        if( Func.IsSomeValueInMask(MBTIMask, 32) && (info.FT.value <= 0) )
        {
            return false;
        }
        if( Func.IsSomeValueInMask(MBTIMask, 64) && (info.PJ.value >= 0) )
        {
            return false;
        }
        if( Func.IsSomeValueInMask(MBTIMask, 128) && (info.PJ.value <= 0) )
        {
            return false;
        }

        return true;
    }
    //获取MBTI比例，返回比较比例
    public float _GetMBTIRate(int MBTIMask)
    {
        // Maps the strength of the matched axes onto 0.3 to 1.0. Each flagged axis with the wanted
        // sign adds its absolute value to the sum, one to the count and 100 to the total. Unlike
        // _checkMBTI, an axis with the wrong sign is skipped rather than failing the whole test.
        float MBTISum = 0;
        float MBTINum = 0;
        float TotalMBTIGrade = 0;
        if (Func.IsSomeValueInMask(MBTIMask, 1) && ( info.EI.value < 0 ) )
        {
            MBTISum = MBTISum + Mathf.Abs((float)info.EI.value);
            MBTINum++;
            TotalMBTIGrade = TotalMBTIGrade + 100;
        }
        else if (Func.IsSomeValueInMask(MBTIMask, 2) && (info.EI.value > 0))
        {
            MBTISum = MBTISum + Mathf.Abs((float)info.EI.value);
            MBTINum++;
            TotalMBTIGrade = TotalMBTIGrade + 100;
        }
        if (Func.IsSomeValueInMask(MBTIMask, 4) && (info.SN.value < 0))
        {
            MBTISum = MBTISum + Mathf.Abs((float)info.SN.value);
            MBTINum++;
            TotalMBTIGrade = TotalMBTIGrade + 100;
        }
        else if (Func.IsSomeValueInMask(MBTIMask, 8) && (info.SN.value > 0))
        {
            MBTISum = MBTISum + Mathf.Abs((float)info.SN.value);
            MBTINum++;
            TotalMBTIGrade = TotalMBTIGrade + 100;
        }
        if (Func.IsSomeValueInMask(MBTIMask, 16) && (info.FT.value < 0))
        {
            MBTISum = MBTISum + Mathf.Abs((float)info.FT.value);
            MBTINum++;
            TotalMBTIGrade = TotalMBTIGrade + 100;
        }
        else if (Func.IsSomeValueInMask(MBTIMask, 32) && (info.FT.value > 0))
        {
            MBTISum = MBTISum + Mathf.Abs((float)info.FT.value);
            MBTINum++;
            TotalMBTIGrade = TotalMBTIGrade + 100;
        }
        if (Func.IsSomeValueInMask(MBTIMask, 64) && (info.PJ.value < 0))
        {
            MBTISum = MBTISum + Mathf.Abs((float)info.PJ.value);
            MBTINum++;
            TotalMBTIGrade = TotalMBTIGrade + 100;
        }
        else if (Func.IsSomeValueInMask(MBTIMask, 128) && (info.PJ.value > 0))
        {
            MBTISum = MBTISum + Mathf.Abs((float)info.PJ.value);
            MBTINum++;
            TotalMBTIGrade = TotalMBTIGrade + 100;
        }
        if (MBTINum != 0)
        {
            // Example with mask 1 and EI of -51: (51 - 1) × 0.7 / (100 - 1) + 0.3 ≈ 0.654. A
            // magnitude of 1 gives 0.3 and a magnitude of 100 gives 1.0.
            return (MBTISum - MBTINum) * 0.7f / (TotalMBTIGrade - MBTINum) + 0.3f;
        }
        else
        {
            // No matched axis returns 0.
            return 0.0f;
        }
    }
    //传入功能ID，功能菜单表格解析本个ID的表格数据，确定修改对象、修改效果，玩家状态
    public void AttributeRevise(int id, int count = 1)
    {
        // Applies up to three effect slots from one TBL_AttributeFunction row, and id 0 or an
        // unknown id does nothing. A slot with MainType 0 is empty. A Chance of 0 means the slot
        // always fires; otherwise Func.ChancePass rolls it against 100. Each slot rolls
        // independently, so one row can fire any subset of its slots.
        if ((TableDataManager<TBL_AttributeFunction>.instance.getTbls()).ContainsKey(id) && ( id != 0 ))
        {
            Dictionary<int, TBL_AttributeFunction> tbldict = TableDataManager<TBL_AttributeFunction>.instance.getTbls();

            if (tbldict[id].MainType1 != 0)
            {
                if ((tbldict[id].Chance1 == 0) || Func.ChancePass((float)tbldict[id].Chance1, 100))
                {
                    ChooseAttributeMainType(tbldict[id].MainType1, tbldict[id].SubType1, tbldict[id].Value1_1, tbldict[id].Value1_2, tbldict[id].Value1_3, tbldict[id].Value1_4, tbldict[id].Value1_5, tbldict[id].Value1_6, tbldict[id].Text1_1, tbldict[id].Flag1, tbldict[id].Chance1);
                }
            }
            if (tbldict[id].MainType2 != 0)
            {
                if ((tbldict[id].Chance2 == 0) || Func.ChancePass((float)tbldict[id].Chance2, 100))
                {
                    ChooseAttributeMainType(tbldict[id].MainType2, tbldict[id].SubType2, tbldict[id].Value2_1, tbldict[id].Value2_2, tbldict[id].Value2_3, tbldict[id].Value2_4, tbldict[id].Value2_5, tbldict[id].Value2_6, tbldict[id].Text2_1, tbldict[id].Flag2, tbldict[id].Chance2);
                }
            }
            if (tbldict[id].MainType3 != 0)
            {
                if ((tbldict[id].Chance3 == 0) || Func.ChancePass((float)tbldict[id].Chance3, 100))
                {
                    ChooseAttributeMainType(tbldict[id].MainType3, tbldict[id].SubType3, tbldict[id].Value3_1, tbldict[id].Value3_2, tbldict[id].Value3_3, tbldict[id].Value3_4, tbldict[id].Value3_5, tbldict[id].Value3_6, tbldict[id].Text3_1, tbldict[id].Flag3, tbldict[id].Chance3);
                }
            }
        }

    }
    //传入功能ID数组，到本文件修改玩家的属性时使用
    public void AttributeRevise(List<int> ReviseList)
    {
        // Applies each id in list order, each with a count of 1.
        for (int i = 0; i < ReviseList.Count; ++i)
        {
            AttributeRevise(ReviseList[i],1);
        }
    }
    //根据选择的MainType不同、调用不同的修改属性函数
    private void ChooseAttributeMainType(int MainType, int SubType, float Value1, float Value2, float Value3, float Value4, float Value5, float Value6, string Text1, int Flag, int Chance)
    {
        // Flag 2 stops the current action with Compel before any effect runs, whatever the
        // MainType. MainType then picks the handler: 1 attribute, 2 add buff, 3 remove buff, 4
        // scene change, 5 move-and-act, 6 scene permission, 7 sub data, 8 scene goods, 9 items, 10
        // durability, 11 conditional chain, and any other code does nothing. Float columns are
        // truncated where a handler takes ints, so 2.9 becomes 2.
        if (Func.IsSomeValueInMask(Flag, 2))
        {
            m_actController.stopAction(ActionController.InterruptType.Compel);
        }
        switch (MainType)
        {
            case 1:
            {
                _RevisePlayerAttribute(SubType, Value1, Value2, Value3, (int)Value4, Value5, Value6, Text1, Flag);
                break;
            }
            case 2:
            {
                _RevisePlayerBuff(SubType, Value1, Value2, Value3, Value4, Value5, Value6);
                break;
            }
            case 3:
            {
                _RemovePlayerBuff(SubType, Value1, Value2, Value3, Value4, Value5, Value6);
                break;
            }
            case 4:
            {
                _ChangePlayerScene(SubType, (int)Value1, (int)Value2);
                break;
            }
            case 5:
            {
                _CreatePassiveAction(SubType, (int)Value1, (int)Value2, (int)Value3, (int)Value4, (int)Value5);
                break;
            }
            case 6:
            {
                _RevisePlayerSceneRight(SubType, (int)Value1, (int)Value2, (int)Value3, (int)Value4, (int)Value5, (int)Value6);
                break;
            }
            case 7:
            {
                _RevisePlayerSubData(SubType, (int)Value1, (int)Value2, (int)Value3);
                break;
            }
            case 8:
            {
                _ScenesRelatedRevise(SubType, (int)Value1, (int)Value2, (int)Value3, (int)Value4, (int)Value5, (int)Value6);
                break;
            }
            case 9:
            {
                _RevisePlayerItem(SubType, (int)Value1, (int)Value2, (int)Value3, (int)Value4, (int)Value5, (int)Value6);
                break;
            }
            case 10:
            {
                _ReviseItemDurability(SubType, (int)Value1, (int)Value2, (int)Value3, (int)Value4, Value5, Value6, Flag);
                break;
            }
            case 11:
            {
                _ConditionToAttributeFunction((int)Value1, (int)Value2, (int)Value3, (int)Value4, (int)Value5, (int)Value6);
                break;
            }
            default:
            {
                break;
            }
        }

    }
    //修改玩家的属性，返回增减值
    private float _RevisePlayerAttribute(int ModifyType, float Value1, float Value2, float Value3, float Value4, float Value5, float Value6, string IndexRevise, int Flag)
    {
        // Resolves the attribute through getAttributeByEnum, which throws for unknown codes, and
        // dispatches on its runtime type. Grade values are tested before plain values, so a grade
        // attribute reaches reviseGrade. The value columns mean different things per type: delta,
        // min, max, related type, related value and packed min/max for values, grades and levels;
        // index/value pairs for arrays; four revise amounts for zeal. The return is 0 in every
        // case.
        AttributeObject att = getAttributeByEnum(ModifyType);
        if( att is AttributeGradeValue)
        {
            reviseGrade(att as AttributeGradeValue, Value1, Value2, Value3, (int)Value4, Value5, Value6, Flag);
        }
        else if( att is AttributeValue )
        {
            reviseValue(att as AttributeValue, Value1, Value2, Value3, (int)Value4, Value5, Value6, Flag);
        }
        else if (att is AttributeLevel)
        {
            reviseLevel(att as AttributeLevel, (int)Value1, Value2, Value3, (int)Value4, Value5, Value6, Flag);
        }
        else if (att is AttributeValueArray)
        {
            reviseValueArray(att as AttributeValueArray, (int)Value1, Value2, (int)Value3, Value4, (int)Value5, Value6);
        }
        else if (att is AttributeZeal)
        {
            reviseZeal(att as AttributeZeal, (int)Value1, (int)Value2, Value3, Value4);
        }
        return 0;
    }
    //修改玩家自身的Buff，添加Buff，到本文件中
    private void _RevisePlayerBuff(int ModifyType, float Value_1, float Value_2, float Value_3, float Value_4, float Value_5, float Value_6)//添加玩家的Buff
    {
        // Types 0 and 1 work on two buff ids with a stack count from Value_3, where 0 means 1. A
        // nonzero Value_4 names an attribute whose value, checked against Value_5 and the min/max
        // packed in Value_6, yields a ratio that scales the count before it is truncated: a count
        // of 3 at ratio 0.5 gives 1. Type 0 adds both buffs, and type 1 adds one of the two at
        // random.
        if (ModifyType == 0 || ModifyType == 1)
        {
            double Value_3_Revise = Value_3;
            if(Value_3 == 0)
            {
                Value_3_Revise = 1;
            }
            if (Value_4 != 0)
            {
                double ratio = 1.0f;

                double min, max;
                Func.SplitNumToMinAndMax(Value_6, out min, out max);
                ratio = Func.GetRateBetweenTwoBorder((float)getAttributeByEnum((int)Value_4).value, Value_5, min, max);
                Value_3_Revise *= ratio;
            }

            List<int> addBuffs = new List<int>();
            addBuffs.Add((int)Value_1);
            addBuffs.Add((int)Value_2);

            if (ModifyType == 0)
            {
                for(int i = 0; i < addBuffs.Count; ++i )
                {
                    addBuff(addBuffs[i],(int)Value_3_Revise);
                }
            }
            else if (ModifyType == 1)
            {
                // UnityEngine.Random.Range with ints excludes the upper bound, so this picks index
                // 0 or 1.
                addBuff(addBuffs[UnityEngine.Random.Range(0, addBuffs.Count)], (int)Value_3_Revise);
            }
        }
        else if(ModifyType == 2)
        {
            // Type 2 picks one of the six values at random, as they stand, and adds it with a
            // count of 1.
            List<int> addBuffs = new List<int>();
            addBuffs.Add((int)Value_1);
            addBuffs.Add((int)Value_2);
            addBuffs.Add((int)Value_3);
            addBuffs.Add((int)Value_4);
            addBuffs.Add((int)Value_5);
            addBuffs.Add((int)Value_6);

            addBuff(addBuffs[UnityEngine.Random.Range(0, addBuffs.Count)]);
        }
        else if (ModifyType == 3)
        {
            // Type 3 adds every nonzero id once, with a count of 1.
            List<int> addBuffs = new List<int>();
            addBuffs.Add((int)Value_1);
            addBuffs.Add((int)Value_2);
            addBuffs.Add((int)Value_3);
            addBuffs.Add((int)Value_4);
            addBuffs.Add((int)Value_5);
            addBuffs.Add((int)Value_6);

            addBuffs = Func.RemoveAllZeroFormIntList(addBuffs);

            for (int i = 0; i < addBuffs.Count; ++i)
            {
                addBuff(addBuffs[i]);
            }
        }
    }
    //移除玩家的Buff
    private void _RemovePlayerBuff(int ModifyType, float Value_1, float Value_2, float Value_3, float Value_4, float Value_5, float Value_6)
    {
        // Value_1 is a buff id for type 0 or a buff class for type 1, and 0 means do nothing.
        // Value_2 is the level cap, with 0 meaning 99999. Value_3 is the count, with 0 meaning -1,
        // as in removeBuff's default. The attribute ratio scales only an explicit count, so the -1
        // default is never scaled. Example: a count of 4 at ratio 0.6 gives 2.4, truncated to 2.
        if (Value_1 != 0)
        {
            double Value_3_Revise = Value_3;
            if (Value_3 == 0)
            {
                Value_3_Revise = -1;
            }

            int Value_2_Revise = (int)Value_2;
            if (Value_2 == 0)
            {
                Value_2_Revise = 99999;
            }

            if (Value_4 != 0 && Value_3 != 0)
            {
                double ratio = 1.0f;
                double min, max;
                Func.SplitNumToMinAndMax(Value_6, out min, out max);
                ratio = Func.GetRateBetweenTwoBorder((float)getAttributeByEnum((int)Value_4).value, Value_5, min, max);
                Value_3_Revise *= ratio;
            }

            if (ModifyType == 0)
            {
                removeBuff((int)Value_1, Value_2_Revise, (int)Value_3_Revise);
            }
            else if (ModifyType == 1)
            {
                removeBuffsWithClass((int)Value_1, Value_2_Revise, (int)Value_3_Revise);
            }
        }
    }

    private void _ChangePlayerScene(int ModifyType, int SceneId, int SceneEnum)
    {
        // A positive scene id takes priority over the type code, and with neither positive nothing
        // happens.
        if (SceneId > 0)
        {
            goToScene(SceneId);
        }
        else if (SceneEnum > 0)
        {
            goToSceneByType(SceneEnum);
        }
    }
    private void _CreatePassiveAction(int ModifyType, int SceneId, int SceneEnum, int GoodClassId, int GoodIndex, int ActionClassId)
    {
        // Changes scene first when either an id or a type is given, then calls immediatelyMoveTo
        // with the goods class, goods index and action class.
        if (SceneId > 0 || SceneEnum > 0)
        {
            _ChangePlayerScene(ModifyType, SceneId, SceneEnum);
        }

        immediatelyMoveTo(GoodClassId, GoodIndex, ActionClassId);
    }

    private void _RevisePlayerSceneRight(int ModifyType, int SceneID1, int SceneID2, int SceneID3, int SceneID4, int SceneID5, int SceneID6)
    {
        // Zero ids are stripped. Type 0 grants each remaining scene and type 1 revokes it, and
        // repeats are skipped by the checks in addScene and removeScene.
        List<int> sceneList = new List<int>();

        sceneList.Add(SceneID1);
        sceneList.Add(SceneID2);
        sceneList.Add(SceneID3);
        sceneList.Add(SceneID4);
        sceneList.Add(SceneID5);
        sceneList.Add(SceneID6);

        sceneList = Func.RemoveAllZeroFormIntList(sceneList);

        if (ModifyType == 0 && sceneList.Count > 0)
        {
            for (int i = 0; i < sceneList.Count; ++i)
            {
                addScene(sceneList[i]);
            }
        }
        else if (ModifyType == 1 && sceneList.Count > 0)
        {
            for (int i = 0; i < sceneList.Count; ++i)
            {
                removeScene(sceneList[i]);
            }
        }
    }

    private void _RevisePlayerSubData(int ModifyType, int MinValue, int MaxValue, int ValueRevise)
    {
        // A MinValue at or below 0 is ignored, except for type 5. A zero MaxValue is copied from
        // MinValue. Types 0 and 1 set faceId and faceAgeType from MinValue, while types 2 and 3 go
        // through changeHome and changeSchool so the index nodes follow.
        if (MinValue <= 0 && ModifyType != 5)
        {
            return;
        }
        if (MaxValue == 0)
        {
            MaxValue = MinValue;
        }

        switch (ModifyType)
        {
            case 0:
            {
                    faceId = MinValue;
                    
            }
            break;
            case 1:
            {
                faceAgeType = MinValue;
            }
            break;
            case 2:
            {
                subInfo.homeId = MinValue;
                changeHome(subInfo.homeId);
            }
            break;

            case 3:
            {
                subInfo.schoolId = MinValue;
                changeSchool(subInfo.schoolId);
            }
            break;
        }
    }

    private void _ScenesRelatedRevise(int ModifyType, int SceneId, int SceneEnum, int GoodsClassId, int GoodsIndex, int Value1, int Value2)
    {
        // Picks the target scene. A positive type code wins; otherwise id 0 means the current
        // scene and a positive id means a lookup. A negative id with no type leaves the scene
        // null, which only logs a warning.
        GameScene gs = null;

        if ( SceneEnum > 0)
        {
            gs = GameWorldManager.instance.sceneManager.findScene((GameSceneManager.SceneType)SceneEnum, this);
        }
        else if (SceneId == 0)
        {
            gs = GameWorldManager.instance.sceneManager.currentScene;
        }
        else if (SceneId > 0)
        {
            gs = GameWorldManager.instance.sceneManager.findScene(SceneId);
        }

        if (gs == null)
        {
            Debug.LogWarning("Not Found Scene! Scene ID:"+SceneId+"or Scene Enum:"+SceneEnum);
            return;
        }

        // Types 0 to 3 add or remove up to two actions or temporary conditions on the goods at the
        // given class and index, skipping zero values. Types 4 and 5 create or destroy a temporary
        // goods.
        switch (ModifyType)
        {
            case 0:
            {
                if (Value1 != 0)
                {
                    gs.addAction(GoodsClassId, GoodsIndex, Value1);
                }
                if (Value2 != 0)
                {
                    gs.addAction(GoodsClassId, GoodsIndex, Value2);
                }
            }
            break;
            case 1:
            {
                if (Value1 != 0)
                {
                    gs.removeAction(GoodsClassId, GoodsIndex, Value1);
                }
                if (Value2 != 0)
                {
                    gs.removeAction(GoodsClassId, GoodsIndex, Value2);
                }
            }
            break;
            case 2:
            {
                if (Value1 != 0)
                {
                    gs.addTempCondition(GoodsClassId, GoodsIndex, Value1);
                }
                if (Value2 != 0)
                {
                    gs.addTempCondition(GoodsClassId, GoodsIndex, Value2);
                }
            }
            break;
            case 3:
            {
                if (Value1 != 0)
                {
                    gs.removeTempCondition(GoodsClassId, GoodsIndex, Value1);
                }
                if (Value2 != 0)
                {
                    gs.removeTempCondition(GoodsClassId, GoodsIndex, Value2);
                }
            }
            break;
            case 4:
            {
                ItemGoods ig = gs.createTempGoods(GoodsClassId, GoodsIndex, Value1);
                if (ig != null && Value2 != 0)
                {
                    // Value2 is a percent of the item's table durability, so 80 with Value2 of 50
                    // gives 40. Zero keeps whatever createTempGoods set.
                    ig.durability = ig.itemData.Durability * Value2 / 100f;
                }
            }
            break;
            case 5:
            {
                gs.destroyTempGoods(GoodsClassId, GoodsIndex, Value1);
            }
            break;
        }
    }
    private void _RevisePlayerItem(int ModifyType, int ItemId1, int ItemId2, int ItemId3, int ItemDurability1, int ItemDurability2, int ItemDurability3)
    {
        // Type 0 creates each nonzero item id. When the durability slot at the same position is
        // nonzero, the new item's durability is set to that percent of the table value. Type 2
        // instead treats that slot as a percent chance of creating the item at all, with 0 meaning
        // always.
        List<int> addItems = new List<int>();
        List<int> itemDurability = new List<int>();

        addItems.Add(ItemId1);
        addItems.Add(ItemId2);
        addItems.Add(ItemId3);
        itemDurability.Add(ItemDurability1);
        itemDurability.Add(ItemDurability2);
        itemDurability.Add(ItemDurability3);

        addItems = Func.RemoveAllZeroFormIntList(addItems);

        if (ModifyType == 0)
        {
            for (int i = 0; i < addItems.Count; ++i)
            {
                ItemGoods addG = createItem(addItems[i]);
                if (addG != null && itemDurability[i] != 0)
                {
                    addG.durability = addG.itemData.Durability * itemDurability[i] / 100f;
                }
            }
        }
        else if (ModifyType == 1)
        {
            for (int i = 0; i < addItems.Count; ++i)
            {
                destroyItem(addItems[i]);
            }
            for (int i = 0; i < itemDurability.Count; ++i)
            {
                destroyItem(itemDurability[i]);
            }
        }
        else if (ModifyType == 2)
        {
            for (int i = 0; i < addItems.Count; ++i)
            {
                if ((itemDurability[i] == 0) || Func.ChancePass((float)itemDurability[i], 100))
                {
                    createItem(addItems[i]);
                }
            }
        }
    }
    private void _ReviseItemDurability(int ModifyType, int ActionId, int PercentRevise, int ValueRevise, int RelatedType, float RelatedValue, float PercentMinMax, int Flag)
    {
        // Acts on the goods that owns the current action and does nothing when idle. The change is
        // (durability × PercentRevise / 100 + ValueRevise) × ratio × energy / 100. energy is 100,
        // unless Flag 1 is set, in which case it is EnergyRate floored at 5.
        if(actController.currentAct == null)
        {
            return;
        }

        float Parameter_Energy = 0;

        if (Func.IsSomeValueInMask(Flag, 1))
        {
            if (info.EnergyRate.value< 5f)
            {
                Parameter_Energy = 5;
            }

            else
            {
                Parameter_Energy = (float)info.EnergyRate.value;
            }
        }
        else
        {
            Parameter_Energy = 100f;
        }

        Action act = actController.currentAct;
        Goods good = act.ownerPart as Goods;
        float ItemDurability = good.durability;
        double ReviseValue = 0;

        double ratio = 1.0f;
        if (RelatedType == 0)
        {
            ratio = 1.0f;
        }
        else
        {
            double min, max;
            Func.SplitNumToMinAndMax(PercentMinMax, out min, out max);
            AttributeObject pAtt = getAttributeByEnum(RelatedType);
            double pValue = pAtt.value;
            ratio = Func.GetRateBetweenTwoBorder((float)pValue, RelatedValue, min, max);
        }

        // Example: durability 200, PercentRevise 10, ValueRevise 5, ratio 1 and no flag give (20 +
        // 5) × 1 × 1 = 25. Type 0 subtracts it and type 1 adds it.
        ReviseValue = ((ItemDurability * (PercentRevise / 100.0f)) + ValueRevise) * ratio * (Parameter_Energy / 100f);
        if (ModifyType == 0)
        {
            good.durability -= (float)ReviseValue;
        }
        else if (ModifyType == 1)
        {
            good.durability += (float)ReviseValue;
        }
    }
    private void _ConditionToAttributeFunction(int ConID1, int Effect1, int ConID2, int Effect2, int ConID3, int Effect3)
    {
        // Handles up to three condition/effect pairs. Each nonzero condition that passes applies
        // its effect row through AttributeRevise, and that row can itself be MainType 11 and chain
        // further. The pairs are independent, so a failing one does not stop the next.
        List<int> ConId = new List<int>();
        ConId.Add(ConID1);
        ConId.Add(ConID2);
        ConId.Add(ConID3);

        List<int> Effect = new List<int>();
        Effect.Add(Effect1);
        Effect.Add(Effect2);
        Effect.Add(Effect3);

        for (int i = 0; i < ConId.Count; ++i)
        {
            if (ConId[i] != 0 && CheckCondition(ConId[i]))
            {
                AttributeRevise(Effect[i],1);
            }
        }
    }
    /// <summary>
    /// Evaluates one TBL_ConditionFunction row of up to four clauses, read from the table at
    /// TableIndex. ConId 0 always passes, while a missing table or an unknown id fails.
    /// </summary>
    public bool CheckCondition(int ConId, int TableIndex = 0)
    {
        if (ConId == 0)
        {
            return true;
        }

        Dictionary<int, TBL_ConditionFunction> Dict = TableDataManager<TBL_ConditionFunction>.instance.getTbls(TableIndex);

        if( Dict == null )
        {
            return false;
        }

        if (Dict.ContainsKey(ConId))
        {
            int[] mainCon = new int[4];
            int[] subCon = new int[4];
            float[] minValue = new float[4];
            float[] maxValue = new float[4];
            int[] extraValue = new int[4];
            float[] extraMin = new float[4];
            float[] extraMax = new float[4];
            int[] flag = new int[4];

            mainCon[0] = Dict[ConId].MainCon1;
            mainCon[1] = Dict[ConId].MainCon2;
            mainCon[2] = Dict[ConId].MainCon3;
            mainCon[3] = Dict[ConId].MainCon4;
            subCon[0] = Dict[ConId].SubCon1;
            subCon[1] = Dict[ConId].SubCon2;
            subCon[2] = Dict[ConId].SubCon3;
            subCon[3] = Dict[ConId].SubCon4;
            minValue[0] = Dict[ConId].MinValue1;
            minValue[1] = Dict[ConId].MinValue2;
            minValue[2] = Dict[ConId].MinValue3;
            minValue[3] = Dict[ConId].MinValue4;
            maxValue[0] = Dict[ConId].MaxValue1;
            maxValue[1] = Dict[ConId].MaxValue2;
            maxValue[2] = Dict[ConId].MaxValue3;
            maxValue[3] = Dict[ConId].MaxValue4;
            extraValue[0] = Dict[ConId].ExtraValue1;
            extraValue[1] = Dict[ConId].ExtraValue2;
            extraValue[2] = Dict[ConId].ExtraValue3;
            extraValue[3] = Dict[ConId].ExtraValue4;
            extraMin[0] = Dict[ConId].ExtraMin1;
            extraMin[1] = Dict[ConId].ExtraMin2;
            extraMin[2] = Dict[ConId].ExtraMin3;
            extraMin[3] = Dict[ConId].ExtraMin4;
            extraMax[0] = Dict[ConId].ExtraMax1;
            extraMax[1] = Dict[ConId].ExtraMax2;
            extraMax[2] = Dict[ConId].ExtraMax3;
            extraMax[3] = Dict[ConId].ExtraMax4;
            flag[0] = Dict[ConId].Flag1;
            flag[1] = Dict[ConId].Flag2;
            flag[2] = Dict[ConId].Flag3;
            flag[3] = Dict[ConId].Flag4;

            // Clauses flagged OR_FRONT form one OR group and the rest form an AND chain. The row
            // passes when the AND chain holds and, if any OR clause exists, at least one OR clause
            // held. The NOT flag inverts a single clause. Example: A (AND), B (OR), C (OR) pass
            // when A holds and B or C holds; once B holds, C is not evaluated.
            bool okOut = true;
            bool okOrLogic = false;
            bool anyOr = false;

            for (int i = 0; i < mainCon.Length; ++i)
            {
                // A MainCon of 0 marks an empty clause slot, which is skipped entirely.
                if (mainCon[i] == 0)
                {
                    continue;
                }

                if (Func.IsSomeValueInMask(flag[i], (int)Func.ConFlagMask.OR_FRONT))
                {
                    anyOr = true;
                    if (okOrLogic)
                    {
                        continue;
                    }

                    if (Func.IsSomeValueInMask(flag[i], (int)Func.ConFlagMask.NOT))
                    {
                        okOrLogic = !_CheckConditionSub(mainCon[i], subCon[i],
                                minValue[i], maxValue[i],
                                extraValue[i],
                                extraMin[i], extraMax[i]);
                    }
                    else
                    {
                        okOrLogic = _CheckConditionSub(mainCon[i], subCon[i],
                                minValue[i], maxValue[i],
                                extraValue[i],
                                extraMin[i], extraMax[i]);
                    }
                }
                else
                {
                    // A failed AND clause takes effect only when the next AND clause is reached,
                    // or at the final okOut && okOrLogic. Any AND clause after a failure is
                    // therefore never evaluated.
                    if (!okOut)
                    {
                        return false;
                    }

                    if (Func.IsSomeValueInMask(flag[i], (int)Func.ConFlagMask.NOT))
                    {
                        okOut = !_CheckConditionSub(mainCon[i], subCon[i],
                                minValue[i], maxValue[i], 
                                extraValue[i], 
                                extraMin[i], extraMax[i]);
                    }
                    else
                    {
                        okOut = _CheckConditionSub(mainCon[i], subCon[i],
                                minValue[i], maxValue[i],
                                extraValue[i],
                                extraMin[i], extraMax[i]);
                    }
                }
            }

            // With no OR clauses, the OR group counts as satisfied.
            if (!anyOr)
            {
                okOrLogic = true;
            }

            return okOut && okOrLogic;
        }

        return false;
    }

    /// <summary>
    /// Maps a clause's MainCon to a check. For attributes, buff counts, skill levels and sub data,
    /// a nonzero ExtraValue adds a second check that must also pass. For world time the second
    /// check is an alternative, so either time window is enough. Scene, action, goods, item and
    /// star checks use the extra columns as further ids or bounds, and unknown codes pass.
    /// </summary>
    private bool _CheckConditionSub(int MainCon, int SubCon
        , float MinValue, float MaxValue, int ExtraValue
        , float ExtraMin, float ExtraMax)
    {
        switch (MainCon)
        {
            case 1:
                return (checkAttribute(SubCon, MinValue, MaxValue)) &&
                           ((ExtraValue == 0) || (checkAttribute(SubCon, ExtraMin, ExtraMax)));

            case 2:
                // Buff counts come from the buff controller by buff id and are range-checked with
                // Func.CheckConLogic.
                return (Func.CheckConLogic(buffController.getBuffCount(SubCon), MinValue, MaxValue, true) &&
                       ((ExtraValue == 0) || Func.CheckConLogic(buffController.getBuffCount(ExtraValue), ExtraMin, ExtraMax, true)));

            case 3:
                return (_CheckSkillLevel(SubCon, (int)MinValue, (int)MaxValue) &&
                       ((ExtraValue == 0) || _CheckSkillLevel(ExtraValue, (int)ExtraMin, (int)ExtraMax)));

            case 4:
                return (_CheckWorldTime(SubCon, MinValue, MaxValue) ||
                       ((ExtraValue != 0) && _CheckWorldTime(ExtraValue, ExtraMin, ExtraMax)));

            case 5:
                return (_CheckPlayerSubData(SubCon, MinValue, MaxValue) &&
                       ((ExtraValue == 0) || _CheckPlayerSubData(ExtraValue, ExtraMin, ExtraMax)));

            case 6:
                // From here on the float columns are truncated to ints, since they carry ids,
                // levels or bounds.
                return (_CheckPlayerNowScene(SubCon, (int)MinValue, (int)MaxValue, ExtraValue, (int)ExtraMin, (int)ExtraMax));
            
            case 7:
                return (_CheckNowActionInfo(SubCon, (int)MinValue, (int)MaxValue, ExtraValue, (int)ExtraMin, (int)ExtraMax));
            
            case 8:
                return (_CheckScenesGoodActionClassLevel(SubCon, (int)MinValue, (int)MaxValue, ExtraValue, (int)ExtraMin, (int)ExtraMax));
            
            case 9:
                return (_CheckOnBodyItem(SubCon, (int)MinValue, (int)MaxValue, ExtraValue, (int)ExtraMin, (int)ExtraMax));
            
            case 10:
                return (_CheckPlayerDataOnAgeStar(SubCon, (int)MinValue, (int)MaxValue
                     ));

            default:
                return true;
        }

    }

    //检查技能等级
    private bool _CheckSkillLevel(int SubType, int MinLevel, int MaxLevel)
    {
        // Compares the grade of a grade attribute, or the level of a level attribute; any other
        // attribute type fails. getAttributeByEnum falls back to skills, so a skill id reaches
        // that skill's level object here.
        AttributeObject pAtt = getAttributeByEnum(SubType);
        AttributeGradeValue pGradeAtt = pAtt as AttributeGradeValue;
        AttributeLevel pLevelAtt = pAtt as AttributeLevel;

        if( pAtt is AttributeGradeValue )
        {
            return Func.CheckConLogic(pGradeAtt.grade, MinLevel, MaxLevel, true);
        }
        else if( pAtt is AttributeLevel )
        {
            return Func.CheckConLogic(pLevelAtt.level, MinLevel, MaxLevel, true);
        }
        return false;
    }
    //检查游戏时间
    private bool _CheckWorldTime(int TimeType, float MinValue, float MaxValue)
    {
        // Type 0 checks the hour and type 1 the season with Func.CheckTimeLogic; any other type
        // fails.
        switch (TimeType)
        {
            case 0:
                {
                    return Func.CheckTimeLogic(GameWorldManager.instance.gameTime.hour, (int)MinValue, (int)MaxValue);
                }
            case 1:
                {
                    return Func.CheckTimeLogic(GameWorldManager.instance.gameTime.season, (int)MinValue, (int)MaxValue);
                }
            default:
                return false;
        }
    }
    //检查角色附加数据状态
    private bool _CheckPlayerSubData(int SubType, float MinValue, float MaxValue)
    {
        // Types 0 and 1 range-check faceId and faceAgeType. Types 2 and 3 pass when home or school
        // equals either nonzero bound, so two ids can be listed, and both bounds at zero always
        // fail. Type 4 requires permission for each positive bound. Unknown types pass.
        switch (SubType)
        {
            case 0:
            {
                return Func.CheckConLogic(faceId, MinValue, MaxValue, true);
            }
            case 1:
            {
                return Func.CheckConLogic(faceAgeType, MinValue, MaxValue, true);
            }
            case 2:
            {
                return ((subInfo.homeId == MinValue) && (MinValue != 0)) || ((subInfo.homeId == MaxValue) && (MaxValue != 0));
            }
            case 3:
            {
                return ((subInfo.schoolId == MinValue) && (MinValue != 0)) || ((subInfo.schoolId == MaxValue) && (MaxValue != 0));
            }
            case 4:
            {
                if(MinValue > 0 && !subInfo.sceneList.Contains((int)MinValue))
                {
                    return false;
                }
                else if(MaxValue > 0 && !subInfo.sceneList.Contains((int)MaxValue))
                {
                    return false;
                }
                return true;
            }
            default:
            {
                return true;
            }
        }
    }
    //检查玩家当前场景
    private bool _CheckPlayerNowScene(int SubType, int SceneId1, int SceneId2, int SceneId3, int SceneId4, int SceneId5)
    {
        // A nonzero SubType first tries the scene of that type for this character. Failing that,
        // the current scene id is matched against the nonzero ids among the five.
        GameSceneManager sceneMag = GameWorldManager.instance.sceneManager;

        if (SubType != 0)
        {
            if (sceneMag.currentScene == sceneMag.findScene((GameSceneManager.SceneType)SubType, this))
            {
                return true;
            }
        }

        int sceneId = sceneMag.currentScene.sceneID;

        List<int> sceneIdList = new List<int>();
        sceneIdList.Add(SceneId1);
        sceneIdList.Add(SceneId2);
        sceneIdList.Add(SceneId3);
        sceneIdList.Add(SceneId4);
        sceneIdList.Add(SceneId5);

        sceneIdList = Func.RemoveAllZeroFormIntList(sceneIdList);

        for (int i = 0; i < sceneIdList.Count; ++i)
        {
            if (sceneIdList[i] == sceneId)
            {
                return true;
            }
        }

        return false;
    }
    //检查当前活动状态
    private bool _CheckNowActionInfo(int SubType, int ListId1, int ListId2, int ListId3, int ListId4, int ListId5)
    {
        // Fails when idle. Type 0 range-checks the action level against the first two ids. Type 1
        // matches the action class against any nonzero id. Types 2 and 3 match the part id or
        // class of the owning goods, or of its manager when it has one.
        if (actController.currentAct == null)
        {
            return false;
        }

        List<int> Ids = new List<int>();
        Ids.Add(ListId1);
        Ids.Add(ListId2);
        Ids.Add(ListId3);
        Ids.Add(ListId4);
        Ids.Add(ListId5);

        Ids = Func.RemoveAllZeroFormIntList(Ids);

        if (SubType == 0)
        {
            TBL_Action tblData = actController.currentAct.data;
            return Func.CheckConLogic(tblData.Level, ListId1, ListId2, true);
        }
        else if (SubType == 1)
        {
            for (int i = 0; i < Ids.Count; ++i)
            {
                TBL_Action tblData = actController.currentAct.data;
                if (tblData.ClassId == Ids[i])
                {
                    return true;
                }
            }
        }
        else if (SubType == 2 || SubType == 3)
        {
            Goods owner = actController.currentAct.ownerPart as Goods;

            Goods topGoods = (owner.manager == null) ? owner : owner.manager;
            if (topGoods == null)
            {
                topGoods = owner;
            }

            if (SubType == 2)
            {
                for (int i = 0; i < Ids.Count; ++i)
                {
                    if (topGoods.partId == Ids[i])
                    {
                        return true;
                    }
                }
            }
            else if (SubType == 3)
            {
                for (int i = 0; i < Ids.Count; ++i)
                {
                    if (topGoods.classID == Ids[i])
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }
    //检查场景物件行为等级
    private bool _CheckScenesGoodActionClassLevel(int SubType, int GoodsClass, int GoodsIndex,
        int ActionClass, int MinLevel, int MaxLevel)
    {
        // SubType 0 is the current scene, 1 to 999 is a scene type code, and 1000 and up is a
        // scene id, so 1005 looks up scene 1005. A missing scene fails. Otherwise the check passes
        // when any action of the goods at the given class and index has the given action class and
        // a level in range.
        GameScene gs;
        if (SubType == 0)
        {
            gs = GameWorldManager.instance.sceneManager.currentScene;
        }
        else if (SubType < 1000)
        {
            gs = GameWorldManager.instance.sceneManager.findScene((GameSceneManager.SceneType)SubType, this);
            if (gs == null)
            {
                return false;
            }
        }
        else
        {
            if (GameWorldManager.instance.sceneManager.findScene(SubType) == null)
            {
                return false;
            }
            gs = GameWorldManager.instance.sceneManager.findScene(SubType);
        }

        Goods goods = gs.findGoods(GoodsClass, GoodsIndex);
        Dictionary<int, Action> actDict = goods.actionDict;
        foreach (int key in actDict.Keys)
        {
            TBL_Action tbl = actDict[key].data;
            if (tbl.ClassId == ActionClass)
            {
                if (Func.CheckConLogic(tbl.Level, MinLevel, MaxLevel, true))
                {
                    return true;
                }
            }
        }
        return false;
    }
    //检查携带物件
    private bool _CheckOnBodyItem(int SubType, int ItemId1, int ItemId2, int ItemId3,
        int ItemId4, int ItemId5)
    {
        // Type 0 passes when any nonzero item id is carried, and type 1 when any item of a listed
        // class is carried.
        List<int> ItemIds = new List<int>();
        ItemIds.Add(ItemId1);
        ItemIds.Add(ItemId2);
        ItemIds.Add(ItemId3);
        ItemIds.Add(ItemId4);
        ItemIds.Add(ItemId5);
        ItemIds = Func.RemoveAllZeroFormIntList(ItemIds);

        if (SubType == 0)
        {
            for (int i = 0; i < ItemIds.Count; ++i)
            {
                ItemGoods pItem = findItem(ItemIds[i]);
                if (pItem != null)
                {
                    return true;
                }
            }
        }
        else if (SubType == 1)
        {
            for (int i = 0; i < ItemIds.Count; ++i)
            {
                ItemGoods pItem = findItemByClass(ItemIds[i]);
                if (pItem != null)
                {
                    return true;
                }
            }
        }
        else if (SubType == 2)
        {
            // Types 2 and 3 use only the first three values as ids or classes, and the last two as
            // bounds on each matching item's durabilityRate. The first matching item passes.
            ItemIds = new List<int>();
            ItemIds.Add(ItemId1);
            ItemIds.Add(ItemId2);
            ItemIds.Add(ItemId3);
            List<int> CmpValues = ItemIds;
            CmpValues = Func.RemoveAllZeroFormIntList(CmpValues);
            for (int i = 0; i < CmpValues.Count; ++i)
            {
                List<ItemGoods> itemList = findItemList(CmpValues[i]);
                for (int j = 0; j < itemList.Count; ++j)
                {
                    ItemGoods pItem = itemList[j];
                    if (Func.CheckConLogic(pItem.durabilityRate, ItemId4, ItemId5, true))
                    {
                        return true;
                    }
                }
            }
        }
        else if (SubType == 3)
        {
            ItemIds = new List<int>();
            ItemIds.Add(ItemId1);
            ItemIds.Add(ItemId2);
            ItemIds.Add(ItemId3);
            List<int> CmpValues = ItemIds;
            CmpValues = Func.RemoveAllZeroFormIntList(CmpValues);
            for (int i = 0; i < CmpValues.Count; ++i)
            {
                List<ItemGoods> itemList = findItemListByClass(CmpValues[i]);
                for (int j = 0; j < itemList.Count; ++j)
                {
                    ItemGoods pItem = itemList[j];
                    if (Func.CheckConLogic(pItem.durabilityRate, ItemId4, ItemId5, true))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }
    //检查年龄星级
    private bool _CheckPlayerDataOnAgeStar(int Subtype, int MinStar, int MaxStar)
    {
        // Checks the star grade of constitution, wisdom or charisma for types 0, 1 and 2; any
        // other type fails. The grade bands come from _updateMainValueGrade for the current age.
        if (Subtype == 0)
        {
            return Func.CheckConLogic((int)info.Constitution.grade, MinStar, MaxStar, false);
        }
        else if (Subtype == 1)
        {
            return Func.CheckConLogic((int)info.Wisdom.grade, MinStar, MaxStar, false);
        }
        else if (Subtype == 2)
        {
            return Func.CheckConLogic((int)info.Charisma.grade, MinStar, MaxStar, false);
        }
        return false;
    }
    #endregion

    #region 鼠标控制
    /// <summary>
    /// A click on the player cancels any booking and action, then opens the pack menu.
    /// </summary>
    protected override void _onMouseDown(Vector3 pos)
    {
        cancelAllAct();
        setActionUIState(ActionUIState.Pack);
    }

    #endregion

    #region 数据

    public enum SpState
    {
        NoScene = 1,
        NoAct = 2,
    }
   
    #endregion

    #region 数据存储

    /// <summary>
    /// The binary hooks read and write nothing; the player's state goes through the XML methods.
    /// </summary>
    protected override void _onLoad(BinaryReader reader)
    {

    }

    protected override void _onSave(BinaryWriter writer)
    {

    }

    /// <summary>
    /// Writes sections in a fixed order that xml_onLoad reads back by position: attributes, subInfo
    /// through XmlSerializer, skills, event counts, action locks, the two lock counters, then
    /// buffs. Each list section stores its item count in a num attribute, which the loader uses in
    /// place of end tags.
    /// </summary>
    protected override void xml_onSave(XmlTextWriter xWriter)
    {
        foreach (AttributeObject att in attributeDict.Values)
        {
            att.xml_save(xWriter);
        }

        // The serializer is built from subInfo's runtime type, just as the loader builds its own.
        XmlSerializer serializer = new XmlSerializer(subInfo.GetType());
        serializer.Serialize(xWriter, subInfo);

        skillManager.xml_save(xWriter);

        // 保存事件计数
        xWriter.WriteStartElement("eventCount");
        // The event count section stores per-event totals plus a nested list of result index
        // counts.
        xWriter.WriteAttributeString("num", flagData.eventCount.Count.ToString());
        foreach (var item in flagData.eventCount)
        {
            xWriter.WriteStartElement("event");
            xWriter.WriteAttributeString("id", item.Key);
            xWriter.WriteAttributeString("count", item.Value.count.ToString());
            xWriter.WriteAttributeString("num", item.Value.resultCount.Count.ToString());
            foreach (var item2 in item.Value.resultCount)
            {
                xWriter.WriteStartElement("result");
                xWriter.WriteAttributeString("idx", item2.Key.ToString());
                xWriter.WriteAttributeString("count", item2.Value.ToString());
                xWriter.WriteEndElement();
            }
            xWriter.WriteEndElement();
        }
        xWriter.WriteEndElement();

        // 保存行为锁
        xWriter.WriteStartElement("actLock");
        xWriter.WriteAttributeString("num", flagData.actClassLockDict.Count.ToString());
        foreach (int ac in flagData.actClassLockDict.Keys)
        {
            xWriter.WriteStartElement("act");
            xWriter.WriteAttributeString("id", ac.ToString());
            xWriter.WriteAttributeString("count", flagData.actClassLockDict[ac].ToString());
            xWriter.WriteEndElement();
        }
        xWriter.WriteEndElement();

        xWriter.WriteStartElement("flag");
        // The raw counter values are written, not the derived canChangeScene and canDoAct flags.
        xWriter.WriteAttributeString("canNotChangeScene", flagData.canNotChangeScene.ToString());
        xWriter.WriteAttributeString("canNotAct", flagData.canNotDoAct.ToString());
        xWriter.WriteEndElement();

        m_buffController.xml_save(xWriter);
    }

    /// <summary>
    /// Mirrors xml_onSave step for step. Each do/while reads at least once and stops at the next
    /// element start, so the reader must sit before that element, not on it. Event and lock entries
    /// are merged into the existing dictionaries, whose earlier contents remain.
    /// </summary>
    protected override void xml_onLoad(XmlReader xReader)
    {
        foreach (AttributeObject att in attributeDict.Values)
        {
            att.xml_load(xReader);
        }

        XmlSerializer serializer = new XmlSerializer(subInfo.GetType());
        do
        {
            xReader.Read();
        }
        while (xReader.NodeType != XmlNodeType.Element);
        // Deserialize replaces subInfo, so changeHome and changeSchool are re-run to point the
        // index nodes at the loaded scenes.
        subInfo = serializer.Deserialize(xReader) as CharacterSubData;

        changeHome(subInfo.homeId);
        changeSchool(subInfo.schoolId);

        skillManager.xml_load(xReader);

        // 加载事件计数器
        do
        {
            xReader.Read();
        }
        while (xReader.NodeType != XmlNodeType.Element);
        int num = Convert.ToInt32(xReader.GetAttribute("num"));
        for (int i = 0; i < num; i++)
        {
            do
            {
                xReader.Read();
            }
            while (xReader.NodeType != XmlNodeType.Element);
            // Result entries are nested inside each event, and the event's own num attribute says
            // how many to read.
            CharacterFlagData.EventTriggerCount etc = new CharacterFlagData.EventTriggerCount(Convert.ToInt32(xReader.GetAttribute("count")));

            flagData.eventCount[xReader.GetAttribute("id")] = etc;
            
            int num2 = Convert.ToInt32(xReader.GetAttribute("num"));
            for (int j = 0; j < num2; j++)
            {
                do
                {
                    xReader.Read();
                }
                while (xReader.NodeType != XmlNodeType.Element);
                etc.resultCount[int.Parse(xReader.GetAttribute("idx"))] = int.Parse(xReader.GetAttribute("count"));
            }
        }

        // 加载行为锁
        do
        {
            xReader.Read();
        }
        while (xReader.NodeType != XmlNodeType.Element);
        num = Convert.ToInt32(xReader.GetAttribute("num"));
        for (int i = 0; i < num; i++)
        {
            do
            {
                xReader.Read();
            }
            while (xReader.NodeType != XmlNodeType.Element);
            // Lock counts are restored as saved, so a class stays hidden until the matching
            // unlocks run.
            flagData.actClassLockDict[Convert.ToInt32(xReader.GetAttribute("id"))] = Convert.ToInt32(xReader.GetAttribute("count"));
        }

        do
        {
            xReader.Read();
        }
        while (xReader.NodeType != XmlNodeType.Element);
        // Restores the raw counters, so canChangeScene and canDoAct resume exactly as saved.
        flagData.canNotChangeScene = Convert.ToInt32(xReader.GetAttribute("canNotChangeScene"));
        flagData.canNotDoAct = Convert.ToInt32(xReader.GetAttribute("canNotAct")); 

        // Buffs load last, matching their position in xml_onSave.
        m_buffController.xml_load(xReader);
    }
    #endregion

    #region 属性计算

    /// <summary>
    /// Maps the numeric attribute codes used in the tables to attribute titles, and codes 16 and 63
    /// return the same title. A code with no case is tried as a skill id, returning that skill's
    /// level object. If no skill matches it throws, so an unknown code in table data throws from
    /// every caller.
    /// </summary>
    public AttributeObject getAttributeByEnum(int idx)
    {
        switch (idx)
        {

            case 0:
                {
                    return getAttribute("姓名");
                }
            case 1:
                {
                    return getAttribute("性别");
                }
            case 2:
                {
                    return getAttribute("年龄");
                }
            case 3:
                {
                    return getAttribute("金钱");
                }
            case 4:
                {
                    return getAttribute("精力系数");
                }
            case 5:
                {
                    return getAttribute("内向-外向");
                }
            case 6:
                {
                    return getAttribute("现实-理想");
                }
            case 7:
                {
                    return getAttribute("感性-理性");
                }
            case 8:
                {
                    return getAttribute("随性-决断");
                }
            case 9:
                {
                    return getAttribute("体质");
                }
            case 10:
                {
                    return getAttribute("智慧");
                }
            case 11:
                {
                    return getAttribute("魅力");
                }
            case 12:
                {
                    return getAttribute("男性性取向");
                }
            case 13:
                {
                    return getAttribute("女性性取向");
                }
            case 14:
                {
                    return getAttribute("营养值");
                }
            case 15:
                {
                    return getAttribute("运动值");
                }
            case 16:
                {
                    return getAttribute("培训班计数");
                }
            case 30:
                {
                    return getAttribute("生命值");
                }
            case 31:
                {
                    return getAttribute("饱食度");
                }
            case 32:
                {
                    return getAttribute("饱食度消耗");
                }
            case 33:
                {
                    return getAttribute("饱食效率系数");
                }
            case 34:
                {
                    return getAttribute("睡眠值");
                }
            case 35:
                {
                    return getAttribute("睡眠值消耗");
                }
            case 36:
                {
                    return getAttribute("睡眠效率系数");
                }
            case 37:
                {
                    return getAttribute("清洁值");
                }
            case 38:
                {
                    return getAttribute("清洁值消耗");
                }
            case 39:
                {
                    return getAttribute("清洁效率系数");
                }
            case 40:
                {
                    return getAttribute("精神值");
                }
            case 41:
                {
                    return getAttribute("娱乐值");
                }
            case 42:
                {
                    return getAttribute("娱乐值消耗");
                }
            case 43:
                {
                    return getAttribute("娱乐效率系数");
                }
            case 44:
                {
                    return getAttribute("心情值");
                }
            case 45:
                {
                    return getAttribute("心情值消耗");
                }
            case 46:
                {
                    return getAttribute("心情效率系数");
                }
            case 47:
                {
                    return getAttribute("性欲值");
                }
            case 48:
                {
                    return getAttribute("性欲值消耗");
                }
            case 49:
                {
                    return getAttribute("性欲效率系数");
                }
            case 50:
                {
                    return getAttribute("饱食度特殊消耗");
                }
            case 51:
                {
                    return getAttribute("睡眠值特殊消耗");
                }
            case 52:
                {
                    return getAttribute("清洁值特殊消耗");
                }
            case 53:
                {
                    return getAttribute("娱乐值特殊消耗");
                }
            case 54:
                {
                    return getAttribute("心情值特殊消耗");
                }
            case 55:
                {
                    return getAttribute("性欲值特殊消耗");
                }
            case 60:
                {
                    return getAttribute("家庭收入");
                }
            case 61:
                {
                    return getAttribute("家庭关系");
                }
            case 62:
                {
                    return getAttribute("岗位等级");
                }
            case 63:
                {
                    return getAttribute("培训班计数");
                }
            case 20:
                {
                    return getAttribute("体质资质");
                }
            case 21:
                {
                    return getAttribute("智慧资质");
                }
            case 22:
                {
                    return getAttribute("魅力资质");
                }
            case 500:
                {
                    return getAttribute("文字资质");
                }
            case 501:
                {
                    return getAttribute("外语资质");
                }
            case 502:
                {
                    return getAttribute("烹饪资质");
                }
            case 503:
                {
                    return getAttribute("音乐资质");
                }
            case 504:
                {
                    return getAttribute("格斗资质");
                }
            case 505:
                {
                    return getAttribute("艺术资质");
                }
            case 506:
                {
                    return getAttribute("数学资质");
                }
            case 507:
                {
                    return getAttribute("编程资质");
                }
            case 508:
                {
                    return getAttribute("手工资质");
                }
            case 1100:
                {
                    return getAttribute("儿童节目热情值");
                }
            case 1101:
                {
                    return getAttribute("教育节目热情值");
                }
            case 1102:
                {
                    return getAttribute("音乐节目热情值");
                }
            case 1103:
                {
                    return getAttribute("新闻节目热情值");
                }
            case 1110:
                {
                    return getAttribute("语文课程热情值");
                }
            case 1111:
                {
                    return getAttribute("手工课程热情值");
                }
            case 1112:
                {
                    return getAttribute("艺术课程热情值");
                }
            case 1113:
                {
                    return getAttribute("数学课程热情值");
                }
            case 1114:
                {
                    return getAttribute("音乐课程热情值");
                }
            case 1115:
                {
                    return getAttribute("格斗训练热情值");
                }
            case 1116:
                {
                    return getAttribute("编程训练热情值");
                }
            case 1117:
                {
                    return getAttribute("外语课程热情值");
                }
            case 1130:
                {
                    return getAttribute("报刊杂志热情值");
                }
            case 1131:
                {
                    return getAttribute("故事书籍热情值");
                }
            case 1132:
                {
                    return getAttribute("知识书籍热情值");
                }
            case 1150:
                {
                    return getAttribute("简陋玩具热情值");
                }
            case 1151:
                {
                    return getAttribute("娱乐玩具热情值");
                }
            case 1152:
                {
                    return getAttribute("益智玩具热情值");
                }
            case 1153:
                {
                    return getAttribute("运动玩具热情值");
                }
            case 1160:
                {
                    return getAttribute("单机游戏热情值");
                }
            case 1161:
                {
                    return getAttribute("网络游戏热情值");
                }
            case 1162:
                {
                    return getAttribute("街机游戏热情值");
                }
            case 1163:
                {
                    return getAttribute("赌博游戏热情值");
                }
            case 1170:
                {
                    return getAttribute("乐器演奏热情值");
                }
            case 1180:
                {
                    return getAttribute("家庭作业热情值");
                }
            case 1200:
                {
                    return getAttribute("户外运动热情值");
                }
            case 1201:
                {
                    return getAttribute("器械运动热情值");
                }
            default:
                Skill sk = skillManager.getSkill(idx);
                if (sk != null)
                {
                    return sk.levelObj;
                }
                else
                {
                    throw new Exception("未找到该枚举对应的属性:" + idx);
                }
        }
    }

    /// <summary>
    /// Returns the delta to add, not the new value. The raw delta is ValueRevise × ratio × energy /
    /// 100, where energy is EnergyRate when Flag 1 is set and 100 otherwise. ratio comes from a
    /// related attribute when RelatedType is nonzero. A ReviseMin or ReviseMax of 0 means that side
    /// has no bound.
    /// </summary>
    private double CalcReviseValue(double PlayerValue, float ValueRevise, float ReviseMin, float ReviseMax, int RelatedType, float RelatedValue, float PercentMinMax, int Flag)
    {
        double Parameter_Energy = 0;

        if (Func.IsSomeValueInMask(Flag, 1))
        {
            Parameter_Energy = info.EnergyRate.value;

        }
        else
        {
            Parameter_Energy = 100;
        }

        double ratio = 1.0f;
        if (RelatedType == 0)
        {
            ratio = 1;
        }
        else
        {
            double min, max;
            Func.SplitNumToMinAndMax(PercentMinMax, out min, out max);
            double pValue = getAttributeByEnum(RelatedType).value;
            ratio = Func.GetRateBetweenTwoBorder(pValue, RelatedValue, min, max);
        }


        double CalcOne = PlayerValue;
        double CalcTwo = ValueRevise * ratio * (Parameter_Energy / 100f);
        double CalcSum = CalcOne + CalcTwo;

        // Bounds clamp only in the direction of travel. Lowering 80 by 30 with a minimum of 60
        // would give 50, so the delta becomes -20 and the value lands on 60. Starting at 50,
        // already below 60, the delta becomes 0. Increases work the same way against ReviseMax.
        if (ReviseMin != 0 && CalcSum < CalcOne)
        {
            if (CalcSum <= ReviseMin && CalcOne > ReviseMin)
            {
                CalcTwo = (ReviseMin - CalcOne);
            }
            else if (CalcOne < ReviseMin)
            {
                CalcTwo = 0;
            }
        }
        else if (ReviseMax != 0 && CalcSum > CalcOne)
        {
            if (CalcSum >= ReviseMax && CalcOne < ReviseMax)
            {
                CalcTwo = (ReviseMax - CalcOne);
            }
            else if (CalcOne > ReviseMax)
            {
                CalcTwo = 0;
            }
        }
        return CalcTwo;
    }
    /// <summary>
    /// Adds the clamped delta from CalcReviseValue.
    /// </summary>
    public void reviseValue(AttributeValue att, float ValueRevise, float ReviseMin, float ReviseMax, int RelatedType, float RelatedValue, float PercentMinMax, int Flag)
    {
        att.addValue(CalcReviseValue(att.value, ValueRevise, ReviseMin, ReviseMax, RelatedType, RelatedValue, PercentMinMax, Flag));
    }
    public void reviseGrade(AttributeGradeValue att, float ValueRevise, float ReviseMin, float ReviseMax, int RelatedType, float RelatedValue, float PercentMinMax, int Flag)
    {
        att.addValue(CalcReviseValue(att.value, ValueRevise, ReviseMin, ReviseMax, RelatedType, RelatedValue, PercentMinMax, Flag));
    }

    /// <summary>
    /// The delta is truncated to an int and given as experience, so a delta between -1 and 1 adds
    /// nothing.
    /// </summary>
    public void reviseLevel(AttributeLevel att, int ValueRevise, float ReviseMin, float ReviseMax, int RelatedType, float RelatedValue, float PercentMinMax, int Flag)
    {
        att.addExp((int)CalcReviseValue(att.value, ValueRevise, ReviseMin, ReviseMax, RelatedType, RelatedValue, PercentMinMax, Flag));
    }
    /// <summary>
    /// Sets up to three array slots. An index of 0 marks an empty pair, so slot 0 cannot be set
    /// this way.
    /// </summary>
    public void reviseValueArray(AttributeValueArray att, int Index1, float Value1, int Index2, float Value2, int Index3, float Value3)
    {
        List<int> Index = new List<int>();
        Index.Add(Index1);
        Index.Add(Index2);
        Index.Add(Index3);

        List<float> Value = new List<float>();
        Value.Add(Value1);
        Value.Add(Value2);
        Value.Add(Value3);

        for (int i = 0; i < Index.Count; ++i)
        {
            if (Index[i] != 0)
            {
                att.setValue(Index[i], Value[i]);
            }
        }
    }
    /// <summary>
    /// Each nonzero amount is applied to its own zeal setting, and a zero leaves that setting
    /// alone.
    /// </summary>
    public void reviseZeal(AttributeZeal att, int ValueWithRatioRevise, int MaxGradeRevise, float DownValueRevise, float UpTimeRatioRevise)
    {
        if (ValueWithRatioRevise != 0)
        {
            att.addValueWithRatio(ValueWithRatioRevise);
        }
        if (MaxGradeRevise != 0)
        {
            att.addDynamicMaxGrade(MaxGradeRevise);
        }
        if (DownValueRevise != 0)
        {
            att.addDynamicDownValue(DownValueRevise);
        }
        if (UpTimeRatioRevise != 0)
        {
            att.addUpTimeRatio(UpTimeRatioRevise);
        }
    }

    /// <summary>
    /// Zeal attributes are compared by grade and all others by value. A bound of 0 is treated as
    /// absent, so a minimum of 0 and a maximum of 50 accepts -10, and a bound of exactly 0 cannot
    /// be enforced.
    /// </summary>
    public bool checkAttribute(int idx, double min, double max)
    {
        AttributeObject att = getAttributeByEnum(idx);
        double value = (att is AttributeZeal) ? (att as AttributeZeal).grade : att.value;
        if (min != 0 && value < min)
        {
            return false;
        }
        if (max != 0 && value > max)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Uses the star table row keyed by the integer age, so an age with no row throws
    /// KeyNotFoundException. Each range array starts at 0 and lists five star thresholds, for
    /// constitution, wisdom and charisma.
    /// </summary>
    private void _updateMainValueGrade()
    {
        TBL_HumanAgeRate tbl = TableDataManager<TBL_HumanAgeRate>.instance.getTbls()[(int)info.Age.value];

        info.Constitution.setRange(new double[] { 0,
                tbl.ConstitutionStar1,
                tbl.ConstitutionStar2,
                tbl.ConstitutionStar3,
                tbl.ConstitutionStar4,
                tbl.ConstitutionStar5 });

        info.Wisdom.setRange(new double[] { 0,
                tbl.WisdomStar1,
                tbl.WisdomStar2,
                tbl.WisdomStar3,
                tbl.WisdomStar4,
                tbl.WisdomStar5 });

        info.Charisma.setRange(new double[] { 0,
                tbl.CharismaStar1,
                tbl.CharismaStar2,
                tbl.CharismaStar3,
                tbl.CharismaStar4,
                tbl.CharismaStar5 });
    }

    #endregion

    #region init attribute

    /// <summary>
    /// A plain holder of typed references into attributeDict, filled by init. It owns no values of
    /// its own.
    /// </summary>
    public class Attributes
    {
        public AttributeValue Age; // "年龄"
        public AttributeValue Money; // "金钱"

        public AttributeValue EnergyRate; // "精力系数"

        public AttributeGradeValue EI; // "EI"
        public AttributeGradeValue SN; // "SN"
        public AttributeGradeValue FT; // "FT"
        public AttributeGradeValue PJ; // "PJ"

        public AttributeGradeValue Constitution; // "体质"
        public AttributeGradeValue Wisdom; // "智慧"
        public AttributeGradeValue Charisma; // "魅力"
        public AttributeValue Z_Constitution; // "体质资质"
        public AttributeValue Z_Wisdom; // "智慧资质"
        public AttributeValue Z_Charisma; // "魅力资质"
        public AttributeValue Survival; // "生命值"
        public AttributeValue Happiness; // "精神值"
        public AttributeValue Nutrition; // "营养值"
        public AttributeValue Exercise; // "运动值"
        public AttributeGradeValue HomeSalary; // "家庭收入"
        public AttributeGradeValue HomeRelationship; // "家庭关系"

        public AttributeGradeValue Hunger; // "饱食度"
        public AttributeGradeValue HungerCost; // "饱食度消耗"
        public AttributeValue HungerExCost; // "饱食度特殊消耗"

        public AttributeGradeValue Sleep; // "睡眠值"
        public AttributeGradeValue SleepCost; // "睡眠值消耗"
        public AttributeValue SleepExCost; // "睡眠值特殊消耗"

        public AttributeGradeValue Clean; // "清洁值"
        public AttributeGradeValue CleanCost; // "清洁值消耗"
        public AttributeValue CleanExCost; // "清洁值特殊消耗"

        public AttributeGradeValue Amusement; // "娱乐值"
        public AttributeGradeValue AmusementCost; // "娱乐值消耗"
        public AttributeValue AmusementExCost; // "娱乐值特殊消耗"

        public AttributeBool AmusementLock; // "娱乐值消耗解锁"

        public AttributeGradeValue Feeling; // "心情值"
        public AttributeGradeValue FeelingCost; // "心情值消耗"
        public AttributeValue FeelingExCost; // "心情值特殊消耗"

        public AttributeBool FeelingLock; // "心情值消耗解锁"

        public AttributeGradeValue Sexuality; // "性欲值"
        public AttributeGradeValue SexualityCost; // "性欲值消耗"
        public AttributeValue SexualityExCost; // "性欲值特殊消耗"

        public AttributeBool SexualityLock; // "性欲值消耗解锁"
    }

    /// <summary>
    /// Rolls a new character. It reads the zeal attributes from m_zealList and the star thresholds
    /// through info, so init must have run first. The coefficient arrays are bound to the six needs
    /// before any values are set.
    /// </summary>
    public void initAttributes()
    {
        AttributeBool sex = getAttribute("性别") as AttributeBool;
        AttributeValue age = getAttribute("年龄") as AttributeValue;
        AttributeValue EnergyRate = getAttribute("精力系数") as AttributeValue;
        AttributeGradeValue con = getAttribute("体质") as AttributeGradeValue;
        AttributeGradeValue wis = getAttribute("智慧") as AttributeGradeValue;
        AttributeGradeValue cha = getAttribute("魅力") as AttributeGradeValue;
        AttributeBool fOri = getAttribute("男性性取向") as AttributeBool;
        AttributeBool mOri = getAttribute("女性性取向") as AttributeBool;
        AttributeGradeValue nutri = getAttribute("营养值") as AttributeGradeValue;
        AttributeGradeValue conaptitude = getAttribute("体质资质") as AttributeGradeValue;
        AttributeGradeValue wisaptitude = getAttribute("智慧资质") as AttributeGradeValue;
        AttributeGradeValue cbaptitude = getAttribute("魅力资质") as AttributeGradeValue;
        AttributeGradeValue wbaptitude = getAttribute("文字资质") as AttributeGradeValue;
        AttributeGradeValue lbaptitude = getAttribute("外语资质") as AttributeGradeValue;
        AttributeGradeValue cobaptitude = getAttribute("烹饪资质") as AttributeGradeValue;
        AttributeGradeValue mbaptitude = getAttribute("音乐资质") as AttributeGradeValue;
        AttributeGradeValue gbaptitude = getAttribute("格斗资质") as AttributeGradeValue;
        AttributeGradeValue abaptitude = getAttribute("艺术资质") as AttributeGradeValue;
        AttributeGradeValue matbaptitude = getAttribute("数学资质") as AttributeGradeValue;
        AttributeGradeValue pbaptitude = getAttribute("编程资质") as AttributeGradeValue;
        AttributeGradeValue hbaptitude = getAttribute("手工资质") as AttributeGradeValue;
        AttributeGradeValue survival = getAttribute("生命值") as AttributeGradeValue;
        AttributeGradeValue satiety = getAttribute("饱食度") as AttributeGradeValue;
        AttributeValue satietyCost = getAttribute("饱食度消耗") as AttributeValue;
        AttributeGradeValue sleep = getAttribute("睡眠值") as AttributeGradeValue;
        AttributeValue sleepCost = getAttribute("睡眠值消耗") as AttributeValue;
        AttributeGradeValue clean = getAttribute("清洁值") as AttributeGradeValue;
        AttributeValue cleanCost = getAttribute("清洁值消耗") as AttributeValue;
        AttributeGradeValue happiness = getAttribute("精神值") as AttributeGradeValue;
        AttributeGradeValue amusement = getAttribute("娱乐值") as AttributeGradeValue;
        AttributeValue amusementCost = getAttribute("娱乐值消耗") as AttributeValue;
        AttributeBool amusementLockCost = getAttribute("娱乐值消耗解锁") as AttributeBool;
        AttributeGradeValue feeling = getAttribute("心情值") as AttributeGradeValue;
        AttributeValue feelingCost = getAttribute("心情值消耗") as AttributeValue;
        AttributeBool feelingLockCost = getAttribute("心情值消耗解锁") as AttributeBool;
        AttributeGradeValue sexuality = getAttribute("性欲值") as AttributeGradeValue;
        AttributeValue sexualityCost = getAttribute("性欲值消耗") as AttributeValue;
        AttributeBool sexualityLockCost = getAttribute("性欲值消耗解锁") as AttributeBool;

        AttributeGradeValue EI = getAttribute("内向-外向") as AttributeGradeValue;
        AttributeGradeValue SN = getAttribute("现实-理想") as AttributeGradeValue;
        AttributeGradeValue FT = getAttribute("感性-理性") as AttributeGradeValue;
        AttributeGradeValue PJ = getAttribute("随性-决断") as AttributeGradeValue;

        satiety.bindCoeff(getAttribute("饱食效率系数") as AttributeValueArray);
        sleep.bindCoeff(getAttribute("睡眠效率系数") as AttributeValueArray);
        clean.bindCoeff(getAttribute("清洁效率系数") as AttributeValueArray);
        amusement.bindCoeff(getAttribute("娱乐效率系数") as AttributeValueArray);
        feeling.bindCoeff(getAttribute("心情效率系数") as AttributeValueArray);
        sexuality.bindCoeff(getAttribute("性欲效率系数") as AttributeValueArray);

        // Unity's int Random.Range excludes the upper bound, so this is a fair 0 or 1, and faceId
        // is chosen from the resulting value.
        sex.set(UnityEngine.Random.Range(0, 2) == 1 ? true : false);
        faceId = sex.value == 1 ? 101 : 202;

        age.value = 3;
        EnergyRate.value = 100;

        // Age is set to 3 before the grade ranges are refreshed, so the star row for age 3
        // applies.
        _updateMainValueGrade();
        
        // Constitution and wisdom share a budget split by rate, each scaled by its own factor
        // between 1.00 and 1.39. Example: a rate of 0.25 and a factor roll of 20 give an upper
        // bound of 2600 × 0.25 × 1.2 = 780, so constitution falls between 0 and 779. Wisdom's
        // bound uses 0.75 instead. System.Random.Next returns 0 when both bounds are 0.
        System.Random r = new System.Random();
        double rate = r.NextDouble();
        con.value = r.Next(0, (int)(2600 * rate * (r.Next(0, 40) / 100.0 + 1)));
        wis.value = r.Next(0, (int)(2600 * (1 - rate) * (r.Next(0, 40) / 100.0 + 1)));

        // Charisma falls between 1000 and 10999 inclusive.
        cha.value = UnityEngine.Random.Range(1000, 11000);
        conaptitude.value = Func.RandomAptitude();
        wisaptitude.value = Func.RandomAptitude();
        cbaptitude.value = Func.RandomAptitude();

        wbaptitude.value = Func.RandomAptitude();
        lbaptitude.value = Func.RandomAptitude();
        cobaptitude.value = Func.RandomAptitude();
        mbaptitude.value = Func.RandomAptitude();
        gbaptitude.value = Func.RandomAptitude();
        abaptitude.value = Func.RandomAptitude();
        matbaptitude.value = Func.RandomAptitude();
        pbaptitude.value = Func.RandomAptitude();
        hbaptitude.value = Func.RandomAptitude();

        // Starting needs and costs. Survival and happiness start at 10000, the same as MaxSurvival
        // and MaxHappiness, and the three cost locks start false.
        survival.value = 10000;
        satiety.value = 500;
        satietyCost.value = 1;
        sleep.value = 1000;
        sleepCost.value = 1;
        clean.value = 1000;
        cleanCost.value = 0.2f;
        happiness.value = 10000;
        amusement.value = 1000;
        amusementCost.value = 1;
        amusementLockCost.set(false);
        feeling.value = 500;
        feelingCost.value = 1;
        feelingLockCost.set(false);
        sexuality.value = 1000;
        sexualityCost.value = 0.2f;
        sexualityLockCost.set(false);

        // Each axis gets a random nonzero value, so _checkMBTI's exact-zero case does not arise at
        // creation.
        EI.value = Func.RandomNumberExclusiveZero(100);
        SN.value = Func.RandomNumberExclusiveZero(100);
        FT.value = Func.RandomNumberExclusiveZero(100);
        PJ.value = Func.RandomNumberExclusiveZero(100);

        // The orientation roll runs from 0 to 99. For sex value 1, rolls 0–89 (90%) set only mOri
        // and 90–95 (6%) set only fOri, and for the other sex these are swapped. Rolls 96–98 (3%)
        // set both flags and 99 (1%) sets neither.
        int orientationRandom = UnityEngine.Random.Range(0, 100);
        if (orientationRandom < 90)
        {
            if (sex.value == 1)
            {
                fOri.set(false);
                mOri.set(true);
            }
            else
            {
                fOri.set(true);
                mOri.set(false);
            }
        }
        else if (orientationRandom < 96 && orientationRandom >= 90)
        {
            if (sex.value == 1)
            {
                fOri.set(true);
                mOri.set(false);
            }
            else
            {
                fOri.set(false);
                mOri.set(true);
            }
        }
        else if (orientationRandom < 99 && orientationRandom >= 96)
        {
            fOri.set(true);
            mOri.set(true);
        }
        else if (orientationRandom == 99)
        {
            fOri.set(false);
            mOri.set(false);
        }

        foreach(AttributeZeal zl in m_zealList)
        {
            // Each zeal's maximum grade is rolled between 1 and 10 inclusive.
            zl.initMaxGrade(UnityEngine.Random.Range(1, 11));
        }
    }

    #endregion
}
