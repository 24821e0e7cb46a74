/*
 * Unit tests for the baseclass helpers with no app or server involved. They round-trip a
 * DataTable, including a nested table, through Gybyte bytes, and round-trip Im2018 envelopes for
 * several command prefixes and sizes. A truncated envelope must be rejected, n_form_where must
 * build SQL per database type and added condition, and inifile must return a value or the default.
 */
using System.Data;
using baseclass;
using baseclass.IM;
using Xunit;

public class BaseclassTests
{
    [Fact]
    public void Gybyte_RoundTrip()
    {
        DataTable sub = new DataTable("menu2");
        sub.Columns.Add("id");
        sub.Rows.Add("1");
        DataTable dt = new DataTable();
        // The same extended property the stub server's Query sets on every table it returns.
        dt.ExtendedProperties[Pre_Str.GY_COL_BACKTYPE] = "Y";
        dt.Columns.Add("name");
        dt.Columns.Add("dt_dt", typeof(DateTime));
        dt.Columns.Add("pic", typeof(byte[]));
        dt.Columns.Add("sub", typeof(byte[]));
        // The first row mixes a string with a newline, bytes including 0, 10 and 255, and a nested
        // table; the second row has nulls in both byte columns.
        dt.Rows.Add("条码\n第二行", new DateTime(2024, 5, 6, 7, 8, 9), new byte[] { 1, 10, 0, 255 }, Gybyte.DataTableToGyImByte(sub));
        dt.Rows.Add("b", new DateTime(2020, 1, 2), null, null);

        DataTable back = Gybyte.GyImByteToDataTable(Gybyte.DataTableToGyImByte(dt));

        // The outer table's name is not kept, while the nested table keeps its name (see below).
        Assert.Equal("", back.TableName);
        Assert.Equal(new[] { "name", "dt_dt", "pic", "sub" }, back.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(typeof(DateTime), back.Columns["dt_dt"].DataType);
        Assert.Equal(2, back.Rows.Count);
        // Only the first three columns are compared directly; the nested table column is checked
        // by decoding it.
        for (int i = 0; i < 2; i++)
            for (int c = 0; c < 3; c++)
                Assert.Equal(dt.Rows[i][c], back.Rows[i][c]);
        DataTable subBack = gydatatable.of_GetDataTable(back, 0, "sub");
        Assert.Equal("menu2", subBack.TableName);
        Assert.Equal("1", subBack.Rows[0]["id"]);
        // A null byte array comes back as DBNull.
        Assert.Equal(DBNull.Value, back.Rows[1]["sub"]);
    }

    /// <summary>
    /// The 2E case carries 6000 characters, enough to exercise a large payload; the other prefixes
    /// use 10.
    /// </summary>
    [Theory]
    [InlineData("0E-getmenu", 10)]
    [InlineData("1E-getmenu", 10)]
    [InlineData("2E-getmenu", 6000)]
    [InlineData("3E-getmenu", 10)]
    public void Im2018_Envelope_RoundTrip(string cmd, int size)
    {
        DataTable dt = gydatatable.of_AddColumn(new DataTable(), "memo", new string('仓', size));
        // The first argument is the value Server.Handle reads as the key and the second the one it
        // reads as the command, which this test names the other way round.
        byte[] env = Im2018.of_EN2018(cmd, "key-1", dt, "2024-05-06 07:08:09", "12345");

        DataTable back = Im2018.of_DE2018(new GyStream(env), out string backCmd, out string head, "2024-05-06 07:08:09", "12345");

        Assert.Equal(cmd, backCmd);
        Assert.Equal("key-1", head);
        Assert.Equal(dt.Rows[0]["memo"], back.Rows[0]["memo"]);
    }

    [Fact]
    public void Im2018_DamagedEnvelope_Rejected()
    {
        byte[] env = Im2018.of_EN2018("0E-getmenu", "key-1", gydatatable.of_AddColumn(new DataTable(), "a", "b"), "", "1");

        // Dropping the last five bytes must make decoding fail rather than return partial data.
        DataTable back = Im2018.of_DE2018(new GyStream(env[..^5]), out _, out _, "", "1");

        // On failure, ErrStr carries the error code and the returned table has no columns.
        Assert.StartsWith("@+4", Im2018.ErrStr);
        Assert.Empty(back.Columns);
    }

    [Fact]
    public void FormWhere_BuildsSql()
    {
        // Collapses runs of whitespace so the asserts ignore how the builder spaces its output.
        static string Flat(string sql) => System.Text.RegularExpressions.Regex.Replace(sql, @"\s+", " ");
        n_form_where w = new n_form_where();
        w.of_SetSQL("select goo_code, goo_name from goodsno where isup = 'N' order by goo_code");
        // With the default database type the row limit becomes "top N" after select.
        Assert.Equal("select top 10 goo_code, goo_name from goodsno where isup = 'N' order by goo_code", Flat(w.of_GetSQLselect_bypart("", 10)));

        w.is_dbtype = "sqlite";
        // With "sqlite" the same limit becomes "limit N" appended after order by; calling without
        // a limit omits both forms.
        Assert.Equal("select goo_code, goo_name from goodsno where isup = 'N' order by goo_code limit 10", Flat(w.of_GetSQLselect_bypart("", 10)));

        w.of_add_ons("store", "sto_code = '01'");
        // Added conditions are joined with "and" and put in parentheses before the order by.
        Assert.Equal("select goo_code, goo_name from goodsno where isup = 'N' and (sto_code = '01') order by goo_code", Flat(w.of_GetSQLselect_bypart()));

        w.of_SetSQL("select goo_code from goodsno where isup = 'N' or isup = 'X' order by goo_code");
        // An existing where clause containing "or" is itself wrapped in parentheses, so the added
        // "and" cannot change its meaning.
        Assert.Equal("select goo_code from goodsno where (isup = 'N' or isup = 'X' ) and (sto_code = '01') order by goo_code", Flat(w.of_GetSQLselect_bypart()));
    }

    [Fact]
    public void Inifile_ReadsValueOrDefault()
    {
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini");
        // The file mixes the case of the section and key names and has a trailing "#" comment on
        // the value line.
        File.WriteAllText(file, "# comment\n[Server]\nChina = 127.0.0.1 # local\n");
        try
        {
            // Section and key match regardless of case and the trailing comment is stripped; a
            // missing key returns the default.
            Assert.Equal("127.0.0.1", inifile.GetStringValue(file, "server", "china", "app1.example"));
            Assert.Equal("app2.example", inifile.GetStringValue(file, "server", "usa", "app2.example"));
        }
        finally
        {
            File.Delete(file);
        }
    }
}
