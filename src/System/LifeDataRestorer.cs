using System;
using GameLogic;
/// <summary>
/// 生命值恢复器
/// </summary>
/// <remarks>
/// 对一个生命力数据的持有者，可以有手动恢复的方法，当还有一定需求
/// 有一些逻辑需求是自动恢复。这个类就是为这样的需求而生
/// </remarks>
[Serializable]
public class LifeDataRestorer {

    public bool autoRestore;                    // 自动恢复的标志
    public int restoreHour;                     // 恢复的小时时间
    public int restoreMinute;                   // 恢复的分钟数 

    private float _maxDurability;               // 生命恢复后的最大生命值
    private float _maxLifeTimer;                // 生命恢复后的生命周期时间

    private LifeData _ld;                       // 该恢复器绑定的生命数据

    /// <summary>
    /// 绑定一个生命数据
    /// </summary>
    /// <param name="ld">用来绑定的生命数据</param>
    public void bind(LifeData ld) {
        _maxDurability = ld.durability;
        _maxLifeTimer = ld.lifeTime;

        _ld = ld;
    }

    /// <summary>
    /// 每分钟会调用该方法一次，通过小时时间和分钟时间判定是否该自动恢复了
    /// </summary>
    /// <param name="addMinute">流过的分钟数</param>
    public void onMinuteChanged(int addMinute) {
        if (!autoRestore)
            return;

        if (GameWorldManager.instance.onTime(addMinute, restoreHour, restoreMinute)) {
            _ld.durability = _maxDurability;
            _ld.lifeTime = _maxLifeTimer;
        }
    }
}
