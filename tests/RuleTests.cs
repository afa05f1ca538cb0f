/*
 * Exercises the shop's WeiXin API end to end through Shop. Each test builds a fresh database and
 * sends requests by API name. It then checks either the rows the calls left behind or the exact
 * message of the RaiseMessageException they threw. Every Shop writes to its own temporary file, so
 * tests share no state, and the steps within a test run in order against one database. Expected
 * prices, quantities and ids all come from the fixture rows in Shop.
 */
using System;
using System.Linq;
using Xunit;

namespace GARLAVEX.WeiXin.Tests
{
    /// <summary>
    /// 接口所依靠的规则、分支与错误提示
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Builds a request for a new order (dtype "new") with one line of quantity 1. clothing is
        /// written "style/color/size", so "201/301/402" picks clothing 502; it must have three
        /// parts or the indexing throws. spsums is the client's total, which the server checks
        /// against its own.
        /// </summary>
        private static Object NewOrder(String openid, String logistics_id, String clothing, Object spsums, Boolean islogistics = false, Boolean isinstall = false, Boolean istax = false)
        {
            String[] sku = clothing.Split('/');
            return new { openid, online_order = "P1", logistics_id, dtype = "new", islogistics, isinstall, istax, spsums, arr_sub = new[] { new { style_id = sku[0], sel_color = new { id = sku[1] }, sel_size = new { id = sku[2] }, nums = 1 } } };
        }

        [Fact]
        public void RetailPriceRowAndVipPrices()
        {
            var shop = new Shop();
            // Style 201 has list price 1000 and VIP price 800, but clothing 502 also has a
            // b_retailprice row (1080, VIP 950). So the two sizes come back with different prices:
            // the row overrides the style price for its size only.
            var prices = shop.Data("goods.sub.get", new { id = "201" })["Sub_Price"];
            Assert.Equal(new[] { 1000m, 1080m }, prices.Select(q => (Decimal)q["s_price"]));
            Assert.Equal(new[] { 800m, 950m }, prices.Select(q => (Decimal)q["vip_s_price"]));

            // vip is vipuser 101 and guest is 102; each adds size 402, which is the clothing with
            // the price row.
            foreach (String openid in new[] { "vip", "guest" })
            {
                shop.Call("goods.cart.item.add", new { openid, style_id = "201", color_id = "301", size_id = "402", nums = 1 });
            }
            // The cart line keeps the price the user pays: the VIP user gets vip_s_price 950 and
            // the guest gets s_price 1080.
            Assert.Equal(950m, shop.Row("SELECT b.s_price FROM u_retail AS a INNER JOIN u_retailsub AS b ON a.id = b.code WHERE a.vipuser_id = 101").GetDecimal("s_price"));
            Assert.Equal(1080m, shop.Row("SELECT b.s_price FROM u_retail AS a INNER JOIN u_retailsub AS b ON a.id = b.code WHERE a.vipuser_id = 102").GetDecimal("s_price"));
        }

        [Fact]
        public void SurchargesRoundedAndChecked()
        {
            // At price 333.33 each accepted total carries a rounded surcharge. 360.00 is 26.67
            // over the price for delivery, 353.33 is 20.00 for installation, 366.66 is 33.33 for
            // tax, and 413.33 is the price plus all three (80.00).
            var shop = new Shop("UPDATE b_retailprice SET s_price = 333.33 WHERE id = 601;");
            Assert.Equal("360.00", shop.Row("SELECT spsums FROM u_retail WHERE id = @id", new { id = shop.Call("goods.order.item.add", NewOrder("guest", "702", "201/301/402", 360.00m, islogistics: true)).Data }).GetDecimal("spsums").ToString("0.00"));
            shop.Call("goods.order.item.add", NewOrder("guest", "702", "201/301/402", 353.33m, isinstall: true));
            shop.Call("goods.order.item.add", NewOrder("guest", "702", "201/301/402", 366.66m, istax: true));
            shop.Call("goods.order.item.add", NewOrder("guest", "702", "201/301/402", 413.33m, true, true, true));
            // A total one cent below the server's 413.33 is refused with the price-changed
            // message.
            Assert.Equal("价格变动，请重新进入商品明细进行购买！", shop.Raise("goods.order.item.add", NewOrder("guest", "702", "201/301/402", 413.32m, true, true, true)));
            // No orders are seeded here, so four rows means the four accepted orders were written
            // and the refused one left nothing.
            Assert.Equal(4, shop.Row("SELECT COUNT(1) AS n FROM u_retail").GetInt32("n"));
        }

        [Fact]
        public void OrderKindsAndRechecks()
        {
            var shop = new Shop(Shop.Orders);
            var line = new { id = "921", style_id = "201", sel_color = new { id = "301" }, sel_size = new { id = "401" }, nums = 1, x_price = 1000, discount = 1, s_price = 1000 };
            Object Request(String dtype, Object sub, Decimal spsums) => new { openid = "guest", online_order = "P2", logistics_id = "702", dtype, id = "902", spsums, arr_sub = new[] { sub } };

            // Each recheck compares the sent line with the stored one by id. A changed price under
            // "order" and a changed quantity under "card" are both refused, and the cart stays at
            // sure -99.
            Assert.Equal("价格产生了变动，请返回购物车刷新数据！", shop.Raise("goods.order.item.add", Request("order", new { line.id, s_price = 999, nums = 1 }, 999)));
            Assert.Equal("数量产生了变动，请返回购物车刷新数据！", shop.Raise("goods.order.item.add", Request("card", new { line.id, s_price = 1000, nums = 2 }, 2000)));
            Assert.Equal(-99, shop.Row("SELECT sure FROM u_retail WHERE id = 902").GetInt32("sure"));
            Assert.Equal("未找到该商品的颜色！", shop.Raise("goods.order.item.add", Request("card", new { line.id, s_price = 1000, nums = 1, style_id = "201" }, 1000)));
            Assert.Equal("921", shop.Row("SELECT id FROM u_retailsub WHERE code = 902").GetString("id"));

            // A matching "order" request returns the same id and turns the cart into order 902
            // with sure 1 and the sent online_order.
            Assert.Equal("902", shop.Call("goods.order.item.add", Request("order", line, 1000)).Data);
            Assert.Equal("P2", shop.Row("SELECT online_order FROM u_retail WHERE id = 902 AND sure = 1").GetString("online_order"));
            // Resending it as "card" is accepted again but rewrites the detail lines, so 921 is
            // replaced by a new id.
            Assert.Equal("902", shop.Call("goods.order.item.add", Request("card", line, 1000)).Data);
            Assert.NotEqual("921", shop.Row("SELECT id FROM u_retailsub WHERE code = 902").GetString("id"));

            // The VIP order on style 202 at its VIP price 400 records u_retailpricefollow 5, the
            // rebate_rate seeded in b_param_field.
            Assert.Equal(5, shop.Row("SELECT u_retailpricefollow FROM u_retail WHERE id = @id", new { id = shop.Call("goods.order.item.add", NewOrder("vip", "701", "202/301/401", 400)).Data }).GetInt32("u_retailpricefollow"));

            // Raising style 201's list price to 1100 makes the sent 1000 stale. This path then
            // reports the same message that new orders use, not the cart message.
            var repriced = new Shop(Shop.Orders + "UPDATE b_style SET x_price = 1100 WHERE id = 201;");
            Assert.Equal("价格变动，请重新进入商品明细进行购买！", repriced.Raise("goods.order.item.add", Request("card", line, 1000)));
        }

        [Fact]
        public void CartSumsSameSkuAndRefusesNoQuantity()
        {
            var shop = new Shop(Shop.Orders);
            shop.Call("goods.cart.item.add", new { openid = "guest", style_id = "201", color_id = "301", size_id = "401", nums = 2 });
            Assert.Equal(3, shop.Row("SELECT nums FROM u_retailsub WHERE id = 921").GetInt32("nums"));
            Assert.Equal(3m, shop.Row("SELECT znums FROM u_retail WHERE id = 902").GetDecimal("znums"));
            // Zero is refused when adding and a negative count when editing. Style 202 has no size
            // 402 in b_clothing, so that add fails on the missing colour-size row.
            Assert.Equal("加入购物车的数量不允许小于零！", shop.Raise("goods.cart.item.add", new { openid = "guest", style_id = "201", color_id = "301", size_id = "402", nums = 0 }));
            Assert.Equal("购物车数量不允许小于零！", shop.Raise("goods.cart.item.edit", new { id = "921", nums = -1 }));
            Assert.Equal("未找到该商品的颜色尺码资料，请联系客服！", shop.Raise("goods.cart.item.add", new { openid = "guest", style_id = "202", color_id = "301", size_id = "402", nums = 1 }));
        }

        [Fact]
        public void PaidOrderIsNotDeleted()
        {
            var shop = new Shop(Shop.Orders);
            // Order 901 is confirmed (sure 1), so deletion is refused and the row stays.
            Assert.Equal("当前单据不允许删除！", shop.Raise("goods.order.item.del", new { id = "901" }));
            Assert.False(shop.Row("SELECT id FROM u_retail WHERE id = 901").IsEmpty());
        }

        [Fact]
        public void VipApplication()
        {
            var shop = new Shop(Shop.Orders);
            // The vip user is told it is already a member. The guest is refused while its
            // purchases stay short of the threshold.
            Assert.Equal("当前用户已经成为VIP会员，请刷新界面，请勿重复申请！", shop.Raise("userinfo.item.uplevel", new { openid = "vip" }));
            Assert.StartsWith("累计购买超过2000元的商品", shop.Raise("userinfo.item.uplevel", new { openid = "guest" }));
            // Adds confirmed order 1 for guest with one line of 1 × 1000, which is still not
            // enough.
            shop.Execute("INSERT INTO u_retail (id, sure, vipuser_id) VALUES (1, 1, 102); INSERT INTO u_retailsub (id, code, nums, s_price) VALUES (2, 1, 1, 1000);");
            Assert.StartsWith("累计购买超过2000元的商品", shop.Raise("userinfo.item.uplevel", new { openid = "guest" }));
            // Raising that line to 2 × 1000 = 2000 lets the application through, and a second
            // application is then refused as already sent.
            shop.Execute("UPDATE u_retailsub SET nums = 2 WHERE id = 2");
            shop.Call("userinfo.item.uplevel", new { openid = "guest" });
            Assert.Equal("已发出申请成为VIP会员，请联系客服沟通！", shop.Raise("userinfo.item.uplevel", new { openid = "guest" }));
        }

        [Fact]
        public void PaymentCallbackOnlyWhileNotPaid()
        {
            var shop = new Shop(Shop.Orders);
            // The callback finds order 901 by its online_order P901, then sets the comment to the
            // callback-success text and grounddtype to 2.
            shop.Call("goods.order.states.edit", new { outTradeNo = "P901" });
            Assert.Equal("回调成功！", shop.Row("SELECT comment FROM u_retail WHERE id = 901").GetString("comment"));
            Assert.Equal(2, shop.Row("SELECT grounddtype FROM u_retail WHERE id = 901").GetInt32("grounddtype"));
            // Once the comment has moved on, a repeated callback leaves it untouched.
            shop.Execute("UPDATE u_retail SET comment = '已发货' WHERE id = 901");
            shop.Call("goods.order.states.edit", new { outTradeNo = "P901" });
            Assert.Equal("已发货", shop.Row("SELECT comment FROM u_retail WHERE id = 901").GetString("comment"));
        }

        [Fact]
        public void UnknownUserAndEmptyParameters()
        {
            var shop = new Shop();
            // nobody has no vip_user row, so both the cart and order calls stop at the login
            // check, even with a valid logistics id.
            Assert.Equal("用户未登陆，请先登陆！", shop.Raise("goods.cart.item.add", new { openid = "nobody", style_id = "201", color_id = "301", size_id = "401", nums = 1 }));
            Assert.Equal("用户未登陆，请先登陆！", shop.Raise("goods.order.item.add", NewOrder("nobody", "702", "201/301/401", 1000)));
            // Blank values count as empty: an empty openid and a name of one space are both
            // refused. Logistics id 1 does not exist, and a request without arr_sub is refused as
            // buying nothing.
            Assert.Equal("微信唯一标识不能为空！", shop.Raise("goods.order.item.get", new { openid = "" }));
            Assert.Equal("收货人不能为空！", shop.Raise("logistics.item.add", new { openid = "guest", name = " " }));
            Assert.Equal("收货信息不存在！", shop.Raise("goods.order.item.add", NewOrder("guest", "1", "201/301/401", 1000)));
            Assert.Equal("购买商品为空！", shop.Raise("goods.order.item.add", new { openid = "guest", online_order = "P1", logistics_id = "702" }));
        }
    }
}
