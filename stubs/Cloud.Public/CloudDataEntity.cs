// 替身：框架 Cloud.Public 的替身（其厂商所有，无法获取），只含本项目调用的成员。
using System;

namespace Cloud.Public.Entity
{
    /// <summary>
    /// 接口返回数据
    /// </summary>
    public class CloudDataEntity
    {
        public String Data { get; set; }
        public Int32 RecordCount { get; set; }
        public String MessageInfo { get; set; }
    }
}
