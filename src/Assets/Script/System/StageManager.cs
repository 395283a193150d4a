using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 场景管理器
/// Unity版
/// </summary>
[DisallowMultipleComponent]
public abstract class StageManager : MonoBehaviour
{
    #region 数据成员
    public Stage defaultStage;
    protected int m_defaultLevel;
    protected Stage m_currentStage;
    protected Canvas m_canvas;
    protected Dictionary<string, Stage> m_stages = new Dictionary<string, Stage>();
    #endregion

    #region 抽象属性
    public abstract string sName { get; }
    #endregion

    #region 场景状态变更通知事件
    private event beforeStageChangeDelegate _beforeStageChangeEvent;//场景变更前通知事件
    public delegate void beforeStageChangeDelegate();
    private event onStageChangedDelegate _onStageChangedEvent;//场景变更后通知事件
    public delegate void onStageChangedDelegate();

    /// <summary>
    /// 注册场景变更前后回调
    /// </summary>
    /// <param name="bs"></param>
    /// <param name="os"></param>
    public void registerStageChangeEvent(beforeStageChangeDelegate bs, onStageChangedDelegate os) {
        _beforeStageChangeEvent += bs;
        _onStageChangedEvent += os;
    }

    /// <summary>
    /// 释放场景变更前后回调
    /// </summary>
    /// <param name="bs"></param>
    /// <param name="os"></param>
    public void releaseStageChangeEvent(beforeStageChangeDelegate bs, onStageChangedDelegate os) {
        _beforeStageChangeEvent -= bs;
        _onStageChangedEvent -= os;
    }
    #endregion

    #region 属性函数
    /// <summary>
    /// 查询层级
    /// </summary>
    public int level
    {
        get { return m_canvas.sortingOrder; }
    }

    /// <summary>
    /// 查询当前场景
    /// </summary>
    public Stage currentStage
    {
        get { return m_currentStage; }
    }
    #endregion

    /// <summary>
    /// 切换游戏场景
    /// return:选择的场景不存在则返回false
    /// </summary>
    /// <param name="stage"></param>
    /// <returns></returns>
    public bool changeStage(Stage stage)
    {
        if (m_currentStage != null)
        {
            if (m_currentStage.sName == stage.sName)
            {
                Debug.Log(stage.sName + " is current stage!");
                return false;
            }

            if (_beforeStageChangeEvent != null) { _beforeStageChangeEvent(); }
            m_currentStage.leave();
        }
        else
        {
            if (_beforeStageChangeEvent != null) { _beforeStageChangeEvent(); }
        }
        m_currentStage = stage;
        m_currentStage.enter(m_canvas.sortingOrder);

        if (_onStageChangedEvent != null) { _onStageChangedEvent(); }

        return true;
    }

    /// <summary>
    /// 切换游戏场景
    /// return:选择的场景不存在则返回false
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public bool changeStage(string name)
    {
        Stage selectStage;

        bool ok = m_stages.TryGetValue(name, out selectStage);
        if (!ok)
        {
            Debug.Log("not found " + name + "!");
            return false;
        }

        return changeStage(selectStage);
    }

    /// <summary>
    /// 初始化
    /// </summary>
    /// <returns></returns>
    public bool init()
    {
        m_canvas = GetComponentInChildren<Canvas>();
        if (m_canvas == null)
        {
            Debug.LogError("no canvas! :" + sName);
            return false;
        }
        m_defaultLevel = m_canvas.sortingOrder;

        if (!_onInit())
        {
            Debug.LogError("Initialize failed! :in " + sName);
            return false;
        }

        for (int i = 0; i < transform.childCount; i++)
        {
            Stage stage = transform.GetChild(i).GetComponent<Stage>();
            if (stage != null)
            {
                m_stages[stage.sName] = stage;
                stage.init();
                stage.gameObject.SetActive(false);
            }
        }

        if (defaultStage == null)
        {
            Debug.LogError("DefaultStage is null! :in " + sName);
            return false;
        }
        if (!changeStage(defaultStage))
        {
            Debug.LogError("DefaultStage is wrong! :in " + sName);
            return false;
        }

        return true;
    }

    /// <summary>
    /// 释放资源
    /// </summary>
    public void release()
    {
        foreach (var stage in m_stages.Values)
        {
            stage.release();
        }
        _onRelease();
    }

    /// <summary>
    /// 主逻辑更新
    /// </summary>
    /// <param name="deltaTime"></param>
    public void update(float deltaTime)
    {
        _onUpdate(deltaTime);
        if (m_currentStage != null)
        {
            m_currentStage.update(deltaTime);
        }
    }

    /// <summary>
    /// 暂停
    /// </summary>
    public void pause()
    {
        _onPause();
        m_currentStage.pause();
    }

    public void resume()
    {
        _onResume();
        m_currentStage.resume();
    }

    public void quit()
    {
        m_currentStage.quit();
        _onQuit();
    }

    #region 抽象函数
    protected abstract bool _onInit();
    protected abstract void _onRelease();
    protected abstract void _onUpdate(float deltaTime);
    protected abstract void _onPause();
    protected abstract void _onResume();
    protected abstract void _onQuit();
    #endregion

    #region 游戏场景基类
    /// <summary>
    /// 游戏场景
    /// </summary>
    public abstract class Stage : MonoBehaviour
    {
        #region 数据成员
        protected Canvas m_canvas;
        protected int m_defaultLevel;
        #endregion

        #region 属性函数
        public string sName
        {
            get { return GetType().Name; }
        }

        /// <summary>
        /// 查询当前场景的层级
        /// </summary>
        public int level
        {
            get { return m_canvas.sortingOrder; }
        }
        #endregion

        /// <summary>
        /// 初始化
        /// </summary>
        public bool init()
        {
            m_canvas = GetComponentInChildren<Canvas>();
            if (m_canvas == null)
            {
                Debug.LogError("no canvas! :" + sName);
                return false;
            }
            m_defaultLevel = m_canvas.sortingOrder;

            return _onInit();
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void release()
        {
            _onRelease();
            Destroy(gameObject);
        }

        public void enter(int level)
        {
            gameObject.SetActive(true);
            m_canvas.sortingOrder = level + 1;
            _onEnter();
        }

        public void leave()
        {
            m_canvas.sortingOrder = m_defaultLevel;
            _onLeave();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// 主逻辑更新
        /// </summary>
        /// <param name="deltaTime"></param>
        public void update(float deltaTime)
        {
            _onUpdate(deltaTime);
        }

        public void pause()
        {
            _onPause();
        }

        public void resume()
        {
            _onResume();
        }

        public void quit()
        {
            _onQuit();
        }

        #region 抽象函数
        protected abstract bool _onInit();
        protected abstract void _onRelease();
        protected abstract void _onEnter();
        protected abstract void _onLeave();
        protected abstract void _onUpdate(float deltaTime);
        protected abstract void _onPause();
        protected abstract void _onResume();
        protected abstract void _onQuit();
        #endregion
    }
    #endregion
}
