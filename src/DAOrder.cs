/*
 * Holds the shop's SQL for home images and goods types, style search, listing and detail, shipping
 * addresses, orders with their lines, favourites and cart lines. Each method runs on the DbBase
 * the caller passes in, so the connection and any transaction stay with the caller. Paged lists
 * give QueryPage a select list, a FROM/WHERE part, an ORDER BY and one parameter object. QueryPage
 * counts the matches, then fetches one page into the caller's DbPageTable. Every id in a result is
 * cast to text.
 */
using System;
using Cloud.Public.Class;
using Cloud.Public.Entity;

namespace GARLAVEX.WeiXin.DataAccess
{
    /// <summary>
    /// 订单管理数据访问
    /// </summary>
    public class DAOrder
    {
        /// <summary>
        /// 获取首页图片地址
        /// </summary>
        public DbArray GetHomeImageUrl(DbBase dbbase, String group_name)
        {
            return dbbase.Query(@"
SELECT CAST(a.id AS VARCHAR(40)) AS id,a.image_url,a.link_url
FROM b_home_image AS a
WHERE a.group_name = @group_name
ORDER BY a.showorder", new { group_name = group_name });
        }

        /// <summary>
        /// 获取首页图片链接
        /// </summary>
        public DbArray GetHomeImageUrlLink(DbBase dbbase, String id)
        {
            return dbbase.Query(@"
SELECT CAST(a.id AS VARCHAR(40)) AS id,a.link_url
FROM b_home_image AS a
WHERE a.id = @id", new { id = id });
        }

        /// <summary>
        /// 获取商品种类信息
        /// </summary>
        public DbArray GetGoodsTypeInfo(DbBase dbbase, String group_name)
        {
            return dbbase.Query(@"
SELECT CAST(a.id AS VARCHAR(40)) AS id,a.type_name,a.image_url
FROM b_goods_type AS a
WHERE a.group_name = @group_name
ORDER BY a.showorder", new { group_name = group_name });
        }

        /// <summary>
        /// 获取关键字搜索商品信息（keyword：款号或名称）
        /// </summary>
        public DbPageTable GetGoodsSearchInfo(DbBase dbbase, DbPageTable paging, DbObject param)
        {
            // The keyword is wrapped in % on both sides and matched against both the style number
            // and the name, so 职员 becomes %职员%. An empty keyword gives %%, which matches every
            // style whose number or name is not null.
            return QueryPage(dbbase, paging, @"
SELECT CAST(a.id AS VARCHAR(40)) AS id,a.styleid,a.s_name,a.image_url,a.x_price", @"
FROM b_style AS a
WHERE a.styleid LIKE @keyword OR a.s_name LIKE @keyword", "a.styleid",
                new { keyword = "%" + param.GetString("keyword") + "%", offset = (paging.PageIndex - 1) * paging.PageSize, pagesize = paging.PageSize });
        }

        /// <summary>
        /// 获取单一种类商品信息（type_id：商品种类编号），s_price 为该用户的价格
        /// </summary>
        public DbPageTable GetGoodsTypeSubInfo(DbBase dbbase, DbPageTable paging, DbObject userinfo, DbObject param)
        {
            // The user's isVip picks the price. With 1, s_price is vip_price; with any other value
            // it is x_price. So a style at x_price 1000 and vip_price 800 lists at 800 for a VIP
            // and at 1000 otherwise.
            return QueryPage(dbbase, paging, @"
SELECT CAST(a.id AS VARCHAR(40)) AS id,a.styleid,a.s_name,a.image_url,a.graphic,a.isvideo,
       a.x_price,a.vip_price,CASE WHEN @isVip = 1 THEN a.vip_price ELSE a.x_price END AS s_price", @"
FROM b_style AS a
WHERE a.type_id = @type_id", "a.styleid",
                new { isVip = userinfo.GetInt32("isVip"), type_id = param.GetString("type_id"), offset = (paging.PageIndex - 1) * paging.PageSize, pagesize = paging.PageSize });
        }

        /// <summary>
        /// 获取商品明细信息（id：款式编号）
        /// </summary>
        public DbObject GetGoodsSubInfo(DbBase dbbase, DbObject userinfo, DbObject param)
        {
            return dbbase.QueryItem(@"
SELECT TOP 1 CAST(a.id AS VARCHAR(40)) AS id,a.styleid,a.s_name,a.image_url,a.graphic,a.isvideo,a.sell_day,a.comment,
       a.x_price,a.vip_price,CASE WHEN @isVip = 1 THEN a.vip_price ELSE a.x_price END AS s_price
FROM b_style AS a
WHERE a.id = @id", new { isVip = userinfo.GetInt32("isVip"), id = param.GetString("id") });
        }

        /// <summary>
        /// 获取商品颜色
        /// </summary>
        public DbArray GetGoodsColorSubInfo(DbBase dbbase, DbObject param)
        {
            // A color used by several clothing rows of the style, one per size, would repeat
            // without DISTINCT.
            return dbbase.Query(@"
SELECT DISTINCT CAST(b.id AS VARCHAR(40)) AS id,b.colorid,b.color_name,b.image_url
FROM b_clothing AS a
INNER JOIN b_color AS b ON a.color_id = b.id
WHERE a.style_id = @id
ORDER BY b.colorid", new { id = param.GetString("id") });
        }

        /// <summary>
        /// 获取商品尺码
        /// </summary>
        public DbArray GetGoodsSizeSubInfo(DbBase dbbase, DbObject param)
        {
            // showorder is in the select list because T-SQL requires ORDER BY items to be selected
            // when DISTINCT is used.
            return dbbase.Query(@"
SELECT DISTINCT CAST(b.id AS VARCHAR(40)) AS id,b.sizeid,b.size_name,b.showorder
FROM b_clothing AS a
INNER JOIN b_size AS b ON a.size_id = b.id
WHERE a.style_id = @id
ORDER BY b.showorder", new { id = param.GetString("id") });
        }

        /// <summary>
        /// 获取商品图片
        /// </summary>
        public DbArray GetGoodsImageSubInfo(DbBase dbbase, DbObject param)
        {
            return dbbase.Query(@"
SELECT a.image_url
FROM b_style_image AS a
WHERE a.style_id = @id
ORDER BY a.showorder", new { id = param.GetString("id") });
        }

        /// <summary>
        /// 获取同种类的其他商品
        /// </summary>
        public DbArray GetGoodsTypeAssortInfo(DbBase dbbase, DbObject param)
        {
            // Self-join: b is the given style and a is every style sharing its type_id, while a.id
            // <> b.id drops the style itself. A style alone in its type gives an empty list.
            return dbbase.Query(@"
SELECT CAST(a.id AS VARCHAR(40)) AS id,a.styleid,a.s_name,a.image_url,a.x_price
FROM b_style AS a
INNER JOIN b_style AS b ON a.type_id = b.type_id
WHERE b.id = @id AND a.id <> b.id
ORDER BY a.styleid", new { id = param.GetString("id") });
        }

        /// <summary>
        /// 获取物流地址信息，默认地址在前
        /// </summary>
        public DbArray GetLogisticsInfo(DbBase dbbase, String openid)
        {
            // Addresses are found through the user's weixin_openid. param_default DESC puts 1
            // before 0, so the default comes first, then newer addresses by cr_date.
            return dbbase.Query(@"
SELECT CAST(a.id AS VARCHAR(40)) AS id,a.name,a.st_mobtel,a.st_area,a.st_address,a.st_lable,a.param_default
FROM b_logistics AS a
INNER JOIN vip_user AS b ON a.vipuser_id = b.id
WHERE b.weixin_openid = @openid
ORDER BY a.param_default DESC,a.cr_date DESC", new { openid = openid });
        }

        /// <summary>
        /// 添加物流地址信息
        /// </summary>
        public void AddLogisticsInfo(DbBase dbbase, Object data)
        {
            dbbase.Insert("b_logistics", data);
        }

        /// <summary>
        /// 修改物流地址信息
        /// </summary>
        public void SaveLogisticsInfo(DbBase dbbase, Object data, Object where)
        {
            dbbase.Update("b_logistics", data, where);
        }

        /// <summary>
        /// 删除物流地址信息
        /// </summary>
        public void DeleteLogisticsInfo(DbBase dbbase, String id)
        {
            dbbase.Delete("b_logistics", new { id = id });
        }

        /// <summary>
        /// 获取商品订单信息（不含购物车）
        /// </summary>
        public DbPageTable GetGoodsOrderInfo(DbBase dbbase, DbPageTable paging, DbObject userinfo, DbObject param)
        {
            // states <> -99 leaves out the cart, which is stored as a u_retail row with states
            // -99. Newest orders come first by id DESC.
            return QueryPage(dbbase, paging, @"
SELECT CAST(a.id AS VARCHAR(40)) AS id,a.code,a.sure,a.appsure,a.znums,a.xpsums,a.spsums,a.cr_date,a.pay_date,
       a.take_name,a.take_mobtel,a.take_area,a.take_address", @"
FROM u_retail AS a
WHERE a.vipuser_id = @vipuser_id AND a.states <> -99", "a.id DESC",
                new { vipuser_id = userinfo.GetString("id"), offset = (paging.PageIndex - 1) * paging.PageSize, pagesize = paging.PageSize });
        }

        /// <summary>
        /// 获取用户各订单的明细图片（id：订单编号）
        /// </summary>
        public DbArray GetGoodsOrderImageInfo(DbBase dbbase, String file_url, DbObject userinfo)
        {
            // Returns one row per order line, not per order, with id being the order id. An order
            // with three lines therefore gives three image rows under the same id.
            DbArray data = dbbase.Query(@"
SELECT CAST(a.id AS VARCHAR(40)) AS id,d.image_url
FROM u_retail AS a
INNER JOIN u_retailsub AS b ON a.id = b.code
INNER JOIN b_clothing AS c ON b.clothing_id = c.id
INNER JOIN b_style AS d ON c.style_id = d.id
WHERE a.vipuser_id = @vipuser_id AND a.states <> -99", new { vipuser_id = userinfo.GetString("id") });
            // Rewrites each row in place, prefixing the stored relative path, such as /d1.png,
            // with file_url.
            foreach (DbObject item in data)
            {
                item.Set("image_url", file_url + item.GetString("image_url"));
            }
            return data;
        }

        /// <summary>
        /// 获取该用户的商品订单明细信息
        /// </summary>
        public DbArray GetGoodsOrderSubInfo(DbBase dbbase, String id, DbObject userinfo)
        {
            // Requiring a.vipuser_id to match limits the lookup to the user's own orders, so
            // another user's order id returns no lines. Lines sort by style number, color number
            // and size order.
            return dbbase.Query(@"
SELECT CAST(b.id AS VARCHAR(40)) AS id,CAST(d.id AS VARCHAR(40)) AS style_id,d.styleid,d.s_name,
       e.color_name,f.size_name,b.nums,b.x_price,b.discount,b.s_price,d.image_url
FROM u_retailsub AS b
INNER JOIN u_retail AS a ON b.code = a.id
INNER JOIN b_clothing AS c ON b.clothing_id = c.id
INNER JOIN b_style AS d ON c.style_id = d.id
INNER JOIN b_color AS e ON c.color_id = e.id
INNER JOIN b_size AS f ON c.size_id = f.id
WHERE b.code = @id AND a.vipuser_id = @vipuser_id
ORDER BY d.styleid,e.colorid,f.showorder", new { id = id, vipuser_id = userinfo.GetString("id") });
        }

        /// <summary>
        /// 获取商品收藏信息
        /// </summary>
        public DbPageTable GetGoodsConllectInfo(DbBase dbbase, DbPageTable paging, DbObject userinfo)
        {
            // id is the favourite row's own id and style_id the style's; deletion works on the
            // former. Newest favourites come first.
            return QueryPage(dbbase, paging, @"
SELECT CAST(a.id AS VARCHAR(40)) AS id,CAST(b.id AS VARCHAR(40)) AS style_id,b.styleid,b.s_name,b.image_url,b.graphic,
       b.x_price,b.vip_price", @"
FROM u_conllect AS a
INNER JOIN b_style AS b ON a.style_id = b.id
WHERE a.vipuser_id = @vipuser_id", "a.cr_date DESC",
                new { vipuser_id = userinfo.GetString("id"), offset = (paging.PageIndex - 1) * paging.PageSize, pagesize = paging.PageSize });
        }

        /// <summary>
        /// 添加商品收藏信息
        /// </summary>
        public void AddGoodsConllectInfo(DbBase dbbase, Object data)
        {
            dbbase.Insert("u_conllect", data);
        }

        /// <summary>
        /// 删除商品收藏信息（ids：已加引号的编号列表）
        /// </summary>
        public void DeleteGoodsConllectInfo(DbBase dbbase, String ids)
        {
            // ids is placed into the SQL text as it stands, so it must already look like '1','2',
            // which gives DELETE FROM u_conllect WHERE id IN ('1','2'). These and the cart ids
            // below are row ids, not style or order ids.
            dbbase.Execute("DELETE FROM u_conllect WHERE id IN (" + ids + ")");
        }

        /// <summary>
        /// 删除购物车商品（ids：已加引号的明细编号列表）
        /// </summary>
        public void DeleteGoodsCartInfo(DbBase dbbase, String ids)
        {
            dbbase.Execute("DELETE FROM u_retailsub WHERE id IN (" + ids + ")");
        }

        /// <summary>
        /// 分页查询：总行数与第 PageIndex 页（参数含 @offset、@pagesize）
        /// </summary>
        private DbPageTable QueryPage(DbBase dbbase, DbPageTable paging, String select, String from, String orderby, Object param)
        {
            // The count and the page share the same from text and parameters, so the total matches
            // the filter. from must begin with whitespace, as every caller's does with a line
            // break, because it is appended directly after nums and after the select list.
            paging.RecordCount = dbbase.QueryItem("SELECT COUNT(1) AS nums" + from, param).GetInt32("nums");
            // T-SQL OFFSET/FETCH needs an ORDER BY, hence the required orderby. Callers pass
            // offset = (PageIndex − 1) × PageSize, so PageIndex 3 with PageSize 10 skips 20 rows
            // and returns rows 21 to 30. PageIndex therefore starts at 1.
            paging.Data = dbbase.Query(select + from + @"
ORDER BY " + orderby + " OFFSET @offset ROWS FETCH NEXT @pagesize ROWS ONLY", param);
            return paging;
        }
    }
}
