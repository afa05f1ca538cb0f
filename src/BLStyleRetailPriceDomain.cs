/*
 * Reads the price row of one clothing id from b_retailprice, through the DbBase given to the
 * constructor. It copies the six price columns into a StyleRetailPrice, with exists telling
 * whether a row came back. Each GetPrice call queries the database again.
 */
using System;
using Cloud.Public.Class;
using Cloud.Public.Entity;

namespace GARLAVEX.WeiXin.BusinessLogic
{
    /// <summary>
    /// 商品（款式颜色尺码）零售价格
    /// </summary>
    public class BLStyleRetailPriceDomain
    {
        private DbBase dbbase;
        private String clothing_id;

        public BLStyleRetailPriceDomain(DbBase dbbase, String clothing_id)
        {
            this.dbbase = dbbase;
            this.clothing_id = clothing_id;
        }

        /// <summary>
        /// 获取零售价格，没有价格资料时 exists 为 false
        /// </summary>
        public StyleRetailPrice GetPrice()
        {
            DbObject data = dbbase.QueryItem(@"
SELECT TOP 1 a.x_price,a.discount,a.s_price,a.vip_price,a.vip_discount,a.vip_s_price
FROM b_retailprice AS a
WHERE a.clothing_id = @clothing_id", new { clothing_id = clothing_id });

            // Every returned row carries the six selected columns, so Count > 0 holds only when a
            // row was found. Callers check exists before using the prices.
            return new StyleRetailPrice
            {
                exists = data.Count > 0,
                x_price = data.GetDecimal("x_price"),
                discount = data.GetDecimal("discount"),
                s_price = data.GetDecimal("s_price"),
                vip_price = data.GetDecimal("vip_price"),
                vip_discount = data.GetDecimal("vip_discount"),
                vip_s_price = data.GetDecimal("vip_s_price")
            };
        }
    }

    /// <summary>
    /// 零售价格
    /// </summary>
    public class StyleRetailPrice
    {
        /// <summary>
        /// The remaining properties mirror the b_retailprice columns of the same names.
        /// </summary>
        public Boolean exists { get; set; }
        public Decimal x_price { get; set; }
        public Decimal discount { get; set; }
        public Decimal s_price { get; set; }
        public Decimal vip_price { get; set; }
        public Decimal vip_discount { get; set; }
        public Decimal vip_s_price { get; set; }
    }
}
