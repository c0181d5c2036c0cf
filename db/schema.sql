-- The back office's tables, sequences and procedures that the jobs and the Ldcommon/LdAddon/Ldmasters
-- look-ups use, in PostgreSQL's dialect (orafce supplies Oracle's functions and dual).
CREATE EXTENSION IF NOT EXISTS orafce;

-- look-ups of Ldcommon, LdAddon and Ldmasters
CREATE TABLE setupparameters (acc_type varchar(10), fin_year numeric, frdt_s date, todt_s date, lodt_s date, hidt_s date);
CREATE TABLE settlementmaster (acc_type varchar(10), exchangecode varchar(10), booktypecode varchar(10), settlement numeric, pertono_s date, perfono_s date);
CREATE TABLE processlock (acc_type varchar(10), locktype varchar(20), exchangecode varchar(10), booktypecode varchar(10), settlement numeric, status varchar(1));
CREATE TABLE dpmaster (acc_type varchar(10), dp_id varchar(16), dpname varchar(60));

-- beneficiarytoclient
CREATE TABLE setclient (code varchar(20), bencode varchar(20), procflag varchar(10), scripcode varchar(20), qty numeric, payoutscripwise numeric, nsecashsymbol varchar(20), transfermode integer);
CREATE TABLE transfermode (acc_type varchar(10), clearing varchar(1), no_clearence varchar(1));
CREATE TABLE clientledger (acc_type varchar(10), acccode varchar(20), scripcode varchar(20), qty numeric, vouchertype numeric, assocoftable varchar(20), branchcode varchar(20));
CREATE TABLE clearbalance (acc_type varchar(10), acc_firm varchar(10), acccode varchar(20), scripcode varchar(20), qty numeric, vouchertype numeric, assocoftable varchar(20), settclearbalance varchar(1), branchgroup varchar(20), cashnoncash varchar(10), status varchar(1), fin_year numeric, datepart date, branchcode varchar(20));
CREATE TABLE bl_transfer_mode (acc_type varchar(10), ac_type varchar(10), format_gr varchar(20), mem_code varchar(20), scrip_cd varchar(20), clearing varchar(1), no_clearence varchar(1), transfermode integer);
CREATE TABLE benholding (acc_type varchar(10), bencode varchar(20), scripcode varchar(20), isin varchar(12), freeqty numeric);
CREATE TABLE benmaster (acc_type varchar(10), bencode varchar(20), code varchar(20), dp_id varchar(16));
CREATE TABLE pledgedetail (acc_type varchar(10), bencode varchar(20), scripcode varchar(20), qty numeric, status varchar(1), pledgedate date);
CREATE TABLE scrip (acc_type varchar(10), scripcode varchar(20), company_nm varchar(100), nsecashsymbol varchar(20), cd_demat varchar(10), isin varchar(12));
CREATE TABLE account (acc_type varchar(10), acccode varchar(20), ac_type varchar(5), branchcode varchar(20), status varchar(1));
CREATE TABLE locksett (acc_type varchar(10), ac_code varchar(20), scripcode varchar(20), status varchar(1), so_ftype varchar(1), pertono_s date);
CREATE TABLE demat_holding (acc_type varchar(10), bencode varchar(20), scripcode varchar(20), qty numeric, holdtype varchar(1), holdingdate date);
CREATE TABLE clearing_obligation (bencode varchar(20), scripcode varchar(20), status varchar(1));
CREATE TABLE nse_obligation (code varchar(20), scripcode varchar(20), qty numeric);
CREATE TABLE bse_obligation (code varchar(20), scripcode varchar(20), qty numeric);
CREATE TABLE mf_obligation (code varchar(20), scripcode varchar(20), qty numeric);
CREATE TABLE mf_holding (acc_type varchar(10), acc_firm varchar(10), acccode varchar(20), scripcode varchar(20), nsecashsymbol varchar(20), units numeric, status varchar(1), holdingdate date);
CREATE TABLE client_holding (acc_type varchar(10), acc_firm varchar(10), acccode varchar(20), scripcode varchar(20), qty numeric, status varchar(1), holdingdate date);
CREATE TABLE trade_obligation (acc_type varchar(10), code varchar(20), scripcode varchar(20), segment varchar(10), settno varchar(20), qty numeric, sqoffqty numeric, buysell varchar(1), payoutdate date, status varchar(1));
CREATE TABLE auction_obligation (acc_type varchar(10), code varchar(20), scripcode varchar(20), segment varchar(10), settno varchar(20), qty numeric, sqoffqty numeric, payoutdate date);
CREATE TABLE shortage_obligation (acc_type varchar(10), code varchar(20), scripcode varchar(20), segment varchar(10), settno varchar(20), qty numeric, payoutdate date);
CREATE TABLE settlement_trade (acc_type varchar(10), exchangecode varchar(10), code varchar(20), scripcode varchar(20), qty numeric, status varchar(1));
CREATE TABLE settlement_delivery (acc_type varchar(10), exchangecode varchar(10), code varchar(20), scripcode varchar(20), qty numeric);
CREATE TABLE client_request (acc_type varchar(10), acc_firm varchar(10), code varchar(20), bencode varchar(20), scripcode varchar(20), qty numeric, status varchar(1), reqno varchar(20), reqdate date, reqtype varchar(1), cancelled varchar(1), approved varchar(1), dp_id varchar(16), validupto date, execdate date);
CREATE TABLE freeze_account (acc_type varchar(10), acccode varchar(20), status varchar(1));
CREATE TABLE scrip_suspension (acc_type varchar(10), scripcode varchar(20));
CREATE TABLE pending_transfer (acc_type varchar(10), code varchar(20), scripcode varchar(20));
CREATE TABLE dp_freeze (acc_type varchar(10), bencode varchar(20), scripcode varchar(20));
CREATE TABLE client_block (acc_type varchar(10), acccode varchar(20));
CREATE TABLE obligation (acc_type varchar(10), exchangecode varchar(10), booktypecode varchar(10), settlement numeric, code varchar(20), scripcode varchar(20), buysell varchar(1), qty numeric, status varchar(1));
CREATE TABLE margin_obligation (acc_type varchar(10), code varchar(20), scripcode varchar(20), marginqty numeric, holdqty numeric);

-- bentocliformula
CREATE TABLE cln_temp_isins (sessionid integer DEFAULT pg_backend_pid(), isin varchar(12), loaded integer DEFAULT 0, loadeddate date DEFAULT current_date);
-- cln_query_temp_isins(isin) lists one ISIN for this session; cln_query_temp_isins() makes the new list the one the query reads.
CREATE PROCEDURE cln_query_temp_isins(tcisin varchar) LANGUAGE sql AS $$ INSERT INTO cln_temp_isins (isin) VALUES (tcisin) $$;
CREATE PROCEDURE cln_query_temp_isins() LANGUAGE sql AS $$
    DELETE FROM cln_temp_isins WHERE sessionid = pg_backend_pid() AND (loaded = 1 OR isin IS NULL);
    UPDATE cln_temp_isins SET loaded = 1, loadeddate = current_date WHERE sessionid = pg_backend_pid() $$;
CREATE TABLE cln_security (isin varchar(12), scripname varchar(60), iscommodity varchar(1), productcode numeric, closerate numeric, prevcloserate numeric, haircut numeric, valfactor numeric, stockholddr numeric, lotsize numeric, mutualfund varchar(1), status varchar(1), facevalue numeric, series varchar(5), exchangecode varchar(10), sectorcode varchar(10));
CREATE TABLE cln_client (firmnumber varchar(10), clientcode varchar(20), finid numeric, branchcode varchar(20), familycode varchar(20), subfamilycode varchar(20), dealercode varchar(20), curdealercode varchar(20), teamleadercode varchar(20), introducercode varchar(20), relationshipcode varchar(20), status varchar(1), poaflag varchar(1), poaeffectivedate date);
CREATE TABLE cln_obligation (firmnumber varchar(10), branchcode varchar(20), clientcode varchar(20), isin varchar(12), productcode numeric, exchangecode varchar(10), segment varchar(5), settno varchar(20), settlementdate date, payoutdate date, buysell varchar(1), obltype varchar(1), qty numeric, deliveredqty numeric, receivedqty numeric, shortqty numeric, rate numeric, closeoutrate numeric, penaltypct numeric, status varchar(1));
CREATE TABLE cln_holding (firmnumber varchar(10), branchcode varchar(20), clientcode varchar(20), bencode varchar(20), isin varchar(12), productcode numeric, holdingdate date, pledgedate date, freeqty numeric, pledgeqty numeric, lockedqty numeric, mtfflag integer, holdingstatus varchar(1), approved integer);
CREATE TABLE cln_poa (firmnumber varchar(10), clientcode varchar(20), isin varchar(12), productcode numeric, poadate date, effectivedate date, pledgetype varchar(5), qty numeric, releaseqty numeric, invokedqty numeric, haircut numeric, mtfflag integer, status varchar(1));
CREATE TABLE cln_ledger (firmnumber varchar(10), branchcode varchar(20), clientcode varchar(20), isin varchar(12), productcode numeric, ledgertype varchar(10), datepart date, fin_year numeric, dramt numeric, cramt numeric, transfermode integer, clearflag varchar(1), status varchar(1));
CREATE TABLE cln_transfermode (firmnumber varchar(10), clientcode varchar(20), clearing varchar(1), noclearance varchar(1), effectivedate date);
CREATE TABLE cln_margin (firmnumber varchar(10), clientcode varchar(20), isin varchar(12), productcode numeric, margintype varchar(10), margindate date, spanmargin numeric, exposuremargin numeric, cashmargin numeric, mtfflag integer);
CREATE TABLE cln_purchase (firmnumber varchar(10), clientcode varchar(20), isin varchar(12), productcode numeric, tradedate date, settlementdate date, qty numeric, rate numeric, haircut numeric, paidamount numeric, status varchar(1));
CREATE TABLE IF NOT EXISTS benpledge (firmnumber varchar(10), finid numeric, depositoryid numeric, dpid numeric, actno varchar(16), securityisin varchar(12), pledgeref varchar(20), pledgeqty numeric, releaseqty numeric, invokeqty numeric, closingrate numeric, haircut numeric, pledgedate date, status varchar(1), branchcode varchar(20));
