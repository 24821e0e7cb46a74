/*
 * Invokes, by reflection and with no arguments, each public static or instance method declared
 * directly on SqlTables, one after another in the order GetMethods returns them.
 */
using System;
using System.Reflection;

namespace erp.print
{
    /// <summary>
    /// 所有的表
    /// </summary>
    class SqlCreateAllTable
    {
        public static void CreateAll()
        {
            Type type = typeof(SqlTables);
            // DeclaredOnly excludes inherited members such as ToString and GetHashCode.
            MethodInfo[] methodInfos = type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
            foreach (MethodInfo methodInfo in methodInfos)
            {
                //获取MethodInfo的基本信息
                string methedName = methodInfo.Name;
                ParameterInfo[] parameterInfos = methodInfo.GetParameters();
                string resultType = methodInfo.ReturnType.FullName;
                //调用这个方法
                object ResultValue = methodInfo.Invoke(methodInfo, null);
            }
        }
    }
}
