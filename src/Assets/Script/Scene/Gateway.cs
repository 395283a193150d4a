/*
 * Lets characters leave a scene through a goods object. Booking stops the user's current action,
 * queues it once in the wait place and returns the gateway's position. Players are always refused
 * by enter. When an action starts here, an NPC leaves for the scene whose id is the action id
 * minus GameScene.actIdFlag. A player's action is stopped instead, and onActionStop moves the map
 * to that id unless the interrupt type is ActStop.
 */
using UnityEngine;
using System.IO;

public class Gateway : Goods {

    public bool isRight = true;

    public Gateway() { m_type = Type.GATEWAY; partId = -1; }

    // Use this for initialization
    void Start()
    {
        // Gives the gateway one UserPlace that points back at it; a list that already has entries
        // is left as it is.
        if (userPlaceList.Count == 0)
        {
            userPlaceList.Add(new UserPlace());
            userPlaceList[0].goods = this;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public override Vector3 bookPlace(Character user, bool special = false)
    {
        // Ends whatever the user is doing before queueing it; the Contains check keeps each
        // character in bookList once.
        user.actController.stopAction(ActionController.InterruptType.ActEnd, true);
        if (!m_waitPlace.bookList.Contains(user))
            m_waitPlace.bookList.Add(user);
        user.targetPlace = m_waitPlace;
        return transform.position;
    }

    public override bool enter(Character user, bool skipAnim = false)
    {
        if (user is Player)
        {
            return false;
        }

        user.cancelBook();
        // The booking is cancelled before this check, so a refused character also loses its place
        // in the queue.
        if (!user.canChangeScene)
        {
            user.say_system("还不能离开这里...");
            return false;
        }
        user.currentEnterGoods = this;
        user.onEnterGoods(this);
        return true;
    }

    public override void leave(Character user)
    {
        user.onLeaveGoods(this);
        user.currentEnterGoods = null;
    }

    public override void onActionStart(Action act, Character user)
    {
        if (user is Npc)
        {
            user.currentEnterGoods = null;
            user.leaveScene(GameWorldManager.instance.sceneManager.findScene(act.data.ActionId - GameScene.actIdFlag));
        }
        else
        {
            user.actController.stopAction(ActionController.InterruptType.ActEnd, true);
        }
    }

    public override void onActionStop(Action act, Character user, ActionController.InterruptType interruptType)
    {
        if (user is Player)
        {
            // An ActStop interrupt skips the move; any other interrupt type moves the map to the
            // id derived from the action.
            if (interruptType == ActionController.InterruptType.ActStop) return;
            GameMap.instance.move(act.data.ActionId - GameScene.actIdFlag);
        }
    }

    protected override void _onLoad(BinaryReader reader)
    {
        isRight = reader.ReadBoolean();
    }

    protected override void _onSave(BinaryWriter writer)
    {
        writer.Write(isRight);
    }
}
