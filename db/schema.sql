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

-- Pledgetoclient
ALTER TABLE dpmaster ADD COLUMN depositoryid numeric;
CREATE TABLE finclient (firmnumber varchar(10), finid numeric, clientcode varchar(20), clientname varchar(100), status varchar(1), sqoffflag varchar(1));
CREATE TABLE clientdemat (firmnumber varchar(10), finid numeric, depositoryid numeric, dpid numeric, actno varchar(16), branchcode varchar(20), status varchar(1), opendate date, payoutaccount varchar(1), frozen varchar(1));
CREATE TABLE finbalance (firmnumber varchar(10), finid numeric, branchcode varchar(20), fin_year numeric, transactiondate date, vouchertype varchar(10), amount numeric, clrefid numeric, approved numeric, clstatusflag varchar(2), holdingstatus varchar(1), cancelled varchar(1));
CREATE TABLE transfermodes (firmnumber varchar(10), finid numeric, clearing varchar(1), noclearance varchar(1));
CREATE TABLE securitymaster (securityisin varchar(12), securityname varchar(100), closingrate numeric, approved varchar(1), suspended varchar(1));
CREATE TABLE securityrate (firmnumber varchar(10), securityisin varchar(12), ratedate date, closingrate numeric, haircut numeric);
CREATE TABLE payoutobligation (firmnumber varchar(10), finid numeric, securityisin varchar(12), productcode varchar(10), settno varchar(20), obligationtype varchar(1), payoutdate date, qty numeric, sqoffqty numeric, status varchar(1), branchcode varchar(20));
CREATE TABLE auctionsettlement (firmnumber varchar(10), settno varchar(20), productcode varchar(10), status varchar(1), auctiondate date);
CREATE TABLE bentransfer (firmnumber varchar(10), finid numeric, securityisin varchar(12), productcode varchar(10), settno varchar(20), transfertype varchar(1), bendpid varchar(16), qty numeric, transferredqty numeric, approvedqty numeric, transferdate date, status varchar(1));
CREATE TABLE virtualentry (firmnumber varchar(10), finid numeric, depositoryid numeric, dpid numeric, actno varchar(16), securityisin varchar(12), productcode varchar(10), settno varchar(20), agreementnumber varchar(20), entrytype varchar(1), qty numeric, rate numeric, entrydate date, releasedate date, status varchar(1));
CREATE TABLE dematholding (firmnumber varchar(10), finid numeric, depositoryid numeric, dpid numeric, actno varchar(16), securityisin varchar(12), holdingdate date, freeqty numeric, pledgeqty numeric, lockinqty numeric);
CREATE TABLE cuspaentry (firmnumber varchar(10), finid numeric, securityisin varchar(12), entrydate date, qty numeric, status varchar(1));
CREATE TABLE pledgeagreement (firmnumber varchar(10), finid numeric, depositoryid numeric, dpid numeric, actno varchar(16), securityisin varchar(12), agreementnumber varchar(20), qty numeric, validupto date, status varchar(1));
CREATE TABLE pledgerequest (cllid numeric, depositoryid numeric, actno varchar(16), securityisin varchar(12), benpledgebal numeric, itemrowno numeric, agreementnumber varchar(20), instrumenttype varchar(2), closingdate varchar(12));
CREATE TABLE marginpledge (firmnumber varchar(10), finid numeric, depositoryid numeric, dpid numeric, actno varchar(16), securityisin varchar(12), pledgeref varchar(20), pledgeqty numeric, unpledgeqty numeric, pledgedate date, status varchar(1));
CREATE TABLE benpledge (firmnumber varchar(10), finid numeric, depositoryid numeric, dpid numeric, actno varchar(16), securityisin varchar(12), pledgeref varchar(20), pledgeqty numeric, releaseqty numeric, invokeqty numeric, closingrate numeric, haircut numeric, pledgedate date, status varchar(1), branchcode varchar(20));
