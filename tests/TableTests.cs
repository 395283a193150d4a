/*
 * Loads the item table file inside a bare game and checks that its rows are kept by key without
 * key zero, and that a struct whose columns differ from the file is refused and leaves no table.
 */
using System;
using System.IO;
using Xunit;

public class TableTests
{
    static readonly string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data/Item.tbl");

    [Fact]
    public void aTableLoadsByKeyWithoutTheRowsOfKeyZero()
    {
        using (Game game = Game.bare())
        {
            string names = game.eval(path =>
            {
                if (!TableDataManager<TBL_Item>.instance.load(path)) return "refused";
                var items = TableDataManager<TBL_Item>.instance.getTbls();
                // When key 0 is absent its field is empty, so the joined result starts with a
                // comma.
                return string.Join(",", new[] { items.ContainsKey(0) ? "0" : "", items[101].Name, items[102].Name });
            }, file);
            Assert.Equal(",面包,牛奶", names);
        }
    }

    [Fact]
    public void aTableWhoseColumnsDoNotMatchTheStructIsRefused()
    {
        using (Game game = Game.bare())
        {
            // A refused load must also leave the table unset, so getTbls returns null.
            Assert.True(game.eval(path => !TableDataManager<TBL_Buff>.instance.load(path) && TableDataManager<TBL_Buff>.instance.getTbls() == null, file));
        }
    }
}
