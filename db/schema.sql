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

-- bentobenexchangepledgeformula
CREATE TABLE xyjdgg (cdsl_seq numeric, companycode varchar, firmnumber varchar, branchcode varchar, userid varchar, username varchar, ptoc_seq numeric, entryno varchar, sourcedpid varchar, shsorempdpid varchar, purposecode varchar, purposename varchar, instrumenttype varchar, prefno varchar, tradedate date, pledgerdpid varchar, pledgerdpacno varchar, pledgeename varchar, pledgeecode varchar, pledgeepan varchar, transmode varchar, pledgeeclientid varchar, growthmargin numeric, isin varchar, securityname varchar, pledgedate date, execomp varchar, exebranch varchar, exebranchcode varchar, exeuserid varchar, exeusername varchar, margincode varchar, accode varchar, contracttype varchar, transeri varchar, munseri varchar, packnumber varchar, settno varchar, settlementtype varchar, entrytype varchar, linkid varchar, linksecondaryid varchar, attribute47 varchar, sttype varchar, pledgetype varchar, executiondate date);
CREATE TABLE cdslclients (panno varchar, companycode varchar, accttype varchar, pandes varchar, isempdp varchar, status_2 varchar);
CREATE TABLE unexchofferschememaster (description varchar, firmnumber varchar);
CREATE TABLE cdslolddaymast (sttype varchar, posttype varchar, userid varchar, tradedate date, pledgedate date, transtype varchar, qty numeric, pledgetype varchar, pledgerdpid varchar, pledgerdpacno varchar, executiondate date);
CREATE TABLE cdslolddayptoc (sttype varchar, posttype varchar, companycode varchar, branchcode varchar, userid varchar, username varchar, ptoc_seq numeric, entryno varchar, pledgerdpid varchar, purposecode varchar, purposename varchar, tradedate date, pledgerdpacno varchar, pledgeename varchar, pledgeecode varchar, pledgeepan varchar, transmode varchar, pledgeeclientid varchar, isin varchar, qty numeric, securityname varchar, pledgedate date, execomp varchar, exebranch varchar, exeuserid varchar, exeusername varchar, margincode varchar, accode varchar, contracttype varchar, oldid varchar, munseri varchar, packnumber varchar, linkid varchar, linksecondaryid varchar, transreason varchar, executiondate date);
CREATE TABLE cdsltaxabledetails (companycode varchar, sttype varchar, securitytype varchar, transdate date, pledgerdpid varchar, pledgerdpacno varchar, taxquantity numeric, isin varchar, securityname varchar, all_param varchar, packnumber varchar, upload_approve numeric, entrytype varchar, bonousunpaiddone numeric, securitygroup varchar, transaction_type varchar);
CREATE TABLE tmpsdcdetail (id numeric, firmnumber varchar, sourcedpid varchar, clientid varchar, depositoty varchar, short_name varchar, pledgor_dpid varchar, security_segment varchar, trans_date date, applicant_name varchar, applicant_pan varchar, transaction_type varchar, applicant_client_id varchar, quantity numeric, detailed_quantity numeric, available_quantity numeric, isin varchar, scrip_name varchar, record_date date, instrn_date date, transaction_date date, received_date date, seqno varchar, instrument_type varchar, dep_reject_reason1 varchar, dep_reject_reason2 varchar, dep_reject_reason3 varchar, depository_resp_status varchar, flag varchar, pledgestatus numeric, framingreason varchar, margintranscode varchar, dep_rejection_cause varchar);
CREATE TABLE cdslusermast (short_name varchar, firmnumber varchar, dmatcode varchar, clientid varchar);
CREATE TABLE dptransactions (dprecorddate date, companycode varchar, dpid varchar, pacctnum varchar, transtyperef varchar, takeinregn varchar, dppurpose varchar, credit numeric);
CREATE SEQUENCE ptoc_seq;
-- The date a DP transaction counts on: the transaction's own date.
CREATE FUNCTION dp_transaction_getdate(tnType integer, tcDpid varchar, tdDate date) RETURNS date LANGUAGE sql AS 'SELECT tdDate';
