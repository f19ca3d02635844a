-- Fixed rows the program reads before anyone has entered anything.

SET NAMES utf8;

INSERT INTO db_version (owner_id, version_no, modified_datetime) VALUES (-1, 1, NOW());

INSERT INTO rows_each_page (owner_id, `rows`) VALUES (-1, 20), (-1, 50), (-1, 100), (-1, 200);

INSERT INTO status_def (status_id, status_name) VALUES (0, '停用'), (1, '启用');

INSERT INTO field (field_id, field_name, sort_id) VALUES
(1, '五金建材', 1),
(2, '电子电器', 2),
(3, '服装鞋帽', 3),
(4, '食品饮料', 4),
(5, '日用百货', 5),
(6, '机械设备', 6),
(7, '化工原料', 7),
(8, '办公文具', 8),
(99, '其他', 99);
