/*
 * Declares a callback that takes a key, a command string, a DataTable and an error flag, and
 * returns a string.
 */
using System.Data;

namespace baseclass
{
    public delegate string delegate_DealMsg(string as_Key, string as_cmd, DataTable adt_tb, bool ab_isErr);

}
