using System.IO;
using Xunit;

public class TableTests
{
    static Table load(out TableReader reader)
    {
        reader = new TableReader(File.ReadAllBytes(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data/Item.tbl")));
        Table tbl = new Table();
        Assert.True(tbl.load(reader));
        return tbl;
    }

    [Fact]
    public void rowsLoadIntoTheirStruct()
    {
        TableReader reader;
        Table tbl = load(out reader);
        Assert.Equal(3, tbl.Data.Count);
        TBL_Item item;
        Assert.True(tbl.loadRow(1, out item));
        Assert.Equal(101, item.ItemId);
        Assert.Equal("面包", item.Name);
        Assert.Equal(30f, item.Time);
        reader.Close();
    }

    [Fact]
    public void aStructWhoseFieldsDoNotMatchTheColumnsIsRefused()
    {
        TableReader reader;
        Table tbl = load(out reader);
        TBL_Buff buff;
        Assert.False(tbl.loadRow(1, out buff));
        reader.Close();
    }
}
