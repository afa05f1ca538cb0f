/*
 * Runs one gateway API from the command line. It finds the BLOrder method whose ApiAttr name
 * matches the first argument, gives a new BLOrder an ApiContext built from the optional JSON and
 * user name, invokes the method and prints its result as JSON. The exit code is 0 on success, 1
 * for a RaiseMessageException message and 2 when no arguments are given.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using Cloud.Public;
using Cloud.Public.Class;
using Cloud.Public.Entity;
using GARLAVEX.WeiXin.BusinessLogic;

namespace GARLAVEX.WeiXin.Example
{
    /// <summary>
    /// 示例程序：网关的部分。接口名称、请求参数（JSON）、用户名 -> BLOrder 的上下文 -> 该 ApiAttr 名称的方法 -> 打印结果
    /// </summary>
    public class Program
    {
        public static Int32 Main(String[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("用法: Example.exe 接口名称 [请求参数JSON] [用户名]");
                return 2;
            }

            try
            {
                CloudDataEntity result = Call(args[0], args.Length > 1 ? args[1] : "{}", args.Length > 2 ? args[2] : "", ConfigurationManager.ConnectionStrings["DbBase"].ConnectionString);
                Console.WriteLine(JsonHelper.ModelToJson(result));
                return 0;
            }
            catch (RaiseMessageException ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// 按接口名称调用业务方法，提示信息以 RaiseMessageException 抛出
        /// </summary>
        public static CloudDataEntity Call(String api, String paramsJson, String userName, String connectionString)
        {
            // Takes the first public method whose attribute Name equals api exactly, with case
            // counting.
            MethodInfo method = typeof(BLOrder).GetMethods().FirstOrDefault(m => m.GetCustomAttributes(typeof(ApiAttr), false).Cast<ApiAttr>().Any(a => a.Name == api));
            if (method == null)
            {
                throw new RaiseMessageException("接口不存在：" + api);
            }

            BLOrder business = new BLOrder();
            business.self = new ApiContext(paramsJson, userName, connectionString);
            try
            {
                // Passing null arguments means the target method must take no parameters.
                return (CloudDataEntity)method.Invoke(business, null);
            }
            catch (TargetInvocationException ex)
            {
                // Unwraps the reflection wrapper so that a RaiseMessageException reaches Main's
                // handler. The throw after it never runs.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
