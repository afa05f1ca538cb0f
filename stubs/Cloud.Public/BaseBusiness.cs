// 替身：框架 Cloud.Public 的替身（其厂商所有，无法获取），只含本项目调用的成员。
using System;
using System.Threading;
using Cloud.Public.Class;
using Cloud.Public.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cloud.Public
{
    /// <summary>
    /// 业务逻辑基类，self 为网关设置的请求上下文
    /// </summary>
    public class BaseBusiness
    {
        public ApiContext self { get; set; }
    }

    /// <summary>
    /// 网关抛出的提示信息
    /// </summary>
    public class RaiseMessageException : Exception
    {
        public RaiseMessageException(String message) : base(message) { }
    }

    /// <summary>
    /// 请求上下文：请求参数、登陆用户、数据库
    /// </summary>
    public class ApiContext
    {
        private static Int64 sequence = new Random().Next(0x100000);
        private readonly String connectionString;

        /// <param name="paramsJson">请求参数（JSON对象）</param>
        public ApiContext(String paramsJson, String userName, String connectionString)
        {
            this.connectionString = connectionString;
            UserName = userName;
            Params = new DbObject();
            foreach (JProperty item in JObject.Parse(String.IsNullOrWhiteSpace(paramsJson) ? "{}" : paramsJson).Properties())
            {
                Params.Set(item.Name, item.Value.Type == JTokenType.String ? (String)item.Value : item.Value.Type == JTokenType.Null ? "" : item.Value.ToString(Formatting.None));
            }
        }

        public DbObject Params { get; private set; }
        public String UserName { get; private set; }
        public DateTime GetDate { get { return DateTime.Now; } }
        public String NewId { get { return CreateId().ToString(); } }

        /// <summary>
        /// 新的64位编号：毫秒时间 + 序号
        /// </summary>
        internal static Int64 CreateId()
        {
            Int64 ms = (Int64)(DateTime.UtcNow - new DateTime(2020, 1, 1)).TotalMilliseconds;
            return (ms << 20) | (Interlocked.Increment(ref sequence) & 0xFFFFF);
        }

        public ApiValue Get(String name)
        {
            return new ApiValue(Params.GetString(name));
        }

        public DbBase GetDbBase()
        {
            return new DbBase(connectionString);
        }

        public void CheckStringParams(String label, String value)
        {
            if (String.IsNullOrWhiteSpace(value))
            {
                ShowRaiseMessage(label + "不能为空！");
            }
        }

        public void ShowRaiseMessage(String message)
        {
            throw new RaiseMessageException(message);
        }
    }

    /// <summary>
    /// 请求参数值
    /// </summary>
    public class ApiValue
    {
        public ApiValue(String value)
        {
            Value = value;
        }

        public String Value { get; private set; }

        public Int32 ToInt32()
        {
            Int32 result;
            Int32.TryParse(Value, out result);
            return result;
        }

        public Boolean ToBool()
        {
            return Value == "1" || Value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public Decimal ToDecimal()
        {
            Decimal result;
            Decimal.TryParse(Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out result);
            return result;
        }
    }
}
