/*
 * Converts between DataTables and JSON with Json.NET and flattens a dictionary into a single
 * marked line.
 */
using System.Data;
using Newtonsoft.Json;

namespace baseclass
{
    public static class Json
    {
        public static string SafeDictionaryToLineStr(SafeDictionary<string, string> ady_value, bool ab_end)
        {
            string ls_line = string.Empty;
            foreach (string ls_key in ady_value.Keys)
            {
                // Each entry becomes "#key=value", so {a:1, b:2} gives "#a=1#b=2", with ";"
                // appended when ab_end is true.
                ls_line += "#" + ls_key + "=" + ady_value[ls_key];
            }
            return ab_end ? ls_line + ";" : ls_line;
        }

        public static string DataTableToJson(DataTable adt_tb)
        {
            return JsonConvert.SerializeObject(adt_tb);
        }

        public static DataTable JsonToDataTable(string as_json, string as_tablename = "")
        {
            DataTable ldt_tb = JsonConvert.DeserializeObject<DataTable>(as_json);
            // The table name is empty unless one is given.
            ldt_tb.TableName = as_tablename;
            return ldt_tb;
        }
    }
}
