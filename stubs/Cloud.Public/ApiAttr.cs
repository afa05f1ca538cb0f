// 替身：框架 Cloud.Public 的替身（其厂商所有，无法获取），只含本项目调用的成员。
using System;

namespace Cloud.Public
{
    /// <summary>
    /// 接口名称，网关按此名称找到业务方法
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ApiAttr : Attribute
    {
        public ApiAttr(String name, String description)
        {
            Name = name;
            Description = description;
        }

        public String Name { get; private set; }
        public String Description { get; private set; }
    }
}
