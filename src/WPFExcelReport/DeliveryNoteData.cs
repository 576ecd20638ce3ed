/*
 * Fills a caller-supplied DataSet with the tables a delivery note is built from: the sales order
 * position with its customer, the delivery positions with status text, the colour or tax codes
 * with descriptions, and the stock pieces. Every query takes its keys from one WBBST row. Each Get
 * method sets up a parameterized Oracle query on the inherited command and runs it through
 * Connect2Proxy. It then renames the first result table, re-decodes selected text from Latin-1
 * bytes as GB2312, clears any same-named table in the target and imports the result.
 * BuildDeliveryNoteData runs the four Get methods in a fixed order and passes the returned DataSet
 * from one to the next. Exceptions are logged and swallowed, so callers always get a DataSet back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Linq;
using System.Text;

namespace WPFExcelReport
{
    /// <summary>
    /// orlReadCommand and dsResult are inherited members that every Get method overwrites, so two
    /// calls on one instance must not run at the same time.
    /// </summary>
    public class DeliveryNoteData : BaseFunction    
    {
        //-- Declaring ----------------------------------------- 
        public DeliveryNoteData() :
            base()
        {
        }

        /// <summary>
        /// Passes the global parameter dictionary to BaseFunction; no method here reads its entries
        /// directly.
        /// </summary>
        public DeliveryNoteData(Dictionary<string, object> DicGlobalPara) :
            base(DicGlobalPara)
        {
        }

        /// <summary>
        /// b and value are scratch values for GetWBBST only; the other methods declare locals with
        /// the same names that hide these fields.
        /// </summary>
        byte[] b;
        string value;
        /// <summary>
        /// Reads the stock pieces for one order position, delivery note and WBBTAX code, each
        /// joined to its SDDAT description. Converted values: WBBISTKLG 91440 gives
        /// 91440/1000/0.9144 = 100.0 in ACTYAND, WBBIGEW 12345 gives 12.3 in ACTWEI, and WBBIBRT
        /// 1520000 gives 1520 in WIDTH.
        /// </summary>
        public DataSet GetWBBST(DataSet dsTarget, DataRow dwWBBST)
        {
            String TableName = "WBBST";
            //-- Connect ----------------------------------------- 
            try
            {
                // The join keeps SDDAT rows whose SDSA is '0201', whose key characters 1-2 and 3-5
                // match the mandant and WBBTAX, and whose 24th character is 'V'; DES is SDDATEN
                // characters 2-11. Oracle assigns rownum before ORDER BY, so CODE follows fetch
                // order, not WBBBEM order.
                orlReadCommand = OracleDB.CreateCommand();
                //-- View ------------------------------------------------
                orlReadCommand.CommandText =
                    @"SELECT rownum AS CODE,WBBRWLFD AS CARD,WBBPOS AS ITM,WBBSTKNR AS PIECENO,
               WBBART AS ARTICLE,WBBVAR AS VAR,WBBFARBE AS COLOR,WBBCOLORIT AS COLORIT, 
              ROUND(WBBISTKLG/1000/0.9144,1) AS ACTYAND,ROUND(WBBIGEW/1000,1) AS ACTWEI,WBBURLIEFSCH,
              ROUND(WBBIBRT/1000,0) AS WIDTH,WBBDPART AS LOT,WBBZENSUR||WBBZENSURKZ AS QUALITY,
              WBBAUFKRS,WBBAUFLFD,WBBAUFPOS,WBBALIEFSCH,WBBTAX,SUBSTR(SDDATEN,2,10) AS DES,
              substr(wbbbem,1,3) as WBBBEM
              FROM WBBST ,SDDAT 
             WHERE WBBMANDANT = SUBSTR(SDKEY,1,2) 
               AND WBBTAX = SUBSTR(SDKEY,3,3)
               AND SDSA = '0201'
               AND SUBSTR(SDKEY,24,1) = 'V' 
               AND WBBMANDANT = '00'
               AND WBBAUFKRS = :WBBAUFKRS
               AND WBBAUFLFD =:WBBAUFLFD
               AND WBBAUFPOS = :WBBAUFPOS
               AND WBBALIEFSCH = :WBBALIEFSCH
               AND WBBTAX = :WBBTAX 
               ORDER BY WBBBEM "
               ;

                // Parameters are bound by name from the given row; a DBNull field becomes an empty
                // string through ToString.
                orlReadCommand.Parameters.Add("WBBAUFKRS", OracleType.NVarChar).Value = dwWBBST["WBBAUFKRS"].ToString();
                orlReadCommand.Parameters.Add("WBBAUFLFD", OracleType.NVarChar).Value = dwWBBST["WBBAUFLFD"].ToString();
                orlReadCommand.Parameters.Add("WBBAUFPOS", OracleType.NVarChar).Value = dwWBBST["WBBAUFPOS"].ToString();
                orlReadCommand.Parameters.Add("WBBALIEFSCH", OracleType.NVarChar).Value = dwWBBST["WBBALIEFSCH"].ToString();
                orlReadCommand.Parameters.Add("WBBTAX", OracleType.NVarChar).Value = dwWBBST["WBBTAX"].ToString();

                dsResult = Connect2Proxy(orlReadCommand);


                // With no result table nothing is renamed, the Tables[TableName] lookup below
                // yields null, the loop throws, and the catch returns dsTarget unchanged.
                if (dsResult.Tables.Count > 0)
                {
                    dsResult.Tables[0].TableName = TableName;
                    dsResult.AcceptChanges();
                }

                foreach (DataRow dw in dsResult.Tables[TableName].Rows)
                {
                    foreach (DataColumn dc in dsResult.Tables[TableName].Columns)
                    {
                        // Only WBBTAX and DES are re-decoded here; every other column keeps the
                        // text the driver returned.
                        if (dc.ColumnName == "WBBTAX")
                        {
                            // ISO-8859-1 maps each character U+0000-U+00FF to one byte, so
                            // GetBytes recovers the raw stored bytes, and GB2312 then reads byte
                            // pairs as Chinese characters. Trim also drops padding from
                            // fixed-width columns.
                            b = Encoding.GetEncoding("ISO-8859-1").GetBytes(dw[dc.ColumnName].ToString().Trim());
                            value = System.Text.Encoding.GetEncoding("gb2312").GetString(b);
                            dw[dc.ColumnName] = value;
                        }

                        if (dc.ColumnName == "DES")
                        {
                            b = Encoding.GetEncoding("ISO-8859-1").GetBytes(dw[dc.ColumnName].ToString().Trim());
                            value = System.Text.Encoding.GetEncoding("gb2312").GetString(b);
                            dw[dc.ColumnName] = value;
                        }
                    }
                }

                // Clearing first removes rows left in the target from an earlier call before the
                // new result is imported; ImportDataTable may return a different DataSet, so the
                // reference is reassigned.
                foreach (DataTable dt in dsResult.Tables)
                {
                    if ((dsTarget.Tables.Contains(TableName)))
                    {
                        dsTarget.Tables[TableName].Clear();
                    }

                    dsTarget = ImportDataTable(dsTarget, dt);
                }

                // Marks all target rows unchanged, including those edited by the re-decoding
                // above.
                dsTarget.AcceptChanges();

            }
            catch (Exception ex)
            {
                // Only the stack trace and exception are logged; nothing is rethrown, so a failed
                // query looks to the caller like an unchanged target.
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }

            return dsTarget;
        }

        /// <summary>
        /// Lists the distinct WBBTAX codes and their descriptions on the delivery note. Unlike
        /// GetWBBST, it neither filters on one WBBTAX nor fixes the mandant to '00'. COLOR and
        /// COLORSD both hold SDKEY characters 3-5.
        /// </summary>
        public DataSet GetCOLOR(DataSet dsTarget, DataRow dwWBBST)
        {
            String TableName = "COLOR";
            //-- Connect ----------------------------------------- 
            try
            {
                orlReadCommand = OracleDB.CreateCommand();
                //-- View ------------------------------------------------
                orlReadCommand.CommandText =
                    @"SELECT DISTINCT SUBSTR(SDKEY,3,3) AS COLOR,SUBSTR(SDDATEN,2,10) AS DES,
               SUBSTR(SDKEY,3,3) AS COLORSD FROM WBBST ,SDDAT 
             WHERE WBBMANDANT = SUBSTR(SDKEY,1,2) 
               AND WBBTAX = SUBSTR(SDKEY,3,3)
               AND SDSA = '0201'
               AND SUBSTR(SDKEY,24,1) = 'V'
               AND WBBAUFKRS = :WBBAUFKRS
               AND WBBAUFLFD =:WBBAUFLFD 
               AND WBBAUFPOS = :WBBAUFPOS
               AND WBBALIEFSCH = :WBBALIEFSCH "
               ;

                orlReadCommand.Parameters.Add("WBBAUFKRS", OracleType.NVarChar).Value = dwWBBST["WBBAUFKRS"].ToString();
                orlReadCommand.Parameters.Add("WBBAUFLFD", OracleType.NVarChar).Value = dwWBBST["WBBAUFLFD"].ToString();
                orlReadCommand.Parameters.Add("WBBAUFPOS", OracleType.NVarChar).Value = dwWBBST["WBBAUFPOS"].ToString();
                orlReadCommand.Parameters.Add("WBBALIEFSCH", OracleType.NVarChar).Value = dwWBBST["WBBALIEFSCH"].ToString();
             

                dsResult = Connect2Proxy(orlReadCommand);


                if (dsResult.Tables.Count > 0)
                {
                    dsResult.Tables[0].TableName = TableName;
                    dsResult.AcceptChanges();
                }

                foreach (DataRow dw in dsResult.Tables[TableName].Rows)
                {
                    foreach (DataColumn dc in dsResult.Tables[TableName].Columns)
                    {
                        // Every column except COLORSD is re-decoded, so COLOR carries the GB2312
                        // text while COLORSD keeps the text as fetched.
                        if (dc.ColumnName != "COLORSD" )
                        {
                            byte[] b = Encoding.GetEncoding("ISO-8859-1").GetBytes(dw[dc.ColumnName].ToString().Trim());
                            string value = System.Text.Encoding.GetEncoding("gb2312").GetString(b);
                            dw[dc.ColumnName] = value;
                        }
                    }
                }

                foreach (DataTable dt in dsResult.Tables)
                {
                    if ((dsTarget.Tables.Contains(TableName)))
                    {
                        dsTarget.Tables[TableName].Clear();
                    }

                    dsTarget = ImportDataTable(dsTarget, dt);
                }

                dsTarget.AcceptChanges();

            }
            catch (Exception ex)
            {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }

            return dsTarget;
        }


        /// <summary>
        /// Reads all delivery positions for the order position on any delivery note, since there is
        /// no WBBALIEFSCH filter. STATUS is SDDATEN characters 2-21 from the SDSA '5555' row keyed
        /// by mandant and VVSTATUS. VVTMTR 9144 gives 9144/100/0.9144 = 100.000 in QUANTITY, and
        /// VVTKG 2500 gives 2.500 in KG. Oracle treats '' as NULL, so WBBTAX comes back empty.
        /// </summary>
        public DataSet GetVVTLIEF(DataSet dsTarget, DataRow dwWBBST)
        {
            String TableName = "VVTLIEF";
            //-- Connect ----------------------------------------- 
            try
            {
                orlReadCommand = OracleDB.CreateCommand();

                //-- View ------------------------------------------------
                orlReadCommand.CommandText =
                    @"SELECT VVTLIEFSCH,VVTLIEFSCHPOS,SUBSTR(SDDATEN,2,20) AS STATUS,VVVERSART,VVSPED,VVTRENR,
                   VVAVISNR,VVVERSDAT,round(VVTMTR/100/0.9144,3) AS QUANTITY,ROUND(VVTKG/1000,3) AS KG,
                   VVTAUFKRS,VVTAUFLFD,VVTAUFPOS,'' AS WBBTAX FROM VVTLIEF,VVLIEF,SDDAT 
                   WHERE VVTMANDANT = VVMANDANT 
                   AND VVTLIEFSCH = VVLIEFSCH
                   AND VVTMANDANT = '00' 
                   AND VVMANDANT = SUBSTR(SDKEY,1,2)
                   AND VVSTATUS = SUBSTR(SDKEY,3,2)
                   AND SDSA = '5555' 
                   AND VVTAUFKRS = :VVTAUFKRS
                   AND VVTAUFLFD = :VVTAUFLFD
                   AND VVTAUFPOS = :VVTAUFPOS "
                   ;


                orlReadCommand.Parameters.Add("VVTAUFKRS", OracleType.NVarChar).Value = dwWBBST["WBBAUFKRS"].ToString();
                orlReadCommand.Parameters.Add("VVTAUFLFD", OracleType.NVarChar).Value = dwWBBST["WBBAUFLFD"].ToString();
                orlReadCommand.Parameters.Add("VVTAUFPOS", OracleType.NVarChar).Value = dwWBBST["WBBAUFPOS"].ToString();
             
                dsResult = Connect2Proxy(orlReadCommand);

                // The re-decoding sits inside this check, so an empty result just skips the import
                // loop and leaves the target unchanged without throwing.
                if (dsResult.Tables.Count > 0)
                {
                    dsResult.Tables[0].TableName = TableName;
                    dsResult.AcceptChanges();

                    foreach (DataRow dw in dsResult.Tables[TableName].Rows)
                    {
                        string colname = "STATUS";

                        // Only the STATUS text from SDDAT is re-decoded; the delivery columns are
                        // left as fetched.
                        byte[] b = Encoding.GetEncoding("ISO-8859-1").GetBytes(dw[colname].ToString().Trim());
                        string value = System.Text.Encoding.GetEncoding("gb2312").GetString(b);
                        dw[colname] = value;

                    }
                }

                foreach (DataTable dt in dsResult.Tables)
                {
                    if ((dsTarget.Tables.Contains(TableName)))
                    {
                        dsTarget.Tables[TableName].Clear();
                    }

                    dsTarget = ImportDataTable(dsTarget, dt);
                }

                dsTarget.AcceptChanges();

            }
            catch (Exception ex)
            {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }

            return dsTarget;
        }

        /// <summary>
        /// Reads the sales order position and its customer name, joined on mandant and customer
        /// number. Only positions with a blank VKPSA, an order type of 'NA' and VKPERL not 'J'
        /// qualify. VKPMENGE1 12550 becomes 125.5 in QUANTITY.
        /// </summary>
        public DataSet GetVKPOS(DataSet dsTarget, DataRow dwWBBST)
        {
            String TableName = "VKPOS";
            //-- Connect ----------------------------------------- 
            try
            {
                orlReadCommand = OracleDB.CreateCommand();

                //-- View ------------------------------------------------
                orlReadCommand.CommandText =
                    @"SELECT KDKUNDNA,VKPAUFKRS,VKPAUFLFD,VKPAUFPOS,VKPART,
                   VKPFARBE,VKPGROE,round(VKPMENGE1/100,3) AS QUANTITY,VKPMEEH,
                   VKPKDBEZ,VKPKDARTNR,VKPKDFARBNR,VKPKDKOMM,VKPZUSATZ,KDNAME1 FROM VKPOS,KDSTAMM  
                   WHERE VKPMANDANT = KDMANDANT 
                   AND VKPKUNDNR = KDKUNDNR 
                   AND VKPMANDANT = '00' 
                   AND TRIM(VKPSA)IS NULL 
                   AND VKPAUFART ='NA'AND VKPERL <>'J'
                   AND VKPAUFKRS = :VKPAUFKRS
                   AND VKPAUFLFD = :VKPAUFLFD
                   AND VKPAUFPOS = :VKPAUFPOS"
                   ;

                orlReadCommand.Parameters.Add("VKPAUFKRS", OracleType.NVarChar).Value = dwWBBST["WBBAUFKRS"].ToString();
                orlReadCommand.Parameters.Add("VKPAUFLFD", OracleType.NVarChar).Value = dwWBBST["WBBAUFLFD"].ToString();
                orlReadCommand.Parameters.Add("VKPAUFPOS", OracleType.NVarChar).Value = dwWBBST["WBBAUFPOS"].ToString();

                dsResult = Connect2Proxy(orlReadCommand);

                if (dsResult.Tables.Count > 0)
                {
                    dsResult.Tables[0].TableName = TableName;
                }

                foreach (DataRow dw in dsResult.Tables[TableName].Rows)
                {
                    foreach (DataColumn dc in dsResult.Tables[TableName].Columns)
                    {
                        // Re-decodes every column of the row, numeric ones included, by their
                        // string form.
                        byte[] b = Encoding.GetEncoding("ISO-8859-1").GetBytes(dw[dc.ColumnName].ToString().Trim());
                        string value = System.Text.Encoding.GetEncoding("gb2312").GetString(b);
                        dw[dc.ColumnName] = value;
                    }
                }

                foreach (DataTable dt in dsResult.Tables)
                {
                    if ((dsTarget.Tables.Contains(TableName)))
                    {
                        dsTarget.Tables[TableName].Clear();
                    }

                    dsTarget = ImportDataTable(dsTarget, dt);
                }

                dsTarget.AcceptChanges();

            }
            catch (Exception ex)
            {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }

            return dsTarget;
        }

        /// <summary>
        /// Runs the four queries in this order, each replacing its own named table in the target.
        /// Each Get method catches its own exceptions, so one failing query does not stop the rest.
        /// dwWBBST must have WBBAUFKRS, WBBAUFLFD and WBBAUFPOS, and also WBBALIEFSCH and WBBTAX
        /// for the COLOR and WBBST queries. A missing column throws inside that method's try and is
        /// only logged.
        /// </summary>
        public DataSet BuildDeliveryNoteData(DataSet dsTarget, DataRow dwWBBST)
        {

            try
            {
                // Each result is assigned back because ImportDataTable may hand back a different
                // DataSet, and the next call must build on it.
                dsTarget = GetVKPOS(dsTarget,dwWBBST);
                dsTarget = GetVVTLIEF(dsTarget, dwWBBST);
                dsTarget = GetCOLOR(dsTarget, dwWBBST);
                dsTarget = GetWBBST(dsTarget, dwWBBST);

            }
            catch (Exception ex)
            {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }

            return dsTarget;
        }
        
    }
}
