/*
 * xUnit facts, one per gateway API name. Each starts from a new Shop, optionally seeded with extra
 * INSERT statements or the shared Shop.Orders text, and asserts on what Data or Call returns, on
 * the message Raise returns, or on a row read back with Row. The tests assume every Shop starts
 * from the same seed: DeleteAddress removes address 701, which DefaultAddress still expects. In
 * that seed, openid vip is user 101 with VIP prices and guest is user 102.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace GARLAVEX.WeiXin.Tests
{
    /// <summary>
    /// 每个接口一个测试
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void HomeImages()
        {
            var data = new Shop().Data("home.image.item.get", new { group_name = "home" });
            Assert.Equal("/h1.png", (String)data.Single()["image_url"]);
        }

        [Fact]
        public void HomeImageLink()
        {
            Assert.Equal("/pages/a", (String)new Shop().Data("home.image.link.get", new { id = "801" })[0]["link_url"]);
        }

        /// <summary>
        /// Type images are expected to come back with a host prefix, while home images above keep
        /// their stored path.
        /// </summary>
        [Fact]
        public void GoodsTypes()
        {
            var data = new Shop().Data("goods.type.item.get", new { group_name = "home" });
            Assert.Equal("办公桌", (String)data.Single()["type_name"]);
            Assert.Equal("http://localhost:8080/t.png", (String)data[0]["image_url"]);
        }

        /// <summary>
        /// Only style 202 matches the keyword, the total is one row, and the request's datetime
        /// value is expected back in MessageInfo.
        /// </summary>
        [Fact]
        public void GoodsSearch()
        {
            var result = new Shop().Call("goods.search.item.get", new { keyword = "职员", pageindex = 1, datetime = "t1" });
            Assert.Equal("202", (String)Newtonsoft.Json.Linq.JToken.Parse(result.Data).Single()["id"]);
            Assert.Equal(1, result.RecordCount);
            Assert.Equal("t1", result.MessageInfo);
        }

        /// <summary>
        /// Type 11 lists 201 then 202 in styleid order. For the VIP user, s_price takes the
        /// vip_price branch, 800 here.
        /// </summary>
        [Fact]
        public void GoodsOfType()
        {
            var data = new Shop().Data("goods.type.sub.get", new { type_id = "11", pageindex = 1, openid = "vip" });
            Assert.Equal(new[] { "201", "202" }, data.Select(q => (String)q["id"]));
            Assert.Equal(800m, (Decimal)data[0]["s_price"]);
            Assert.True((Boolean)data[0]["isVip"]);
        }

        /// <summary>
        /// The inserted favourite of user 102 for style 201 is what makes iscollect true for guest.
        /// Style 202 is the only other style of its type.
        /// </summary>
        [Fact]
        public void GoodsDetail()
        {
            var data = new Shop("INSERT INTO u_conllect (id, vipuser_id, style_id) VALUES (1, 102, 201);").Data("goods.sub.get", new { id = "201", openid = "guest" });
            Assert.Equal("行政办公桌", (String)data["Main_Data"]["s_name"]);
            Assert.True((Boolean)data["Main_Data"]["iscollect"]);
            Assert.Single(data["Sub_Color"]);
            Assert.Equal(2, data["Sub_Size"].Count());
            Assert.Equal(2, data["Sub_Price"].Count());
            Assert.Equal("202", (String)data["Sub_Assort"].Single()["id"]);
        }

        [Fact]
        public void DefaultAddress()
        {
            Assert.Equal("701", (String)new Shop().Data("logistics.default.item.get", new { openid = "vip" })["id"]);
        }

        /// <summary>
        /// Address 700 is not a default, so 701, the default, must sort ahead of it.
        /// </summary>
        [Fact]
        public void Addresses()
        {
            var shop = new Shop("INSERT INTO b_logistics (id, vipuser_id, name, param_default) VALUES (700, 101, '王', 0);");
            Assert.Equal(new[] { "701", "700" }, shop.Data("logistics.item.get", new { openid = "vip" }).Select(q => (String)q["id"]));
        }

        /// <summary>
        /// Adding a new default address must clear param_default on the user's earlier default 701,
        /// leaving one default.
        /// </summary>
        [Fact]
        public void AddAddress()
        {
            var shop = new Shop();
            shop.Call("logistics.item.add", new { openid = "vip", name = "王", st_mobtel = "137", st_area = "杭州", st_address = "西湖路1号", param_default = true });
            Assert.True(shop.Row("SELECT param_default FROM b_logistics WHERE st_address = '西湖路1号'").GetBoolean("param_default"));
            Assert.False(shop.Row("SELECT param_default FROM b_logistics WHERE id = 701").GetBoolean("param_default"));
        }

        [Fact]
        public void SaveAddress()
        {
            var shop = new Shop();
            shop.Call("logistics.item.save", new { id = "702", name = "李", st_mobtel = "130", st_area = "北京", st_address = "长安街2号" });
            Assert.Equal("长安街2号", shop.Row("SELECT st_address FROM b_logistics WHERE id = 702").GetString("st_address"));
        }

        [Fact]
        public void DeleteAddress()
        {
            var shop = new Shop();
            shop.Call("logistics.item.del", new { id = "701" });
            Assert.True(shop.Row("SELECT id FROM b_logistics WHERE id = 701").IsEmpty());
        }

        /// <summary>
        /// Only order 901 is expected for the vip user, even with order 903 added. Its image path
        /// gains the host prefix.
        /// </summary>
        [Fact]
        public void Orders()
        {
            var data = new Shop(Shop.Orders + "INSERT INTO u_retail (id, sure, vipuser_id) VALUES (903, -99, 101);").Data("goods.order.item.get", new { openid = "vip", pageindex = 1 });
            Assert.Equal("901", (String)data.Single()["id"]);
            Assert.Equal("http://localhost:8080/d1.png", (String)data[0]["image_data"].Single()["image_url"]);
        }

        /// <summary>
        /// s_price 950 comes from the order line itself, not from the style's prices.
        /// </summary>
        [Fact]
        public void OrderLines()
        {
            var line = new Shop(Shop.Orders).Data("goods.order.sub.get", new { id = "901", openid = "vip" }).Single();
            Assert.Equal("黑色", (String)line["color_name"]);
            Assert.Equal("1.8米", (String)line["size_name"]);
            Assert.Equal(950m, (Decimal)line["s_price"]);
        }

        [Fact]
        public void Favourites()
        {
            var data = new Shop("INSERT INTO u_conllect (id, vipuser_id, style_id) VALUES (1, 101, 202);").Data("goods.conllect.item.get", new { openid = "vip", pageindex = 1 });
            Assert.Equal("职员办公桌", (String)data.Single()["s_name"]);
        }

        /// <summary>
        /// The first add stores style 202 for user 102. A second identical add must raise the
        /// duplicate message instead of inserting again.
        /// </summary>
        [Fact]
        public void AddFavourite()
        {
            var shop = new Shop();
            shop.Call("goods.conllect.item.add", new { openid = "guest", style_id = "202" });
            Assert.Equal("202", shop.Row("SELECT style_id FROM u_conllect WHERE vipuser_id = 102").GetString("style_id"));
            Assert.Equal("当前商品已存在收藏列表中！", shop.Raise("goods.conllect.item.add", new { openid = "guest", style_id = "202" }));
        }

        /// <summary>
        /// ids arrive as an array of objects with one id each, and both favourites must be gone
        /// afterwards.
        /// </summary>
        [Fact]
        public void DeleteFavourites()
        {
            var shop = new Shop("INSERT INTO u_conllect (id, vipuser_id, style_id) VALUES (1, 101, 201), (2, 101, 202);");
            shop.Call("goods.conllect.item.del", new { ids = new[] { new { id = "1" }, new { id = "2" } } });
            Assert.True(shop.Row("SELECT id FROM u_conllect").IsEmpty());
        }

        [Fact]
        public void Cart()
        {
            var line = new Shop(Shop.Orders).Data("goods.cart.item.get", new { openid = "guest" }).Single();
            Assert.Equal("921", (String)line["id"]);
            Assert.Equal("1.4米", (String)line["size_name"]);
            Assert.Equal("0", (String)line["isVip"]);
        }

        /// <summary>
        /// Call's Data is the new cart order's id. That order is kept with states -99 and spsums
        /// 2000, which is 2 pieces at 1000.
        /// </summary>
        [Fact]
        public void AddToCart()
        {
            var shop = new Shop();
            String id = shop.Call("goods.cart.item.add", new { openid = "guest", style_id = "201", color_id = "301", size_id = "401", nums = 2 }).Data;
            Assert.Equal(-99, shop.Row("SELECT states FROM u_retail WHERE id = @id", new { id }).GetInt32("states"));
            Assert.Equal(2000m, shop.Row("SELECT spsums FROM u_retail WHERE id = @id", new { id }).GetDecimal("spsums"));
        }

        [Fact]
        public void EditCart()
        {
            var shop = new Shop(Shop.Orders);
            shop.Call("goods.cart.item.edit", new { id = "921", nums = 3 });
            Assert.Equal(3000m, shop.Row("SELECT spsums FROM u_retail WHERE id = 902").GetDecimal("spsums"));
        }

        [Fact]
        public void DeleteFromCart()
        {
            var shop = new Shop(Shop.Orders);
            shop.Call("goods.cart.item.del", new { ids = new[] { new { id = "921" } } });
            Assert.True(shop.Row("SELECT id FROM u_retailsub WHERE id = 921").IsEmpty());
        }

        /// <summary>
        /// Needs the pdftotext tool on the PATH. MessageInfo is the PDF's file name under pdf_files
        /// and Data its address. The text must show the order code, the style name and the totals 3
        /// × 1000 = 3000.
        /// </summary>
        [Fact]
        public void CartPdf()
        {
            var result = new Shop(Shop.Orders).Call("goods.cart.pdf.get", new { openid = "guest", arr_sub = new[] { new { id = "921", s_name = "行政办公桌", color_name = "黑色", size_name = "1.4米", nums = 3, s_price = 1000, image_url = "" } } });
            Assert.Equal("http://localhost:8080/pdf/" + result.MessageInfo, result.Data);
            Process pdftotext = Process.Start(new ProcessStartInfo("pdftotext", "pdf_files/" + result.MessageInfo + " -") { RedirectStandardOutput = true, UseShellExecute = false });
            String text = pdftotext.StandardOutput.ReadToEnd();
            Assert.Contains("单号: 202601010002", text);
            Assert.Contains("行政办公桌", text);
            Assert.Contains("总数量:3 总金额:3000 实付金额:3000", text);
        }

        [Fact]
        public void VipLeaflet()
        {
            var data = new Shop().Data("vip.leaflet.item.get", new { });
            Assert.Equal(5, data["vip_card_comment"].Count());
            Assert.Equal("http://localhost:8080/UploadFiles/Vip/vip_buy.png", (String)data["vip_buy_image_url"]);
        }

        [Fact]
        public void CustomLeaflet()
        {
            var data = new Shop().Data("custom.leaflet.item.get", new { });
            Assert.Equal(new[] { "演示项目一", "演示项目二" }, data["data_reveal"].Select(q => (String)q["name"]));
            Assert.Equal(3, data["data_reveal"][1]["image_data2"].Count());
        }

        /// <summary>
        /// spsums 1080 is stored as sent, and take_address is copied from the seeded address 702.
        /// </summary>
        [Fact]
        public void PlaceOrder()
        {
            var shop = new Shop();
            String id = shop.Call("goods.order.item.add", new { openid = "guest", online_order = "P1", logistics_id = "702", dtype = "new", spsums = 1080, arr_sub = new[] { new { style_id = "201", sel_color = new { id = "301" }, sel_size = new { id = "402" }, nums = 1 } } }).Data;
            var order = shop.Row("SELECT sure, spsums, take_address FROM u_retail WHERE id = @id", new { id });
            Assert.Equal(1, order.GetInt32("sure"));
            Assert.Equal(1080m, order.GetDecimal("spsums"));
            Assert.Equal("长安街1号", order.GetString("take_address"));
        }

        /// <summary>
        /// Confirming payment of order 901 is expected to set grounddtype 2 and sel_isvip 1.
        /// </summary>
        [Fact]
        public void ConfirmPayment()
        {
            var shop = new Shop(Shop.Orders);
            shop.Call("goods.order.states.edit", new { id = "901" });
            var order = shop.Row("SELECT grounddtype, sel_isvip FROM u_retail WHERE id = 901");
            Assert.Equal(2, order.GetInt32("grounddtype"));
            Assert.Equal(1, order.GetInt32("sel_isvip"));
        }

        [Fact]
        public void DeleteOrder()
        {
            var shop = new Shop(Shop.Orders);
            shop.Call("goods.order.item.del", new { id = "902" });
            Assert.True(shop.Row("SELECT id FROM u_retail WHERE id = 902").IsEmpty());
        }

        [Fact]
        public void EditUser()
        {
            var shop = new Shop();
            shop.Call("userinfo.item.edit", new { openid = "guest", name = "李四", st_sex = "男", st_email = "li@example.com" });
            Assert.Equal("li@example.com", shop.Row("SELECT st_email FROM vip_user WHERE id = 102").GetString("st_email"));
        }

        /// <summary>
        /// Guest first gets one confirmed order with a line of 2 × 1000. The request must then add
        /// a vip_user_up row with states 0.
        /// </summary>
        [Fact]
        public void ApplyForVip()
        {
            var shop = new Shop("INSERT INTO u_retail (id, sure, vipuser_id) VALUES (1, 1, 102); INSERT INTO u_retailsub (id, code, nums, s_price) VALUES (2, 1, 2, 1000);");
            shop.Call("userinfo.item.uplevel", new { openid = "guest" });
            Assert.Equal(0, shop.Row("SELECT states FROM vip_user_up WHERE vipuser_id = 102").GetInt32("states"));
        }

        /// <summary>
        /// Confirming delivery of order 901 must set appsure to 4.
        /// </summary>
        [Fact]
        public void ConfirmDelivery()
        {
            var shop = new Shop(Shop.Orders);
            shop.Call("goodsget.item.enter", new { openid = "vip", id = "901" });
            Assert.Equal(4, shop.Row("SELECT appsure FROM u_retail WHERE id = 901").GetInt32("appsure"));
        }

        /// <summary>
        /// rebate_rate must come back as an Int32, 5.
        /// </summary>
        [Fact]
        public void ParamField()
        {
            Assert.Equal(5, (Int32)new Shop().Data("param.field.item.get", new { })["rebate_rate"]);
        }
    }
}
