/*
 * Encrypts a string with DES.EncryStr_64, using a key derived from a fixed project string and
 * as_mdkey.
 */
namespace baseclass
{
    public class gyDES
    {
        public static string of_EncryStr_64(string pToEncrypt, string as_mdkey, string a_encoding="utf8")
        {
            string lykey = DES.of_GetKey_64("YOUR_DES_PROJECT_KEY", as_mdkey);
            return DES.EncryStr_64(pToEncrypt, lykey, a_encoding);
        }
    }
}
