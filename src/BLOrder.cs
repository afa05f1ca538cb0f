/*
 * Serves a mini-program storefront over one database connection per call. Each public method is an
 * API entry point that reads request parameters through self.Get, queries either directly or
 * through DAOrder, prefixes stored relative image paths with the configured file_url, and returns
 * JSON in a CloudDataEntity. A cart is a u_retail header row whose id is the code value of its
 * u_retailsub lines, and adding to the cart, editing it and placing an order all recompute the
 * header totals from those lines. Users are found by WeChat openid in vip_user and count as VIP
 * when the joined vip_type is named 设计师, which switches the lines they buy to VIP prices. Ordering
 * compares the client's prices, quantities and fee-inclusive total with server values inside a
 * transaction, and a separate method draws a cart or an order as an A4 PDF.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using GARLAVEX.WeiXin.DataAccess;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.Class;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.IO;
using System.Net;

namespace GARLAVEX.WeiXin.BusinessLogic
{
    /// <summary>
    /// 订单管理业务逻辑
    /// </summary>
    public class BLOrder : BaseBusiness
    {
        /// <summary>
        /// 获取首页图片地址
        /// </summary>
        [ApiAttr("business.weixin.home.image.item.get", "首页轮播图片")]
        public CloudDataEntity GetHomeImageUrl()
        {
            // Returns the carousel image rows for the requested group_name exactly as DAOrder
            // produces them. Unlike the other list methods, it does not add the file_url prefix
            // here.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                DAOrder daorder = new DAOrder();

                String group_name = self.Get("group_name").Value;

                // group_name is passed through unchecked, so an empty value reaches DAOrder
                // unchanged.
                DbArray data = daorder.GetHomeImageUrl(dbbase, group_name);
                result.Data = JsonHelper.ModelToJson(data);
            }

            return result;
        }

        /// <summary>
        /// 获取首页图片链接
        /// </summary>
        [ApiAttr("business.weixin.home.image.link.get", "首页轮播图片链接")]
        public CloudDataEntity GetHomeImageUrlLink()
        {
            // Looks up the link rows for one carousel image by its id and serialises them with no
            // post-processing.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                DAOrder daorder = new DAOrder();

                String id = self.Get("id").Value;

                DbArray data = daorder.GetHomeImageUrlLink(dbbase, id);
                result.Data = JsonHelper.ModelToJson(data);
            }

            return result;
        }

        /// <summary>
        /// 获取商品种类信息
        /// </summary>
        [ApiAttr("business.weixin.goods.type.item.get", "获取商品种类")]
        public CloudDataEntity GetGoodsTypeInfo()
        {
            // Lists product categories for a group and turns each stored relative image_url into a
            // full address.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                DAOrder daorder = new DAOrder();

                String file_url = ConfigHelper.GetValue("file_url");
                String group_name = self.Get("group_name").Value;

                DbArray data = daorder.GetGoodsTypeInfo(dbbase, group_name);
                foreach (DbObject item in data)
                {
                    // Prefixes the configured host onto the stored path, so a path such as
                    // /UploadFiles/a.png becomes file_url + /UploadFiles/a.png. The stored value
                    // must therefore start with its own slash.
                    item.Set("image_url", file_url + item.GetString("image_url"));
                }

                result.Data = JsonHelper.ModelToJson(data);
            }

            return result;
        }

        /// <summary>
        /// 获取关键字搜索商品信息
        /// </summary>
        [ApiAttr("business.weixin.goods.search.item.get", "模糊获取搜索商品数据")]
        public CloudDataEntity GetGoodsSearchInfo()
        {
            // Runs a paged keyword search through DAOrder with the whole request parameter set,
            // then rewrites the image paths of the returned rows only.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                DAOrder daorder = new DAOrder();
                DbPageTable paging = new DbPageTable();

                String datetime = self.Get("datetime").Value;
                String file_url = ConfigHelper.GetValue("file_url");

                // The page size is fixed at 20 rows here, and the same constant feeds the
                // page-count formula below, so both must change together.
                Int32 PageSize = 20; //系统默认分页行数

                Int32 pageindex = self.Get("pageindex").ToInt32();

                paging.PageIndex = pageindex;
                paging.PageSize = PageSize;
                // DAOrder returns the paging object it receives or a replacement, and the result
                // is reassigned so that Data and RecordCount come from the query.
                paging = daorder.GetGoodsSearchInfo(dbbase, paging, self.Params);
                foreach (DbObject item in paging.Data)
                {
                    item.Set("image_url", file_url + item.GetString("image_url"));
                }

                result.Data = paging.ToJson();
                // Ceiling division turns a row count into a page count. For example, 41 rows gives
                // (41 + 19) / 20 = 3, 40 rows gives 2, and 0 rows gives 0.
                result.RecordCount = (paging.RecordCount + PageSize - 1) / PageSize;

                // The caller's datetime parameter is echoed back unchanged in MessageInfo, so a
                // response can be matched to the request that produced it.
                result.MessageInfo = datetime;
            }

            return result;
        }

        /// <summary>
        /// 获取单一种类商品信息
        /// </summary>
        [ApiAttr("business.weixin.goods.type.sub.get", "获取类别商品数据")]
        public CloudDataEntity GetGoodsTypeSubInfo()
        {
            // Pages through the products of one category. Prices depend on whether the caller is a
            // VIP, so the user flag is resolved first and handed to DAOrder and to every row.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                DAOrder daorder = new DAOrder();
                DbPageTable paging = new DbPageTable();

                String openid = self.Get("openid").Value; //微信openid唯一标识

                DbObject userinfo = new DbObject();
                // With no openid the caller is treated as a non-VIP guest, using a hand-built
                // object that has only isVip = 0. Otherwise the first vip_user row for the openid
                // gives isVip 1 when its vip_type name is 设计师 and 0 for any other name.
                if (openid == "")
                {
                    userinfo.Add("isVip", 0);
                }
                else
                {
                    userinfo = dbbase.QueryItem(@"
SELECT TOP 1 CASE WHEN ISNULL(b.name,'') = '设计师' THEN 1 ELSE 0 END AS isVip
FROM vip_user AS a
INNER JOIN dbo.vip_type AS b ON a.viptype_id = b.id
WHERE a.weixin_openid =  @openid", new { openid = openid });
                }

                String file_url = ConfigHelper.GetValue("file_url");

                Int32 PageSize = 20; //系统默认分页行数

                Int32 pageindex = self.Get("pageindex").ToInt32();

                paging.PageIndex = pageindex;
                paging.PageSize = PageSize;
                // userinfo goes to the data-access query alongside the raw parameters, so that
                // query can choose between VIP and retail price columns.
                paging = daorder.GetGoodsTypeSubInfo(dbbase, paging, userinfo, self.Params);
                foreach (DbObject item in paging.Data)
                {
                    // Each row receives a real boolean. The SQL yields 1 or 0, and only 1 maps to
                    // true.
                    item.Set("isVip", userinfo.GetInt32("isVip") == 1);
                    item.Set("image_url", file_url + item.GetString("image_url"));
                    // graphic is another relative path stored per product and gets the same host
                    // prefix as image_url.
                    item.Set("graphic", file_url + item.GetString("graphic"));
                }

                result.Data = paging.ToJson();
                result.RecordCount = (paging.RecordCount + PageSize - 1) / PageSize;
            }

            return result;
        }

        /// <summary>
        /// 获取商品明细信息
        /// </summary>
        [ApiAttr("business.weixin.goods.sub.get", "获取类别商品明细数据")]
        public CloudDataEntity GetGoodsSubInfo()
        {
            // Builds the product detail page as a single JSON object. Main_Data holds the product,
            // and the Sub_ arrays hold its colours, sizes, per-SKU prices, gallery images and
            // related products.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                DAOrder daorder = new DAOrder();

                String openid = self.Get("openid").Value; //微信openid唯一标识

                DbObject userinfo = new DbObject();
                if (openid == "")
                {
                    userinfo.Add("isVip", 0);
                }
                else
                {
                    // This lookup also selects vipuser_id, because the favourite check below needs
                    // the user's row id and not only the VIP flag.
                    userinfo = dbbase.QueryItem(@"
SELECT TOP 1 a.id AS vipuser_id,CASE WHEN ISNULL(b.name,'') = '设计师' THEN 1 ELSE 0 END AS isVip
FROM vip_user AS a
INNER JOIN dbo.vip_type AS b ON a.viptype_id = b.id
WHERE a.weixin_openid =  @openid", new { openid = openid });
                }

                String file_url = ConfigHelper.GetValue("file_url");

                // The main product row comes from DAOrder and is keyed by the style id. Its id
                // field is reused below to check favourites and to load the SKU prices.
                DbObject data = daorder.GetGoodsSubInfo(dbbase, userinfo, self.Params);
                // iscollect is set to false first, so the field is always present even when the
                // existence check finds no u_conllect row.
                data.Set("iscollect", false);
                Boolean iscollect = dbbase.ExistsSql("SELECT TOP 1 1 FROM u_conllect WHERE vipuser_id = @vipuser_id AND style_id = @style_id", new { vipuser_id = userinfo.GetString("vipuser_id"), style_id = data.GetString("id") });
                if (iscollect)
                {
                    data.Set("iscollect", true);
                }
                // Only VIP users get the extra VIP label and 出厂裸价 remark fields. Both branches
                // still set isVip, so the client can rely on that key.
                if (userinfo.GetInt32("isVip") == 1)
                {
                    data.Set("isVip", userinfo.GetInt32("isVip") == 1);
                    data.Set("vip_descrip", "VIP");
                    data.Set("vip_remark", "出厂裸价");
                }
                else
                {
                    data.Set("isVip", userinfo.GetInt32("isVip") == 1);
                }
                // The retail label fields are fixed strings added for every user.
                data.Set("x_descrip", "零售价");
                data.Set("x_remark", "零售价");
                data.Set("image_url", file_url + data.GetString("image_url"));
                data.Set("graphic", file_url + data.GetString("graphic"));

                DbArray data_sub_color = daorder.GetGoodsColorSubInfo(dbbase, self.Params);
                foreach (DbObject item in data_sub_color)
                {
                    item.Set("image_url", file_url + item.GetString("image_url"));
                }

                DbArray data_sub_size = daorder.GetGoodsSizeSubInfo(dbbase, self.Params);

                // Loads one row per b_clothing SKU of this style, with base prices taken from
                // b_style. discount is cast to 1 and s_price equals x_price, and the VIP columns
                // follow the same pattern. Ids are cast to VARCHAR so they serialise as strings.
                DbArray data_sub_Price = dbbase.Query(@"
SELECT a.id,
       CAST(a.style_id AS VARCHAR(50)) AS style_id,b.styleid,b.s_name AS style_name,
       CAST(a.color_id AS VARCHAR(50)) AS color_id,
       CAST(a.size_id AS VARCHAR(50)) AS size_id,
       b.image_url,
       b.x_price,CAST(1 AS NUMERIC(18, 6)) AS discount,b.x_price AS s_price,
       b.vip_price,CAST(1 AS NUMERIC(18, 6)) AS vip_discount,b.vip_price AS vip_s_price
FROM b_clothing AS a
INNER JOIN b_style AS b ON a.style_id = b.id 
WHERE a.style_id = @style_id", new { style_id = data.GetString("id") });
                
                // For each SKU, a stored retail price record replaces the base price triple and
                // the VIP triple when BLStyleRetailPriceDomain reports that one exists. Without
                // such a record, the style's base prices from the query stay.
                foreach (DbObject item in data_sub_Price)
                {
                    BLStyleRetailPriceDomain price = new BLStyleRetailPriceDomain(dbbase, item.GetString("id"));
                    StyleRetailPrice price_exists = price.GetPrice();
                    if (price_exists.exists)
                    {
                        item.Set("x_price", price_exists.x_price);
                        item.Set("discount", price_exists.discount);
                        item.Set("s_price", price_exists.s_price);

                        item.Set("vip_price", price_exists.vip_price);
                        item.Set("vip_discount", price_exists.vip_discount);
                        item.Set("vip_s_price", price_exists.vip_s_price);
                    }
                }

                // Gallery images and related-category products come from DAOrder. Each row's
                // image_url gets the same host prefix.
                DbArray data_sub_Image = daorder.GetGoodsImageSubInfo(dbbase, self.Params);
                foreach (var item in data_sub_Image)
                {
                    item.Set("image_url", file_url + item.GetString("image_url"));
                }

                DbArray data_sub_Assort = daorder.GetGoodsTypeAssortInfo(dbbase, self.Params);
                foreach (var item in data_sub_Assort)
                {
                    item.Set("image_url", file_url + item.GetString("image_url"));
                }

                // Sub_Size is the only array returned without any path rewriting.
                DbObject json = new DbObject();
                json.Add("Main_Data", data);
                json.Add("Sub_Color", data_sub_color);
                json.Add("Sub_Size", data_sub_size);
                json.Add("Sub_Price", data_sub_Price);
                json.Add("Sub_Image", data_sub_Image);
                json.Add("Sub_Assort", data_sub_Assort);

                result.Data = JsonHelper.ModelToJson(json);
            }

            return result;
        }

        /// <summary>
        /// 获取物流地址信息（默认地址）
        /// </summary>
        [ApiAttr("business.weixin.logistics.default.item.get", "获取物流地址数据默认地址")]
        public CloudDataEntity GetLogisticsInfoDefault()
        {
            // Returns the user's default shipping address. The openid must be non-empty and must
            // match a vip_user row before the address lookup runs.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                String openid = self.Get("openid").Value; //微信openid唯一标识

                self.CheckStringParams("微信唯一标识", openid);

                DbObject UserInfo = dbbase.QueryItem(@"SELECT TOP 1 id FROM dbo.vip_user AS a WHERE a.weixin_openid = @openid", new { openid = openid });

                if (UserInfo.Count == 0)
                {
                    self.ShowRaiseMessage("用户未登陆，请先登陆！");
                }

                // Only rows flagged param_default = 1 qualify. If several carry the flag, the most
                // recently created row (cr_date DESC) is returned.
                result.Data = JsonHelper.ModelToJson(dbbase.QueryItem(@"
SELECT TOP 1 CAST(a.id AS VARCHAR(30)) AS id,name,a.st_mobtel,a.st_area,a.st_address,a.st_lable,a.param_default 
FROM dbo.b_logistics AS a
WHERE a.vipuser_id = @vipuser_id AND a.param_default = 1
ORDER BY a.param_default DESC,a.cr_date DESC",
                    new { vipuser_id = UserInfo.GetString("id") }));
            }

            return result;
        }

        /// <summary>
        /// 获取物流地址信息
        /// </summary>
        [ApiAttr("business.weixin.logistics.item.get", "获取物流地址数据")]
        public CloudDataEntity GetLogisticsInfo()
        {
            // Returns every shipping address for the openid, as built by DAOrder.GetLogisticsInfo.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                DAOrder daorder = new DAOrder();

                String openid = self.Get("openid").Value; //微信openid唯一标识

                self.CheckStringParams("微信唯一标识", openid);

                result.Data = JsonHelper.ModelToJson(daorder.GetLogisticsInfo(dbbase, openid));
            }

            return result;
        }

        /// <summary>
        /// 添加物流地址信息
        /// </summary>
        [ApiAttr("business.weixin.logistics.item.add", "添加物流地址数据")]
        public CloudDataEntity AddLogisticsInfo()
        {
            // Creates a shipping address for the user identified by openid, optionally making it
            // the default.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                DAOrder daorder = new DAOrder();

                String openid = self.Get("openid").Value; //微信openid唯一标识

                self.CheckStringParams("微信唯一标识", openid);

                DbObject UserInfo = dbbase.QueryItem(@"SELECT TOP 1 id FROM dbo.vip_user AS a WHERE a.weixin_openid = @openid", new { openid = openid });

                if (UserInfo.Count == 0)
                {
                    self.ShowRaiseMessage("用户未登陆，请先登陆！");
                }

                // When the new address is to be the default, all of the user's existing addresses
                // are cleared to param_default = 0 first, so the inserted row is the only default.
                // This clearing runs before the required-field checks below.
                if (self.Get("param_default").ToBool())
                {
                    dbbase.Execute("UPDATE dbo.b_logistics SET param_default = 0 WHERE vipuser_id = @vipuser_id", new { vipuser_id = UserInfo.GetString("id") });
                }

                // The receiver name, mobile, area and detail address must each be non-blank. The
                // label field st_lable is optional.
                if (string.IsNullOrWhiteSpace(self.Get("name").Value))
                {
                    self.ShowRaiseMessage("收货人不能为空！");
                }
                if (string.IsNullOrWhiteSpace(self.Get("st_mobtel").Value))
                {
                    self.ShowRaiseMessage("收货手机号不能为空！");
                }
                if (string.IsNullOrWhiteSpace(self.Get("st_area").Value))
                {
                    self.ShowRaiseMessage("收货地区不能为空！");
                }
                if (string.IsNullOrWhiteSpace(self.Get("st_address").Value))
                {
                    self.ShowRaiseMessage("收货地址不能为空！");
                }

                // The row id comes from self.NewId, and the owner is the vip_user id found above,
                // not the openid.
                var data = new
                {
                    id = self.NewId,
                    vipuser_id = UserInfo.GetString("id"),
                    name = self.Get("name").Value,                  //收货人
                    st_mobtel = self.Get("st_mobtel").Value,        //收货手机号
                    st_area = self.Get("st_area").Value,            //收货地区
                    st_address = self.Get("st_address").Value,      //收货地址
                    st_lable = self.Get("st_lable").Value,          //公司地址、其他地址、家
                    param_default = self.Get("param_default").ToBool(),
                    cr_date = self.GetDate,
                    cr_name = "用户添加"
                };

                daorder.AddLogisticsInfo(dbbase, data);
            }

            return result;
        }

        /// <summary>
        /// 修改物流地址信息
        /// </summary>
        [ApiAttr("business.weixin.logistics.item.save", "保存物流地址数据")]
        public CloudDataEntity SaveLogisticsInfo()
        {
            // Updates an existing address chosen by its id. The owning user is read from the
            // address row itself rather than from an openid.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                DAOrder daorder = new DAOrder();

                String id = self.Get("id").Value;

                self.CheckStringParams("物流地址编号为空！", id);

                // The owner lookup uses b_logistics.vipuser_id. An unknown address id therefore
                // fails here with the login message.
                DbObject UserInfo = dbbase.QueryItem(@"SELECT TOP 1 vipuser_id FROM dbo.b_logistics AS a WHERE a.id = @id", new { id = id });

                if (UserInfo.Count == 0)
                {
                    self.ShowRaiseMessage("用户未登陆，请先登陆！");
                }

                // Applies the same rule as on add: choosing this address as default first clears
                // the flag on every address of the same owner, and the update below then sets it
                // on this row.
                if (self.Get("param_default").ToBool())
                {
                    dbbase.Execute("UPDATE dbo.b_logistics SET param_default = 0 WHERE vipuser_id = @vipuser_id", new { vipuser_id = UserInfo.GetString("vipuser_id") });
                }

                if (string.IsNullOrWhiteSpace(self.Get("st_mobtel").Value))
                {
                    self.ShowRaiseMessage("收货手机号不能为空！");
                }
                if (string.IsNullOrWhiteSpace(self.Get("st_area").Value))
                {
                    self.ShowRaiseMessage("收货地区不能为空！");
                }
                if (string.IsNullOrWhiteSpace(self.Get("st_address").Value))
                {
                    self.ShowRaiseMessage("收货地址不能为空！");
                }

                // The update payload carries in_date and in_name instead of cr_date and cr_name,
                // so the creation audit fields are left as they were.
                var data = new
                {
                    name = self.Get("name").Value,                 //收货人
                    st_mobtel = self.Get("st_mobtel").Value,        //收货手机号
                    st_area = self.Get("st_area").Value,            //收货地区
                    st_address = self.Get("st_address").Value,      //收货地址
                    st_lable = self.Get("st_lable").Value,          //公司地址、其他地址、家
                    param_default = self.Get("param_default").ToBool(),
                    in_date = self.GetDate,
                    in_name = "用户添加"
                };

                daorder.SaveLogisticsInfo(dbbase, data, new { id = id });
            }

            return result;
        }

        /// <summary>
        /// 删除物流地址信息
        /// </summary>
        [ApiAttr("business.weixin.logistics.item.del", "删除物流地址数据")]
        public CloudDataEntity DeleteLogisticsInfo()
        {
            // Deletes one address by id through DAOrder. No owner or default check is made here.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                DAOrder daorder = new DAOrder();

                String id = self.Get("id").Value;

                self.CheckStringParams("物流地址编号为空！", id);

                daorder.DeleteLogisticsInfo(dbbase, id);
            }

            return result;
        }

        /// <summary>
        /// 获取商品订单信息
        /// </summary>
        [ApiAttr("business.weixin.goods.order.item.get", "获取商品销售订单数据")]
        public CloudDataEntity GetGoodsOrderInfo()
        {
            // Pages through the signed-in user's orders and attaches each order's product images.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                DAOrder daorder = new DAOrder();
                DbPageTable paging = new DbPageTable();

                String openid = self.Get("openid").Value; //微信openid唯一标识

                self.CheckStringParams("微信唯一标识", openid);

                DbObject UserInfo = dbbase.QueryItem(@"SELECT TOP 1 id FROM dbo.vip_user AS a WHERE a.weixin_openid = @openid", new { openid = openid });

                if (UserInfo.Count == 0)
                {
                    self.ShowRaiseMessage("用户未登陆，请先登陆！");
                }

                String file_url = ConfigHelper.GetValue("file_url"); //图片域名

                Int32 PageSize = 20; //系统默认分页行数

                Int32 pageindex = self.Get("pageindex").ToInt32();

                paging.PageIndex = pageindex;
                paging.PageSize = PageSize;
                paging = daorder.GetGoodsOrderInfo(dbbase, paging, UserInfo, self.Params);

                //获取明细图片
                foreach (DbObject item in paging.Data)
                {
                    // The image query runs once for every order on the page, and each order then
                    // keeps only the image rows whose id equals its own id. The result is a lazy
                    // LINQ sequence that is only evaluated when the page is serialised.
                    DbArray Image_Data = daorder.GetGoodsOrderImageInfo(dbbase, file_url, UserInfo);
                    item.Set("image_data", Image_Data.Where(q => q.GetString("id") == item.GetString("id")));
                }

                result.Data = paging.ToJson();
                result.RecordCount = (paging.RecordCount + PageSize - 1) / PageSize;
            }

            return result;
        }

        /// <summary>
        /// 获取商品订单明细信息
        /// </summary>
        [ApiAttr("business.weixin.goods.order.sub.get", "获取商品销售订单明细数据")]
        public CloudDataEntity GetGoodsOrderSubInfo()
        {
            // Returns the line items of one order, with the user's VIP flag resolved from the
            // openid and copied onto every line.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                DAOrder daorder = new DAOrder();

                String id = self.Get("id").Value; //订单单号

                self.CheckStringParams("单号", id);

                String openid = self.Get("openid").Value; //微信openid唯一标识

                self.CheckStringParams("微信唯一标识", openid);

                DbObject userinfo = dbbase.QueryItem(@"
SELECT TOP 1 a.id,a.viptype_id,CASE WHEN ISNULL(b.name,'') = '设计师' THEN 1 ELSE 0 END AS isVip
FROM vip_user AS a
INNER JOIN dbo.vip_type AS b ON a.viptype_id = b.id
WHERE a.weixin_openid = @openid", new { openid = openid });

                String file_url = ConfigHelper.GetValue("file_url"); //图片域名

                DbArray data = daorder.GetGoodsOrderSubInfo(dbbase, id, userinfo);
                foreach (DbObject item in data)
                {
                    item.Set("image_url", file_url + item.GetString("image_url"));
                    // isVip is copied here as a string taken from the SQL 1 or 0, unlike the list
                    // methods, which store a boolean.
                    item.Set("isVip", userinfo.GetString("isVip"));
                }

                result.Data = JsonHelper.ModelToJson(data);
            }

            return result;
        }

        /// <summary>
        /// 获取商品收藏信息
        /// </summary>
        [ApiAttr("business.weixin.goods.conllect.item.get", "获取商品收藏数据")]
        public CloudDataEntity GetGoodsConllectInfo()
        {
            // Pages through the user's favourite products. The user row, with id and isVip, is
            // passed to DAOrder to choose which prices to show.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                DAOrder daorder = new DAOrder();
                DbPageTable paging = new DbPageTable();

                String openid = self.Get("openid").Value; //微信openid唯一标识

                self.CheckStringParams("微信唯一标识", openid);

                DbObject userinfo = dbbase.QueryItem(@"
SELECT TOP 1 a.id,CASE WHEN ISNULL(b.name,'') = '设计师' THEN 1 ELSE 0 END AS isVip
FROM vip_user AS a
INNER JOIN dbo.vip_type AS b ON a.viptype_id = b.id
WHERE a.weixin_openid =  @openid", new { openid = openid });

                String file_url = ConfigHelper.GetValue("file_url");

                Int32 PageSize = 20; //系统默认分页行数

                Int32 pageindex = self.Get("pageindex").ToInt32();

                paging.PageIndex = pageindex;
                paging.PageSize = PageSize;
                paging = daorder.GetGoodsConllectInfo(dbbase, paging, userinfo);
                foreach (DbObject item in paging.Data)
                {
                    item.Set("graphic", file_url + item.GetString("graphic"));
                    item.Set("image_url", file_url + item.GetString("image_url"));
                }

                result.Data = paging.ToJson();
                result.RecordCount = (paging.RecordCount + PageSize - 1) / PageSize;
            }

            return result;
        }

        /// <summary>
        /// 添加商品收藏信息
        /// </summary>
        [ApiAttr("business.weixin.goods.conllect.item.add", "添加商品收藏数据")]
        public CloudDataEntity AddGoodsConllectInfo()
        {
            // Adds one product to the user's favourites. The openid and style_id must be
            // non-empty, the user must exist, and the pair must not already be stored.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                String openid = self.Get("openid").Value; //微信openid唯一标识

                self.CheckStringParams("微信唯一标识", openid);

                String style_id = self.Get("style_id").Value; //商品编号

                self.CheckStringParams("商品编号", style_id);

                DbObject UserInfo = dbbase.QueryItem(@"SELECT TOP 1 id FROM dbo.vip_user AS a WHERE a.weixin_openid = @openid", new { openid = openid });

                if (UserInfo.Count == 0)
                {
                    self.ShowRaiseMessage("用户未登陆，请先登陆！");
                }

                String vipuser_id = UserInfo.GetString("id");

                // The duplicate check covers the vipuser_id and style_id pair, so the same product
                // is stored at most once per user through this path.
                Boolean iscollect = dbbase.ExistsSql("SELECT TOP 1 1 FROM u_conllect WHERE vipuser_id = @vipuser_id AND style_id = @style_id", new { vipuser_id = vipuser_id, style_id = style_id });

                if (iscollect)
                {
                    self.ShowRaiseMessage("当前商品已存在收藏列表中！");
                }

                DAOrder daorder = new DAOrder();

                // cr_name records self.UserName, the API session user, while vipuser_id records
                // the customer found by openid.
                var conllectInfo = new
                {
                    id = self.NewId,
                    vipuser_id = vipuser_id,
                    style_id = style_id,
                    cr_date = self.GetDate,
                    cr_name = self.UserName,
                };

                daorder.AddGoodsConllectInfo(dbbase, conllectInfo);
            }

            return result;
        }

        /// <summary>
        /// 删除商品收藏信息
        /// </summary>
        [ApiAttr("business.weixin.goods.conllect.item.del", "删除商品收藏数据")]
        public CloudDataEntity DeleteGoodsConllectInfo()
        {
            // Deletes several favourites in one call. ids is a JSON array of objects with an id
            // field.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                DAOrder daorder = new DAOrder();

                DbArray Data = JsonHelper.JsonToDbArray(self.Get("ids").Value);

                // Builds a quoted SQL list: each id is wrapped in single quotes, any embedded
                // quote is doubled, and a null id becomes an empty string. For example,
                // [{"id":"a"},{"id":"b'c"}] becomes 'a','b''c'.
                string v_id = string.Join(",", Data.Select(j => "'" + (j.GetString("id") ?? "").Replace("'", "''") + "'"));

                daorder.DeleteGoodsConllectInfo(dbbase, v_id);
            }

            return result;
        }

        /// <summary>
        /// 查询销售单购物车信息
        /// </summary>
        [ApiAttr("business.weixin.goods.cart.item.get", "查询销售单购物车数据")]
        public CloudDataEntity GetGoodsCartInfo()
        {
            // Returns the open cart lines of the user identified by openid, as the lines of the
            // user's u_retail row whose states is -99.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                DAOrder daorder = new DAOrder();

                String openid = self.Get("openid").Value; //微信openid唯一标识

                self.CheckStringParams("微信唯一标识", openid);

                String file_url = ConfigHelper.GetValue("file_url"); //图片域名

                // The literal openid "99" skips the user lookup and returns an empty JSON array.
                if (openid != "99")
                {
                    DbObject userinfo = dbbase.QueryItem(@"
SELECT TOP 1 a.id,a.viptype_id,CASE WHEN ISNULL(b.name,'') = '设计师' THEN 1 ELSE 0 END AS isVip
FROM vip_user AS a
INNER JOIN dbo.vip_type AS b ON a.viptype_id = b.id
WHERE a.weixin_openid = @openid", new { openid = openid });
                    // Joins each cart line to its SKU, style, colour and size. The user's VIP flag
                    // is placed into the SQL text as a constant column, so every row carries the
                    // same isVip value. Rows are ordered by style code, colour code, size
                    // showorder and then size code descending.
                    DbArray data = dbbase.Query(@"
SELECT CAST(a.id AS VARCHAR(40)) AS order_id,CAST(b.id AS VARCHAR(40)) AS id,
       b.x_price,b.discount,b.s_price,b.nums,
       CAST(d.id AS VARCHAR(40)) AS style_id,d.s_name,
       CAST(e.id AS VARCHAR(40)) AS color_id,e.colorid,e.color_name,
       CAST(f.id AS VARCHAR(40)) AS size_id,f.sizeid,f.size_name,
       d.sell_day,d.image_url,'" + userinfo.GetInt32("isVip") + @"' AS isVip
FROM dbo.u_retail AS a
INNER JOIN dbo.u_retailsub AS b ON a.id = b.code
INNER JOIN dbo.b_clothing AS c ON b.clothing_id = c.id
INNER JOIN dbo.b_style AS d ON c.style_id = d.id
INNER JOIN dbo.b_color AS e ON c.color_id = e.id
INNER JOIN dbo.b_size AS f ON c.size_id = f.id
WHERE a.vipuser_id = @vipuser_id AND a.states = -99
ORDER BY d.styleid,e.colorid,f.showorder,f.sizeid DESC",
new { vipuser_id = userinfo.GetString("id") });

                    foreach (DbObject item in data)
                    {
                        item.Set("image_url", file_url + item.GetString("image_url"));
                    }

                    result.Data = JsonHelper.ModelToJson(data);
                }
                else
                {
                    result.Data = JsonHelper.ModelToJson(new DbArray());
                }
            }

            return result;
        }

        /// <summary>
        /// 添加销售单购物车信息
        /// </summary>
        [ApiAttr("business.weixin.goods.cart.item.add", "加入购物车数据")]
        public CloudDataEntity AddGoodsCart()
        {
            // Adds a SKU to the user's cart. It finds or creates the cart header, then either
            // inserts a new line at the user's current price or raises the quantity of the
            // existing line, and finally recomputes the header totals.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                String openid = self.Get("openid").Value; //微信openid唯一标识

                self.CheckStringParams("微信唯一标识", openid);

                String style_id = self.Get("style_id").Value; //商品编号

                self.CheckStringParams("商品编号", style_id);

                String color_id = self.Get("color_id").Value; //颜色编号

                self.CheckStringParams("颜色编号", color_id);

                String size_id = self.Get("size_id").Value; //尺码编号

                self.CheckStringParams("尺码编号", size_id);

                DbObject userinfo = dbbase.QueryItem(@"
SELECT TOP 1 a.id,a.viptype_id,CASE WHEN ISNULL(b.name,'') = '设计师' THEN 1 ELSE 0 END AS isVip
FROM vip_user AS a
INNER JOIN dbo.vip_type AS b ON a.viptype_id = b.id
WHERE a.weixin_openid = @openid", new { openid = openid });

                if (userinfo.Count == 0)
                {
                    self.ShowRaiseMessage("用户未登陆，请先登陆！");
                }

                // The cart is found as the user's u_retail row with states = -99. When none
                // exists, a header is inserted with sure = -99 and a code produced by GetCode for
                // the new id.
                DbObject groundsale = dbbase.QueryItem("SELECT * FROM u_retail AS a WHERE a.vipuser_id = @vipuser_id AND a.states = -99", new { vipuser_id = userinfo.GetString("id") });

                if (groundsale.Count == 0) //添加购物车订单
                {
                    String id = self.NewId;
                    var ground = new
                    {
                        id = id,
                        sure = -99,
                        code = new GetCode().GetID(dbbase,"u_retail", id),
                        vipuser_id = userinfo.GetString("id"),
                        viptype_id = userinfo.GetString("viptype_id"),
                        sel_isvip = 0,
                        date_reg = self.GetDate,
                        cr_name = self.UserName,
                        cr_vipuser = openid
                    };

                    dbbase.Insert("u_retail", ground);
                    // The anonymous header is round-tripped through JSON into a DbObject, so the
                    // code below can read its id with GetString in the same way it would from a
                    // queried row.
                    groundsale = JsonHelper.JsonToDbObject(JsonHelper.ModelToJson(ground));
                }

                // Resolves the single b_clothing SKU for the style, colour and size triple. The
                // base prices come from b_style, with discount 1 and s_price equal to x_price, and
                // the VIP triple is built the same way.
                DbObject styleinfo = dbbase.QueryItem(@"
SELECT TOP 1 a.id,b.styleid,b.s_name AS style_name,b.image_url,
       b.x_price,CAST(1 AS NUMERIC(18, 6)) AS discount,b.x_price AS s_price,
       b.vip_price,CAST(1 AS NUMERIC(18, 6)) AS vip_discount,b.vip_price AS vip_s_price
FROM b_clothing AS a
INNER JOIN b_style AS b ON a.style_id = b.id 
WHERE a.style_id = @style_id AND a.color_id = @color_id AND a.size_id = @size_id", new { style_id = style_id, color_id = color_id, size_id = size_id });

                if (styleinfo.Count == 0)
                {
                    self.ShowRaiseMessage("未找到该商品的颜色尺码资料，请联系客服！");
                }

                // A stored retail price record, when present, replaces both price triples before
                // the line price is chosen.
                BLStyleRetailPriceDomain price = new BLStyleRetailPriceDomain(dbbase,styleinfo.GetString("id"));
                StyleRetailPrice price_exists = price.GetPrice();
                if (price_exists.exists)
                {
                    styleinfo.Set("x_price", price_exists.x_price);
                    styleinfo.Set("discount", price_exists.discount);
                    styleinfo.Set("s_price", price_exists.s_price);

                    styleinfo.Set("vip_price", price_exists.vip_price);
                    styleinfo.Set("vip_discount", price_exists.vip_discount);
                    styleinfo.Set("vip_s_price", price_exists.vip_s_price);
                }

                // Looks for a line in this cart for the same SKU, because one SKU occupies at most
                // one line in a cart built through this method.
                DbObject groundsubsale = dbbase.QueryItem(@"
SELECT TOP 1 *
FROM u_retailsub AS a 
WHERE a.code = @id AND a.clothing_id = @clothing_id", new { id = groundsale.GetString("id"), clothing_id = styleinfo.GetString("id") });

                if (groundsubsale.Count == 0) 
                {
                    // The requested quantity must be at least 1. Zero and negative values both get
                    // the same message.
                    Int32 nums = self.Get("nums").ToInt32(); //加入购物车的数量
                    if (nums <= 0)
                    {
                        self.ShowRaiseMessage("加入购物车的数量不允许小于零！");
                    }

                    // A VIP line stores the VIP triple in x_price, discount and s_price. Any other
                    // user gets the retail triple, so the price is fixed at the moment the item is
                    // added.
                    if (userinfo.GetInt32("isVip") == 1)
                    {
                        var groundsub = new
                        {
                            id = self.NewId,
                            code = groundsale.GetString("id"),
                            clothing_id = styleinfo.GetString("id"),
                            nums = nums, //数量
                            x_price = styleinfo.GetString("vip_price"),
                            discount = styleinfo.GetString("vip_discount"),
                            s_price = styleinfo.GetString("vip_s_price"),
                            cr_vipuser = self.UserName,
                            sys_date = self.GetDate
                        };

                        dbbase.Insert("u_retailsub", groundsub);
                    }
                    else
                    {
                        var groundsub = new
                        {
                            id = self.NewId,
                            code = groundsale.GetString("id"),
                            clothing_id = styleinfo.GetString("id"),
                            nums = nums, //数量
                            x_price = styleinfo.GetString("x_price"),
                            discount = styleinfo.GetString("discount"),
                            s_price = styleinfo.GetString("s_price"),
                            cr_vipuser = self.UserName,
                            sys_date = self.GetDate
                        };

                        dbbase.Insert("u_retailsub", groundsub);
                    }
                }
                else //添加数量
                {
                    Int32 nums = self.Get("nums").ToInt32(); //加入购物车的数量
                    if (nums <= 0)
                    {
                        self.ShowRaiseMessage("加入购物车的数量不允许小于零！");
                    }

                    //重新计算单据数据
                    nums = groundsubsale.GetInt32("nums") + nums;
                    // An existing line adds the new quantity to its stored one, so 3 already in
                    // the cart plus a request for 2 gives 5. The line price is not recalculated.
                    dbbase.Update("u_retailsub", new { nums = nums }, new { id = groundsubsale.GetString("id") });
                }

                // The header totals are sums over all lines of the cart. For example, lines of 2
                // at x_price 100, s_price 90 and 1 at 50, 50 give znums 3, xpsums 250 and spsums
                // 230.
                DbObject data = dbbase.QueryItem(@"
SELECT SUM(nums) AS znums,SUM(x_price * nums) AS xpsums,SUM(s_price * nums) AS spsums
FROM u_retailsub AS a 
WHERE a.code = @id", new { id = groundsale.GetString("id"), clothing_id = styleinfo.GetString("id") });

                dbbase.Update("u_retail", new
                {
                    znums = data.GetDecimal("znums"), //数量
                    xpsums = data.GetDecimal("xpsums"),//销售金额
                    spsums = data.GetDecimal("spsums")//实售金额
                }, new { id = groundsale.GetString("id") });

                // The cart header id is returned so the client can refer to it when ordering or
                // printing.
                result.Data = groundsale.GetString("id");
            }

            return result;
        }

        /// <summary>
        /// 编辑销售单购物车信息
        /// </summary>
        [ApiAttr("business.weixin.goods.cart.item.edit", "修改购物车数据")]
        public CloudDataEntity EditGoodsCart()
        {
            // Sets the quantity of one cart line by its line id and then recomputes the totals of
            // the header it belongs to.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                String id = self.Get("id").Value; //购物车单据明细编号

                self.CheckStringParams("明细编号", id);

                Int32 nums = self.Get("nums").ToInt32(); //加入购物车的数量

                DbObject groundsubsale = dbbase.QueryItem(@"SELECT TOP 1 * FROM u_retailsub AS a WHERE a.id = @id", new { id = id });

                if (groundsubsale.Count == 0)
                {
                    self.ShowRaiseMessage("购物车数据异常，请重新刷新数据！");
                }

                // The SKU and its prices are found through a subquery on the line id. The price
                // override is applied to styleinfo below, but only the quantity is written back to
                // the line.
                DbObject styleinfo = dbbase.QueryItem(@"
SELECT TOP 1 a.id,b.styleid,b.s_name AS style_name,b.image_url,
       b.x_price,CAST(1 AS NUMERIC(18, 6)) AS discount,b.x_price AS s_price,
       b.vip_price,CAST(1 AS NUMERIC(18, 6)) AS vip_discount,b.vip_price AS vip_s_price
FROM b_clothing AS a
INNER JOIN b_style AS b ON a.style_id = b.id 
WHERE a.id = (SELECT TOP 1 k1.clothing_id FROM u_retailsub AS k1 WHERE k1.id = @id)", new { id = id });

                if (styleinfo.Count == 0)
                {
                    self.ShowRaiseMessage("未找到该商品的颜色尺码资料，请联系客服！");
                }

                BLStyleRetailPriceDomain price = new BLStyleRetailPriceDomain(dbbase, styleinfo.GetString("id"));
                StyleRetailPrice price_exists = price.GetPrice();
                if (price_exists.exists)
                {
                    styleinfo.Set("x_price", price_exists.x_price);
                    styleinfo.Set("discount", price_exists.discount);
                    styleinfo.Set("s_price", price_exists.s_price);

                    styleinfo.Set("vip_price", price_exists.vip_price);
                    styleinfo.Set("vip_discount", price_exists.vip_discount);
                    styleinfo.Set("vip_s_price", price_exists.vip_s_price);
                }

                // The new quantity must be positive. The check runs after the line and SKU lookups
                // and before the update.
                if (nums <= 0)
                {
                    self.ShowRaiseMessage("购物车数量不允许小于零！");
                }

                dbbase.Update("u_retailsub", new
                {
                    nums = nums //修改数量
                }, new { id = groundsubsale.GetString("id") });

                // Both the total query and the header update find the header through the line's
                // code, so the method only needs the line id.
                DbObject data = dbbase.QueryItem(@"
SELECT SUM(nums) AS znums,SUM(x_price * nums) AS xpsums,SUM(s_price * nums) AS spsums
FROM u_retailsub AS a 
WHERE a.code = (SELECT TOP 1 k1.code FROM u_retailsub AS k1 WHERE k1.id = @id)", new { id = id });

                dbbase.Execute(@"
UPDATE a SET znums = @znums,xpsums = @xpsums,spsums = @spsums 
FROM u_retail AS a 
WHERE a.id = (SELECT TOP 1 k1.code FROM u_retailsub AS k1 WHERE k1.id = @id)",
new
{
    id = id,
    znums = data.GetDecimal("znums"), //数量
    xpsums = data.GetDecimal("xpsums"),//销售金额
    spsums = data.GetDecimal("spsums")//实售金额
});
            }

            return result;
        }

        /// <summary>
        /// 删除销售单购物车信息
        /// </summary>
        [ApiAttr("business.weixin.goods.cart.item.del", "删除购物车商品")]
        public CloudDataEntity DeleteGoodsCartInfo()
        {
            // Removes several cart lines in one call, using the same quoted-list construction as
            // the favourite deletion.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                DAOrder daorder = new DAOrder();

                DbArray Data = JsonHelper.JsonToDbArray(self.Get("ids").Value);

                // Each id is quoted with embedded single quotes doubled. For example,
                // [{"id":"x"},{"id":"y"}] becomes 'x','y' before it is passed to DAOrder.
                string v_id = string.Join(",", Data.Select(j => "'" + (j.GetString("id") ?? "").Replace("'", "''") + "'"));

                daorder.DeleteGoodsCartInfo(dbbase, v_id);
            }

            return result;
        }

        /// <summary>
        /// 砸单PDF
        /// </summary>
        [ApiAttr("business.weixin.goods.cart.pdf.get", "销售购物车PDF")]
        public CloudDataEntity GetPDFUrl()
        {
            // Draws an order sheet as an A4 PDF under the pdf_files folder and returns its public
            // address. The lines to print come from the client's arr_sub JSON, while the header
            // comes either from the user's cart or, when id is given, from that order.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                String id = self.Get("id").Value; //订单单号（网上后台下单）
                String openid = self.Get("openid").Value; //微信openid唯一标识

                self.CheckStringParams("微信唯一标识", openid);

                String arr_sub = self.Get("arr_sub").Value; //购物车数据数组

                self.CheckStringParams("明细数据", arr_sub);

                DbObject userinfo = dbbase.QueryItem(@"
SELECT TOP 1 a.id,a.viptype_id,CASE WHEN ISNULL(b.name,'') = '设计师' THEN 1 ELSE 0 END AS isVip
FROM vip_user AS a
INNER JOIN dbo.vip_type AS b ON a.viptype_id = b.id
WHERE a.weixin_openid = @openid", new { openid = openid });

                if (userinfo.Count == 0)
                {
                    self.ShowRaiseMessage("用户未登陆，请先登陆！");
                }

                DbObject data = new DbObject();

                //购物车生产PDF
                if (String.IsNullOrWhiteSpace(id))
                {
                    // Without id, the header is the user's cart row with states -99. That row has
                    // only code and cr_date, so the shipping and fee flags below stay empty.
                    data = dbbase.QueryItem(@"
SELECT code,a.cr_date
FROM u_retail AS a 
WHERE a.vipuser_id = @vipuser_id AND a.states = -99", new { vipuser_id = userinfo.GetString("id") });
                }
                //网上后台生产PDF
                else
                {
                    // With id, the order must belong to the same user. This query also loads the
                    // receiver details and the islogistics, isinstall and istax flags that drive
                    // the fee lines.
                    data = dbbase.QueryItem(@"
SELECT code,a.cr_date,take_name,take_address,take_area,take_mobtel,online_order,pay_date,u_retailpricefollow,islogistics,isinstall,istax
FROM u_retail AS a 
WHERE a.id = @id AND a.vipuser_id = @vipuser_id", new { id = id, vipuser_id = userinfo.GetString("id") });
                }

                string fileServerPath = ConfigHelper.GetValue("pdf_files");
                // The file name is the order code, a hyphen and a 17-digit local timestamp down to
                // milliseconds, plus .pdf, so repeated prints of one order produce separate files.
                string pdfName = data.GetString("code") + "-" + DateTime.Now.ToString("yyyyMMddHHmmssfff")+".pdf";
                string pdfFile = Path.Combine(fileServerPath, pdfName);

                //创建字体
                BaseFont baseFont = BaseFont.CreateFont(Path.Combine(fileServerPath, "simsun.ttc") + ",0", BaseFont.IDENTITY_H, true);
                iTextSharp.text.Font titlefont = new iTextSharp.text.Font(baseFont, 20, iTextSharp.text.Font.BOLD, new BaseColor(System.Drawing.Color.Black));
                iTextSharp.text.Font content = new iTextSharp.text.Font(baseFont, 12, iTextSharp.text.Font.NORMAL, new BaseColor(System.Drawing.Color.Black));

                //初始化文档（A4纸，左右上下边距）
                iTextSharp.text.Rectangle Pagesize = PageSize.A4;
                // Margins are left 10, right 10, top 120 and bottom 80 points. Most of the content
                // is placed at absolute coordinates measured from the bottom-left corner, with A4
                // being 595 by 842 points.
                iTextSharp.text.Document document = new iTextSharp.text.Document(Pagesize, 10f, 10f, 120, 80);

                // A file with the same name is removed before a new stream is opened on it with
                // FileMode.Create.
                if (System.IO.File.Exists(Path.GetFullPath(pdfFile)))
                {
                    System.IO.File.Delete(Path.GetFullPath(pdfFile));
                }

                //创建书写器
                FileStream fs = new FileStream(pdfFile, FileMode.Create);
                // The writer ties the document to the file stream, and Open must come before
                // anything is added or drawn. The simsun.ttc font above is loaded with ",0", which
                // selects the first face of the collection, with IDENTITY_H encoding and
                // embedding.
                PdfWriter pdfWriter = PdfWriter.GetInstance(document, fs);
                document.Open();

                // When the header query found nothing, the PDF is still opened and closed with no
                // content and its address is still returned.
                if (!data.IsEmpty())
                {
                    // pageHeight is a falling y cursor, starting at 800. columnInterval, 22, is
                    // the left x position, and rowInterval, 55, is the gap left after the header
                    // block.
                    float pageHeight = 800;
                    float columnInterval = 22;
                    float rowInterval = 55;

                    int total = 1;
                    int page = 1;

                    PdfContentByte cb = pdfWriter.DirectContent;

                    // The logo is read from the b_home_image row whose type_name is LOGO, and its
                    // image_url is used as given, without the file_url prefix.
                    DbObject home_image = dbbase.QueryItem("SELECT image_url FROM dbo.b_home_image WHERE [type_name] = 'LOGO'");

                    iTextSharp.text.Image logo_img = iTextSharp.text.Image.GetInstance(home_image.GetString("image_url"));
                    logo_img.ScaleToFit(130f, 130f);
                    // After scaling to fit 130 by 130, the logo's lower-left corner sits at (28,
                    // 760).
                    logo_img.SetAbsolutePosition(28, pageHeight - 40);
                    document.Add(logo_img);

                    Phrase ph_title = new Phrase("订单信息", titlefont);
                    ColumnText.ShowTextAligned(cb, Element.ALIGN_CENTER, ph_title, 290, 800, 0);

                    // The page number is drawn centred at x 22 near the bottom edge, at y 10.
                    Phrase ph_page = new Phrase(string.Format("{0}", page, total), content);
                    ColumnText.ShowTextAligned(cb, Element.ALIGN_CENTER, ph_page, columnInterval, 10, 0);

                    // The order code and the date share one row at y 730, the date starting at x
                    // 200 with slashes replaced by hyphens.
                    ColumnText.ShowTextAligned(cb, Element.ALIGN_LEFT, new Phrase(string.Format("单号:  {0}", data.GetString("code")), content), columnInterval, pageHeight - 70, 0);
                    ColumnText.ShowTextAligned(cb, Element.ALIGN_LEFT, new Phrase(string.Format("日期:  {0}", data.GetString("cr_date").Replace("/", "-")), content), 200, pageHeight - 70, 0);

                    // In order mode, six more rows are drawn, each 20 points lower. They cover the
                    // receiver, address, mobile and the three fee choices, and move the cursor
                    // down by 120 before the item list begins.
                    if (!string.IsNullOrWhiteSpace(id))
                    {
                        pageHeight = pageHeight - 20;
                        ColumnText.ShowTextAligned(cb, Element.ALIGN_LEFT, new Phrase(string.Format("收货人: {0}", data.GetString("take_name")), content), columnInterval, pageHeight - 70, 0);

                        pageHeight = pageHeight - 20;
                        ColumnText.ShowTextAligned(cb, Element.ALIGN_LEFT, new Phrase(string.Format("收货地址: {0}", data.GetString("take_address")), content), columnInterval, pageHeight - 70, 0);

                        pageHeight = pageHeight - 20;
                        ColumnText.ShowTextAligned(cb, Element.ALIGN_LEFT, new Phrase(string.Format("收货手机号: {0}", data.GetString("take_mobtel")), content), columnInterval, pageHeight - 70, 0);

                        pageHeight = pageHeight - 20;
                        ColumnText.ShowTextAligned(cb, Element.ALIGN_LEFT, new Phrase(string.Format("需要物流运输（订单总价的8%）: {0}", data.GetBoolean("islogistics") ? "是" : "否"), content), columnInterval, pageHeight - 70, 0);
                        
                        pageHeight = pageHeight - 20;
                        ColumnText.ShowTextAligned(cb, Element.ALIGN_LEFT, new Phrase(string.Format("需要安装（订单总价的6%）: {0}", data.GetBoolean("isinstall") ? "是" : "否"), content), columnInterval, pageHeight - 70, 0);

                        pageHeight = pageHeight - 20;
                        ColumnText.ShowTextAligned(cb, Element.ALIGN_LEFT, new Phrase(string.Format("需要税票（订单总价的10%）: {0}", data.GetBoolean("istax") ? "是" : "否"), content), columnInterval, pageHeight - 70, 0);
                    }

                    // For example, in cart mode the item list starts at 800 - 55 = 745.
                    pageHeight = pageHeight - rowInterval;

                    Int32 t_nums = 0;
                    decimal t_s_prices = 0;

                    // Each item uses 160 points: 30 before its separator, 50 before its name row
                    // and four 20-point steps. From 745, items end at 585, 425, 265 and 105, and
                    // the fifth item's separator lands at 75.
                    foreach (DbObject item in JsonHelper.JsonToDbArray(arr_sub))
                    {
                        pageHeight = pageHeight - 30;
                        ColumnText.ShowTextAligned(cb, Element.ALIGN_LEFT, new Paragraph(new Chunk(new iTextSharp.text.pdf.draw.LineSeparator(0f, 100f, BaseColor.Black, Element.ALIGN_LEFT, 1))), columnInterval, pageHeight, 0);

                        // The break check runs after the separator is drawn, so the separator
                        // stays on the old page. Below 200, a new page starts with the cursor
                        // reset to 800 and a new page number.
                        if (pageHeight < 200)
                        {
                            document.ResetPageCount();
                            document.NewPage();
                            page++;
                            total++;
                            pageHeight = 800;
                            ph_page = new Phrase(string.Format("{0}", page, total), content);
                            ColumnText.ShowTextAligned(cb, Element.ALIGN_CENTER, ph_page, columnInterval, 10, 0);
                        }

                        pageHeight = pageHeight - 50;
                        // Running totals add up quantity and quantity times s_price from the
                        // client's lines. For example, 2 at 90 and 1 at 50 give t_nums 3 and
                        // t_s_prices 230.
                        t_nums = t_nums + item.GetInt32("nums");
                        t_s_prices = t_s_prices + item.GetInt32("nums") * item.GetDecimal("s_price");

                        //产品图片路径
                        float imgRightwidth = 0;
                        // Text is placed at x 22 + imgRightwidth + 20. A non-empty image_url sets
                        // imgRightwidth to 130, giving x 172, and an empty one leaves x 42.
                        iTextSharp.text.Image goods_img = null;

                        if (!string.IsNullOrEmpty(item.GetString("image_url")))
                        {
                            imgRightwidth = 130;

                            // A product image is used only if its URL starts with the configured
                            // file_url plus "/" and a HEAD request answers 200. Any other URL
                            // falls through to the placeholder.
                            if (item.GetString("image_url").StartsWith(ConfigHelper.GetValue("file_url") + "/") && JudgeFileExist(item.GetString("image_url")))
                            {
                                goods_img = iTextSharp.text.Image.GetInstance(item.GetString("image_url"));

                                float percent = 1;
                                float w = goods_img.Width;
                                float h = goods_img.Height;
                                // The usable width is 595 - 10 - 10 = 575 points, and 80% of it is
                                // 460. A 600 by 400 image exceeds that, so it is sized to 130 /
                                // 400 = 0.325, giving w = 195.
                                if (w > (document.PageSize.Width - document.LeftMargin - document.RightMargin) * 0.8)
                                {
                                    percent = 130 / goods_img.Height;
                                    h = goods_img.Height * percent;
                                    w = goods_img.Width * percent;
                                }

                                goods_img.ScaleToFit(130f, 130f);
                                // w is the original width unless the branch above rescaled it. Any
                                // w over 130 puts the image at (22, pageHeight - 50). Otherwise x
                                // is w / 2 - 40, so a 100-wide image lands at x 10, 90 below the
                                // cursor.
                                if (w > 130)
                                {
                                    goods_img.SetAbsolutePosition(columnInterval, pageHeight - 50);
                                }
                                else
                                {
                                    goods_img.SetAbsolutePosition(w / 2 - 40, pageHeight - 90);
                                }

                                document.Add(goods_img);
                            }
                            else
                            {
                                // The placeholder is noimage.png under the UpdateUrl setting. If
                                // that address cannot be fetched, a 1 by 1 light-grey PNG is built
                                // in memory so the image slot is still filled.
                                String filename = ConfigHelper.GetValue("UpdateUrl") + "/UploadFiles/styleimage/noimage.png";

                                if (!RemoteFileExists(filename))
                                {
                                    //读取网络图片就读不到 bmpImg 会报错，找不到图片
                                    Bitmap bmpImg = new Bitmap(1, 1);
                                    // The bitmap is drawn and saved to PNG bytes before iTextSharp
                                    // reads it. The Graphics and Bitmap objects are disposed only
                                    // after the byte copy.
                                    Graphics g = Graphics.FromImage(bmpImg);
                                    g.Clear(System.Drawing.Color.LightGray);

                                    MemoryStream png = new MemoryStream();
                                    bmpImg.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                                    goods_img = iTextSharp.text.Image.GetInstance(png.ToArray());
                                    g.Dispose();
                                    bmpImg.Dispose();
                                }
                                else
                                {
                                    goods_img = iTextSharp.text.Image.GetInstance(filename);
                                }

                                goods_img.ScaleToFit(130f, 130f);
                                goods_img.BorderColor = (new BaseColor(System.Drawing.Color.Black));
                                goods_img.SetAbsolutePosition(columnInterval, pageHeight - 90);
                                document.Add(goods_img);
                            }
                        }
                        else
                        {
                            // This branch handles an empty image_url and places the same
                            // placeholder at the same spot, but it leaves imgRightwidth at 0.
                            String filename = ConfigHelper.GetValue("UpdateUrl") + "/UploadFiles/styleimage/noimage.png";
                            if (!RemoteFileExists(filename))
                            {
                                //读取网络图片就读不到 bmpImg 会报错，找不到图片
                                Bitmap bmpImg = new Bitmap(1, 1);
                                Graphics g = Graphics.FromImage(bmpImg);
                                g.Clear(System.Drawing.Color.LightGray);

                                MemoryStream png = new MemoryStream();
                                bmpImg.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                                goods_img = iTextSharp.text.Image.GetInstance(png.ToArray());
                                g.Dispose();
                                bmpImg.Dispose();
                            }
                            else
                            {
                                goods_img = iTextSharp.text.Image.GetInstance(filename);
                            }

                            goods_img.ScaleToFit(130f, 130f);
                            goods_img.BorderColor = (new BaseColor(System.Drawing.Color.Black));
                            goods_img.SetAbsolutePosition(columnInterval, pageHeight - 90);
                            document.Add(goods_img);
                        }

                        // Reads the style comment for the line's cart row, joining through the
                        // line's SKU to b_style.
                        DbObject item_style = dbbase.QueryItem(@"
SELECT TOP 1 c.comment
FROM dbo.u_retailsub AS a 
INNER JOIN dbo.b_clothing AS b ON a.clothing_id = b.id
INNER JOIN dbo.b_style AS c ON b.style_id = c.id
WHERE a.id = @id", new { id = item.GetString("id") });

                        ColumnText.ShowTextAligned(cb, Element.ALIGN_LEFT, new Phrase(string.Format("{0}", item.GetString("s_name")), content), columnInterval + imgRightwidth + 20, pageHeight, 0);
                        pageHeight = pageHeight - 20;
                        ColumnText.ShowTextAligned(cb, Element.ALIGN_LEFT, new Phrase(string.Format("颜色材质: {0}", item.GetString("color_name")), content), columnInterval + imgRightwidth + 20, pageHeight, 0);
                        pageHeight = pageHeight - 20;
                        ColumnText.ShowTextAligned(cb, Element.ALIGN_LEFT, new Phrase(string.Format("尺寸: {0}", item.GetString("size_name")), content), columnInterval + imgRightwidth + 20, pageHeight, 0);
                        pageHeight = pageHeight - 20;
                        // The amount is computed again from quantity and s_price, so 2 at 90
                        // prints 金额：180. The quantity and unit price are printed as the strings
                        // the client sent.
                        ColumnText.ShowTextAligned(cb, Element.ALIGN_LEFT, new Phrase(string.Format("数量：{0}    单价：{1}   金额：{2} 元", item.GetString("nums"), item.GetString("s_price"), item.GetInt32("nums") * item.GetDecimal("s_price")), content), columnInterval + imgRightwidth + 20, pageHeight, 0);
                        pageHeight = pageHeight - 20;
                    }

                    pageHeight = pageHeight - 20;
                    // After the list, a new page is started only if the cursor has fallen below
                    // 30. The page number follows the same pattern as in the loop.
                    if (pageHeight < 30)
                    {
                        document.ResetPageCount();
                        document.NewPage();
                        page++;
                        total++;
                        pageHeight = 800;
                        ph_page = new Phrase(string.Format("{0}", page, total), content);
                        ColumnText.ShowTextAligned(cb, Element.ALIGN_CENTER, ph_page, columnInterval, 10, 0);
                    }

                    decimal logistics = 0;
                    decimal install = 0;
                    decimal tax = 0;
                    // A fee applies only when its flag column is present and true. In cart mode
                    // the header query has no such columns, so all three fees stay 0 and the total
                    // equals the goods amount.
                    if (!string.IsNullOrWhiteSpace(data.GetString("islogistics")))
                    {
                        if (data.GetBoolean("islogistics"))
                        {
                            logistics = t_s_prices * Convert.ToDecimal(this.logistics_rate);
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(data.GetString("isinstall")))
                    {
                        if (data.GetBoolean("isinstall"))
                        {
                            install = t_s_prices * Convert.ToDecimal(this.install_rate);
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(data.GetString("istax")))
                    {
                        if (data.GetBoolean("istax"))
                        {
                            tax = t_s_prices * Convert.ToDecimal(this.tax_rate);
                        }
                    }

                    ColumnText.ShowTextAligned(cb, Element.ALIGN_LEFT, new Paragraph(new Chunk(new iTextSharp.text.pdf.draw.LineSeparator(0f, 100f, BaseColor.Black, Element.ALIGN_LEFT, 1))), columnInterval, pageHeight, 0);

                    pageHeight = pageHeight - 20;
                    // The payable total is the goods amount plus each selected fee, rounded to
                    // cents with halves going up. For example, 1000 with all three fees gives 1000
                    // + 80 + 60 + 100 = 1240.00.
                    decimal t_Total = t_s_prices + logistics + install + tax;
                    t_Total = Math.Round(t_Total, 2, MidpointRounding.AwayFromZero);
                    pageHeight = pageHeight - 20;
                    ColumnText.ShowTextAligned(cb, Element.ALIGN_LEFT, new Phrase(string.Format("总数量:{0}  总金额:{1} 实付金额:{2}", t_nums, t_s_prices, t_Total), content), columnInterval + 10, pageHeight, 0);
                    
                    pageHeight = pageHeight - 15;
                    ColumnText.ShowTextAligned(cb, Element.ALIGN_LEFT, new Paragraph(new Chunk(new iTextSharp.text.pdf.draw.LineSeparator(0f, 100f, BaseColor.Black, Element.ALIGN_LEFT, 1))), columnInterval, pageHeight, 0);
                }

                //关闭文档和书写器
                document.Close();
                pdfWriter.Close();

                // Data is the public address under FileServerUrl/pdf/, and MessageInfo is the bare
                // file name. The file was written under pdf_files, so the two settings must point
                // at the same folder.
                result.Data = ConfigHelper.GetValue("FileServerUrl") + "/pdf/" + pdfName;
                result.MessageInfo = pdfName;
            }

            return result;
        }

        /// <summary>
        /// VIP指南PDF
        /// </summary>
        [ApiAttr("business.weixin.vip.leaflet.item.get", "获取VIP介绍数据")]
        public CloudDataEntity GetVIPLeaflet()
        {
            // Returns fixed membership-introduction content: two images under /UploadFiles/Vip on
            // the file host, a title and five notice sentences. No database query is made even
            // though a connection is opened.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                var file_url = ConfigHelper.GetValue("file_url");
                var data = new DbObject();
                data.Add("vip_card_image_url", file_url + "/UploadFiles/Vip/vip_card.png");
                data.Add("vip_card_comment_title", "注册会员利益保护机制:");
                var vip_card_comment = new string[] { "“赫池办公家具”采购平台只针对注册设计师会员开放。注册设计师会员渠道价采购的资格;",
"非注册会员的潜在客户只能采用小程序零售价购买赫池办公家具的产品;",
"C端设计师会员报备的客户只能通过报备设计师下单采购赫池办公家具;",
"C端客户必须具备项目面积不低于500平方，且为不是注册没计师会员的直系客户可以通过向赫池办公家具总部申报“大客户通道”对接项目; ",
"该条例一方面保护办公家具行业健康发展、一方面为保护赫池全国各地的注册会员利益而设置。"};
                data.Add("vip_card_comment", vip_card_comment);
                data.Add("vip_buy_image_url", file_url + "/UploadFiles/Vip/vip_buy.png");                

                result.Data = JsonHelper.ModelToJson(data);
            }

            return result;
        }

        /// <summary>
        /// 大客户介绍PDF
        /// </summary>
        [ApiAttr("business.weixin.custom.leaflet.item.get", "获取大客户介绍数据")]
        public CloudDataEntity GetCustomLeaflet()
        {
            // Returns a fixed showcase made of a video, a QR code and two demo projects, each with
            // two image groups from /UploadFiles/Custom. The project ids are new on every call.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                var file_url = ConfigHelper.GetValue("file_url");
                var data = new DbObject();
                data.Add("type", "video");
                data.Add("video", file_url + "/UploadFiles/Custom/video.mp4");
                data.Add("qrcode", file_url + "/UploadFiles/Custom/qrcode.png");

                var data_reveal = new DbArray();
                var spcontent = new DbObject();
                spcontent.Add("id", self.NewId);
                spcontent.Add("name", "演示项目一");
                var spimage1 = new DbArray();
                spimage1.Add(new DbObject("image_url", file_url + "/UploadFiles/Custom/1.png"));
                spimage1.Add(new DbObject("image_url", file_url + "/UploadFiles/Custom/2.png"));
                spimage1.Add(new DbObject("image_url", file_url + "/UploadFiles/Custom/3.png"));
                spcontent.Add("image_data1", spimage1);
                var spimage2 = new DbArray();
                spimage2.Add(new DbObject("image_url", file_url + "/UploadFiles/Custom/4.png"));
                spimage2.Add(new DbObject("image_url", file_url + "/UploadFiles/Custom/5.png"));
                spimage2.Add(new DbObject("image_url", file_url + "/UploadFiles/Custom/6.png"));
                spcontent.Add("image_data2", spimage2);
                data_reveal.Add(spcontent);

                spcontent = new DbObject();
                spcontent.Add("id", self.NewId);
                spcontent.Add("name", "演示项目二");
                spimage1 = new DbArray();
                spimage1.Add(new DbObject("image_url", file_url + "/UploadFiles/Custom/10.png"));
                spcontent.Add("image_data1", spimage1);
                spimage2 = new DbArray();
                spimage2.Add(new DbObject("image_url", file_url + "/UploadFiles/Custom/7.png"));
                spimage2.Add(new DbObject("image_url", file_url + "/UploadFiles/Custom/8.png"));
                spimage2.Add(new DbObject("image_url", file_url + "/UploadFiles/Custom/9.png"));
                spcontent.Add("image_data2", spimage2);
                data_reveal.Add(spcontent);

                data.Add("data_reveal", data_reveal);
                result.Data = JsonHelper.ModelToJson(data);
            }

            return result;
        }

        /// <summary>
        /// 添加订单
        /// </summary>
        [ApiAttr("business.weixin.goods.order.item.add", "添加订单")]
        public CloudDataEntity AddGoodsOrder()
        {
            // Places an order in one of three modes selected by dtype. "order" confirms an
            // existing order, "card" rebuilds an existing order from the client's lines, and any
            // other value creates a new order. Every mode stamps payment and shipping data,
            // compares client and server amounts, and stores the fee-inclusive total.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                //验证值-------------------------start------------------
                String openid = self.Get("openid").Value; //微信openid唯一标识

                self.CheckStringParams("微信唯一标识", openid);

                String online_order = self.Get("online_order").Value; //支付单号

                self.CheckStringParams("支付单号", online_order);

                String logistics_id = self.Get("logistics_id").Value; //收货信息编号

                self.CheckStringParams("收货信息", logistics_id);

                String dtype = self.Get("dtype").Value; //单据类型
                DbArray pricematch = JsonHelper.JsonToDbArray(self.Get("arr_sub").Value);

                // The shipping address is looked up by id alone, and its fields are copied onto
                // the order as take_ columns.
                DbObject logisticsInfo = dbbase.QueryItem("SELECT TOP 1 * FROM b_logistics AS a WHERE a.id = @id", new { id = logistics_id });

                if (logisticsInfo.Count() == 0)
                {
                    self.ShowRaiseMessage("收货信息不存在！");
                }

                // The first b_param_field row supplies rebate_rate, which is stored as
                // u_retailpricefollow for VIP buyers and as 0 for everyone else.
                DbObject rebate = dbbase.QueryItem(@"select top 1 rebate_rate from b_param_field AS a");

                //开启事务
                dbbase.BeginTransaction();

                // The transaction starts just before this point, so every check and write after it
                // belongs to it until the Commit at the end. The empty-line check and the user
                // lookup both come after it.
                if (pricematch.Count == 0)
                {
                    self.ShowRaiseMessage("购买商品为空！");
                }

                DbObject userinfo = dbbase.QueryItem(@"
SELECT TOP 1 a.id,a.viptype_id,CASE WHEN ISNULL(b.name,'') = '设计师' THEN 1 ELSE 0 END AS isVip
FROM vip_user AS a
INNER JOIN dbo.vip_type AS b ON a.viptype_id = b.id
WHERE a.weixin_openid = @openid", new { openid = openid });

                if (userinfo.Count == 0)
                {
                    self.ShowRaiseMessage("用户未登陆，请先登陆！");
                }

                //网上下单
                if (dtype == "order")
                {
                    // The "order" mode needs an existing u_retail row with this id that belongs to
                    // the user. Its lines are kept as they are, and only the header fields are
                    // overwritten.
                    String code = self.Get("id").Value; //订单单号

                    self.CheckStringParams("订单单号", code);

                    DbObject groundsale = dbbase.QueryItem("SELECT TOP 1 * FROM u_retail AS a WHERE a.id = @id AND a.vipuser_id = @vipuser_id", new { id = code, vipuser_id = userinfo.GetString("id") });

                    if (groundsale.Count() == 0)
                    {
                        self.ShowRaiseMessage("订单不存在！");
                    }

                    //订单数据
                    var ground = new
                    {
                        sure = 1,
                        sel_isvip = 0,
                        date_reg = self.GetDate,
                        cr_name = self.UserName,
                        pay_vipuser = openid,
                        online_order = online_order,
                        pay_date = self.GetDate,
                        comment = self.Get("comment").Value,
                        take_area = logisticsInfo.GetString("st_area"),
                        take_address = logisticsInfo.GetString("st_address"),
                        take_name = logisticsInfo.GetString("name"),
                        take_mobtel = logisticsInfo.GetString("st_mobtel"),
                        islogistics = self.Get("islogistics").ToBool(),
                        isinstall = self.Get("isinstall").ToBool(),
                        istax = self.Get("istax").ToBool(),
                        u_retailpricefollow = userinfo.GetInt32("isVip") == 1 ? rebate.GetInt32("rebate_rate") : 0  //匹配价格
                    };

                    //更新订单
                    dbbase.Update("u_retail", ground, new { id = code });

                    //比价
                    foreach (DbObject item in pricematch)
                    {
                        // Each client line must match the stored line with the same id in both
                        // s_price and nums. A difference in either gets a message asking the user
                        // to refresh the cart.
                        DbObject groundsub = dbbase.QueryItem("SELECT * FROM u_retailsub AS a WHERE a.id = @id",
                        new { id = item.GetString("id") });

                        if (groundsub.GetDecimal("s_price") != item.GetDecimal("s_price"))
                        {
                            self.ShowRaiseMessage("价格产生了变动，请返回购物车刷新数据！");
                        }
                        if (groundsub.GetDecimal("nums") != item.GetDecimal("nums"))
                        {
                            self.ShowRaiseMessage("数量产生了变动，请返回购物车刷新数据！");
                        }
                    }

                    DbObject data = dbbase.QueryItem(@"
SELECT SUM(nums) AS znums,SUM(x_price * nums) AS xpsums,SUM(s_price * nums) AS spsums
FROM u_retailsub AS a 
WHERE a.code = @id", new { id = code });

                    // The fee base is the summed s_price × nums of the stored lines. For example,
                    // 230 with only tax selected gives 230 + 23 = 253.00 after rounding.
                    decimal t_spsums = data.GetDecimal("spsums"); //实售金额 

                    Boolean islogistics = self.Get("islogistics").ToBool();
                    decimal islogistics_money = 0;//物流8%
                    if (islogistics)
                    {
                        islogistics_money = t_spsums * Convert.ToDecimal(logistics_rate);
                    }
                    Boolean isinstall = self.Get("isinstall").ToBool();
                    decimal isinstall_money = 0;//安装6%
                    if (isinstall)
                    {
                        isinstall_money = t_spsums * Convert.ToDecimal(install_rate);
                    }
                    Boolean istax = self.Get("istax").ToBool();
                    decimal istax_money = 0;//税票10%
                    if (istax)
                    {
                        istax_money = t_spsums * Convert.ToDecimal(tax_rate);
                    }

                    t_spsums = t_spsums + islogistics_money;
                    t_spsums = t_spsums + isinstall_money;
                    t_spsums = t_spsums + istax_money;
                    t_spsums = Math.Round(t_spsums, 2, MidpointRounding.AwayFromZero);

                    // The recomputed total must equal the client's spsums exactly, to the cent.
                    // For example, goods 123.45 with tax give 135.795, which rounds to 135.80, so
                    // a client sending 135.79 is refused.
                    if (t_spsums != self.Get("spsums").ToDecimal())
                    {
                        self.ShowRaiseMessage("价格变动，请重新进入商品明细进行购买！");
                    }

                    dbbase.Update("u_retail", new
                    {
                        znums = data.GetDecimal("znums"), //数量
                        xpsums = data.GetDecimal("xpsums"),//销售金额
                        spsums = t_spsums//实售金额
                    }, new { id = code });

                    // Only the fee-inclusive total replaces spsums. xpsums stays the plain
                    // list-price sum.
                    result.Data = code;
                }
                else if (dtype == "card") //购物车购买
                {
                    // The "card" mode starts with the same ownership check, header stamping and
                    // line comparison as "order", and then replaces the lines.
                    String code = self.Get("id").Value; //订单单号

                    self.CheckStringParams("订单单号", code);

                    DbObject groundsale = dbbase.QueryItem("SELECT TOP 1 * FROM u_retail AS a WHERE a.id = @id AND a.vipuser_id = @vipuser_id", new { id = code, vipuser_id = userinfo.GetString("id") });

                    if (groundsale.Count() == 0)
                    {
                        self.ShowRaiseMessage("订单不存在！");
                    }

                    //订单数据
                    var ground = new
                    {
                        sure = 1,
                        sel_isvip = 0,
                        date_reg = self.GetDate,
                        cr_name = self.UserName,
                        pay_vipuser = openid,
                        online_order = online_order,
                        pay_date = self.GetDate,
                        comment = self.Get("comment").Value,
                        take_area = logisticsInfo.GetString("st_area"),
                        take_address = logisticsInfo.GetString("st_address"),
                        take_name = logisticsInfo.GetString("name"),
                        take_mobtel = logisticsInfo.GetString("st_mobtel"),
                        islogistics = self.Get("islogistics").ToBool(),
                        isinstall = self.Get("isinstall").ToBool(),
                        istax = self.Get("istax").ToBool(),
                        u_retailpricefollow = userinfo.GetInt32("isVip") == 1 ? rebate.GetInt32("rebate_rate") : 0  //匹配价格
                    };

                    //更新订单
                    dbbase.Update("u_retail", ground, new { id = code });

                    //比价
                    foreach (DbObject item in pricematch)
                    {
                        DbObject groundsub = dbbase.QueryItem("SELECT * FROM u_retailsub AS a WHERE a.id = @id",
                        new { id = item.GetString("id") });

                        if (groundsub.GetDecimal("s_price") != item.GetDecimal("s_price"))
                        {
                            self.ShowRaiseMessage("价格产生了变动，请返回购物车刷新数据！");
                        }
                        if (groundsub.GetDecimal("nums") != item.GetDecimal("nums"))
                        {
                            self.ShowRaiseMessage("数量产生了变动，请返回购物车刷新数据！");
                        }
                    }

                    //删除明细
                    dbbase.Delete("u_retailsub", new { code = code });

                    //重新创建明细
                    foreach (DbObject item in pricematch)
                    {
                        // The lines were deleted just before this loop, after the comparison, so
                        // the comparison still saw the stored lines. Each client line's nested
                        // sel_color and sel_size values are round-tripped through JSON into
                        // DbObjects to read their id.
                        DbObject sel_color = JsonHelper.JsonToDbObject(JsonHelper.ModelToJson(item.GetValue("sel_color")));
                        DbObject sel_size = JsonHelper.JsonToDbObject(JsonHelper.ModelToJson(item.GetValue("sel_size")));

                        if (sel_color == null)
                        {
                            self.ShowRaiseMessage("未找到该商品的颜色！");
                        }
                        if (sel_size == null)
                        {
                            self.ShowRaiseMessage("未找到该商品的尺码！");
                        }

                        // The SKU is resolved from the client's style_id together with the chosen
                        // colour and size ids, using the same base-price and override steps as
                        // adding to the cart.
                        DbObject styleinfo = dbbase.QueryItem(@"
SELECT TOP 1 a.id,b.styleid,b.s_name AS style_name,b.image_url,
       b.x_price,CAST(1 AS NUMERIC(18, 6)) AS discount,b.x_price AS s_price,
       b.vip_price,CAST(1 AS NUMERIC(18, 6)) AS vip_discount,b.vip_price AS vip_s_price
FROM b_clothing AS a
INNER JOIN b_style AS b ON a.style_id = b.id 
WHERE a.style_id = @style_id AND a.color_id = @color_id AND a.size_id = @size_id", new { style_id = item.GetString("style_id"), color_id = sel_color.GetString("id"), size_id = sel_size.GetString("id") });

                        if (styleinfo.Count == 0)
                        {
                            self.ShowRaiseMessage("未找到该商品的颜色尺码资料，请联系客服！");
                        }

                        BLStyleRetailPriceDomain price = new BLStyleRetailPriceDomain(dbbase, styleinfo.GetString("id"));
                        StyleRetailPrice price_exists = price.GetPrice();
                        if (price_exists.exists)
                        {
                            styleinfo.Set("x_price", price_exists.x_price);
                            styleinfo.Set("discount", price_exists.discount);
                            styleinfo.Set("s_price", price_exists.s_price);

                            styleinfo.Set("vip_price", price_exists.vip_price);
                            styleinfo.Set("vip_discount", price_exists.vip_discount);
                            styleinfo.Set("vip_s_price", price_exists.vip_s_price);
                        }

                        //检测数量
                        Int32 nums = item.GetInt32("nums"); //加入购物车的数量
                        if (nums <= 0)
                        {
                            self.ShowRaiseMessage("数量不允许小于零！");
                        }

                        //价格按所选商品重新取（会员取会员价）
                        Boolean isVip = userinfo.GetInt32("isVip") == 1;
                        // The price is chosen again from the current SKU data. VIP users get the
                        // VIP triple and others the retail triple, so a price override made after
                        // the item was carted takes effect here.
                        var groundsub = new
                        {
                            id = self.NewId,
                            code = code,
                            clothing_id = styleinfo.GetString("id"),
                            nums = nums,
                            x_price = styleinfo.GetString(isVip ? "vip_price" : "x_price"),
                            discount = styleinfo.GetString(isVip ? "vip_discount" : "discount"),
                            s_price = styleinfo.GetString(isVip ? "vip_s_price" : "s_price"),
                            cr_vipuser = self.UserName,
                            sys_date = self.GetDate
                        };

                        dbbase.Insert("u_retailsub", groundsub);
                    }

                    // The totals are summed over the new lines, which now carry the current
                    // prices, before the fees and the comparison with the client's spsums.
                    DbObject data = dbbase.QueryItem(@"
SELECT SUM(nums) AS znums,SUM(x_price * nums) AS xpsums,SUM(s_price * nums) AS spsums
FROM u_retailsub AS a 
WHERE a.code = @id", new { id = code });

                    decimal t_spsums = data.GetDecimal("spsums"); //实售金额 

                    Boolean islogistics = self.Get("islogistics").ToBool();
                    decimal islogistics_money = 0;//物流8%
                    if (islogistics)
                    {
                        islogistics_money = t_spsums * Convert.ToDecimal(logistics_rate);
                    }
                    Boolean isinstall = self.Get("isinstall").ToBool();
                    decimal isinstall_money = 0;//安装6%
                    if (isinstall)
                    {
                        isinstall_money = t_spsums * Convert.ToDecimal(install_rate);
                    }
                    Boolean istax = self.Get("istax").ToBool();
                    decimal istax_money = 0;//税票10%
                    if (istax)
                    {
                        istax_money = t_spsums * Convert.ToDecimal(tax_rate);
                    }

                    t_spsums = t_spsums + islogistics_money;
                    t_spsums = t_spsums + isinstall_money;
                    t_spsums = t_spsums + istax_money;
                    t_spsums = Math.Round(t_spsums, 2, MidpointRounding.AwayFromZero);

                    if (t_spsums != self.Get("spsums").ToDecimal())
                    {
                        self.ShowRaiseMessage("价格变动，请重新进入商品明细进行购买！");
                    }

                    dbbase.Update("u_retail", new
                    {
                        znums = data.GetDecimal("znums"), //数量
                        xpsums = data.GetDecimal("xpsums"),//销售金额
                        spsums = t_spsums//实售金额
                    }, new { id = code });

                    result.Data = code;
                }
                else //生产订单
                {
                    //订单数据
                    String id = self.NewId;
                    // The create mode inserts a fresh header with a code from GetCode. Each line
                    // uses the header id as its code value, which is the same link the cart
                    // queries join on.
                    var ground = new
                    {
                        id = id,
                        sure = 1,
                        code = new GetCode().GetID(dbbase, "u_retail", id), //订单单号
                        vipuser_id = userinfo.GetString("id"),
                        viptype_id = userinfo.GetString("viptype_id"),
                        sel_isvip = 0, //购买会员生成的
                        date_reg = self.GetDate,
                        cr_name = self.UserName,
                        pay_vipuser = openid,
                        online_order = online_order,
                        pay_date = self.GetDate,
                        comment = self.Get("comment").Value,
                        take_area = logisticsInfo.GetString("st_area"),
                        take_address = logisticsInfo.GetString("st_address"),
                        take_name = logisticsInfo.GetString("name"),
                        take_mobtel = logisticsInfo.GetString("st_mobtel"),
                        islogistics = self.Get("islogistics").ToBool(),
                        isinstall = self.Get("isinstall").ToBool(),
                        istax = self.Get("istax").ToBool(),
                        u_retailpricefollow = userinfo.GetInt32("isVip") == 1 ? rebate.GetInt32("rebate_rate") : 0  //匹配价格
                    };

                    // The header is inserted before its lines, and its totals are filled in by the
                    // update at the end of this branch.
                    dbbase.Insert("u_retail", ground);

                    //订单明细  逐笔更新
                    foreach (DbObject item in pricematch)
                    {
                        DbObject sel_color = JsonHelper.JsonToDbObject(JsonHelper.ModelToJson(item.GetValue("sel_color")));
                        DbObject sel_size = JsonHelper.JsonToDbObject(JsonHelper.ModelToJson(item.GetValue("sel_size")));

                        if (sel_color == null)
                        {
                            self.ShowRaiseMessage("未找到该商品的颜色！");
                        }
                        if (sel_size == null)
                        {
                            self.ShowRaiseMessage("未找到该商品的尺码！");
                        }

                        DbObject styleinfo = dbbase.QueryItem(@"
SELECT TOP 1 a.id,b.styleid,b.s_name AS style_name,b.image_url,
       b.x_price,CAST(1 AS NUMERIC(18, 6)) AS discount,b.x_price AS s_price,
       b.vip_price,CAST(1 AS NUMERIC(18, 6)) AS vip_discount,b.vip_price AS vip_s_price
FROM b_clothing AS a
INNER JOIN b_style AS b ON a.style_id = b.id 
WHERE a.style_id = @style_id AND a.color_id = @color_id AND a.size_id = @size_id", new { style_id = item.GetString("style_id"), color_id = sel_color.GetString("id"), size_id = sel_size.GetString("id") });

                        if (styleinfo.Count == 0)
                        {
                            self.ShowRaiseMessage("未找到该商品的颜色尺码资料，请联系客服！");
                        }

                        BLStyleRetailPriceDomain price = new BLStyleRetailPriceDomain(dbbase, styleinfo.GetString("id"));
                        StyleRetailPrice price_exists = price.GetPrice();
                        if (price_exists.exists)
                        {
                            styleinfo.Set("x_price", price_exists.x_price);
                            styleinfo.Set("discount", price_exists.discount);
                            styleinfo.Set("s_price", price_exists.s_price);

                            styleinfo.Set("vip_price", price_exists.vip_price);
                            styleinfo.Set("vip_discount", price_exists.vip_discount);
                            styleinfo.Set("vip_s_price", price_exists.vip_s_price);
                        }

                        //检测数量
                        Int32 nums = item.GetInt32("nums"); //加入购物车的数量
                        if (nums <= 0)
                        {
                            self.ShowRaiseMessage("数量不允许小于零！");
                        }

                        // The two branches differ only in which price triple is copied, VIP or
                        // retail, for each line.
                        if (userinfo.GetInt32("isVip") == 1)
                        {
                            var groundsub = new
                            {
                                id = self.NewId,
                                code = ground.id,
                                clothing_id = styleinfo.GetString("id"),
                                nums = nums,
                                x_price = styleinfo.GetString("vip_price"),
                                discount = styleinfo.GetString("vip_discount"),
                                s_price = styleinfo.GetString("vip_s_price"),
                                cr_vipuser = self.UserName,
                                sys_date = self.GetDate
                            };

                            dbbase.Insert("u_retailsub", groundsub);
                        }
                        else
                        {
                            var groundsub = new
                            {
                                id = self.NewId,
                                code = ground.id,
                                clothing_id = styleinfo.GetString("id"),
                                nums = nums,
                                x_price = styleinfo.GetString("x_price"),
                                discount = styleinfo.GetString("discount"),
                                s_price = styleinfo.GetString("s_price"),
                                cr_vipuser = self.UserName,
                                sys_date = self.GetDate
                            };

                            dbbase.Insert("u_retailsub", groundsub);
                        }
                    }

                    // The sum is keyed by ground.id, the new header id, which is the value the
                    // lines above were written with.
                    DbObject data = dbbase.QueryItem(@"
SELECT SUM(nums) AS znums,SUM(x_price * nums) AS xpsums,SUM(s_price * nums) AS spsums
FROM u_retailsub AS a 
WHERE a.code = @id", new { id = ground.id });

                    decimal t_spsums = data.GetDecimal("spsums"); //实售金额 

                    Boolean islogistics = self.Get("islogistics").ToBool();
                    decimal islogistics_money = 0;//物流8%
                    if (islogistics)
                    {
                        islogistics_money = t_spsums * Convert.ToDecimal(logistics_rate);
                    }
                    Boolean isinstall = self.Get("isinstall").ToBool();
                    decimal isinstall_money = 0;//安装6%
                    if (isinstall)
                    {
                        isinstall_money = t_spsums * Convert.ToDecimal(install_rate);
                    }
                    Boolean istax = self.Get("istax").ToBool();
                    decimal istax_money = 0;//税票10%
                    if (istax)
                    {
                        istax_money = t_spsums * Convert.ToDecimal(tax_rate);
                    }

                    t_spsums = t_spsums + islogistics_money;
                    t_spsums = t_spsums + isinstall_money;
                    t_spsums = t_spsums + istax_money;
                    t_spsums = Math.Round(t_spsums, 2, MidpointRounding.AwayFromZero);

                    if (t_spsums != self.Get("spsums").ToDecimal())
                    {
                        self.ShowRaiseMessage("价格变动，请重新进入商品明细进行购买！");
                    }

                    dbbase.Update("u_retail", new
                    {
                        znums = data.GetDecimal("znums"), //数量
                        xpsums = data.GetDecimal("xpsums"),//销售金额
                        spsums = t_spsums//实售金额
                    }, new { id = ground.id });

                    // The new header id is returned, which matches what the other two modes
                    // return: the id the client sent.
                    result.Data = id;
                }

                // Commit ends the transaction begun before the checks, and the update is only
                // committed once every mode has finished.
                dbbase.Commit();
                //--------------------------------订单业务完成-----------------
            }

            return result;
        }

        /// <summary>
        /// 修改订单状态
        /// </summary>
        [ApiAttr("business.weixin.goods.order.states.edit", "修改订单状态")]
        public CloudDataEntity EditGoodsOrderStates()
        {
            // Marks an order as paid by setting grounddtype 2, sel_isvip 1 and a timestamp. An
            // order id sets this manually, and a payment callback sets it by outTradeNo.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                String outTradeNo = self.Get("outTradeNo").Value;
                
                //如果没有支付编号 是手动确认  有支付单号是异步回调
                if (String.IsNullOrWhiteSpace(outTradeNo))
                {
                    // With no trade number the order is chosen by id, and the update runs whether
                    // or not it was marked before.
                    String id = self.Get("id").Value;

                    self.CheckStringParams("订单单号", id);

                    dbbase.Update("u_retail",
                        new { grounddtype = 2, sel_isvip = 1, cg_vipuser_date = self.GetDate }, new { id = id });
                }
                else
                {
                    // With a trade number, the update runs only when no u_retail row with that
                    // online_order already has grounddtype 2. A repeated callback is therefore a
                    // no-op and does not overwrite the timestamp or comment.
                    Boolean ispaid = dbbase.ExistsSql("select top 1 1 from u_retail where grounddtype = 2 and online_order = @outTradeNo", new { outTradeNo = outTradeNo });
                    //如果没有修改过，才允许修改
                    if (!ispaid)
                    {
                        dbbase.Update("u_retail", new 
                        { 
                            grounddtype = 2, 
                            sel_isvip = 1, 
                            cg_vipuser_date = self.GetDate,
                            comment = "回调成功！"
                        }, new { online_order = outTradeNo });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 删除订单
        /// </summary>
        [ApiAttr("business.weixin.goods.order.item.del", "删除订单")]
        public CloudDataEntity DeleteGoodsOrder()
        {
            // Deletes an order header by id. The delete runs only when no row with that id has
            // sure greater than 0.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                String id = self.Get("id").Value;

                self.CheckStringParams("订单单号", id);

                // Cart headers created with sure -99 pass this check. Orders placed through
                // AddGoodsOrder carry sure 1 and are refused.
                if (dbbase.ExistsSql("select top 1 1 from u_retail where sure > 0 and id = @id", new { id = id }))
                {
                    self.ShowRaiseMessage("当前单据不允许删除！");
                }
                else
                {
                    dbbase.Delete("u_retail", new { id = id });
                }
            }

            return result;
        }

        /// <summary>
        /// 更新用户信息
        /// </summary>
        [ApiAttr("business.weixin.userinfo.item.edit", "修改用户信息")]
        public CloudDataEntity UpdateUserInfo()
        {
            // Updates the profile fields of the user found by openid. Name and sex must be
            // non-empty, while birthday, email and avatar are written as sent, including empty
            // values.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                String openid = self.Get("openid").Value; //微信openid唯一标识

                self.CheckStringParams("微信唯一标识", openid);

                String name = self.Get("name").Value; //姓名

                self.CheckStringParams("姓名", name);

                String st_sex = self.Get("st_sex").Value; //性别

                self.CheckStringParams("性别", st_sex);

                DbObject UserInfo = dbbase.QueryItem(@"
SELECT TOP 1 a.id,a.viptype_id,CASE WHEN ISNULL(b.name,'') = '设计师' THEN 1 ELSE 0 END AS isVip
FROM vip_user AS a
INNER JOIN dbo.vip_type AS b ON a.viptype_id = b.id
WHERE a.weixin_openid = @openid", new { openid = openid });

                if (UserInfo.Count == 0)
                {
                    self.ShowRaiseMessage("用户未登陆，请先登陆！");
                }

                var data = new
                {
                    name = self.Get("name").Value, //姓名
                    st_sex = self.Get("st_sex").Value, //性别
                    st_birthday = self.Get("st_birthday").Value, //生日
                    st_email = self.Get("st_email").Value,//邮箱
                    image_url = self.Get("image_url").Value//头像
                };

                dbbase.Update("vip_user", data, new { id = UserInfo.GetString("id") });
            }

            return result;
        }


        /// <summary>
        /// 成为会员Vip
        /// </summary>
        [ApiAttr("business.weixin.userinfo.item.uplevel", "成为会员VIP")]
        public CloudDataEntity UpdateUserUplevel()
        {
            // Files a VIP upgrade request. It refuses users who are already VIP, users with a
            // pending request (states 0) and users whose confirmed purchases total less than 2000,
            // and otherwise inserts a pending request.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                String openid = self.Get("openid").Value; //微信openid唯一标识

                self.CheckStringParams("微信唯一标识", openid);

                DbObject UserInfo = dbbase.QueryItem(@"
SELECT TOP 1 a.id,a.viptype_id,CASE WHEN ISNULL(b.name,'') = '设计师' THEN 1 ELSE 0 END AS isVip
FROM vip_user AS a
INNER JOIN dbo.vip_type AS b ON a.viptype_id = b.id
WHERE a.weixin_openid = @openid", new { openid = openid });

                if (UserInfo.Count == 0)
                {
                    self.ShowRaiseMessage("用户未登陆，请先登陆！");
                }

                // The conditions are checked in order and only the first that holds produces its
                // message. The insert happens only when none of them holds.
                if (UserInfo.GetInt32("isVip") == 1)
                {
                    self.ShowRaiseMessage("当前用户已经成为VIP会员，请刷新界面，请勿重复申请！");
                }
                else if (dbbase.QueryItem("SELECT TOP 1 1 FROM dbo.vip_user_up WHERE vipuser_id = @id AND states = 0", new { id = UserInfo.GetString("id") }).Count > 0)
                {
                    self.ShowRaiseMessage("已发出申请成为VIP会员，请联系客服沟通！");
                }
                else if (!dbbase.ExistsSql(@"SELECT TOP 1 1
FROM (
	SELECT SUM(b.nums * b.s_price) AS spsums
	FROM dbo.u_retail AS a
	INNER JOIN dbo.u_retailsub AS b ON a.id = b.code
	WHERE vipuser_id = @id AND a.sure > 0
) AS b
WHERE b.spsums >= 2000", new { id = UserInfo.GetString("id") })) 
                {
                    // Qualifying spend is the sum of nums × s_price over lines of orders with sure
                    // > 0, so fees are not counted. For example, 3 items at 700 give 2100, which
                    // qualifies.
                    StringBuilder builder = new StringBuilder();
                    builder.AppendLine("累计购买超过2000元的商品，可申请成为VIP会员！或通过联系客服，成为VIP会员!");

                    self.ShowRaiseMessage(builder.ToString());
                }
                else
                {
                    // The new request row takes its id from the database function func_id and
                    // starts at states 0, which is the state the pending check above looks for.
                    dbbase.Execute(@"INSERT INTO vip_user_up(id,states,vipuser_id,cr_date,cr_name)
SELECT dbo.func_id() AS id,0,@vipuser_id,@cr_date,@cr_name",
 new { vipuser_id = UserInfo.GetString("id"), cr_date = self.GetDate, cr_name = self.UserName });
                }
            }

            return result;
        }

        /// <summary>
        /// 确认收货
        /// </summary>
        [ApiAttr("business.weixin.goodsget.item.enter", "确认收货")]
        public CloudDataEntity GoodsGetEnter()
        {
            // Marks an order as received by setting appsure 4. The update matches both the order
            // id and the caller's vip_user id, so another user's order is left unchanged.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                String openid = self.Get("openid").Value; //微信openid唯一标识

                self.CheckStringParams("微信唯一标识", openid);

                String id = self.Get("id").Value;

                self.CheckStringParams("编号", id);


                DbObject userinfo = dbbase.QueryItem(@"
SELECT TOP 1 a.id,a.viptype_id,CASE WHEN ISNULL(b.name,'') = '设计师' THEN 1 ELSE 0 END AS isVip
FROM vip_user AS a
INNER JOIN dbo.vip_type AS b ON a.viptype_id = b.id
WHERE a.weixin_openid = @openid", new { openid = openid });

                if (userinfo.Count == 0)
                {
                    self.ShowRaiseMessage("用户未登陆，请先登陆！");
                }

                dbbase.Update("u_retail", new { appsure = 4 }, new { id = id, vipuser_id = userinfo.GetString("id") });
            }

            return result;
        }

        /// <summary>
        /// 获取配置内容
        /// </summary>
        [ApiAttr("business.weixin.param.field.item.get", "获取内容配置数据")]
        public CloudDataEntity QueryParamField()
        {
            // Returns the first b_param_field row in full, the same table AddGoodsOrder reads
            // rebate_rate from.
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbbase = self.GetDbBase())
            {
                DbObject data = dbbase.QueryItem("SELECT TOP 1 * FROM b_param_field AS a");
                result.Data = JsonHelper.ModelToJson(data);
            }

            return result;
        }

        /// <summary>
        /// 根据URL判断文件是否存在
        /// </summary>
        /// <param name="url">URL地址</param>
        /// <returns></returns>
        private static bool JudgeFileExist(string url)
        {
            // Sends a HEAD request with a one-second timeout and reports true only for status 200.
            // Any exception, including the WebException thrown for a 404 or a timeout, gives
            // false.
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.CreateDefault(new Uri(url));
                request.Method = "HEAD";
                request.Timeout = 1000;//1秒超时
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 判断远程文件是否存在
        /// </summary>
        /// <param name="fileUrl">远程文件的完整URL地址</param>
        /// <returns>存在返回true,反之返回false</returns>
        private bool RemoteFileExists(string fileUrl)
        {
            // Unlike JudgeFileExist, this issues a default request with no timeout of its own and
            // treats any successful response as existing. The response is closed in finally
            // whether or not it was obtained.
            bool result = false;
            WebResponse response = null;
            try
            {
                WebRequest req = WebRequest.Create(fileUrl);
                response = req.GetResponse();
                result = response != null;
            }
            catch (Exception)
            {
                result = false;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }

            return result;
        }

        #region 全局变量
        //物流 logistics: 8%
        //安装 install: 6%
        //税票 tax: 10%
        private double logistics_rate = 0.08;
        /// <summary>
        /// These rates are shared by the PDF totals and the order total checks: logistics 0.08,
        /// installation 0.06 and tax 0.10. They are doubles converted to decimal at each use, so
        /// changing one changes both the printed and the checked totals.
        /// </summary>
        private double install_rate = 0.06;
        private double tax_rate = 0.10;
        #endregion
    }
}
