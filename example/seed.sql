-- 示例数据：一个小店（在 src/schema.sql 之后执行）
INSERT INTO vip_type (id, name) VALUES (1, '设计师');
INSERT INTO vip_type (id, name) VALUES (2, '普通会员');

INSERT INTO vip_user (id, viptype_id, weixin_openid, name) VALUES (101, 1, 'openid-designer', '王设计');
INSERT INTO vip_user (id, viptype_id, weixin_openid, name) VALUES (102, 2, 'openid-guest', '李顾客');

INSERT INTO b_goods_type (id, group_name, type_name, image_url, showorder) VALUES (11, 'home', '办公桌', '/UploadFiles/type/desk.png', 1);
INSERT INTO b_goods_type (id, group_name, type_name, image_url, showorder) VALUES (12, 'home', '办公椅', '/UploadFiles/type/chair.png', 2);

INSERT INTO b_style (id, type_id, styleid, s_name, image_url, graphic, isvideo, x_price, vip_price, sell_day, comment)
VALUES (201, 11, 'D-001', '行政办公桌', '/UploadFiles/styleimage/D-001.png', '/UploadFiles/graphic/D-001.png', 0, 1280, 980, 15, '胡桃木贴皮');
INSERT INTO b_style (id, type_id, styleid, s_name, image_url, graphic, isvideo, x_price, vip_price, sell_day, comment)
VALUES (202, 11, 'D-002', '职员办公桌', '/UploadFiles/styleimage/D-002.png', '/UploadFiles/graphic/D-002.mp4', 1, 680, 520, 7, '钢木结构');
INSERT INTO b_style (id, type_id, styleid, s_name, image_url, graphic, isvideo, x_price, vip_price, sell_day, comment)
VALUES (203, 12, 'C-001', '人体工学椅', '/UploadFiles/styleimage/C-001.png', '/UploadFiles/graphic/C-001.png', 0, 899, 699, 3, '网布');

INSERT INTO b_color (id, colorid, color_name, image_url) VALUES (301, 'BK', '黑色', '/UploadFiles/color/BK.png');
INSERT INTO b_color (id, colorid, color_name, image_url) VALUES (302, 'WN', '胡桃木', '/UploadFiles/color/WN.png');
INSERT INTO b_size (id, sizeid, size_name, showorder) VALUES (401, 'M', '1.4米', 1);
INSERT INTO b_size (id, sizeid, size_name, showorder) VALUES (402, 'L', '1.8米', 2);

INSERT INTO b_clothing (id, style_id, color_id, size_id) VALUES (501, 201, 301, 401);
INSERT INTO b_clothing (id, style_id, color_id, size_id) VALUES (502, 201, 301, 402);
INSERT INTO b_clothing (id, style_id, color_id, size_id) VALUES (503, 201, 302, 401);
INSERT INTO b_clothing (id, style_id, color_id, size_id) VALUES (504, 202, 301, 401);
INSERT INTO b_clothing (id, style_id, color_id, size_id) VALUES (505, 203, 301, 401);

-- D-001 黑色 1.8米 的零售价格
INSERT INTO b_retailprice (id, clothing_id, x_price, discount, s_price, vip_price, vip_discount, vip_s_price)
VALUES (601, 502, 1580, 0.9, 1422, 1200, 0.95, 1140);

INSERT INTO b_style_image (id, style_id, image_url, showorder) VALUES (701, 201, '/UploadFiles/styleimage/D-001-1.png', 1);
INSERT INTO b_style_image (id, style_id, image_url, showorder) VALUES (702, 201, '/UploadFiles/styleimage/D-001-2.png', 2);

INSERT INTO b_home_image (id, group_name, type_name, image_url, link_url, showorder) VALUES (801, 'home', 'BANNER', 'http://localhost:8080/UploadFiles/home/1.png', '/pages/goods/type?type_id=11', 1);
INSERT INTO b_home_image (id, group_name, type_name, image_url, link_url, showorder) VALUES (802, 'home', 'BANNER', 'http://localhost:8080/UploadFiles/home/2.png', '/pages/goods/sub?id=203', 2);
INSERT INTO b_home_image (id, group_name, type_name, image_url, link_url, showorder) VALUES (803, 'pdf', 'LOGO', 'pdf_files/logo.png', '', 1);

INSERT INTO b_param_field (rebate_rate) VALUES (5);
