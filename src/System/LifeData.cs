using System;
using GameLogic;
//  一些游戏功能模块需要使用计时和生命度的概念来决定是否应该出现。
//      1. 能否再次摘取草药，或者再次进行修炼
//      2. 某灵兽是否对玩家有敌意
//      3. 需要使用的家什是否已经过期【例如铁锄快坏了】
//      4. 消耗品是否已经损耗【例如食物】
//      5. 游戏币
//  这些游戏逻辑可能是对应的但也可能是相反的。但是他们都一定会用到时间和生命度的概念。它们一定包含
//  现在的时间，该功能的使用次数，如果使用之前的时间点，以及对应的针对使用条件的一些配置数据
//  本类的作用是为上述提到的所有功能的后台数据的集合提供一个独立的模块。
/// <summary>  
/// 生命数据
/// </summary>
/// <remarks>
/// 有很多游戏物体功能需要控制对使用次数和时间的一种记录，例如【药圃】，某人会到药圃种药，但是需要经过自然时间的循环
/// 等待一段后才能采摘。那么药圃种草药这件事情就可以通过预先设定一个生命度和一个生命周期来实现。一株草药能维持10小时，
/// 该草药的价值为10元，药农种下这株草药后就是药圃的生命度为10的计时开始，10小时结束后，药圃就变得光明硕大，一副可以采摘的王牌
/// 表示药圃地点出现了生命度为10的草药，药农采摘后该草药成为背包物品，药圃生命度再次变为0.
/// </remarks>
[Serializable]
public class LifeData {

    private int _uId = 0;                           // 唯一ID
    private int _tempActId = 0;                     // 周期生命到结束后，会临去执行的健在功能ID

    /// <summary>
    /// 生命类型
    /// </summary>
    public enum LifeType {
        Perpetual = 0,          // 永恒的（表示对象ID无变化）
        Durables = 1,           // 耐久性
        Consumables = 2,        // 消耗型
    }

    [UnityEngine.SerializeField]
    private LifeType _type;
    [UnityEngine.SerializeField]
    private float _durability;
    [UnityEngine.SerializeField]
    private float _lifeTimer;

    private bool _durabilityFlag;                   // 初始化时生命度大于0则为true，否则为false
    private bool _lifeTimeFlag;                     // 初始化时生命时间大于0则为true，否则为false

    /// <summary>
    /// 回调该类外部的死亡方法
    /// </summary>
    /// <remarks>
    /// 如果该生命死亡（即生命度或生命时间为0），将通知外部
    /// </remarks>
    /// <param name="ld">生命本身</param>
    public delegate void onDead(LifeData ld);
    private event onDead _deadEvent;

    public int uId {
        get {
            return _uId;
        }
    }

    /// <summary>
    /// 注册死亡事件回调
    /// </summary>
    /// <param name="del">回调方法</param>
    public void registerOnDeadEvent(onDead del) {
        _deadEvent += del;
    }

    /// <summary>
    /// 解除死亡事件回调
    /// </summary>
    /// <param name="del">回调方法</param>
    public void releaseOnDeadEvent(onDead del) {
        _deadEvent -= del;
    }

    /// <summary>
    /// 生命类型
    /// </summary>
    public LifeType type {
        get {
            return _type;
        }
    }

    /// <summary>
    /// 临时执行的功能ID
    /// </summary>
    public int tempActId {
        get {
            return _tempActId;
        }
    }

    /// <summary>
    /// 生命值
    /// </summary>
    public float durability {
        get {
            return _durability;
        }
        set {
            // Writes are dropped for Perpetual lives and when durability was not above zero at
            // init, so such a life can't be killed through this setter.
            if ((type == LifeType.Perpetual) || (!_durabilityFlag))
                return;

            _durability = value;
            // Reaching zero or below ends both measures: timer and durability are zeroed and the
            // dead event fires. It fires again on every later write of zero or less.
            if (_durability <= 0f) {
                _lifeTimer = 0;
                _durability = 0f;
                // The event is null when no callback is registered.
                if (null != _deadEvent)
                    _deadEvent(this);
            }
        }
    }

    /// <summary>
    /// 生命时间
    /// </summary>
    public float lifeTime {
        get {
            return _lifeTimer;
        }
        set {
            if ((type == LifeType.Perpetual) || (!_lifeTimeFlag))
                return;

            _lifeTimer = value;
            // E.g. a timer of 1.5 with a tick of 2 gives -0.5, which is clamped to 0, zeroes
            // durability and fires the dead event.
            if (_lifeTimer <= 0f) {
                _lifeTimer = 0f;
                _durability = 0f;
                if (null != _deadEvent)
                    _deadEvent(this);
            }
        }
    }

    /// <summary>
    /// 生命度是否生效
    /// </summary>
    public bool durabilityFlag {
        get {
            return _durabilityFlag;
        }
    }

    /// <summary>
    /// 生命时间是否生效
    /// </summary>
    public bool lifeTimeFlag {
        get {
            return _lifeTimeFlag;
        }
    }

    /// <summary>
    /// LifeData初始化完后，调用该方法初始化计时器
    /// </summary>
    public void init() {
        // The flags come from the values at this moment; a measure that starts at 0 stays disabled
        // until a set overload with flags turns it on.
        _durabilityFlag = 0 < _durability;
        _lifeTimeFlag = 0 < _lifeTimer;
    }

    /// <summary>
    /// 初始化，主要是为了微内存分配优化
    /// </summary>
    /// <param name="actId">临时执行的项目ID</param>
    /// <param name="type">生命类型</param>
    /// <param name="durability">生命度</param>
    /// <param name="lifeTimer">生命时间</param>
    public void init(int uId, int actId, LifeType type, float durability, float lifeTimer) {
        this._uId = uId;
        this._tempActId = actId;
        this._type = type;
        this._durability = durability;
        this._lifeTimer = lifeTimer;

        // This must run after the fields are assigned so the flags follow the new values.
        init();
    }

    /// <summary>
    /// 重新设置生命值和生命周期
    /// </summary>
    /// <param name="durability"></param>
    /// <param name="lifeTimer"></param>
    public void set(float durability, float lifeTimer) {
        // The flags are left as they are and no dead event fires, even for values of zero or less.
        _durability = durability;
        _lifeTimer = lifeTimer;
    }

    public void set(float durability, float lifeTimer, bool durFlag, bool lifFlag) {
        _durability = durability;
        _lifeTimer = lifeTimer;
        _durabilityFlag = durFlag;
        _lifeTimeFlag = lifFlag;
    }

    /// <summary>
    /// Copy构造
    /// </summary>
    /// <param name="actId"></param>
    /// <param name="type"></param>
    /// <param name="durability"></param>
    /// <param name="lifeTimer"></param>
    public void set(int uId, int actId, LifeType type, float durability, float lifeTimer, bool durFlag, bool lifFlag) {
        _uId = uId;
        _tempActId = actId;
        _type = type;
        _durability = durability;
        _lifeTimer = lifeTimer;
        _durabilityFlag = durFlag;
        _lifeTimeFlag = lifFlag;
    }

    public void set(int uId) {
        _uId = uId;
    }

    /// <summary>
    /// 更新生命的生命周期（通过游戏世界的计时器来更新生命）
    /// </summary>
    /// <remarks>
    /// 当时间变化后，世界计时器每分钟触发的时候，就会调用该方法引发该类去检查自己的生命周期问题，
    /// 这里用的是生命周期时间
    /// </remarks>
    /// <param name="deltaTime">一个游戏时间的分钟时间</param>
    public void update(float deltaTime) {
        // The timer check keeps a dead life from firing its dead event again on every tick.
        if (_lifeTimeFlag && _lifeTimer > 0f) {     // 已死亡的生命不再计时，直到被恢复
            lifeTime -= deltaTime;
        }
    }
}
