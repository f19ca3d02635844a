-- Database structure at version 1 (db_version.version_no for owner_id=-1).
-- DBClass.UpdateDBStructure brings it to the newest version when the program logs in.

SET NAMES utf8;

CREATE TABLE db_version (
  owner_id int(11) NOT NULL,
  version_no int(11) NOT NULL DEFAULT '1',
  modified_datetime datetime DEFAULT NULL,
  PRIMARY KEY (owner_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE rows_each_page (
  id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL DEFAULT '-1',
  `rows` int(10) unsigned NOT NULL DEFAULT '20',
  PRIMARY KEY (id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE field (
  field_id int(11) NOT NULL,
  field_name varchar(30) NOT NULL,
  sort_id int(11) NOT NULL DEFAULT '0',
  PRIMARY KEY (field_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE status_def (
  status_id int(11) NOT NULL,
  status_name varchar(30) NOT NULL,
  PRIMARY KEY (status_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE po_status (
  status_id int(11) NOT NULL,
  status_name varchar(30) NOT NULL,
  PRIMARY KEY (status_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE owner (
  owner_id int(11) NOT NULL AUTO_INCREMENT,
  owner_name varchar(100) NOT NULL,
  contact varchar(50) DEFAULT NULL,
  mobile varchar(30) DEFAULT NULL,
  tel varchar(50) DEFAULT NULL,
  address varchar(200) DEFAULT NULL,
  field_id int(11) DEFAULT NULL,
  remark varchar(200) DEFAULT NULL,
  trial_begin_date datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
  trial_max_days int(11) NOT NULL DEFAULT '7',
  restricted_qty_of_voucher int(11) NOT NULL DEFAULT '5',
  restricted_qty_of_others int(11) NOT NULL DEFAULT '20',
  PRIMARY KEY (owner_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE user (
  user_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  username varchar(50) NOT NULL,
  fullname varchar(50) DEFAULT NULL,
  psw varchar(100) NOT NULL,
  mobile varchar(30) DEFAULT NULL,
  email varchar(100) DEFAULT NULL,
  on_job tinyint(4) NOT NULL DEFAULT '1',
  forbid_login tinyint(4) NOT NULL DEFAULT '0',
  is_admin tinyint(4) NOT NULL DEFAULT '0',
  view_cost tinyint(4) NOT NULL DEFAULT '0',
  view_profit tinyint(4) NOT NULL DEFAULT '0',
  edit_other_voucher tinyint(4) NOT NULL DEFAULT '0',
  enabled_sales_m tinyint(4) NOT NULL DEFAULT '1',
  so_view tinyint(4) NOT NULL DEFAULT '1',
  so_add tinyint(4) NOT NULL DEFAULT '1',
  so_edit tinyint(4) NOT NULL DEFAULT '0',
  so_delete tinyint(4) NOT NULL DEFAULT '0',
  so_print tinyint(4) NOT NULL DEFAULT '1',
  sb_view tinyint(4) NOT NULL DEFAULT '1',
  sb_add tinyint(4) NOT NULL DEFAULT '1',
  sb_edit tinyint(4) NOT NULL DEFAULT '0',
  sb_delete tinyint(4) NOT NULL DEFAULT '0',
  sb_print tinyint(4) NOT NULL DEFAULT '1',
  enabled_purchase_m tinyint(4) NOT NULL DEFAULT '1',
  po_view tinyint(4) NOT NULL DEFAULT '1',
  po_add tinyint(4) NOT NULL DEFAULT '1',
  po_edit tinyint(4) NOT NULL DEFAULT '0',
  po_delete tinyint(4) NOT NULL DEFAULT '0',
  po_print tinyint(4) NOT NULL DEFAULT '1',
  pi_view tinyint(4) NOT NULL DEFAULT '1',
  pi_add tinyint(4) NOT NULL DEFAULT '1',
  pi_edit tinyint(4) NOT NULL DEFAULT '0',
  pi_delete tinyint(4) NOT NULL DEFAULT '0',
  pi_print tinyint(4) NOT NULL DEFAULT '1',
  enabled_inventory_m tinyint(4) NOT NULL DEFAULT '1',
  stock_transfer_view tinyint(4) NOT NULL DEFAULT '1',
  stock_transfer_add tinyint(4) NOT NULL DEFAULT '1',
  stock_transfer_edit tinyint(4) NOT NULL DEFAULT '0',
  stock_transfer_delete tinyint(4) NOT NULL DEFAULT '0',
  stock_transfer_print tinyint(4) NOT NULL DEFAULT '1',
  stock_count_view tinyint(4) NOT NULL DEFAULT '1',
  stock_count_add tinyint(4) NOT NULL DEFAULT '1',
  stock_count_edit tinyint(4) NOT NULL DEFAULT '0',
  stock_count_delete tinyint(4) NOT NULL DEFAULT '0',
  stock_count_import tinyint(4) NOT NULL DEFAULT '0',
  stock_count_export tinyint(4) NOT NULL DEFAULT '0',
  enabled_fund_m tinyint(4) NOT NULL DEFAULT '1',
  receipt_view tinyint(4) NOT NULL DEFAULT '1',
  receipt_add tinyint(4) NOT NULL DEFAULT '1',
  receipt_edit tinyint(4) NOT NULL DEFAULT '0',
  receipt_delete tinyint(4) NOT NULL DEFAULT '0',
  receipt_print tinyint(4) NOT NULL DEFAULT '1',
  payment_view tinyint(4) NOT NULL DEFAULT '1',
  payment_add tinyint(4) NOT NULL DEFAULT '1',
  payment_edit tinyint(4) NOT NULL DEFAULT '0',
  payment_delete tinyint(4) NOT NULL DEFAULT '0',
  payment_print tinyint(4) NOT NULL DEFAULT '1',
  customer_statement_view tinyint(4) NOT NULL DEFAULT '0',
  customer_statement_export tinyint(4) NOT NULL DEFAULT '0',
  supplier_statement_view tinyint(4) NOT NULL DEFAULT '0',
  supplier_statement_export tinyint(4) NOT NULL DEFAULT '0',
  income_view tinyint(4) NOT NULL DEFAULT '1',
  income_add tinyint(4) NOT NULL DEFAULT '1',
  income_edit tinyint(4) NOT NULL DEFAULT '0',
  income_delete tinyint(4) NOT NULL DEFAULT '0',
  expense_view tinyint(4) NOT NULL DEFAULT '1',
  expense_add tinyint(4) NOT NULL DEFAULT '1',
  expense_edit tinyint(4) NOT NULL DEFAULT '0',
  expense_delete tinyint(4) NOT NULL DEFAULT '0',
  enabled_base_data_m tinyint(4) NOT NULL DEFAULT '1',
  warehouse_view tinyint(4) NOT NULL DEFAULT '1',
  warehouse_add tinyint(4) NOT NULL DEFAULT '0',
  warehouse_edit tinyint(4) NOT NULL DEFAULT '0',
  warehouse_delete tinyint(4) NOT NULL DEFAULT '0',
  goods_view tinyint(4) NOT NULL DEFAULT '1',
  goods_add tinyint(4) NOT NULL DEFAULT '1',
  goods_edit tinyint(4) NOT NULL DEFAULT '0',
  goods_delete tinyint(4) NOT NULL DEFAULT '0',
  goods_import tinyint(4) NOT NULL DEFAULT '0',
  goods_export tinyint(4) NOT NULL DEFAULT '0',
  goods_category_view tinyint(4) NOT NULL DEFAULT '1',
  goods_category_add tinyint(4) NOT NULL DEFAULT '1',
  goods_category_edit tinyint(4) NOT NULL DEFAULT '0',
  goods_category_delete tinyint(4) NOT NULL DEFAULT '0',
  spec_view tinyint(4) NOT NULL DEFAULT '1',
  spec_add tinyint(4) NOT NULL DEFAULT '1',
  spec_edit tinyint(4) NOT NULL DEFAULT '0',
  spec_delete tinyint(4) NOT NULL DEFAULT '0',
  customer_view tinyint(4) NOT NULL DEFAULT '1',
  customer_add tinyint(4) NOT NULL DEFAULT '1',
  customer_edit tinyint(4) NOT NULL DEFAULT '0',
  customer_delete tinyint(4) NOT NULL DEFAULT '0',
  customer_import tinyint(4) NOT NULL DEFAULT '0',
  customer_export tinyint(4) NOT NULL DEFAULT '0',
  supplier_view tinyint(4) NOT NULL DEFAULT '1',
  supplier_add tinyint(4) NOT NULL DEFAULT '1',
  supplier_edit tinyint(4) NOT NULL DEFAULT '0',
  supplier_delete tinyint(4) NOT NULL DEFAULT '0',
  supplier_import tinyint(4) NOT NULL DEFAULT '0',
  supplier_export tinyint(4) NOT NULL DEFAULT '0',
  income_category_view tinyint(4) NOT NULL DEFAULT '1',
  income_category_add tinyint(4) NOT NULL DEFAULT '1',
  income_category_edit tinyint(4) NOT NULL DEFAULT '0',
  income_category_delete tinyint(4) NOT NULL DEFAULT '0',
  expense_category_view tinyint(4) NOT NULL DEFAULT '1',
  expense_category_add tinyint(4) NOT NULL DEFAULT '1',
  expense_category_edit tinyint(4) NOT NULL DEFAULT '0',
  expense_category_delete tinyint(4) NOT NULL DEFAULT '0',
  enabled_settings_m tinyint(4) NOT NULL DEFAULT '0',
  sys_para_view tinyint(4) NOT NULL DEFAULT '0',
  sys_para_edit tinyint(4) NOT NULL DEFAULT '0',
  user_view tinyint(4) NOT NULL DEFAULT '0',
  user_add tinyint(4) NOT NULL DEFAULT '0',
  user_edit tinyint(4) NOT NULL DEFAULT '0',
  user_delete tinyint(4) NOT NULL DEFAULT '0',
  print_template_edit tinyint(4) NOT NULL DEFAULT '0',
  PRIMARY KEY (user_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE log_login (
  owner_id int(11) NOT NULL,
  user_id int(11) NOT NULL,
  login_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
  KEY owner_id (owner_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE sys_para (
  owner_id int(11) NOT NULL,
  enabled_single_row_discount tinyint(4) NOT NULL DEFAULT '1',
  enabled_whole_discount tinyint(4) NOT NULL DEFAULT '1',
  default_full_payment_for_sales_bill tinyint(4) NOT NULL DEFAULT '0',
  allow_negative_inventory tinyint(4) NOT NULL DEFAULT '1',
  enabled_double_units tinyint(4) NOT NULL DEFAULT '0',
  qty_decimal_places tinyint(4) NOT NULL DEFAULT '2',
  conversation_rate_decimal_places tinyint(4) NOT NULL DEFAULT '2',
  unitcost_decimal_places tinyint(4) NOT NULL DEFAULT '4',
  price_decimal_places tinyint(4) NOT NULL DEFAULT '2',
  amount_decimal_places tinyint(4) NOT NULL DEFAULT '2',
  default_show_recent_months_for_query int(11) NOT NULL DEFAULT '-3',
  enabled_goods_udf1 tinyint(4) NOT NULL DEFAULT '0',
  enabled_goods_udf2 tinyint(4) NOT NULL DEFAULT '0',
  enabled_goods_udf3 tinyint(4) NOT NULL DEFAULT '0',
  enabled_goods_udf4 tinyint(4) NOT NULL DEFAULT '0',
  enabled_goods_udf5 tinyint(4) NOT NULL DEFAULT '0',
  goods_udf_name1 varchar(30) DEFAULT NULL,
  goods_udf_name2 varchar(30) DEFAULT NULL,
  goods_udf_name3 varchar(30) DEFAULT NULL,
  goods_udf_name4 varchar(30) DEFAULT NULL,
  goods_udf_name5 varchar(30) DEFAULT NULL,
  PRIMARY KEY (owner_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE voucher_no_start_letter (
  owner_id int(11) NOT NULL,
  sale_order varchar(5) NOT NULL DEFAULT 'XSDD',
  sale_bill varchar(5) NOT NULL DEFAULT 'XSD',
  sale_bill_return varchar(5) NOT NULL DEFAULT 'XSTHD',
  po varchar(5) NOT NULL DEFAULT 'CGDD',
  pi varchar(5) NOT NULL DEFAULT 'CGD',
  pi_return varchar(5) NOT NULL DEFAULT 'CGTHD',
  receipt varchar(5) NOT NULL DEFAULT 'SKD',
  payment_bill varchar(5) NOT NULL DEFAULT 'FKD',
  expense varchar(5) NOT NULL DEFAULT 'FYD',
  income varchar(5) NOT NULL DEFAULT 'SRD',
  PRIMARY KEY (owner_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE voucher_no (
  voucher_type_id int(11) NOT NULL,
  owner_id int(11) NOT NULL,
  year_of_voucher int(11) NOT NULL,
  max_no int(11) NOT NULL,
  user_id int(11) DEFAULT NULL,
  created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
  KEY owner_id (owner_id, voucher_type_id, year_of_voucher)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE warehouse (
  warehouse_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  warehouse_name varchar(50) NOT NULL,
  contact varchar(50) DEFAULT NULL,
  tel varchar(50) DEFAULT NULL,
  address varchar(200) DEFAULT NULL,
  remark varchar(200) DEFAULT NULL,
  is_valid tinyint(4) NOT NULL DEFAULT '1',
  is_reserved tinyint(4) NOT NULL DEFAULT '0',
  PRIMARY KEY (warehouse_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE settlement_account (
  account_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  account_name varchar(50) NOT NULL,
  is_valid tinyint(4) NOT NULL DEFAULT '1',
  is_reserved tinyint(4) NOT NULL DEFAULT '0',
  PRIMARY KEY (account_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE unit (
  unit_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  unit_name varchar(20) NOT NULL,
  PRIMARY KEY (unit_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE brand (
  brand_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  brand_name varchar(50) NOT NULL,
  PRIMARY KEY (brand_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE production_place (
  id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  name varchar(50) NOT NULL,
  PRIMARY KEY (id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE goods_grade (
  grade_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  grade_name varchar(50) NOT NULL,
  PRIMARY KEY (grade_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE goods_category (
  category_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  category_name varchar(50) NOT NULL,
  level int(11) NOT NULL DEFAULT '0',
  parent_category_id int(11) NOT NULL DEFAULT '0',
  is_sys tinyint(4) NOT NULL DEFAULT '0',
  PRIMARY KEY (category_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE goods_spec_type (
  spec_type_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  spec_type_name varchar(50) NOT NULL,
  PRIMARY KEY (spec_type_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE goods_spec (
  spec_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  spec_type_id int(11) NOT NULL,
  spec_name varchar(50) NOT NULL,
  PRIMARY KEY (spec_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE goods_group (
  group_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  remark varchar(200) DEFAULT NULL,
  PRIMARY KEY (group_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE goods (
  goods_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  goods_code varchar(50) DEFAULT NULL,
  goods_name varchar(100) NOT NULL,
  barcode varchar(50) DEFAULT NULL,
  model varchar(100) DEFAULT NULL,
  spec varchar(100) DEFAULT NULL,
  category_id int(11) DEFAULT NULL,
  brand_id int(11) DEFAULT NULL,
  production_place_id int(11) DEFAULT NULL,
  grade_id int(11) DEFAULT NULL,
  supplier_id int(11) DEFAULT NULL,
  group_id int(11) DEFAULT NULL,
  small_unit_id int(11) DEFAULT NULL,
  big_unit_id int(11) DEFAULT NULL,
  enabled_double_units tinyint(4) NOT NULL DEFAULT '0',
  unit_conversion_rate decimal(16,6) DEFAULT NULL,
  purchase_price decimal(16,6) NOT NULL DEFAULT '0.000000',
  retail_price decimal(16,6) NOT NULL DEFAULT '0.000000',
  wholesale_price decimal(16,6) NOT NULL DEFAULT '0.000000',
  purchase_price_big_unit decimal(16,6) NOT NULL DEFAULT '0.000000',
  retail_price_big_unit decimal(16,6) NOT NULL DEFAULT '0.000000',
  wholesale_price_big_unit decimal(16,6) NOT NULL DEFAULT '0.000000',
  udf_price1 decimal(16,6) NOT NULL DEFAULT '0.000000',
  udf_price2 decimal(16,6) NOT NULL DEFAULT '0.000000',
  udf_price3 decimal(16,6) NOT NULL DEFAULT '0.000000',
  udf_price4 decimal(16,6) NOT NULL DEFAULT '0.000000',
  udf_price5 decimal(16,6) NOT NULL DEFAULT '0.000000',
  udf_price1_big_unit decimal(16,6) NOT NULL DEFAULT '0.000000',
  udf_price2_big_unit decimal(16,6) NOT NULL DEFAULT '0.000000',
  udf_price3_big_unit decimal(16,6) NOT NULL DEFAULT '0.000000',
  udf_price4_big_unit decimal(16,6) NOT NULL DEFAULT '0.000000',
  udf_price5_big_unit decimal(16,6) NOT NULL DEFAULT '0.000000',
  min_stock decimal(16,6) DEFAULT NULL,
  max_stock decimal(16,6) DEFAULT NULL,
  initial_qty decimal(16,6) NOT NULL DEFAULT '0.000000',
  initial_unit_cost decimal(16,6) NOT NULL DEFAULT '0.000000',
  initial_amount decimal(16,6) NOT NULL DEFAULT '0.000000',
  is_multi_spec tinyint(4) NOT NULL DEFAULT '0',
  has_spec_id_1 tinyint(4) NOT NULL DEFAULT '0',
  spec_type_id_1 int(11) DEFAULT NULL,
  spec_id_1 int(11) DEFAULT NULL,
  has_spec_id_2 tinyint(4) NOT NULL DEFAULT '0',
  spec_type_id_2 int(11) DEFAULT NULL,
  spec_id_2 int(11) DEFAULT NULL,
  has_spec_id_3 tinyint(4) NOT NULL DEFAULT '0',
  spec_type_id_3 int(11) DEFAULT NULL,
  spec_id_3 int(11) DEFAULT NULL,
  other varchar(200) DEFAULT NULL,
  udf1 varchar(100) DEFAULT NULL,
  udf2 varchar(100) DEFAULT NULL,
  udf3 varchar(100) DEFAULT NULL,
  udf4 varchar(100) DEFAULT NULL,
  udf5 varchar(100) DEFAULT NULL,
  remark varchar(100) DEFAULT NULL,
  is_valid tinyint(4) NOT NULL DEFAULT '1',
  PRIMARY KEY (goods_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE goods_pic (
  goods_id int(11) NOT NULL,
  owner_id int(11) NOT NULL,
  small_pic mediumblob,
  big_pic mediumblob,
  PRIMARY KEY (goods_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE goods_initial (
  row_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  goods_id int(11) NOT NULL,
  warehouse_id int(11) NOT NULL,
  initial_qty decimal(16,6) NOT NULL DEFAULT '0.000000',
  initial_qty_small_unit decimal(16,6) NOT NULL DEFAULT '0.000000',
  initial_unit_cost decimal(16,6) NOT NULL DEFAULT '0.000000',
  initial_amount decimal(16,6) NOT NULL DEFAULT '0.000000',
  location varchar(50) DEFAULT NULL,
  PRIMARY KEY (row_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE goods_location (
  row_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  goods_id int(11) NOT NULL,
  warehouse_id int(11) NOT NULL,
  location varchar(50) DEFAULT NULL,
  PRIMARY KEY (row_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE max_barcode (
  owner_id int(11) NOT NULL,
  max_number int(11) NOT NULL DEFAULT '0',
  PRIMARY KEY (owner_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE max_goods_code (
  owner_id int(11) NOT NULL,
  max_number int(11) NOT NULL DEFAULT '0',
  PRIMARY KEY (owner_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE customer_category (
  category_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  category_name varchar(50) NOT NULL,
  PRIMARY KEY (category_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE supplier_category (
  category_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  category_name varchar(50) NOT NULL,
  PRIMARY KEY (category_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE customer_price_level (
  owner_id int(11) NOT NULL,
  price_level_id int(11) NOT NULL,
  price_level_name varchar(50) NOT NULL,
  is_enabled tinyint(4) NOT NULL DEFAULT '1',
  is_reserved tinyint(4) NOT NULL DEFAULT '0',
  PRIMARY KEY (owner_id, price_level_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE customer_supplier (
  row_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  cs_name varchar(100) NOT NULL,
  type tinyint(4) NOT NULL DEFAULT '1',
  status_id int(11) NOT NULL DEFAULT '1',
  category_id int(11) DEFAULT NULL,
  supplier_category_id int(11) DEFAULT NULL,
  price_level_id int(11) NOT NULL DEFAULT '1',
  price_level_for_not_set int(11) NOT NULL DEFAULT '1',
  discount_rate_percentage decimal(10,2) NOT NULL DEFAULT '100.00',
  description varchar(200) DEFAULT NULL,
  initial_due decimal(16,6) NOT NULL DEFAULT '0.000000',
  invoice_company_name varchar(100) DEFAULT NULL,
  invoice_tax_no varchar(50) DEFAULT NULL,
  invoice_addr_tel varchar(200) DEFAULT NULL,
  invoice_bank varchar(200) DEFAULT NULL,
  is_reserved tinyint(4) NOT NULL DEFAULT '0',
  created_by int(11) DEFAULT NULL,
  created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
  modified_by int(11) DEFAULT NULL,
  modified_datetime datetime DEFAULT NULL,
  PRIMARY KEY (row_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE customer_supplier_addr (
  address_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  customer_supplier_id int(11) NOT NULL,
  contact varchar(50) DEFAULT NULL,
  mobile varchar(30) DEFAULT NULL,
  tel varchar(50) DEFAULT NULL,
  wechat varchar(50) DEFAULT NULL,
  email varchar(100) DEFAULT NULL,
  address varchar(200) DEFAULT NULL,
  remark varchar(200) DEFAULT NULL,
  is_default tinyint(4) NOT NULL DEFAULT '0',
  PRIMARY KEY (address_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE customer_exclusive_price (
  owner_id int(11) NOT NULL,
  customer_id int(11) NOT NULL,
  goods_id int(11) NOT NULL,
  small_unit_id int(11) DEFAULT NULL,
  exclusive_price_small_unit decimal(16,6) DEFAULT NULL,
  big_unit_id int(11) DEFAULT NULL,
  exclusive_price_big_unit decimal(16,6) DEFAULT NULL,
  created_by int(11) DEFAULT NULL,
  created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
  modified_by int(11) DEFAULT NULL,
  modified_datetime datetime DEFAULT NULL,
  KEY customer_goods (customer_id, goods_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE so (
  soid int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  customer_id int(11) NOT NULL,
  customer_address_id int(11) DEFAULT NULL,
  sales_id int(11) DEFAULT NULL,
  voucher_no varchar(30) NOT NULL,
  voucher_date date NOT NULL,
  ship_date date DEFAULT NULL,
  description varchar(200) DEFAULT NULL,
  deposit decimal(16,6) NOT NULL DEFAULT '0.000000',
  settlement_account_id int(11) DEFAULT NULL,
  total_order_qty decimal(16,6) NOT NULL DEFAULT '0.000000',
  total_shiped_qty decimal(16,6) NOT NULL DEFAULT '0.000000',
  total_amount decimal(16,6) NOT NULL DEFAULT '0.000000',
  total_amount_after_discount decimal(16,6) NOT NULL DEFAULT '0.000000',
  discount_rate_for_whole decimal(10,2) NOT NULL DEFAULT '100.00',
  status_id int(11) NOT NULL DEFAULT '0',
  created_by int(11) DEFAULT NULL,
  created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
  modified_by int(11) DEFAULT NULL,
  modified_datetime datetime DEFAULT NULL,
  approved_by int(11) DEFAULT NULL,
  PRIMARY KEY (soid)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE so_detail (
  row_id int(11) NOT NULL AUTO_INCREMENT,
  soid int(11) NOT NULL,
  owner_id int(11) NOT NULL,
  goods_id int(11) NOT NULL,
  unit_id int(11) NOT NULL,
  warehouse_id int(11) DEFAULT NULL,
  order_qty decimal(16,6) NOT NULL DEFAULT '0.000000',
  shipped_qty decimal(16,6) NOT NULL DEFAULT '0.000000',
  unit_price decimal(16,6) NOT NULL DEFAULT '0.000000',
  discount_rate decimal(10,2) NOT NULL DEFAULT '100.00',
  price_after_discount decimal(16,6) NOT NULL DEFAULT '0.000000',
  amount decimal(16,6) NOT NULL DEFAULT '0.000000',
  remark varchar(100) DEFAULT NULL,
  PRIMARY KEY (row_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE sb (
  sbid int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  customer_id int(11) NOT NULL,
  custeomer_address_id int(11) DEFAULT NULL,
  sales_id int(11) DEFAULT NULL,
  soid int(11) DEFAULT NULL,
  voucher_no varchar(30) NOT NULL,
  voucher_date datetime NOT NULL,
  description varchar(200) DEFAULT NULL,
  is_return tinyint(4) NOT NULL DEFAULT '0',
  is_valid tinyint(4) NOT NULL DEFAULT '1',
  this_collection decimal(16,6) NOT NULL DEFAULT '0.000000',
  deduce_deposit decimal(16,6) NOT NULL DEFAULT '0.000000',
  settlement_account_id int(11) DEFAULT NULL,
  total_qty decimal(16,6) NOT NULL DEFAULT '0.000000',
  total_amount decimal(16,6) NOT NULL DEFAULT '0.000000',
  total_amount_after_discount decimal(16,6) NOT NULL DEFAULT '0.000000',
  discount_rate_for_whole decimal(10,2) NOT NULL DEFAULT '100.00',
  created_by int(11) DEFAULT NULL,
  created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
  modified_by int(11) DEFAULT NULL,
  modified_datetime datetime DEFAULT NULL,
  approved_by int(11) DEFAULT NULL,
  PRIMARY KEY (sbid)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE po (
  poid int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  supplier_id int(11) NOT NULL,
  buyer_id int(11) DEFAULT NULL,
  voucher_no varchar(30) NOT NULL,
  voucher_date date NOT NULL,
  ship_date date DEFAULT NULL,
  description varchar(200) DEFAULT NULL,
  is_return tinyint(4) NOT NULL DEFAULT '0',
  status_id int(11) NOT NULL DEFAULT '0',
  deposit decimal(16,6) NOT NULL DEFAULT '0.000000',
  settlement_account_id int(11) DEFAULT NULL,
  total_qty decimal(16,6) NOT NULL DEFAULT '0.000000',
  total_rec_qty decimal(16,6) NOT NULL DEFAULT '0.000000',
  total_amount decimal(16,6) NOT NULL DEFAULT '0.000000',
  total_amount_after_discount decimal(16,6) NOT NULL DEFAULT '0.000000',
  discount_rate_for_whole decimal(10,2) NOT NULL DEFAULT '100.00',
  created_by int(11) DEFAULT NULL,
  created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
  modified_by int(11) DEFAULT NULL,
  modified_datetime datetime DEFAULT NULL,
  approved_by int(11) DEFAULT NULL,
  PRIMARY KEY (poid)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE po_detail (
  row_id int(11) NOT NULL AUTO_INCREMENT,
  poid int(11) NOT NULL,
  owner_id int(11) NOT NULL,
  warehouse_id int(11) DEFAULT NULL,
  goods_id int(11) NOT NULL,
  unit_id int(11) NOT NULL,
  qty decimal(16,6) NOT NULL DEFAULT '0.000000',
  rec_qty decimal(16,6) NOT NULL DEFAULT '0.000000',
  unit_price decimal(16,6) NOT NULL DEFAULT '0.000000',
  amount decimal(16,6) NOT NULL DEFAULT '0.000000',
  remark varchar(100) DEFAULT NULL,
  PRIMARY KEY (row_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE pi (
  piid int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  supplier_id int(11) NOT NULL,
  buyer_id int(11) DEFAULT NULL,
  poid int(11) DEFAULT NULL,
  voucher_no varchar(30) NOT NULL,
  voucher_date datetime NOT NULL,
  description varchar(200) DEFAULT NULL,
  is_return tinyint(4) NOT NULL DEFAULT '0',
  is_valid tinyint(4) NOT NULL DEFAULT '1',
  this_payment decimal(16,6) NOT NULL DEFAULT '0.000000',
  settlement_account_id int(11) DEFAULT NULL,
  total_qty decimal(16,6) NOT NULL DEFAULT '0.000000',
  total_amount decimal(16,6) NOT NULL DEFAULT '0.000000',
  total_amount_after_discount decimal(16,6) NOT NULL DEFAULT '0.000000',
  discount_rate_for_whole decimal(10,2) NOT NULL DEFAULT '100.00',
  created_by int(11) DEFAULT NULL,
  created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
  modified_by int(11) DEFAULT NULL,
  modified_datetime datetime DEFAULT NULL,
  PRIMARY KEY (piid)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE stock_io (
  row_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  voucher_type_id int(11) NOT NULL,
  voucher_id int(11) NOT NULL,
  voucher_date date DEFAULT NULL,
  warehouse_id int(11) DEFAULT NULL,
  goods_id int(11) NOT NULL,
  unit_id int(11) DEFAULT NULL,
  qty decimal(16,6) NOT NULL DEFAULT '0.000000',
  qty_small_unit decimal(16,6) NOT NULL DEFAULT '0.000000',
  is_small_unit tinyint(4) NOT NULL DEFAULT '1',
  unit_price decimal(16,6) NOT NULL DEFAULT '0.000000',
  discount_rate decimal(10,2) NOT NULL DEFAULT '100.00',
  price_after_discount decimal(16,6) NOT NULL DEFAULT '0.000000',
  amount decimal(16,6) NOT NULL DEFAULT '0.000000',
  remark varchar(100) DEFAULT NULL,
  is_valid tinyint(4) NOT NULL DEFAULT '1',
  created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (row_id),
  KEY voucher (voucher_type_id, voucher_id),
  KEY goods_id (goods_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE money_io (
  row_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  voucher_type_id int(11) NOT NULL,
  voucher_id int(11) NOT NULL,
  voucher_date date DEFAULT NULL,
  customer_supplier_id int(11) NOT NULL DEFAULT '-1',
  income_expense_category_id int(11) DEFAULT NULL,
  settlement_account_id int(11) DEFAULT NULL,
  amount decimal(16,6) NOT NULL DEFAULT '0.000000',
  paid decimal(16,6) NOT NULL DEFAULT '0.000000',
  due_added decimal(16,6) NOT NULL DEFAULT '0.000000',
  brief varchar(200) DEFAULT NULL,
  remark varchar(200) DEFAULT NULL,
  is_valid tinyint(4) NOT NULL DEFAULT '1',
  created_by int(11) DEFAULT NULL,
  created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
  modified_by int(11) DEFAULT NULL,
  modified_datetime datetime DEFAULT NULL,
  PRIMARY KEY (row_id),
  KEY voucher (voucher_type_id, voucher_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE receipt (
  receipt_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  customer_id int(11) NOT NULL,
  payee_id int(11) DEFAULT NULL,
  voucher_no varchar(30) NOT NULL,
  voucher_date date NOT NULL,
  account_period date DEFAULT NULL,
  description varchar(200) DEFAULT NULL,
  total_amount decimal(16,6) NOT NULL DEFAULT '0.000000',
  created_by int(11) DEFAULT NULL,
  created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
  modified_by int(11) DEFAULT NULL,
  modified_datetime datetime DEFAULT NULL,
  PRIMARY KEY (receipt_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE payment_bill (
  payment_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  supplier_id int(11) NOT NULL,
  payer_id int(11) DEFAULT NULL,
  voucher_no varchar(30) NOT NULL,
  voucher_date date NOT NULL,
  account_period date DEFAULT NULL,
  description varchar(200) DEFAULT NULL,
  total_amount decimal(16,6) NOT NULL DEFAULT '0.000000',
  created_by int(11) DEFAULT NULL,
  created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
  modified_by int(11) DEFAULT NULL,
  modified_datetime datetime DEFAULT NULL,
  PRIMARY KEY (payment_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE expense_category (
  category_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  category_name varchar(100) NOT NULL,
  PRIMARY KEY (category_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE income_category (
  category_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  category_name varchar(100) NOT NULL,
  PRIMARY KEY (category_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE expense (
  expense_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  voucher_no varchar(30) NOT NULL,
  voucher_date date NOT NULL,
  description varchar(200) DEFAULT NULL,
  total_amount decimal(16,6) NOT NULL DEFAULT '0.000000',
  created_by int(11) DEFAULT NULL,
  created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
  modified_by int(11) DEFAULT NULL,
  modified_datetime datetime DEFAULT NULL,
  PRIMARY KEY (expense_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE income (
  income_id int(11) NOT NULL AUTO_INCREMENT,
  owner_id int(11) NOT NULL,
  voucher_no varchar(30) NOT NULL,
  voucher_date date NOT NULL,
  description varchar(200) DEFAULT NULL,
  total_amount decimal(16,6) NOT NULL DEFAULT '0.000000',
  created_by int(11) DEFAULT NULL,
  created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
  modified_by int(11) DEFAULT NULL,
  modified_datetime datetime DEFAULT NULL,
  PRIMARY KEY (income_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;
