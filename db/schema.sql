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

-- bentoclimarginformula
CREATE SCHEMA mgrtrans;
CREATE TABLE mgrtrans.pon_pedgeto_bentomrgn_code_tmp (bentomrgn_code varchar(20));
CREATE TABLE finledger (acc_type varchar(10), acccode varchar(20), vdate date, amount numeric);
CREATE TABLE scriprate (acc_type varchar(10), scripcode varchar(20), ratedate date, closerate numeric, haircut numeric);

-- SavePledgetoclient
CREATE TABLE lvcorprepplgcount (cpclqty numeric, cpopbaltype varchar(4), cpclbaltype varchar(4), cpolacno varchar(20), cpacno varchar(20), cpinscode varchar(12), cpbenobal varchar(10), cpfirmno varchar(10), dhancltype varchar(16), dreleasetype varchar(16));
CREATE DOMAIN execution_date_t AS date[];
CREATE DOMAIN lc_pi_firmnumber_t AS varchar[];
CREATE DOMAIN lc_pi_onlgroup_t AS varchar[];
CREATE DOMAIN lc_pi_apcocd_t AS varchar[];
CREATE DOMAIN lc_pi_onloplcd_t AS varchar[];
CREATE DOMAIN lc_pi_userid_t AS varchar[];
CREATE DOMAIN lc_pi_machineip_t AS varchar[];
CREATE DOMAIN lc_pi_scripcoderefno_t AS numeric[];
-- one pledge, MTF or re-pledge line as the blocks hand it over: the bound row, then the first element of each collection
CREATE TABLE lc_pledgetoclient (scripcoderefno numeric, executiondate date, acpapcountboid varchar(16), clientdpid varchar(16), scripcode varchar(12), apcocd varchar(10), clicd varchar(20), cmacode varchar(20), settlementno varchar(20), settdate date, sett_qty numeric, recordseqno numeric, clientonlacccd numeric, brokerdpid numeric, cmboid numeric, onlcd varchar(20), runno numeric, creditno numeric, clientdpvalue numeric,
    asondate date, firmnumber varchar(10), onlgroup varchar(2), apcocdtype varchar(4), onloplcd varchar(1), userid varchar(20), machineip varchar(40));
CREATE PROCEDURE lc_pledgetoclient_save(lc_pi_scripcoderefno numeric, lc_pi_executiondate timestamp, lc_pi_acpapcountboid varchar, lc_pi_clientdpid varchar, lc_pi_scripcode varchar, lc_pi_apcocd varchar, lc_pi_clicd varchar, lc_pi_cmacode varchar, lc_pi_settlementno varchar, lc_pi_settdate timestamp,
    lc_pi_sett_qty numeric, lc_pi_recordseqno numeric, lc_pi_clientonlacccd numeric, lc_pi_brokerdpid numeric, lc_pi_cmboid numeric, lc_pi_onlcd varchar, lc_pi_runno numeric, lc_pi_creditno numeric, lc_pi_clientdpvalue numeric,
    lc_pi_asondate execution_date_t, lc_pi_firmnumber lc_pi_firmnumber_t, lc_pi_onlgroup lc_pi_onlgroup_t, lc_pi_apcocdtype lc_pi_apcocd_t, lc_pi_onloplcd lc_pi_onloplcd_t, lc_pi_userid lc_pi_userid_t, lc_pi_machineip lc_pi_machineip_t)
LANGUAGE sql AS $$
INSERT INTO lc_pledgetoclient VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12, $13, $14, $15, $16, $17, $18, $19, $20[1], $21[1], $22[1], $23[1], $24[1], $25[1], $26[1]);
$$;
