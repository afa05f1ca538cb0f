/*
 * Builds a throwaway SQLite shop and drives the example program's gateway against it. The
 * constructor loads schema.sql, the shared fixture rows and any extra SQL into a new temporary
 * file, then adds a logo image row. After that, Execute and Row read and write that file directly.
 * Call, Data and Raise send API requests to the same connection string.
 */
using System;
using System.IO;
using Cloud.Public;
using Cloud.Public.Class;
using Cloud.Public.Entity;
using GARLAVEX.WeiXin.Example;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GARLAVEX.WeiXin.Tests
{
    /// <summary>
    /// 测试用小店：新的 SQLite 数据库（schema.sql 加测试数据），经示例程序的网关调用接口
    /// </summary>
    public class Shop
    {
        /// <summary>
        /// Fixture rows every test starts from: vip (101, type 1) and guest (102, type 2), styles
        /// 201 and 202, clothings 501 to 503, one price row for clothing 502, one address per user,
        /// and rebate_rate 5.
        /// </summary>
        private const String Rows = @"
INSERT INTO vip_type (id, name) VALUES (1, '设计师'), (2, '普通会员');
INSERT INTO vip_user (id, viptype_id, weixin_openid, name) VALUES (101, 1, 'vip', '王'), (102, 2, 'guest', '李');
INSERT INTO b_goods_type (id, group_name, type_name, image_url, showorder) VALUES (11, 'home', '办公桌', '/t.png', 1);
INSERT INTO b_style (id, type_id, styleid, s_name, image_url, graphic, isvideo, x_price, vip_price, sell_day, comment)
VALUES (201, 11, 'D-001', '行政办公桌', '/d1.png', '/g1.png', 0, 1000, 800, 15, '实木'), (202, 11, 'D-002', '职员办公桌', '/d2.png', '/g2.mp4', 1, 500, 400, 7, '钢木');
INSERT INTO b_color (id, colorid, color_name, image_url) VALUES (301, 'BK', '黑色', '/bk.png');
INSERT INTO b_size (id, sizeid, size_name, showorder) VALUES (401, 'M', '1.4米', 1), (402, 'L', '1.8米', 2);
INSERT INTO b_clothing (id, style_id, color_id, size_id) VALUES (501, 201, 301, 401), (502, 201, 301, 402), (503, 202, 301, 401);
INSERT INTO b_retailprice (id, clothing_id, x_price, discount, s_price, vip_price, vip_discount, vip_s_price) VALUES (601, 502, 1200, 0.9, 1080, 1000, 0.95, 950);
INSERT INTO b_logistics (id, vipuser_id, name, st_mobtel, st_area, st_address, param_default) VALUES (701, 101, '王', '138', '上海', '世纪大道1号', 1), (702, 102, '李', '139', '北京', '长安街1号', 1);
INSERT INTO b_home_image (id, group_name, type_name, image_url, link_url, showorder) VALUES (801, 'home', 'BANNER', '/h1.png', '/pages/a', 1);
INSERT INTO b_param_field (rebate_rate) VALUES (5);
";

        /// <summary>
        /// 订单 901（已付款，王）与购物车 902（李），各一行明细
        /// </summary>
        public const String Orders = @"
INSERT INTO u_retail (id, code, sure, vipuser_id, online_order) VALUES (901, '202601010001', 1, 101, 'P901'), (902, '202601010002', -99, 102, NULL);
INSERT INTO u_retailsub (id, code, clothing_id, nums, x_price, discount, s_price) VALUES (911, 901, 502, 2, 1000, 0.95, 950), (921, 902, 501, 1, 1000, 1, 1000);
";

        /// <summary>
        /// Path.GetTempFileName creates a new empty file for each instance, so each Shop has its
        /// own database. The initializer runs before the constructor body uses it.
        /// </summary>
        public readonly String ConnectionString = "Data Source=" + Path.GetTempFileName();

        public Shop(String rows = "")
        {
            // schema.sql is read relative to the working directory and run together with both
            // fixture sets in one Execute.
            Execute(File.ReadAllText("schema.sql") + Rows + rows);
            // Stores the logo as the absolute path of pdf_files/logo.png.
            Execute("INSERT INTO b_home_image (id, type_name, image_url) VALUES (802, 'LOGO', @logo)", new { logo = Path.GetFullPath("pdf_files/logo.png") });
        }

        public void Execute(String sql, Object param = null)
        {
            // Each call opens and disposes its own DbBase, so no connection stays open between
            // steps.
            using (DbBase dbbase = new DbBase(ConnectionString))
            {
                dbbase.Execute(sql, param);
            }
        }

        public DbObject Row(String sql, Object param = null)
        {
            using (DbBase dbbase = new DbBase(ConnectionString))
            {
                return dbbase.QueryItem(sql, param);
            }
        }

        public CloudDataEntity Call(String api, Object request)
        {
            // API names are given without the business.weixin. prefix; the request is sent as JSON
            // under user tester.
            return Program.Call("business.weixin." + api, JsonConvert.SerializeObject(request), "tester", ConnectionString);
        }

        public JToken Data(String api, Object request)
        {
            // The result's Data is itself a JSON string and is parsed here.
            return JToken.Parse(Call(api, request).Data);
        }

        public String Raise(String api, Object request)
        {
            // Fails the test unless the call throws exactly RaiseMessageException, whose message
            // is returned for comparison.
            return Assert.Throws<RaiseMessageException>(() => Call(api, request)).Message;
        }
    }
}
