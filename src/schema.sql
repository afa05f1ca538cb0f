-- 订单管理数据库结构（SQL Server 与 SQLite 均可执行）
CREATE TABLE vip_type (
    id BIGINT PRIMARY KEY,
    name NVARCHAR(50)
);

CREATE TABLE vip_user (
    id BIGINT PRIMARY KEY,
    viptype_id BIGINT,
    weixin_openid VARCHAR(100),
    name NVARCHAR(50),
    st_sex NVARCHAR(10),
    st_birthday VARCHAR(20),
    st_email VARCHAR(100),
    image_url VARCHAR(500)
);

CREATE TABLE vip_user_up (
    id BIGINT PRIMARY KEY,
    states INT,
    vipuser_id BIGINT,
    cr_date DATETIME,
    cr_name NVARCHAR(50)
);

CREATE TABLE b_logistics (
    id BIGINT PRIMARY KEY,
    vipuser_id BIGINT,
    name NVARCHAR(50),
    st_mobtel VARCHAR(30),
    st_area NVARCHAR(100),
    st_address NVARCHAR(200),
    st_lable NVARCHAR(20),
    param_default BIT,
    cr_date DATETIME,
    cr_name NVARCHAR(50),
    in_date DATETIME,
    in_name NVARCHAR(50)
);

-- 商品种类
CREATE TABLE b_goods_type (
    id BIGINT PRIMARY KEY,
    group_name NVARCHAR(50),
    type_name NVARCHAR(50),
    image_url VARCHAR(500),
    showorder INT
);

CREATE TABLE b_style (
    id BIGINT PRIMARY KEY,
    type_id BIGINT,
    styleid VARCHAR(50),
    s_name NVARCHAR(100),
    image_url VARCHAR(500),
    graphic VARCHAR(500),
    isvideo BIT,
    x_price DECIMAL(18, 2),
    vip_price DECIMAL(18, 2),
    sell_day INT,
    comment NVARCHAR(500)
);

-- 商品图片
CREATE TABLE b_style_image (
    id BIGINT PRIMARY KEY,
    style_id BIGINT,
    image_url VARCHAR(500),
    showorder INT
);

CREATE TABLE b_color (
    id BIGINT PRIMARY KEY,
    colorid VARCHAR(50),
    color_name NVARCHAR(50),
    image_url VARCHAR(500)
);

CREATE TABLE b_size (
    id BIGINT PRIMARY KEY,
    sizeid VARCHAR(50),
    size_name NVARCHAR(50),
    showorder INT
);

-- 商品款式、颜色、尺码
CREATE TABLE b_clothing (
    id BIGINT PRIMARY KEY,
    style_id BIGINT,
    color_id BIGINT,
    size_id BIGINT
);

-- 商品零售价格
CREATE TABLE b_retailprice (
    id BIGINT PRIMARY KEY,
    clothing_id BIGINT,
    x_price DECIMAL(18, 2),
    discount NUMERIC(18, 6),
    s_price DECIMAL(18, 2),
    vip_price DECIMAL(18, 2),
    vip_discount NUMERIC(18, 6),
    vip_s_price DECIMAL(18, 2)
);

-- 首页图片，type_name = 'LOGO' 为订单PDF的标志
CREATE TABLE b_home_image (
    id BIGINT PRIMARY KEY,
    group_name NVARCHAR(50),
    type_name NVARCHAR(50),
    image_url VARCHAR(500),
    link_url VARCHAR(500),
    showorder INT
);

CREATE TABLE b_param_field (
    rebate_rate INT
);

-- 销售单，sure = -99 为购物车
CREATE TABLE u_retail (
    id BIGINT PRIMARY KEY,
    code VARCHAR(30),
    sure INT,
    states AS (sure),
    vipuser_id BIGINT,
    viptype_id BIGINT,
    sel_isvip INT,
    grounddtype INT,
    appsure INT,
    date_reg DATETIME,
    cr_date DATETIME DEFAULT CURRENT_TIMESTAMP,
    cr_name NVARCHAR(50),
    cr_vipuser VARCHAR(100),
    cg_vipuser_date DATETIME,
    pay_vipuser VARCHAR(100),
    online_order VARCHAR(100),
    pay_date DATETIME,
    comment NVARCHAR(500),
    take_area NVARCHAR(100),
    take_address NVARCHAR(200),
    take_name NVARCHAR(50),
    take_mobtel VARCHAR(30),
    islogistics BIT,
    isinstall BIT,
    istax BIT,
    u_retailpricefollow INT,
    znums DECIMAL(18, 2),
    xpsums DECIMAL(18, 2),
    spsums DECIMAL(18, 2)
);

CREATE TABLE u_retailsub (
    id BIGINT PRIMARY KEY,
    code BIGINT,
    clothing_id BIGINT,
    nums INT,
    x_price DECIMAL(18, 2),
    discount NUMERIC(18, 6),
    s_price DECIMAL(18, 2),
    cr_vipuser NVARCHAR(50),
    sys_date DATETIME
);

-- 商品收藏
CREATE TABLE u_conllect (
    id BIGINT PRIMARY KEY,
    vipuser_id BIGINT,
    style_id BIGINT,
    cr_date DATETIME,
    cr_name NVARCHAR(50)
);
