/*
 * Runs the game on a chosen scene and checks goods, stores and packs. The first checks go through
 * the player's taps and button clicks; later ones call GoodsPack, LifeData and the cost methods
 * directly inside eval. The helpers goods, tap and tapGoods find a part by its name and walk the
 * player into it. player() folds money, the current action and the pack's contents into one string
 * that most assertions compare. Pack contents carry through a test, so each expected string builds
 * on the steps before it, and several tests clear a pack first so older contents cannot shift the
 * counts.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Goods and stores as the host runs them: acting on goods, the shop, selling and trading, the cabinet, the trash can,
// the pack and the life of items; then the rules they rest on (costs, stacks and room, swaps, expiry).
public class GoodsTests
{
    // A new game without its narration and guide, in the given scene (1001: a home, 2: the store).
    static Game newGame(string scene)
    {
        Game game = Game.newGame();
        // The two-second wait lets the scene change finish before the test looks up goods in
        // currentScene.
        game.run("type Command scene " + scene, "wait 2");
        return game;
    }

    static Goods goods(string name)
    {
        // First throws when no goods in the current scene carries the name, so a wrong scene fails
        // at the lookup.
        return GameWorldManager.instance.sceneManager.currentScene.GetComponentsInChildren<Goods>().First(g => g.partName == name);
    }

    // A tap on a point of the world where the camera shows it now.
    static void tap(Game game, Vector3 p)
    {
        game.run("tap " + game.eval((Vector3 w) => { Vector3 s = Camera.main.WorldToScreenPoint(w); return s.x + " " + s.y; }, p));
    }

    // A tap on goods, then the walk until the player is in.
    static void tapGoods(Game game, string name)
    {
        // The tap aims half a unit above the goods' position.
        tap(game, game.eval((string n) => goods(n).transform.position + new Vector3(0, 0.5f, 0), name));
        // The player is polled once a second for up to twenty seconds. If he never enters, the
        // helper returns quietly and the next assertion fails.
        for (int i = 0; i < 20 && !game.eval((string n) => GameWorld.Player.currentEnterGoods == goods(n), name); i++)
            game.run("wait 1");
    }

    static string player(Game game)
    {
        return game.eval(() =>
        {
            Player p = GameWorld.Player;
            // A missing action shows as "-", and a stack shows "xN" only above one. An empty pack
            // leaves a trailing space, as in "0 - ".
            return p.money + " " + (p.actController.currentAct == null ? "-" : p.actController.currentAct.data.Name) + " "
                + string.Join(",", p.goodsPack.itemList.Select(i => i.itemName + (i.count > 1 ? "x" + i.count : "")).ToArray());
        });
    }

    [Fact]
    public void goodsOfferTheirEnabledActionsWhichRunOverTimeWithTheirBubbleAndEndByThemselvesOrOnATap()
    {
        using (Game game = newGame("1001"))
        {
            tapGoods(game, "桌子");
            string menu = game.run("show");
            Assert.Contains("ActIcon(Clone)/Text: 吃点心\n", menu);
            Assert.Contains("ActIcon(Clone)/Text: 画画\n", menu);
            Assert.DoesNotContain("写作业", menu);              // for six-year-olds: not offered, and it cannot start
            // doAction returns false for the homework action, so the age rule holds even when the
            // action is started directly.
            Assert.False(game.eval(() => GameWorld.Player.doAction(goods("桌子").actionDict[203])));
            double hunger = game.eval(() => GameWorld.Player.info.Hunger.value);
            // Within 2.5 seconds of eating, hunger has risen by over 100 and the bubble shows
            // Think_Eat.
            game.run("click ActIcon(Clone)#1", "wait 2.5");
            Assert.Equal("0 吃点心  Think_Eat", player(game) + " " + game.eval(() => GameWorld.Player.thinker.thinkImage.sprite.name));
            Assert.True(game.eval(() => GameWorld.Player.info.Hunger.value) > hunger + 100);
            game.run("wait 10");                                 // full: it ends by itself, the bubble goes
            Assert.Equal("0 -  False", player(game) + " " + game.eval(() => GameWorld.Player.thinker.thinkBox.gameObject.activeSelf));
            Assert.True(game.eval(() => GameWorld.Player.info.Hunger.value) >= 900);
            tapGoods(game, "桌子");
            game.run("click ActIcon(Clone)#2", "wait 3");
            Assert.Equal("0 画画 ", player(game));
            // A tap three units to the left ends the drawing at once.
            tap(game, game.eval(() => GameWorld.Player.transform.position + new Vector3(-3, 0, 0)));
            Assert.Equal("0 - ", player(game));
        }
    }

    [Fact]
    public void walkingAwayWithoutActingLeavesTheGoodsSoATapOnThemOffersTheirActionsAgain()
    {
        using (Game game = newGame("1001"))
        {
            tapGoods(game, "桌子");
            // The player walks off without picking an action, and the second tapGoods must still
            // open the menu.
            tap(game, game.eval(() => GameWorld.Player.transform.position + new Vector3(-3, 0, 0)));
            game.run("wait 2");
            tapGoods(game, "桌子");
            Assert.Contains("ActIcon(Clone)/Text: 吃点心\n", game.run("show"));
        }
    }

    [Fact]
    public void theShopTurnsItsCataloguePagesAndSellsWhatMoneyAndRoomAllow()
    {
        using (Game game = newGame("2"))
        {
            tapGoods(game, "小卖部");
            string screen = game.run("click ActIcon(Clone)#2", "wait 0.5", "show");    // 出售, 购买
            // Eight item names on the first page set the page size the later clicks on items #5
            // and #6 rely on.
            Assert.Equal(8, screen.Split('\n').Count(l => l.StartsWith("text GameStoreBuyFrame(Clone)/Items/StoreItem(Clone)/Name")));
            screen = game.run("click PageRight", "click GameStoreBuyFrame(Clone)/Items/StoreItem(Clone)", "click Buy", "wait 0.1", "show");
            Assert.Contains("Items/StoreItem(Clone)/Name: 图画书\n", screen);
            Assert.Contains("PageNum: 2\n", screen);
            Assert.Contains("GameSystemSpeaker(Clone)/Text: = =!钱不够...\n", screen);
            // The picture book costs 10. With 25 the first two buys leave 5, and the third is
            // refused.
            game.run("type Command money 25", "click Buy", "click Buy", "click Buy");
            Assert.Equal("5 购买 图画书,图画书", player(game));
            game.run("type Command money 100", "click PageLeft", "click GameStoreBuyFrame(Clone)/Items/StoreItem(Clone)#5", "click Buy");
            // Two books, the cookie stack and these nine items fill twelve slots. The second buy
            // of item #5 still stacks onto the cookies, and item #6 finds no room.
            game.eval(() => { for (int i = 0; i < 9; i++) GameWorld.Player.createItem(1106); return 0; });
            screen = game.run("click Buy", "click GameStoreBuyFrame(Clone)/Items/StoreItem(Clone)#6", "click Buy", "wait 0.1", "show");
            Assert.Contains("GameSystemSpeaker(Clone)/Text: 东西太多拿不下啦!\n", screen);     // a full pack: the cookies still stack
            // Two cookies at 3 each take 100 down to 94, and the cookie stack sits at index 2
            // after the two books.
            Assert.Equal("94 12 饼干x2", game.eval(() => GameWorld.Player.money + " " + GameWorld.Player.goodsPack.itemList.Count
                + " " + GameWorld.Player.goodsPack.itemList[2].itemName + "x" + GameWorld.Player.goodsPack.itemList[2].count));
        }
    }

    // The shop's buy and sell buttons pressed while no item is chosen (before a choice, after a sale) do nothing.
    [Fact]
    public void theShopBuysAndSellsNothingWhileNoItemIsChosen()
    {
        using (Game game = newGame("2"))
        {
            tapGoods(game, "小卖部");
            game.run("click ActIcon(Clone)#2", "wait 0.5");
            // The buy button's handler is called directly while nothing is chosen, and the pack
            // stays empty.
            game.eval(() => { EventTriggerListener.Get(Object.FindObjectOfType<GameStoreUI_Buy>().uiBtnBuy.gameObject).onClick(); return 0; });
            Assert.Equal(0, game.eval(() => GameWorld.Player.goodsPack.itemList.Count));
            game.run("click GameStoreBuyFrame(Clone)/Close", "type Command item 1106");
            tapGoods(game, "小卖部");
            game.run("click ActIcon(Clone)#1", "click GameStoreSellFrame(Clone)/Items/StoreItem(Clone)#1", "click Sell");
            // The first sale of item 1106 made money 8 and cleared the choice. The second handler
            // call sells nothing more.
            game.eval(() => { EventTriggerListener.Get(Object.FindObjectOfType<GameStoreUI_Sell>().uiBtnSell.gameObject).onClick(); return 0; });
            Assert.Equal("8 出售 ", player(game));
        }
    }

    [Fact]
    public void theShopAndTheStallBuyOnlyTheClassesTheyTakeAndTheStallSellsItsStock()
    {
        using (Game game = newGame("2"))
        {
            game.run("type Command item 1106", "type Command item 1102", "type Command item 1104");
            tapGoods(game, "小卖部");
            // Item 1106 sells at the shop for 8, leaving 饼干 and 玩具车.
            game.run("click ActIcon(Clone)#1", "click GameStoreSellFrame(Clone)/Items/StoreItem(Clone)#1", "click Sell");
            game.run("click GameStoreSellFrame(Clone)/Items/StoreItem(Clone)#1", "click Sell");    // 饼干: not taken
            Assert.Equal("8 出售 饼干,玩具车", player(game));
            game.run("click GameStoreSellFrame(Clone)/Close");
            tapGoods(game, "旧货摊");
            string screen = game.run("click ActIcon(Clone)", "click Pack/Items/StoreItem(Clone)#1", "click Sell", "wait 0.1", "show");
            Assert.Contains("GameSystemSpeaker(Clone)/Text: 这家店不收这个...\n", screen);
            game.run("click Pack/Items/StoreItem(Clone)#2", "click Sell");
            // The stall pays 16 for the toy, so money goes from 8 to 24, and the toy becomes the
            // last of the stall's stock.
            Assert.Equal("24 交易 饼干 玩具车", player(game) + " " + game.eval(() => goods("旧货摊").goodsPack.itemList.Last().itemName));
            // The expected text is worked out before the buy from the stall's own buy cost for its
            // first item. That keeps it right whatever the stall stocks.
            string bought = game.eval(() => (100 - GameWorldManager.instance.getItemBuyCost(goods("旧货摊").goodsPack.itemList[0]))
                + " 交易 饼干," + goods("旧货摊").goodsPack.itemList[0].itemName);
            game.run("type Command money 100", "click Storage/Items/StoreItem(Clone)#1", "click Buy");
            Assert.Equal(bought, player(game));
        }
    }

    [Fact]
    public void theCabinetHandsOverItsThingsAndTakesThemBackPageByPage()
    {
        using (Game game = newGame("1001"))
        {
            tapGoods(game, "柜子");
            // The second page of the cabinet starts with 故事书.
            string screen = game.run("click ActIcon(Clone)#1", "click Storage/PageRight", "wait 0.1", "show");
            Assert.Contains("Storage/Items/StoreItem(Clone)/Name: 故事书\n", screen);
            Assert.Contains("Storage/PageNum: 2\n", screen);
            game.run("click Storage/Items/StoreItem(Clone)", "click Fetch", "click Storage/PageLeft",
                "click Storage/Items/StoreItem(Clone)#4", "click Fetch");
            // Item #4 on the first page is the cabinet's two cookies, so both come over as one
            // stack.
            Assert.Equal("0 整理 故事书,饼干x2", player(game));
            game.run("click Pack/Items/StoreItem(Clone)#1", "click Deposit");
            Assert.Equal("0 整理 饼干x2 故事书", player(game) + " " + game.eval(() => goods("柜子").goodsPack.itemList.Last().itemName));
            // One cookie stack plus eleven items fill the pack's twelve slots, so the next fetch
            // is refused.
            game.eval(() => { for (int i = 0; i < 11; i++) GameWorld.Player.createItem(1106); return 0; });
            screen = game.run("wait 0.1", "click Storage/Items/StoreItem(Clone)#1", "click Fetch", "wait 0.1", "show");
            Assert.Contains("GameSystemSpeaker(Clone)/Text: 东西太多拿不下啦!\n", screen);
            game.run("key B");                                  // B closes the store frame
            Assert.DoesNotContain("GameStoreStorageFrame", game.run("show"));
        }
    }

    [Fact]
    public void theTrashCanTakesWhatIsChosenAndARummageFindsItSooner()
    {
        using (Game game = newGame("1001"))
        {
            game.run("type Command item 1104", "type Command item 1106");
            game.eval(() => { goods("垃圾桶").goodsPack.clear(); return 0; });    // no old find of its own
            tapGoods(game, "垃圾桶");
            // The first Trash click comes before any choice and removes nothing. The second
            // trashes the toy, which lands in the trash can at durability 80.
            game.run("click ActIcon(Clone)#1", "click Trash", "click GameStoreTrashFrame(Clone)/Items/StoreItem(Clone)#1", "click Trash");
            Assert.Equal("0 扔东西 图画书 80", player(game) + " " + game.eval(() => goods("垃圾桶").goodsPack.findItemGoods(1104).durability));
            game.run("click GameStoreTrashFrame(Clone)/Close");
            // Each rummage lasts six game minutes, and the loop tries up to twenty times. It stops
            // at the first one that puts the toy back in the pack.
            for (int i = 0; i < 20; i++)
            {
                game.run("click ActIcon(Clone)#2", "wait 1");
                Assert.Equal("0 翻垃圾 图画书", player(game));
                game.run("wait 6");                             // six game minutes, then a find or a sigh; it ends
                Assert.StartsWith("0 - ", player(game));
                if (game.eval(() => GameWorld.Player.findItem(1104) != null)) break;
                tapGoods(game, "垃圾桶");
            }
            Assert.Equal("嘿嘿~找到了玩具车", game.eval(() => GameWorld.Player.uiSpeakText.text));
        }
    }

    [Fact]
    public void thePackUsesItemsOneOfAStackDropsThemOnTheFloorAndPicksThemUp()
    {
        using (Game game = newGame("1001"))
        {
            // Key B opens the pack frame that the clicks below work in.
            game.run("type Command item 1101", "type Command item 1102", "type Command item 1102", "key B", "wait 0.1");
            // Using item 1101 takes it out of the pack and leaves money at 20.
            game.run("click Pack/Items/StoreItem(Clone)#1", "click Use", "wait 0.1");
            Assert.Equal("20 - 饼干x2", player(game));
            double hunger = game.eval(() => GameWorld.Player.info.Hunger.value);
            game.run("click Pack/Items/StoreItem(Clone)#1", "click Use");
            // Using one cookie leaves one of the stack and puts 饱足 first among the buffs, while
            // hunger rises by more than 50.
            Assert.Equal("20 - 饼干 饱足", player(game) + " " + game.eval(() => GameWorld.Player.buffController.buffs.First().tblData.Name));
            Assert.True(game.eval(() => GameWorld.Player.info.Hunger.value) > hunger + 50);
            Assert.Contains("ItemGoods(Clone)/Canvas/Name: 饼干x1\n",
                game.run("click Pack/Items/StoreItem(Clone)#1", "click Discard", "click Pack/Close", "wait 0.1", "show"));
            Assert.Equal("20 - ", player(game));
            tap(game, game.eval(() => GameWorld.Player.transform.position + new Vector3(4, 0, 0)));
            // The walk of four units brings the dropped cookie's label within reach, and clicking
            // it puts the cookie back in the pack.
            game.run("wait 2", "click ItemGoods(Clone)/Canvas/Name", "wait 2");
            Assert.Equal("20 - 饼干", player(game));
        }
    }

    [Fact]
    public void aToyWearsOutInUseAndItemsRunOutOfTimeRemovedOrDamagedByTheirFlag()
    {
        using (Game game = newGame("1001"))
        {
            game.run("type Command item 1104", "type Command item 1103", "type Command item 1105");
            // A tap on the player himself opens the actions of the items he carries.
            tap(game, game.eval(() => GameWorld.Player.transform.position));       // the player: his items' actions
            Assert.Contains("ActIcon(Clone)/Text: 玩玩具车\n", game.run("show"));
            game.run("click ActIcon(Clone)#1", "wait 1.5");
            // After 1.5 seconds of play the toy's durability has fallen to 75. Three seconds later
            // it is damaged and its action has stopped.
            Assert.Equal("0 玩玩具车 玩具车,苹果,电子宠物 75", player(game) + " " + game.eval(() => GameWorld.Player.findItem(1104).durability));
            game.run("wait 3");                                 // broken: the action stops, the toy stays
            Assert.Equal("0 - 玩具车,苹果,电子宠物 True", player(game) + " " + game.eval(() => GameWorld.Player.findItem(1104).isDamaged));
            // At speed 10 the apple has run past its life after six and a half more seconds and is
            // removed. The pet stays undamaged until the next stretch.
            game.run("type Command speed 10", "wait 6.5");       // over an hour: the apple is gone
            Assert.Equal("0 - 玩具车,电子宠物 False", player(game) + " " + game.eval(() => GameWorld.Player.findItem(1105).isDamaged));
            game.run("wait 6.5");                               // over two hours: the pet's battery is flat, it stays
            Assert.Equal("0 - 玩具车,电子宠物 True", player(game) + " " + game.eval(() => GameWorld.Player.findItem(1105).isDamaged));
            tap(game, game.eval(() => GameWorld.Player.transform.position));
            Assert.DoesNotContain("ActIcon", game.run("show"));  // damaged items offer no action
        }
    }

    [Fact]
    public void costsFollowWearFreshnessAndCountAndAPackStacksThenDropsWhatHasNoRoom()
    {
        using (Game game = newGame("1001"))
            Assert.Equal("20 10 8 15 9 7.2|5 1 True|False True 12 图画书|饼干x5", game.eval(() =>
            {
                GameWorldManager w = GameWorldManager.instance;
                GoodsPack pack = GameWorld.Player.goodsPack;
                ItemGoods toy = pack.create(1104), pet = pack.create(1105), cookies = pack.create(1102);
                // The full toy costs 20, and at durability 50 it costs 10. The pet with 3600
                // seconds of life costs 15, and three cookies cost 9. Sell prices come out at 0.8
                // of buy: 10 gives 8, and 9 gives 7.2.
                string s = w.getItemBuyCost(toy) + " ";
                toy.durability = 50;
                pet.lifeTime = 3600;
                cookies.count = 3;
                s += w.getItemBuyCost(toy) + " " + w.getItemSellCost(toy) + " " + w.getItemBuyCost(pet) + " "
                    + w.getItemBuyCost(cookies) + " " + w.getItemSellCost(cookies);
                pack.clear();
                // Six cookies split into stacks of 5 and 1, so the stack limit is 5.
                for (int i = 0; i < 6; i++) pack.create(1102);
                s += "|" + pack.itemList[0].count + " " + pack.itemList[1].count + " " + pack.canAddItem(pack.itemList[1].itemData);
                while (pack.haveEmptySpace) pack.create(1106);
                // Setting the second cookie stack to 5 fills it. Now no stack has room and the
                // twelve slots are taken, so canAddItem is false and create returns null.
                pack.itemList[1].count = 5;
                // The item that finds no room goes to the scene's own pack, which holds only that
                // 图画书.
                s += "|" + pack.canAddItem(pack.itemList[1].itemData) + " " + (pack.create(1106) == null) + " " + pack.itemList.Count + " "
                    + GameWorld.Player.locatedScene.goodsPack.itemList.Single().itemName;
                // Taking one cookie out still leaves the first stack at 5.
                pack.destroyItem(1102, 1);
                return s + "|" + pack.itemList[0].itemName + "x" + pack.itemList[0].count;
            }));
    }

    [Fact]
    public void swapsMergeStacksOnlyIntoRoomItemsExpireByTheirFlagAndTheStallRestocksWhileNobodyBuys()
    {
        using (Game game = newGame("1001"))
            Assert.Equal("True 3 0|False 8|True False|0 True True|1 True -1|True", game.eval(() =>
            {
                GoodsPack pack = GameWorld.Player.goodsPack, cabinet = goods("柜子").goodsPack, trash = goods("垃圾桶").goodsPack;
                pack.create(1102);
                // The cookie merges into the cabinet's cookie stack, which reads 3, and the
                // player's pack is left empty.
                string s = pack.swap(pack.itemList[0], cabinet) + " " + cabinet.findItemGoods(1102).count + " " + pack.itemList.Count;
                trash.clear();
                for (int i = 0; i < 8; i++) trash.create(1106);
                // The trash can is filled to eight items, so swapping the toy in fails and the
                // count stays 8.
                s += "|" + pack.swap(pack.create(1104), trash) + " " + trash.itemList.Count;
                GoodsPack stall = GameWorldManager.instance.sceneManager.findScene(2).GetComponentsInChildren<Goods>(true)
                    .First(g => g.partName == "旧货摊").goodsPack;
                // The stall accepts goods class 2 and refuses class 1.
                s += "|" + stall.checkGoodsClass(2) + " " + stall.checkGoodsClass(1);
                pack.clear();
                pack.create(1103);
                ItemGoods pet = pack.create(1105);
                pack.onGameTimeUpdate(7200);                    // the apple is eaten up by time, the pet's battery is flat
                s += "|" + pack.findItems(1103).Count + " " + pack.itemList.Contains(pet) + " " + pet.isDamaged;
                // The table row for 1102 is changed in memory. With StackNum 0 and Flag 4, the
                // first use returns 1 and keeps the item, and the second returns -1.
                TBL_Item keep = TableDataManager<TBL_Item>.instance.getTbls()[1102];
                keep.StackNum = 0;
                keep.Flag = 4;                                  // used, and kept
                ItemGoods kept = pack.create(keep);
                s += "|" + pack.use(kept) + " " + pack.itemList.Contains(kept) + " " + pack.use(kept);
                ItemGoods first = stall.itemList[0];
                // Eighteen hours pass with nobody buying, then one more second. After that the
                // stall's first item is gone from its stock.
                stall.owner.transform.GetComponent<Goods>().onGameTimeUpdate(18 * 3600);
                stall.owner.transform.GetComponent<Goods>().onGameTimeUpdate(1);
                return s + "|" + !stall.itemList.Contains(first);
            }));
    }

    // The life of goods: an end reached is told once, and a life made again with no time or durability keeps neither.
    [Fact]
    public void aLifeEndsOnceAndALifeMadeAgainWithoutTimeOrDurabilityKeepsNeither()
    {
        using (Game game = Game.bare())
            Assert.Equal("1 0 | 0 0 0", game.eval(() =>
            {
                int deaths = 0;
                LifeData life = new LifeData();
                life.registerOnDeadEvent(ld => deaths++);
                // Five updates of 60 run past the life of 120, and the dead handler fires once,
                // not on each later update.
                life.init(1, 0, LifeData.LifeType.Durables, 100, 120);
                for (int i = 0; i < 5; i++) life.update(60);
                string s = deaths + " " + life.lifeTime + " | ";
                deaths = 0;
                // A second init with zero time and durability raises no death on update. Setting
                // durability to 5 afterwards still reads 0.
                life.init(2, 0, LifeData.LifeType.Durables, 0, 0);
                life.update(60);
                life.durability = 5;
                return s + deaths + " " + life.lifeTime + " " + life.durability;
            }));
    }

    // A locked action class leaves the goods' menu; the other actions stay.
    [Fact]
    public void aLockedActionClassLeavesTheGoodsMenuAndTheOtherActionsStay()
    {
        using (Game game = newGame("1001"))
        {
            game.eval(() =>
            {
                System.Collections.Generic.Dictionary<int, TBL_Action> acts = TableDataManager<TBL_Action>.instance.getTbls();
                TBL_Action eat = acts[201];
                eat.ClassId = 210;                               // 吃点心 in a class of its own
                // The changed action is written back into the table before buildActions(true)
                // rebuilds the table's menu from it.
                acts[201] = eat;
                goods("桌子").buildActions(true);
                return GameWorld.Player.lockActClass(210);
            });
            tapGoods(game, "桌子");
            string menu = game.run("show");
            Assert.DoesNotContain("吃点心", menu);
            Assert.Contains("ActIcon(Clone)/Text: 画画\n", menu);
        }
    }

    // Two rummage in the trash can at once: the one who began first still finds or gives up after his six minutes.
    [Fact]
    public void twoRummagingInTheTrashCanAtOnceEachEndTheirOwnSearch()
    {
        using (Game game = newGame("1001"))
        {
            tapGoods(game, "垃圾桶");
            game.run("click ActIcon(Clone)#2", "wait 1");
            Assert.Equal("0 翻垃圾 ", player(game));
            // A character from the character manager starts the same rummage action on the trash
            // can while the player's search runs.
            Assert.True(game.eval(() => GameWorldManager.instance.characterManager.npcList[0].actController.doAction(goods("垃圾桶").actionDict[6], true)));
            game.run("wait 6");
            Assert.StartsWith("0 - ", player(game));
        }
    }

    // Goods with a lamp under a light controller: its group is read from the scene data and written back.
    [Fact]
    public void goodsWithALampUnderALightControllerLoadAndSaveItsGroup()
    {
        using (Game game = newGame("1001"))
            Assert.Equal("7 @7@", game.eval(() =>
            {
                Goods table = goods("桌子");
                Part.BaseData bd = new Part.BaseData();
                table.saveData(ref bd);
                // Appending "@7@" to the table's saved tag makes its data carry light group 7.
                bd.tag += "@7@";
                Goods lamp = PrefabFactory.instance.createPart(table.partId) as Goods;
                GameObject light = new GameObject("Light");
                light.AddComponent<Light>();
                LightController controller = light.AddComponent<LightController>();
                // The light and its controller are made a child of the fresh part before loadData,
                // so loading reaches the controller.
                light.transform.SetParent(lamp.transform, false);
                lamp.loadData(bd);
                Part.BaseData saved = new Part.BaseData();
                lamp.saveData(ref saved);
                // The tag is cut from its first '@', so only the group mark is compared.
                return controller.groupId + " " + saved.tag.Substring(saved.tag.IndexOf('@'));
            }));
    }

    // A pack loads each saved stack apart, in both forms of the save, and passes over an item it does not know or has
    // no room for.
    [Fact]
    public void aPackLoadsEachSavedStackApartAndPassesOverAnItemItDoesNotKnowOrHasNoRoomFor()
    {
        using (Game game = newGame("1001"))
            Assert.Equal("4,5|4,5|True 12 12", game.eval(() =>
            {
                GoodsPack cabinet = goods("柜子").goodsPack, pack = GameWorld.Player.goodsPack;
                System.Func<GoodsPack, string> counts = k => string.Join(",", k.itemList.Select(i => i.count.ToString()).ToArray());
                System.Func<string, System.Xml.XmlReader> xml = t => System.Xml.XmlReader.Create(new System.IO.StringReader(t));
                cabinet.clear();
                // Two loads of the same item stay two stacks of 4 and 5 rather than merging.
                cabinet.load(new GoodsPack.ItemLifeSaveData { itemId = 1102, itemName = "饼干", count = 4 });
                cabinet.load(new GoodsPack.ItemLifeSaveData { itemId = 1102, itemName = "饼干", count = 5 });
                pack.clear();
                // The XML form of the save with the same two items also gives stacks of 4 and 5.
                pack.xml_load(xml("<goodsPack num=\"2\"><item id=\"1102\" name=\"饼干\" count=\"4\" durability=\"0\" lifeTime=\"0\"/>"
                    + "<item id=\"1102\" name=\"饼干\" count=\"5\" durability=\"0\" lifeTime=\"0\"/></goodsPack>"));
                string s = counts(cabinet) + "|" + counts(pack);
                while (pack.haveEmptySpace) pack.create(1106);
                // With every slot taken, loading the toy returns null and the pack stays at twelve
                // items.
                s += "|" + (pack.load(new GoodsPack.ItemLifeSaveData { itemId = 1104, itemName = "玩具车", count = 1, durability = 50 }) == null);
                s += " " + pack.itemList.Count;
                // The unknown id 9999 and the toy that has no room both pass over, so the count is
                // still twelve.
                pack.xml_load(xml("<goodsPack num=\"2\"><item id=\"9999\" name=\"?\" count=\"1\" durability=\"0\" lifeTime=\"0\"/>"
                    + "<item id=\"1104\" name=\"玩具车\" count=\"1\" durability=\"50\" lifeTime=\"0\"/></goodsPack>"));
                return s + " " + pack.itemList.Count;
            }));
    }
}
