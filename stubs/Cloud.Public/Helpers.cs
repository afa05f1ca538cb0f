// 替身：框架 Cloud.Public 的替身（其厂商所有，无法获取），只含本项目调用的成员。
using System;
using System.Configuration;
using System.Linq;
using Cloud.Public.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cloud.Public.Class
{
    /// <summary>
    /// 程序配置（appSettings）
    /// </summary>
    public static class ConfigHelper
    {
        public static String GetValue(String key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }
    }

    /// <summary>
    /// JSON 转换
    /// </summary>
    public static class JsonHelper
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { FloatParseHandling = FloatParseHandling.Decimal };

        public static String ModelToJson(Object model)
        {
            return JsonConvert.SerializeObject(model);
        }

        public static DbArray JsonToDbArray(String json)
        {
            DbArray result = new DbArray();
            if (!String.IsNullOrWhiteSpace(json))
            {
                result.AddRange(JsonConvert.DeserializeObject<JArray>(json, settings).Select(item => (DbObject)ToValue(item)));
            }
            return result;
        }

        /// <summary>
        /// "null" 返回 null
        /// </summary>
        public static DbObject JsonToDbObject(String json)
        {
            return (DbObject)ToValue(JsonConvert.DeserializeObject<JToken>(json, settings));
        }

        private static Object ToValue(JToken token)
        {
            if (token.Type == JTokenType.Object)
            {
                DbObject result = new DbObject();
                foreach (JProperty item in ((JObject)token).Properties())
                {
                    result.Set(item.Name, ToValue(item.Value));
                }
                return result;
            }
            if (token.Type == JTokenType.Array)
            {
                return token.Select(ToValue).ToList();
            }
            return ((JValue)token).Value;
        }
    }

    /// <summary>
    /// 单据编号：日期 + 4位流水号
    /// </summary>
    public class GetCode
    {
        public String GetID(DbBase dbbase, String table, String id)
        {
            String prefix = DateTime.Now.ToString("yyyyMMdd");
            String last = dbbase.QueryItem("SELECT MAX(code) AS code FROM " + table + " WHERE code LIKE @prefix", new { prefix = prefix + "%" }).GetString("code");
            Int32 serial = last == "" ? 0 : Int32.Parse(last.Substring(prefix.Length));
            return prefix + (serial + 1).ToString("0000");
        }
    }
}
