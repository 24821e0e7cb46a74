/*
 * Converts a DataTable to JSON and back with Json.NET. Malformed JSON yields null rather than an
 * exception.
 */
using System.Data;
using Newtonsoft.Json;

namespace erp.print
{
    public static class JsonHelper
    {
        public static string DatatableToJson(DataTable dt)
        {
            return JsonConvert.SerializeObject(dt);
        }

        public static DataTable JsonToDataTable(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<DataTable>(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
