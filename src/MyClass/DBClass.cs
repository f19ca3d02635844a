/*
 * Brings the MySQL schema up to the newest layout, starting from the version number stored in
 * db_version for owner_id -1. UpdateDBStructure reads that number once, opens a transaction on
 * MysqlClass.Connection and calls the UpdateV steps in ascending version order, passing each the
 * same starting number. A step works only when that number is below its own, and it ends by
 * writing its own number back to db_version. The first step that returns false stops the chain and
 * the transaction is rolled back. If every step succeeds, the transaction is committed. Each step
 * guards its additions with information_schema or SHOW COLUMNS checks, so a repeated run adds only
 * what is absent.
 */
using MySql.Data.MySqlClient;
using System;
using System.Windows;

namespace seltalor.MyClass
{
    /// <summary>
    /// Holds only static members. UpdateDBStructure is the one entry point callable from outside,
    /// because each UpdateV method has no access modifier and is therefore private.
    /// </summary>
    class DBClass
    {
        /// <summary>
        /// Returns true only when the stored version was read, the transaction was opened and every
        /// step returned true. For example, with version_no 12 the steps for 2 to 12 return true at
        /// once, the steps for 13, 14, 16 and 17 do their work, and version_no ends at 17. A null
        /// or empty value from the db_version query returns false before any transaction is begun,
        /// so nothing is committed or rolled back in that case.
        /// </summary>
        public static bool UpdateDBStructure()
        {
            // Serves both as the result and as the signal the finally block reads to choose
            // between commit and rollback. It holds false on every early return.
            bool blnTrue = false;
            // Set only after BeginTransaction succeeds, so the finally block touches Transaction
            // only when one exists. If the read or the parse fails first, Transaction is still
            // null and is left alone.
            bool blnCommit = false;
            string strVersion = null;
            // Read once and never updated. Each step compares against this starting number, not
            // against the version written by the step before it.
            int intVersion = 0;
            MySqlTransaction Transaction = null;
            try
            {
                // The row with owner_id -1 holds the one schema version for the whole database.
                strVersion = MysqlClass.GetOneFieldValue("select version_no from db_version where owner_id=-1");
                // A non-numeric value makes int.Parse throw. The catch below then shows the
                // message, and the method returns false with no transaction open.
                if (strVersion != null && strVersion.Length > 0)
                    intVersion = int.Parse(strVersion);
                else
                    return false;

                // Begun only after a usable version was read. The steps never receive this object:
                // they issue their statements through MysqlClass, and the object is used here only
                // to commit or roll back.
                Transaction = MysqlClass.Connection.BeginTransaction();
                blnCommit = true;

                // The steps must keep ascending order, because later ones change what earlier ones
                // add. V7 places columns after stock_statistics_view from V2, and V13 retypes
                // tables created by V2, V6 and V11.
                blnTrue = UpdateV2(intVersion);//将数据库结构升级到V2
                // The assignment has already set blnTrue to false, which is what the finally block
                // tests when it picks rollback for this early return.
                if (!blnTrue)
                    return false;

                // A step returns true without doing anything when the stored version already
                // reaches its number, so only the steps above the starting version change the
                // schema.
                blnTrue = UpdateV3(intVersion);//将数据库结构升级到V3
                if (!blnTrue)
                    return false;

                blnTrue = UpdateV4(intVersion);//将数据库结构升级到V4
                if (!blnTrue)
                    return false;

                blnTrue = UpdateV5(intVersion);//将数据库结构升级到V5
                if (!blnTrue)
                    return false;

                // V6 creates internal_stockin and internal_stockout, which V13 later retypes.
                // Starting below 6, the same pass creates them before V13 needs them.
                blnTrue = UpdateV6(intVersion);//将数据库结构升级到V6
                if (!blnTrue)
                    return false;

                blnTrue = UpdateV7(intVersion);//将数据库结构升级到V7
                if (!blnTrue)
                    return false;

                // The result of V8 depends on Var.gblnIsUsingOnlineTrial, so that flag has to hold
                // its final value before this method is called.
                blnTrue = UpdateV8(intVersion);//将数据库结构升级到V8
                if (!blnTrue)
                    return false;

                blnTrue = UpdateV9(intVersion);//将数据库结构升级到V9
                if (!blnTrue)
                    return false;

                blnTrue = UpdateV10(intVersion);//将数据库结构升级到V10
                if (!blnTrue)
                    return false;

                // V11 creates the sq table, which both V13 and V16 alter further down this chain.
                blnTrue = UpdateV11(intVersion);//将数据库结构升级到V11
                if (!blnTrue)
                    return false;

                blnTrue = UpdateV12(intVersion);//将数据库结构升级到V12
                if (!blnTrue)
                    return false;

                // V13 runs unguarded CHANGE statements on many tables. It succeeds only if every
                // table it names already has the named column by this point.
                blnTrue = UpdateV13(intVersion);//将数据库结构升级到V13
                if (!blnTrue)
                    return false;

                blnTrue = UpdateV14(intVersion);//将数据库结构升级到V14
                if (!blnTrue)
                    return false;

                // The step after V14 is V16, and it tests for a version below 16, so a database
                // recorded at 14 or at 15 runs it.
                blnTrue = UpdateV16(intVersion);//将数据库结构升级到V16
                if (!blnTrue)
                    return false;

                // V17 places its first column after ep_export, which V14 adds, so these two calls
                // must stay in this order.
                blnTrue = UpdateV17(intVersion);//将数据库结构升级到V17
                if (!blnTrue)
                    return false;

                // Reached only after all fifteen calls returned true. The finally block commits on
                // this value.
                blnTrue = true;
            }
            catch (Exception ex)
            {
                // Reached for failures outside the steps, such as a failed version read, a bad
                // parse or BeginTransaction throwing, because each step catches its own exceptions
                // and turns them into false.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The transaction is committed only when every step reported success. Any step
                // returning false, or an exception after the transaction began, rolls it back.
                // A rollback cannot undo CREATE or ALTER (MySQL commits them at once), so the
                // table steps check for the finished table, not its existence, and a rerun
                // completes a table that an earlier failed run left without its key.
                if (blnCommit)
                {
                    // Commit and Rollback sit outside any try, so an exception from either leaves
                    // this method instead of reaching the message box above.
                    if (blnTrue)
                        Transaction.Commit();
                    else
                        Transaction.Rollback();
                }
            }
            return blnTrue;
        }

        /// <summary>
        /// Adds the goods_transfer and stock_count tables, their prefix columns in
        /// voucher_no_start_letter, two quantity columns in stock_io and five columns in user, then
        /// records version 2. Any negative ExecuteSQL result returns false at once and leaves the
        /// rest of the step undone.
        /// </summary>
        static bool UpdateV2(int intVersionNo)
        {
            bool blnTrue = false;
            try
            {
                // This guard uses the version read at the start, so within one run the block
                // executes at most once.
                if (intVersionNo < 2)
                {
                    //新增goods_transfer表
                    if (MysqlClass.ExistedData("select column_name from information_schema.columns where table_schema=database() and table_name='goods_transfer' and column_name='row_id' and extra like '%auto_increment%'") == false)
                    {
                        // The table is created with row_id as a plain int and no key. The two
                        // statements that follow add the key and then AUTO_INCREMENT.
                        if (MysqlClass.ExecuteSQL("CREATE TABLE IF NOT EXISTS goods_transfer (" +
                                                   "row_id int(11) NOT NULL," +
                                                   "owner_id int(11) NOT NULL," +
                                                   "entity_id int(11) NOT NULL DEFAULT '0'," +
                                                   "warehouse_id_from int(11) NOT NULL," +
                                                   "warehouse_id_to int(11) NOT NULL," +
                                                   "handled_by_id_from int(11) NOT NULL DEFAULT '-1'," +
                                                   "handled_by_id_to int(11) NOT NULL DEFAULT '-1'," +
                                                   "voucher_no varchar(30) NOT NULL," +
                                                   "voucher_date datetime NOT NULL," +
                                                   "description varchar(50) DEFAULT NULL," +
                                                   "total_qty decimal(16, 6) NOT NULL DEFAULT '0.000000'," +
                                                   "created_by int(11) NOT NULL," +
                                                   "created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP," +
                                                   "modified_by int(11) DEFAULT NULL," +
                                                   "modified_datetime datetime DEFAULT NULL" +
                                                   ") ENGINE = InnoDB AUTO_INCREMENT = 1 DEFAULT CHARSET = utf8 COMMENT = '调拨单' ") < 0)
                            return false;
                        // The key is added only if information_schema.statistics shows no PRIMARY
                        // index, so a table whose key survived an earlier run does not fail on a
                        // second primary key.
                        if (MysqlClass.ExistedData("select index_name from information_schema.statistics where table_schema=database() and table_name='goods_transfer' and index_name='PRIMARY'") == false && MysqlClass.ExecuteSQL("ALTER TABLE goods_transfer ADD PRIMARY KEY(row_id)") < 0)
                            return false;
                        // This has to come after the key, because MySQL accepts an AUTO_INCREMENT
                        // column only when it is indexed. On a table that already holds rows,
                        // InnoDB does not set the counter below the highest existing row_id plus
                        // one.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE goods_transfer MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1") < 0)
                            return false;
                    }
                    //新增stock_count表
                    if (MysqlClass.ExistedData("select column_name from information_schema.columns where table_schema=database() and table_name='stock_count' and column_name='row_id' and extra like '%auto_increment%'") == false)
                    {
                        // stock_count uses the same three stages as goods_transfer: create without
                        // a key, add the primary key if absent, then make row_id AUTO_INCREMENT.
                        // It also has a total_amount column and a single warehouse_id.
                        if (MysqlClass.ExecuteSQL("CREATE TABLE IF NOT EXISTS stock_count (" +
                                                   "row_id int(11) NOT NULL," +
                                                   "owner_id int(11) NOT NULL," +
                                                   "entity_id int(11) NOT NULL DEFAULT '0'," +
                                                   "warehouse_id int(11) NOT NULL," +
                                                   "voucher_no varchar(30) NOT NULL," +
                                                   "voucher_date datetime NOT NULL," +
                                                   "description varchar(50) DEFAULT NULL," +
                                                   "total_qty decimal(16, 6) NOT NULL DEFAULT '0.000000'," +
                                                   "total_amount decimal(16, 6) NOT NULL DEFAULT '0.000000'," +
                                                   "created_by int(11) NOT NULL," +
                                                   "created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP," +
                                                   "modified_by int(11) DEFAULT NULL," +
                                                   "modified_datetime datetime DEFAULT NULL" +
                                                   ") ENGINE = InnoDB AUTO_INCREMENT = 1 DEFAULT CHARSET = utf8 COMMENT = '盘点单' ") < 0)
                            return false;
                        if (MysqlClass.ExistedData("select index_name from information_schema.statistics where table_schema=database() and table_name='stock_count' and index_name='PRIMARY'") == false && MysqlClass.ExecuteSQL("ALTER TABLE stock_count ADD PRIMARY KEY(row_id)") < 0)
                            return false;
                        if (MysqlClass.ExecuteSQL("ALTER TABLE stock_count MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1") < 0)
                            return false;
                    }

                    // Each new document table gets a prefix column in voucher_no_start_letter, and
                    // existing rows take the column default. The SHOW COLUMNS check keeps a rerun
                    // from failing on a duplicate column.
                    if (MysqlClass.ExistedData("show columns from voucher_no_start_letter like 'goods_transfer'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE voucher_no_start_letter ADD goods_transfer VARCHAR(5) NOT NULL DEFAULT 'DBD' COMMENT '调拨单'") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from voucher_no_start_letter like 'stock_count'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE voucher_no_start_letter ADD stock_count VARCHAR(5) NOT NULL DEFAULT 'PDD' COMMENT '盘点单' ") < 0)
                            return false;
                    }
                    // qty_stock_count and qty_inventory are both decimal columns defaulting to 0
                    // and placed after qty.
                    if (MysqlClass.ExistedData("show columns from stock_io like 'qty_stock_count'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE stock_io ADD qty_stock_count DECIMAL(16, 6) NOT NULL DEFAULT '0' COMMENT '盘点库存' AFTER qty") < 0)
                            return false;
                    }
                    // This column also goes directly after qty, so it lands ahead of
                    // qty_stock_count. The final order is qty, qty_inventory, qty_stock_count.
                    if (MysqlClass.ExistedData("show columns from stock_io like 'qty_inventory'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE stock_io ADD qty_inventory DECIMAL(16, 6) NOT NULL DEFAULT '0' COMMENT '系统库存' AFTER qty") < 0)
                            return false;
                    }
                    // This statement is not guarded. A CHANGE to the same definition can be
                    // repeated without error, so it runs on every pass through this block. It
                    // makes stock_io.voucher_date nullable with NULL as its default.
                    if (MysqlClass.ExecuteSQL("ALTER TABLE stock_io CHANGE voucher_date voucher_date DATETIME NULL DEFAULT NULL COMMENT '单据日期'") < 0)
                        return false;
                    // Placing stock_statistics_view after stock_count_export requires user to have
                    // that column already. Without it the ALTER fails and the step ends with
                    // false.
                    if (MysqlClass.ExistedData("show columns from user like 'stock_statistics_view'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD stock_statistics_view TINYINT NOT NULL DEFAULT '1' AFTER stock_count_export") < 0)
                            return false;
                    }
                    // All four due columns go directly after customer_statement_export, so each
                    // new one lands in front of those added before it. The final order is
                    // customer_statement_export, supplier_due_export, supplier_due_view,
                    // customer_due_export, customer_due_view, and all four start at 0.
                    if (MysqlClass.ExistedData("show columns from user like 'customer_due_view'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD customer_due_view TINYINT NOT NULL DEFAULT '0' AFTER customer_statement_export") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'customer_due_export'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD customer_due_export TINYINT NOT NULL DEFAULT '0' AFTER customer_statement_export") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'supplier_due_view'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD supplier_due_view TINYINT NOT NULL DEFAULT '0' AFTER customer_statement_export") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'supplier_due_export'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD supplier_due_export TINYINT NOT NULL DEFAULT '0' AFTER customer_statement_export") < 0)
                            return false;
                    }

                    // Writing the version is the last statement, so a step that stops part way
                    // does not record its number. modified_datetime gets the client's local
                    // DateTime.Now, formatted and quoted by PblFunction.
                    if (MysqlClass.ExecuteSQL("update db_version set version_no=2 ,modified_datetime=" + PblFunction.SngQuote(PblFunction.FormatDateTime(DateTime.Now)) + " where owner_id=-1") < 0)
                        return false;
                }
                // Also reached when intVersionNo is already 2 or higher, which counts as success.
                blnTrue = true;
            }
            catch (Exception ex)
            {
                // The message is shown and false is returned, which makes the caller roll back the
                // transaction's row changes.
                MessageBox.Show(ex.Message);
            }
            return blnTrue;
        }

        /// <summary>
        /// Adds length, width and height columns to so_detail and to po_detail, then records
        /// version 3. Each column is added only if SHOW COLUMNS does not find it.
        /// </summary>
        static bool UpdateV3(int intVersionNo)
        {
            bool blnTrue = false;
            try
            {
                if (intVersionNo < 3)
                {
                    // Each of the three columns goes directly after remark, so the one added last
                    // comes first. The resulting order is remark, height, width, length, the same
                    // order that sq_detail uses in V11.
                    if (MysqlClass.ExistedData("show columns from so_detail like 'length'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE so_detail ADD length DECIMAL(16, 6) NULL AFTER remark") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from so_detail like 'width'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE so_detail ADD width DECIMAL(16, 6) NULL AFTER remark") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from so_detail like 'height'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE so_detail ADD height DECIMAL(16, 6) NULL AFTER remark") < 0)
                            return false;
                    }
                    // po_detail gets the same three nullable DECIMAL(16, 6) columns, in the same
                    // order.
                    if (MysqlClass.ExistedData("show columns from po_detail like 'length'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE po_detail ADD length DECIMAL(16, 6) NULL AFTER remark") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from po_detail like 'width'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE po_detail ADD width DECIMAL(16, 6) NULL AFTER remark") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from po_detail like 'height'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE po_detail ADD height DECIMAL(16, 6) NULL AFTER remark") < 0)
                            return false;
                    }
                    if (MysqlClass.ExecuteSQL("update db_version set version_no=3 ,modified_datetime=" + PblFunction.SngQuote(PblFunction.FormatDateTime(DateTime.Now)) + " where owner_id=-1") < 0)
                        return false;
                }
                blnTrue = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnTrue;
        }

        /// <summary>
        /// Redefines remark as a utf8 VARCHAR(200) on goods, so_detail, stock_io and po_detail,
        /// then records version 4. These ALTERs are not guarded, but repeating them with the same
        /// definition changes nothing, so a repeated pass does not fail here.
        /// </summary>
        static bool UpdateV4(int intVersionNo)
        {
            bool blnTrue = false;
            try
            {
                if (intVersionNo < 4)
                {
                    // Naming remark twice in CHANGE keeps the column name and only redefines its
                    // type, character set, collation and default.
                    if (MysqlClass.ExecuteSQL("ALTER TABLE goods CHANGE remark remark VARCHAR(200) " +
                        "CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL") < 0)
                        return false;
                    if (MysqlClass.ExecuteSQL("ALTER TABLE so_detail CHANGE remark remark VARCHAR(200) " +
                        "CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL") < 0)
                        return false;
                    if (MysqlClass.ExecuteSQL("ALTER TABLE stock_io CHANGE remark remark VARCHAR(200) " +
                        "CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL") < 0)
                        return false;
                    if (MysqlClass.ExecuteSQL("ALTER TABLE po_detail CHANGE remark remark VARCHAR(200) " +
                        "CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL") < 0)
                        return false;

                    if (MysqlClass.ExecuteSQL("update db_version set version_no=4 ,modified_datetime=" + PblFunction.SngQuote(PblFunction.FormatDateTime(DateTime.Now)) + " where owner_id=-1") < 0)
                        return false;
                }
                blnTrue = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnTrue;
        }

        /// <summary>
        /// Retypes sb.voucher_date, pi.voucher_date and owner.trial_begin_date as NOT NULL date
        /// columns and fixes their positions, then records version 5. V13 retypes
        /// owner.trial_begin_date again, so on a database below version 5 the V13 type is what
        /// remains after one run.
        /// </summary>
        static bool UpdateV5(int intVersionNo)
        {
            bool blnTrue = false;
            try
            {
                if (intVersionNo < 5)
                {
                    // MODIFY to date keeps only the date part of existing values. AFTER voucher_no
                    // also moves the column to sit right after voucher_no.
                    if (MysqlClass.ExecuteSQL("ALTER TABLE sb " +
                        " MODIFY COLUMN voucher_date date NOT NULL AFTER voucher_no") < 0)
                        return false;
                    if (MysqlClass.ExecuteSQL("ALTER TABLE owner " +
                        " MODIFY COLUMN trial_begin_date date NOT NULL AFTER remark") < 0)
                        return false;
                    if (MysqlClass.ExecuteSQL("ALTER TABLE pi " +
                        " MODIFY COLUMN voucher_date date NOT NULL AFTER voucher_no") < 0)
                        return false;

                    if (MysqlClass.ExecuteSQL("update db_version set version_no=5 ,modified_datetime=" + PblFunction.SngQuote(PblFunction.FormatDateTime(DateTime.Now)) + " where owner_id=-1") < 0)
                        return false;
                }
                blnTrue = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnTrue;
        }

        /// <summary>
        /// Creates internal_stockin and internal_stockout with the same create, key and
        /// AUTO_INCREMENT sequence used in V2, adds their prefix columns, then records version 6.
        /// </summary>
        static bool UpdateV6(int intVersionNo)
        {
            bool blnTrue = false;
            try
            {
                if (intVersionNo < 6)
                {
                    //新增internal_stockin表
                    if (MysqlClass.ExistedData("select column_name from information_schema.columns where table_schema=database() and table_name='internal_stockin' and column_name='row_id' and extra like '%auto_increment%'") == false)
                    {
                        // Unlike the V2 tables, no AUTO_INCREMENT table option is given here. The
                        // counter is set by the MODIFY that runs after the key is added.
                        if (MysqlClass.ExecuteSQL("CREATE TABLE IF NOT EXISTS internal_stockin(" +
                                                   "row_id int(11) NOT NULL COMMENT '公司部门入库单id'," +
                                                   "owner_id int(11) NOT NULL," +
                                                   "entity_id int(11) NOT NULL DEFAULT '0'," +
                                                   "handled_by int(11) NOT NULL DEFAULT '-1' COMMENT '经手人'," +
                                                   "voucher_no varchar(30) NOT NULL," +
                                                   "voucher_date date NOT NULL," +
                                                   "description varchar(50) DEFAULT NULL," +
                                                   "total_qty decimal(16, 6) NOT NULL DEFAULT '0.000000'," +
                                                   "created_by int(11) NOT NULL," +
                                                   "created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP," +
                                                   "modified_by int(11) DEFAULT NULL," +
                                                   "modified_datetime datetime DEFAULT NULL" +
                                                   ") ENGINE = InnoDB DEFAULT CHARSET = utf8") < 0)
                            return false;
                        if (MysqlClass.ExistedData("select index_name from information_schema.statistics where table_schema=database() and table_name='internal_stockin' and index_name='PRIMARY'") == false && MysqlClass.ExecuteSQL("ALTER TABLE internal_stockin ADD PRIMARY KEY(row_id)") < 0)
                            return false;
                        // This must follow the key statement, for the same reason as the matching
                        // MODIFY in UpdateV2.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE internal_stockin MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1") < 0)
                            return false;
                    }
                    //新增internal_stockout表
                    if (MysqlClass.ExistedData("select column_name from information_schema.columns where table_schema=database() and table_name='internal_stockout' and column_name='row_id' and extra like '%auto_increment%'") == false)
                    {
                        // internal_stockout repeats the column set of internal_stockin, including
                        // handled_by defaulting to -1 and voucher_date as date.
                        if (MysqlClass.ExecuteSQL("CREATE TABLE IF NOT EXISTS internal_stockout(" +
                                                   "row_id int(11) NOT NULL COMMENT '公司领用出库单id'," +
                                                   "owner_id int(11) NOT NULL," +
                                                   "entity_id int(11) NOT NULL DEFAULT '0'," +
                                                   "handled_by int(11) NOT NULL DEFAULT '-1' COMMENT '经手人'," +
                                                   "voucher_no varchar(30) NOT NULL," +
                                                   "voucher_date date NOT NULL," +
                                                   "description varchar(50) DEFAULT NULL," +
                                                   "total_qty decimal(16, 6) NOT NULL DEFAULT '0.000000'," +
                                                   "created_by int(11) NOT NULL," +
                                                   "created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP," +
                                                   "modified_by int(11) DEFAULT NULL," +
                                                   "modified_datetime datetime DEFAULT NULL" +
                                                   ") ENGINE = InnoDB DEFAULT CHARSET = utf8") < 0)
                            return false;
                        if (MysqlClass.ExistedData("select index_name from information_schema.statistics where table_schema=database() and table_name='internal_stockout' and index_name='PRIMARY'") == false && MysqlClass.ExecuteSQL("ALTER TABLE internal_stockout ADD PRIMARY KEY(row_id)") < 0)
                            return false;
                        if (MysqlClass.ExecuteSQL("ALTER TABLE internal_stockout MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1") < 0)
                            return false;
                    }
                    // The two default prefixes are five characters long, the full width of
                    // VARCHAR(5).
                    if (MysqlClass.ExistedData("show columns from voucher_no_start_letter like 'internal_stockin'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE voucher_no_start_letter ADD internal_stockin VARCHAR(5) NOT NULL DEFAULT 'NBRKD' COMMENT '部门入库单'") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from voucher_no_start_letter like 'internal_stockout'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE voucher_no_start_letter ADD internal_stockout VARCHAR(5) NOT NULL DEFAULT 'NBCKD' COMMENT '领用出库单'") < 0)
                            return false;
                    }


                    if (MysqlClass.ExecuteSQL("update db_version set version_no=6 ,modified_datetime=" + PblFunction.SngQuote(PblFunction.FormatDateTime(DateTime.Now)) + " where owner_id=-1") < 0)
                        return false;
                }

                blnTrue = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnTrue;
        }

        /// <summary>
        /// Adds columns on user for internal_stockin, internal_stockout, company_info and
        /// voucher_start_letters, redefines money_io.customer_supplier_id with default -1, then
        /// records version 7. View, add and print columns start at 1, and edit and delete columns
        /// start at 0, so every existing user row gets those values.
        /// </summary>
        static bool UpdateV7(int intVersionNo)
        {
            bool blnTrue = false;
            try
            {
                if (intVersionNo < 7)
                {
                    // All ten internal_stockin and internal_stockout columns go right after
                    // stock_statistics_view from V2. Each one lands ahead of the previous one, so
                    // they end up in reverse of the order written here, running from
                    // internal_stockout_print down to internal_stockin_view.
                    if (MysqlClass.ExistedData("show columns from user like 'internal_stockin_view'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD internal_stockin_view TINYINT NOT NULL DEFAULT '1' AFTER stock_statistics_view") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'internal_stockin_add'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD internal_stockin_add TINYINT NOT NULL DEFAULT '1' AFTER stock_statistics_view") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'internal_stockin_edit'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD internal_stockin_edit TINYINT NOT NULL DEFAULT '0' AFTER stock_statistics_view") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'internal_stockin_delete'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD internal_stockin_delete TINYINT NOT NULL DEFAULT '0' AFTER stock_statistics_view") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'internal_stockin_print'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD internal_stockin_print TINYINT NOT NULL DEFAULT '1' AFTER stock_statistics_view") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'internal_stockout_view'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD internal_stockout_view TINYINT NOT NULL DEFAULT '1' AFTER stock_statistics_view") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'internal_stockout_add'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD internal_stockout_add TINYINT NOT NULL DEFAULT '1' AFTER stock_statistics_view") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'internal_stockout_edit'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD internal_stockout_edit TINYINT NOT NULL DEFAULT '0' AFTER stock_statistics_view") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'internal_stockout_delete'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD internal_stockout_delete TINYINT NOT NULL DEFAULT '0' AFTER stock_statistics_view") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'internal_stockout_print'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD internal_stockout_print TINYINT NOT NULL DEFAULT '1' AFTER stock_statistics_view") < 0)
                            return false;
                    }
                    // The company_info and voucher_start_letters columns have no AFTER clause, so
                    // they are appended at the end of user.
                    if (MysqlClass.ExistedData("show columns from user like 'company_info_view'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD company_info_view TINYINT NOT NULL DEFAULT '1' ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'company_info_edit'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD company_info_edit TINYINT NOT NULL DEFAULT '0' ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'voucher_start_letters_view'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD voucher_start_letters_view TINYINT NOT NULL DEFAULT '1' ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'voucher_start_letters_edit'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD voucher_start_letters_edit TINYINT NOT NULL DEFAULT '0' ") < 0)
                            return false;
                    }
                    // Not guarded by a check, so this redefinition runs on every pass through this
                    // block.
                    if (MysqlClass.ExecuteSQL("ALTER TABLE money_io CHANGE customer_supplier_id customer_supplier_id INT(11) NOT NULL DEFAULT - 1 ") < 0)
                        return false;

                    if (MysqlClass.ExecuteSQL("update db_version set version_no=7 ,modified_datetime=" + PblFunction.SngQuote(PblFunction.FormatDateTime(DateTime.Now)) + " where owner_id=-1") < 0)
                        return false;
                }
                blnTrue = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnTrue;
        }

        /// <summary>
        /// Adds the is_included_time flag to voucher_no_start_letter, sets it to 1 on existing rows
        /// unless the program is in online trial mode, then records version 8.
        /// </summary>
        static bool UpdateV8(int intVersionNo)
        {
            bool blnTrue = false;
            try
            {
                if (intVersionNo < 8)
                {
                    if (MysqlClass.ExistedData("show columns from voucher_no_start_letter like 'is_included_time'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE voucher_no_start_letter ADD is_included_time TINYINT NOT NULL DEFAULT '0' ") < 0)
                            return false;
                        // This update sits inside the branch that adds the column, so it runs only
                        // in the pass that creates it. A later rerun leaves whatever value the
                        // rows hold. In online trial mode the rows keep the default 0.
                        if (Var.gblnIsUsingOnlineTrial == false)
                        {
                            if (MysqlClass.ExecuteSQL("update voucher_no_start_letter set is_included_time=1 ") < 0)
                                return false;
                        }
                    }

                    if (MysqlClass.ExecuteSQL("update db_version set version_no=8 ,modified_datetime=" + PblFunction.SngQuote(PblFunction.FormatDateTime(DateTime.Now)) + " where owner_id=-1") < 0)
                        return false;
                }

                blnTrue = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnTrue;
        }

        /// <summary>
        /// Adds six columns to user, each defaulting to 0 and appended at the end of the table,
        /// then records version 9.
        /// </summary>
        static bool UpdateV9(int intVersionNo)
        {
            bool blnTrue = false;
            try
            {
                if (intVersionNo < 9)
                {
                    if (MysqlClass.ExistedData("show columns from user like 'sales_statistics_by_goods_view'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD sales_statistics_by_goods_view TINYINT NOT NULL DEFAULT '0' ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'sales_statistics_by_goods_export'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD sales_statistics_by_goods_export TINYINT NOT NULL DEFAULT '0' ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'sales_performance_view'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD sales_performance_view TINYINT NOT NULL DEFAULT '0' ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'sales_performance_export'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD sales_performance_export TINYINT NOT NULL DEFAULT '0' ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'running_account_view'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD running_account_view TINYINT NOT NULL DEFAULT '0' ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'running_account_export'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD running_account_export TINYINT NOT NULL DEFAULT '0' ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExecuteSQL("update db_version set version_no=9 ,modified_datetime=" + PblFunction.SngQuote(PblFunction.FormatDateTime(DateTime.Now)) + " where owner_id=-1") < 0)
                        return false;
                }
                blnTrue = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnTrue;
        }

        /// <summary>
        /// Adds the so_separate_ship_date flag to sys_para, a per-line ship_date and two quantity
        /// columns to so_detail, row_id_of_so_detail to po_detail, is_from_so to po and two columns
        /// to user, then records version 10.
        /// </summary>
        static bool UpdateV10(int intVersionNo)
        {
            bool blnTrue = false;
            try
            {
                if (intVersionNo < 10)
                {
                    if (MysqlClass.ExistedData("show columns from sys_para like 'so_separate_ship_date'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE sys_para ADD so_separate_ship_date TINYINT NOT NULL DEFAULT '0' ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from so_detail like 'ship_date'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE so_detail ADD ship_date DATE NULL DEFAULT NULL") < 0)
                            return false;
                        // Copies each line's ship_date from its so row, joined on soid, only in
                        // the pass that adds the column, so dates edited later are not
                        // overwritten. Lines with no matching so row keep NULL, because the inner
                        // join skips them.
                        if (MysqlClass.ExecuteSQL("update so_detail inner join so on so.soid = so_detail.soid set so_detail.ship_date = so.ship_date") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from so_detail like 'purchased_qty'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE so_detail ADD purchased_qty DECIMAL(16,6) NOT NULL DEFAULT '0' AFTER order_qty") < 0)
                            return false;
                    }
                    // use_inventory_qty is placed after purchased_qty, so it must be added after
                    // the statement above. Swapping them makes this ALTER fail on a database where
                    // neither column exists.
                    if (MysqlClass.ExistedData("show columns from so_detail like 'use_inventory_qty'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE so_detail ADD use_inventory_qty DECIMAL(16,6) NOT NULL DEFAULT '0' AFTER purchased_qty") < 0)
                            return false;
                    }
                    // Existing po_detail rows get -1 in the new row_id_of_so_detail column.
                    if (MysqlClass.ExistedData("show columns from po_detail like 'row_id_of_so_detail'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE po_detail ADD row_id_of_so_detail INT NOT NULL DEFAULT '-1'") < 0)
                            return false;
                    }
                    // is_from_so goes after is_return, so po must already have is_return.
                    if (MysqlClass.ExistedData("show columns from po like 'is_from_so'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE po ADD is_from_so TINYINT NOT NULL DEFAULT '0' AFTER is_return") < 0)
                            return false;
                    }
                    // purchase_adviser_view starts at 1 and purchase_adviser_edit at 0 for
                    // existing users.
                    if (MysqlClass.ExistedData("show columns from user like 'purchase_adviser_view'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD purchase_adviser_view TINYINT NOT NULL DEFAULT '1' ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'purchase_adviser_edit'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD purchase_adviser_edit TINYINT NOT NULL DEFAULT '0' ") < 0)
                            return false;
                    }

                    if (MysqlClass.ExecuteSQL("update db_version set version_no=10 ,modified_datetime=" + PblFunction.SngQuote(PblFunction.FormatDateTime(DateTime.Now)) + " where owner_id=-1") < 0)
                        return false;
                }
                blnTrue = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnTrue;
        }

        /// <summary>
        /// Adds sq columns to user and voucher_no_start_letter, creates the sq and sq_detail
        /// tables, and creates and seeds three lookup tables, invoice_type, delivery_type and
        /// sq_status, then records version 11.
        /// </summary>
        static bool UpdateV11(int intVersionNo)
        {
            bool blnTrue = false;
            try
            {
                if (intVersionNo < 11)
                {
                    // sq_view, sq_add, sq_edit and sq_print default to 1 and sq_delete to 0, so
                    // existing user rows get every one of these except delete.
                    if (MysqlClass.ExistedData("show columns from user like 'sq_view'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD sq_view TINYINT NOT NULL DEFAULT '1' ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'sq_add'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD sq_add TINYINT NOT NULL DEFAULT '1' ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'sq_edit'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD sq_edit TINYINT NOT NULL DEFAULT '1' ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'sq_delete'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD sq_delete TINYINT NOT NULL DEFAULT '0' ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'sq_print'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD sq_print TINYINT NOT NULL DEFAULT '1' ") < 0)
                            return false;
                    }

                    // The prefix column goes after sale_bill_return, so voucher_no_start_letter
                    // must already have that column.
                    if (MysqlClass.ExistedData("show columns from voucher_no_start_letter like 'sq'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE voucher_no_start_letter ADD sq VARCHAR(5) NOT NULL DEFAULT 'BJD' AFTER sale_bill_return") < 0)
                            return false;
                    }

                    // sq uses sqid rather than row_id as its key, so this check and both
                    // statements after the CREATE name sqid.
                    if (MysqlClass.ExistedData("select column_name from information_schema.columns where table_schema=database() and table_name='sq' and column_name='sqid' and extra like '%auto_increment%'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("CREATE TABLE IF NOT EXISTS sq ( " +
                                                       "sqid int(11) NOT NULL, " +
                                                       "owner_id int(11) NOT NULL, " +
                                                       "entity_id int(11) NOT NULL DEFAULT '0', " +
                                                       "customer_id int(30) NOT NULL, " +
                                                       "customer_address_id int(11) DEFAULT NULL, " +
                                                       "delivery_type_id TINYINT NOT NULL DEFAULT '-1', " +
                                                       "included_tax TINYINT NOT NULL DEFAULT '0', " +
                                                       "tax_rate TINYINT UNSIGNED NOT NULL DEFAULT '0', " +
                                                       "invoice_type TINYINT NOT NULL DEFAULT '-1', " +
                                                       "sales_id int(11) DEFAULT NULL COMMENT '销售员id', " +
                                                       "voucher_no varchar(30) NOT NULL COMMENT '单号', " +
                                                       "voucher_date date NOT NULL COMMENT '单据日期', " +
                                                       "description varchar(100) DEFAULT NULL COMMENT '说明', " +
                                                       "total_qty decimal(16, 6) NOT NULL DEFAULT '0.000000', " +
                                                       "total_amount decimal(16, 6) NOT NULL DEFAULT '0.000000', " +
                                                       "total_amount_after_discount decimal(16, 6) NOT NULL, " +
                                                       "discount_rate_for_whole decimal(10, 2) DEFAULT '100.00', " +
                                                       "status_id int(11) NOT NULL DEFAULT '0', " +
                                                       "created_by int(11) DEFAULT NULL, " +
                                                       "created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP COMMENT '创建日期时间', " +
                                                       "modified_by int(11) DEFAULT NULL, " +
                                                       "modified_datetime datetime DEFAULT NULL, " +
                                                       "approved_by int(11) DEFAULT NULL, " +
                                                       "approved_datetime datetime DEFAULT NULL " +
                                                       ") ENGINE = InnoDB DEFAULT CHARSET = utf8 COMMENT = '报价单'") < 0)
                            return false;
                        if (MysqlClass.ExistedData("select index_name from information_schema.statistics where table_schema=database() and table_name='sq' and index_name='PRIMARY'") == false && MysqlClass.ExecuteSQL("ALTER TABLE sq ADD PRIMARY KEY(sqid)") < 0)
                            return false;
                        if (MysqlClass.ExecuteSQL("ALTER TABLE sq MODIFY sqid int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1") < 0)
                            return false;
                    }

                    // sq_detail has its own row_id key and an sqid column. No foreign key is
                    // declared between the two tables.
                    if (MysqlClass.ExistedData("select column_name from information_schema.columns where table_schema=database() and table_name='sq_detail' and column_name='row_id' and extra like '%auto_increment%'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("CREATE TABLE IF NOT EXISTS sq_detail ( " +
                                                       "row_id int(11) NOT NULL, " +
                                                       " sqid int(11) NOT NULL, " +
                                                       " owner_id int(11) NOT NULL, " +
                                                       " goods_id int(30) NOT NULL, " +
                                                       "  unit_id int(11) NOT NULL COMMENT '单位', " +
                                                       " qty decimal(16, 6) NOT NULL DEFAULT '0.000000' COMMENT '数量', " +
                                                       "  unit_price decimal(16, 6) NOT NULL COMMENT '原价', " +
                                                       " discount_rate decimal(10, 2) NOT NULL COMMENT '折扣', " +
                                                       " price_after_discount decimal(16, 6) NOT NULL DEFAULT '0.000000' COMMENT '销售单价', " +
                                                       " amount decimal(16, 6) NOT NULL COMMENT '金额', " +
                                                       " remark varchar(200) DEFAULT NULL, " +
                                                       " height decimal(16, 6) DEFAULT NULL, " +
                                                       "  width decimal(16, 6) DEFAULT NULL, " +
                                                       "   length decimal(16, 6) DEFAULT NULL" +
                                                       ") ENGINE = InnoDB DEFAULT CHARSET = utf8 COMMENT = '报价单详情'") < 0)
                            return false;
                        if (MysqlClass.ExistedData("select index_name from information_schema.statistics where table_schema=database() and table_name='sq_detail' and index_name='PRIMARY'") == false && MysqlClass.ExecuteSQL("ALTER TABLE sq_detail ADD PRIMARY KEY(row_id)") < 0)
                            return false;
                        if (MysqlClass.ExecuteSQL("ALTER TABLE sq_detail MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1") < 0)
                            return false;
                    }

                    if (MysqlClass.ExistedData("select index_name from information_schema.statistics where table_schema=database() and table_name='invoice_type' and index_name='PRIMARY'") == false)
                    {
                        // id is not AUTO_INCREMENT here, so the seed rows carry explicit ids 1 and
                        // 2. The primary key is added after the insert. Seeding happens only while
                        // the table is empty, so a rerun does not insert duplicates.
                        if (MysqlClass.ExecuteSQL("CREATE TABLE IF NOT EXISTS invoice_type(" +
                                               "  owner_id int(11) NOT NULL DEFAULT '-1'," +
                                               " id int(11) NOT NULL," +
                                               " note varchar(30) NOT NULL " +
                                               ") ENGINE = InnoDB AUTO_INCREMENT = 4 DEFAULT CHARSET = utf8 ") < 0)
                            return false;
                        if (MysqlClass.ExistedData("select id from invoice_type") == false && MysqlClass.ExecuteSQL("INSERT INTO invoice_type (owner_id, id, note) VALUES" +
                                                "(-1, 1, '普通发票')," +
                                                "(-1, 2, '专用发票')") < 0)
                            return false;
                        if (MysqlClass.ExecuteSQL("ALTER TABLE invoice_type ADD PRIMARY KEY(id)") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("select index_name from information_schema.statistics where table_schema=database() and table_name='delivery_type' and index_name='PRIMARY'") == false)
                    {
                        // This is the same pattern as invoice_type: explicit ids 1 to 3, inserted
                        // only while the table is empty, with the primary key added afterwards.
                        if (MysqlClass.ExecuteSQL("CREATE TABLE IF NOT EXISTS delivery_type(" +
                                               "  owner_id int(11) NOT NULL DEFAULT '-1'," +
                                               " id int(11) NOT NULL," +
                                               " note varchar(30) NOT NULL " +
                                               ") ENGINE = InnoDB AUTO_INCREMENT = 4 DEFAULT CHARSET = utf8 ") < 0)
                            return false;
                        if (MysqlClass.ExistedData("select id from delivery_type") == false && MysqlClass.ExecuteSQL("INSERT INTO delivery_type (owner_id, id, note) VALUES" +
                                                "(-1, 1, '发货')," +
                                                "(-1, 2, '送货')," +
                                                "(-1, 3, '提货')") < 0)
                            return false;
                        if (MysqlClass.ExecuteSQL("ALTER TABLE delivery_type ADD PRIMARY KEY(id)") < 0)
                            return false;
                    }
                    // sq_status follows the same seed-then-key pattern as the two tables above,
                    // with status_id as the key. The seeded ids are 0, 1 and 10, each with a
                    // status_name and a Color, and they are inserted only while the table has no
                    // rows.
                    if (MysqlClass.ExistedData("select index_name from information_schema.statistics where table_schema=database() and table_name='sq_status' and index_name='PRIMARY'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("CREATE TABLE IF NOT EXISTS sq_status (" +
                                                    "  owner_id int(11) NOT NULL DEFAULT '-1'," +
                                                    " status_id int(11) NOT NULL," +
                                                    " status_name varchar(30) NOT NULL," +
                                                    " Color varchar(10) NOT NULL" +
                                                    ") ENGINE = InnoDB AUTO_INCREMENT = 3 DEFAULT CHARSET = utf8 ") < 0)
                            return false;
                        if (MysqlClass.ExistedData("select status_id from sq_status") == false && MysqlClass.ExecuteSQL("INSERT INTO sq_status (owner_id, status_id, status_name, Color) VALUES " +
                                                    " (-1, 0, '报价中', 'Black')," +
                                                    " (-1, 1, '已成交', 'Green')," +
                                                    " (-1, 10, '已取消', 'Red')") < 0)
                            return false;
                        // Because the key is added after the insert, rows already in the table
                        // with repeated status_id values would make this ALTER fail and the step
                        // return false.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE sq_status ADD PRIMARY KEY(status_id)") < 0)
                            return false;
                    }

                    if (MysqlClass.ExecuteSQL("update db_version set version_no=11 ,modified_datetime=" + PblFunction.SngQuote(PblFunction.FormatDateTime(DateTime.Now)) + " where owner_id=-1") < 0)
                        return false;
                }
                blnTrue = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnTrue;
        }

        /// <summary>
        /// Adds two integer flags to sys_para, a created_datetime column to goods and the
        /// po_detail_merge table, then records version 12.
        /// </summary>
        static bool UpdateV12(int intVersionNo)
        {
            bool blnTrue = false;
            try
            {
                if (intVersionNo < 12)
                {
                    if (MysqlClass.ExistedData("show columns from sys_para like 'enabled_barcode'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE sys_para ADD enabled_barcode int NOT NULL DEFAULT '0' ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from sys_para like 'enabled_goods_location'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE sys_para ADD enabled_goods_location int NOT NULL DEFAULT '0' ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from goods like 'created_datetime'") == false)
                    {
                        // Adding a NOT NULL column with DEFAULT CURRENT_TIMESTAMP fills every
                        // existing goods row with the time of the ALTER. V13 later retypes this
                        // column as a nullable TIMESTAMP.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE goods ADD created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                            return false;
                    }

                    // po_detail_merge follows the create, key and AUTO_INCREMENT sequence of V2,
                    // with row_id as its key. Each line carries poid, warehouse_id and both
                    // ordered and received quantities.
                    if (MysqlClass.ExistedData("select column_name from information_schema.columns where table_schema=database() and table_name='po_detail_merge' and column_name='row_id' and extra like '%auto_increment%'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("CREATE TABLE IF NOT EXISTS po_detail_merge (" +
                                               "  row_id int(11) NOT NULL," +
                                               "  poid int(11) NOT NULL," +
                                               "  owner_id int(11) NOT NULL," +
                                               "  warehouse_id int(11) NOT NULL," +
                                               "  goods_id int(30) NOT NULL," +
                                               "  unit_id int(11) NOT NULL COMMENT '单位'," +
                                               "  qty decimal(16, 6) NOT NULL DEFAULT '0.000000' COMMENT '订单数量'," +
                                               "  rec_qty decimal(16, 6) NOT NULL DEFAULT '0.000000' COMMENT '收货数量'," +
                                               "  unit_price decimal(16, 6) NOT NULL COMMENT '单价'," +
                                               "  amount decimal(16, 6) NOT NULL COMMENT '金额'," +
                                               "  remark varchar(200) DEFAULT NULL," +
                                               "  height decimal(16, 6) DEFAULT NULL," +
                                               "  width decimal(16, 6) DEFAULT NULL," +
                                               "  length decimal(16, 6) DEFAULT NULL " +
                                               "  ) ENGINE = InnoDB AUTO_INCREMENT = 1 DEFAULT CHARSET = utf8 ") < 0)
                            return false;
                        if (MysqlClass.ExistedData("select index_name from information_schema.statistics where table_schema=database() and table_name='po_detail_merge' and index_name='PRIMARY'") == false && MysqlClass.ExecuteSQL("ALTER TABLE po_detail_merge ADD PRIMARY KEY(row_id)") < 0)
                            return false;
                        if (MysqlClass.ExecuteSQL("ALTER TABLE po_detail_merge MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1") < 0)
                            return false;
                    }

                    if (MysqlClass.ExecuteSQL("update db_version set version_no=12 ,modified_datetime=" + PblFunction.SngQuote(PblFunction.FormatDateTime(DateTime.Now)) + " where owner_id=-1") < 0)
                        return false;
                }
                blnTrue = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnTrue;
        }

        /// <summary>
        /// Retypes created_datetime on twenty tables, plus log_login.login_datetime and
        /// owner.trial_begin_date, as TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP, then records
        /// version 13.
        /// </summary>
        static bool UpdateV13(int intVersionNo)
        {
            bool blnTrue = false;
            try
            {
                // Except for user, every statement here is an unguarded CHANGE, so each named
                // table must already have the named column, and a table without it ends the step
                // with false. Repeating a CHANGE with the same definition is harmless, which lets
                // this block run again after a partial failure.
                if (intVersionNo < 13)
                {
                    //customer_exclusive_price
                    if (MysqlClass.ExecuteSQL("ALTER TABLE customer_exclusive_price CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        return false;
                    //customer_supplier
                    if (MysqlClass.ExecuteSQL("ALTER TABLE customer_supplier CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        return false;
                    //expense
                    if (MysqlClass.ExecuteSQL("ALTER TABLE expense CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        return false;
                    //goods
                    if (MysqlClass.ExecuteSQL("ALTER TABLE goods CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        return false;
                    //goods_transfer
                    if (MysqlClass.ExecuteSQL("ALTER TABLE goods_transfer CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        return false;
                    //income
                    if (MysqlClass.ExecuteSQL("ALTER TABLE income CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        return false;
                    //internal_stockin
                    if (MysqlClass.ExecuteSQL("ALTER TABLE internal_stockin CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        return false;
                    //internal_stockout
                    if (MysqlClass.ExecuteSQL("ALTER TABLE internal_stockout CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        return false;
                    //log_login
                    if (MysqlClass.ExecuteSQL("ALTER TABLE log_login CHANGE login_datetime login_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        return false;
                    //money_io
                    if (MysqlClass.ExecuteSQL("ALTER TABLE money_io CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        return false;
                    //owner
                    if (MysqlClass.ExecuteSQL("ALTER TABLE owner CHANGE trial_begin_date trial_begin_date TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        return false;
                    //payment_bill
                    if (MysqlClass.ExecuteSQL("ALTER TABLE payment_bill CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        return false;
                    //pi
                    if (MysqlClass.ExecuteSQL("ALTER TABLE pi CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        return false;
                    //po
                    if (MysqlClass.ExecuteSQL("ALTER TABLE po CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        return false;
                    //receipt
                    if (MysqlClass.ExecuteSQL("ALTER TABLE receipt CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        return false;
                    //sb
                    if (MysqlClass.ExecuteSQL("ALTER TABLE sb CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        return false;
                    //so
                    if (MysqlClass.ExecuteSQL("ALTER TABLE so CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        return false;
                    //sq
                    if (MysqlClass.ExecuteSQL("ALTER TABLE sq CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        return false;
                    //stock_count
                    if (MysqlClass.ExecuteSQL("ALTER TABLE stock_count CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        return false;
                    //stock_io
                    if (MysqlClass.ExecuteSQL("ALTER TABLE stock_io CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        return false;
                    //user
                    if (MysqlClass.ExistedData("show columns from user like 'created_datetime'") == false)
                    {
                        // user is the one table checked first. The column is added when absent and
                        // redefined when present, which leaves the same definition either way.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                            return false;
                    }
                    else
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                            return false;
                    }
                    //voucher_no
                    if (MysqlClass.ExecuteSQL("ALTER TABLE voucher_no CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        return false;

                    if (MysqlClass.ExecuteSQL("update db_version set version_no=13 ,modified_datetime=" + PblFunction.SngQuote(PblFunction.FormatDateTime(DateTime.Now)) + " where owner_id=-1") < 0)
                        return false;
                }
                blnTrue = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnTrue;
        }

        /// <summary>
        /// Adds ep_view, ep_edit, ep_delete and ep_export to user as int rather than TINYINT, with
        /// ep_view defaulting to 1 and the other three to 0, then records version 14.
        /// </summary>
        static bool UpdateV14(int intVersionNo)
        {
            bool blnTrue = false;
            try
            {
                if (intVersionNo < 14)
                {
                    if (MysqlClass.ExistedData("show columns from user like 'ep_view'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD ep_view int NOT NULL DEFAULT '1' ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'ep_edit'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD ep_edit int NOT NULL DEFAULT '0' ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'ep_delete'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD ep_delete int NOT NULL DEFAULT '0' ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'ep_export'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD ep_export int NOT NULL DEFAULT '0' ") < 0)
                            return false;
                    }

                    if (MysqlClass.ExecuteSQL("update db_version set version_no=14," +
                                                "modified_datetime=" + PblFunction.SngQuote(PblFunction.FormatDateTime(DateTime.Now)) +
                                                " where owner_id=-1") < 0)
                        return false;
                }
                blnTrue = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnTrue;
        }

        /// <summary>
        /// Adds rows_of_show and a 500 entry to rows_each_page, adds subtotal, other_fees and tax
        /// to sq, and retypes sq.tax_rate as DECIMAL(10, 2), then records version 16.
        /// </summary>
        static bool UpdateV16(int intVersionNo)
        {
            bool blnTrue = false;
            try
            {
                if (intVersionNo < 16)
                {
                    if (MysqlClass.ExistedData("show columns from rows_each_page like 'rows_of_show'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE `rows_each_page` ADD `rows_of_show` INT UNSIGNED NULL DEFAULT '20' ") < 0)
                            return false;
                        // The copy runs only in the pass that adds the column, so each existing
                        // row starts with rows_of_show equal to its rows value, and rows inserted
                        // later without a value get 20. Backticks keep rows usable as a column
                        // name on servers where it is a reserved word.
                        if (MysqlClass.ExecuteSQL("update `rows_each_page` set `rows_of_show` =  `rows`;") < 0)
                            return false;
                        // The 500 entry is inserted only if no row already has rows_of_show 500,
                        // so a table that already held a 500 row does not end up with two after
                        // the copy.
                        if (MysqlClass.ExistedData("select rows_of_show from rows_each_page where rows_of_show=500") == false)
                        {
                            // The numbers are passed as quoted strings, which MySQL converts when
                            // storing them in numeric columns.
                            if (MysqlClass.ExecuteSQL("INSERT INTO `rows_each_page` " +
                                "(`owner_id`, `id`, `rows`, `rows_of_show`) VALUES('-1', NULL, '500', '500')") < 0)
                                return false;
                        }
                            
                    }                        

                    //报价单添加总金额字段
                    if (MysqlClass.ExistedData("show columns from sq like 'subtotal'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE `sq` ADD `subtotal` DECIMAL(16, 6) NOT NULL DEFAULT '0' AFTER `total_qty` ") < 0)
                            return false;
                        // Existing sq rows start with subtotal equal to total_amount. Like the
                        // other copies in this file, it runs only in the pass that adds the
                        // column.
                        if (MysqlClass.ExecuteSQL("UPDATE `sq` set `subtotal`=`total_amount`") < 0)
                            return false;
                    }                        
                    if (MysqlClass.ExistedData("show columns from sq like 'other_fees'") == false)
                    {
                        // other_fees is placed after subtotal, so the block above has to run
                        // first.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE `sq` ADD `other_fees` DECIMAL(16, 6) NOT NULL DEFAULT '0' AFTER `subtotal` ") < 0)
                            return false;
                    }
                        
                    if (MysqlClass.ExistedData("show columns from sq like 'tax'") == false)
                    {
                        // tax is placed after tax_rate and starts at 0 on existing rows.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE `sq` ADD `tax` DECIMAL(16, 6) NOT NULL DEFAULT '0' AFTER `tax_rate` ") < 0)
                            return false;
                    }
                         
                    // This statement is unguarded and can be repeated. It changes tax_rate from
                    // the TINYINT UNSIGNED type set in V11, and existing whole-number rates keep
                    // their value, so 13 becomes 13.00.
                    if (MysqlClass.ExecuteSQL("ALTER TABLE `sq` CHANGE `tax_rate` `tax_rate` DECIMAL(10, 2) UNSIGNED NOT NULL DEFAULT '0'") < 0)
                        return false;

                    if (MysqlClass.ExecuteSQL("update db_version set version_no=16," +
                                                "modified_datetime=" + PblFunction.SngQuote(PblFunction.FormatDateTime(DateTime.Now)) +
                                                " where owner_id=-1") < 0)
                        return false;
                }
                blnTrue = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnTrue;
        }

        /// <summary>
        /// Adds sa_view, sa_add, sa_edit and sa_delete to user, then records version 17.
        /// </summary>
        static bool UpdateV17(int intVersionNo)
        {
            bool blnTrue = false;
            try
            {
                if (intVersionNo < 17)
                {
                    if (MysqlClass.ExistedData("show columns from user like 'sa_view'") == false)
                    {
                        // Each column goes after the one added just before it, starting from
                        // ep_export, so they end up in the written order: ep_export, sa_view,
                        // sa_add, sa_edit, sa_delete. Unlike the V7 columns, these statements
                        // cannot be reordered, because an AFTER clause would then name a column
                        // that does not yet exist.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE `user` ADD `sa_view` TINYINT(4) NOT NULL DEFAULT '1' AFTER `ep_export` ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'sa_add'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE `user` ADD `sa_add` TINYINT(4) NOT NULL DEFAULT '0' AFTER `sa_view` ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'sa_edit'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE `user` ADD `sa_edit` TINYINT(4) NOT NULL DEFAULT '0' AFTER `sa_add` ") < 0)
                            return false;
                    }
                    if (MysqlClass.ExistedData("show columns from user like 'sa_delete'") == false)
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE `user` ADD `sa_delete` TINYINT(4) NOT NULL DEFAULT '0' AFTER `sa_edit` ") < 0)
                            return false;
                    }
                    // No step writes a higher number than this one, so a completed run leaves
                    // db_version at 17.
                    if (MysqlClass.ExecuteSQL("update db_version set version_no=17," +
                                                "modified_datetime=" + PblFunction.SngQuote(PblFunction.FormatDateTime(DateTime.Now)) +
                                                " where owner_id=-1") < 0)
                        return false;
                }
                blnTrue = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnTrue;
        }
    }    
}
