/*
 * Keeps a static map from image element ids to sources and turns it into a javascript: URL.
 */
using System.Collections.Generic;
using System.Text;

namespace erp.print
{
    class SrcList
    {

        /// <summary>
        /// 给图片添加 svg数据
        /// </summary>
        /// <param name="id"></param>
        /// <param name="src"></param>
        /// <returns></returns>
        public static string GetJavascript(string id, string src)
        {

            // Adds or replaces this id, then emits a jQuery src assignment for every stored id, so
            // each call reapplies all images registered so far.
            if (srcList.ContainsKey(id))
            {
                srcList[id] = src;
            }
            else
            {
                srcList.Add(id, src);
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("javascript:");
            foreach (string key in srcList.Keys)
            {
                sb.Append("$(\"#" + key + "\").attr(\"src\",\"" + srcList[key] + "\");");
            }
            return sb.ToString();
        }


        public static Dictionary<string, string> srcList = new Dictionary<string, string>();
    }
}
