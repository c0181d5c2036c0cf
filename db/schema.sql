-- The back office's tables, sequences and procedures that the jobs and the Ldcommon/LdAddon/Ldmasters
-- look-ups use, in PostgreSQL's dialect (orafce supplies Oracle's functions and dual).
CREATE EXTENSION IF NOT EXISTS orafce;

-- Oracle's session: the stand-in numbers each session (each Open of a connection) in oracle.sessionid,
-- which userenv('sessionid') returns, as Oracle's USERENV does.
CREATE SEQUENCE oracle_session_seq;
CREATE FUNCTION userenv(tcparameter varchar) RETURNS numeric STABLE LANGUAGE sql AS $$
SELECT CASE upper(tcparameter) WHEN 'SESSIONID' THEN coalesce(nullif(current_setting('oracle.sessionid', true), ''), pg_backend_pid()::text)::numeric END
$$;
-- Oracle's ||, which takes NULL for '' (db/setup.sh puts pg_catalog after public, so this one is found first).
CREATE FUNCTION oracle_concat(text, text) RETURNS text IMMUTABLE LANGUAGE sql AS $$ SELECT nullif(pg_catalog.concat($1, $2), '') $$;
CREATE OPERATOR || (FUNCTION = oracle_concat, LEFTARG = text, RIGHTARG = text);
-- Oracle's global temporary tables (ON COMMIT PRESERVE ROWS): oracle_temporary('t') keeps the rows of t of every
-- session in t_sessions under the session's number and leaves t a view of this session's own rows, so that each
-- session sees only its own rows and starts with none.
CREATE PROCEDURE oracle_temporary(tctable text) LANGUAGE plpgsql AS $$
DECLARE
    lcsessions text := tctable || '_sessions';
    lccolumns text := (SELECT string_agg(quote_ident(attname), ', ' ORDER BY attnum) FROM pg_attribute WHERE attrelid = tctable::regclass AND attnum > 0 AND NOT attisdropped);
BEGIN
    EXECUTE format('ALTER TABLE %s RENAME TO %I', tctable, split_part(lcsessions, '.', -1));
    EXECUTE format('ALTER TABLE %s ADD COLUMN sessionid numeric DEFAULT userenv(''sessionid'')', lcsessions);
    EXECUTE format('CREATE VIEW %s AS SELECT %s FROM %s WHERE sessionid = userenv(''sessionid'')', tctable, lccolumns, lcsessions);
END
$$;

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

-- Stockrelease
CREATE TABLE irdt_feedtypemaster (tcfirmnumber varchar(10), tnfeedsrno numeric, tnlogicused numeric, tcfeedsrno varchar(10), tcdescription varchar(100));
CREATE TABLE irm_clientmaster (tcfirmnumber varchar(10), tcclientcode varchar(20), tcbranchcode varchar(20), tcclienttypecode varchar(10), tnisblocked numeric, tcdealercode varchar(20), tccurdealercode varchar(20), tcsubbranchcode varchar(20));
CREATE TABLE irt_clienttransactions (tcfirmnumber varchar(10), tcclientcode varchar(20), tcisinnumber varchar(12), tcdpid varchar(16), tcquantity varchar(20), tcissuenumber varchar(20), tcannouncement varchar(100), tdbenefdate date, nconstantfactor numeric, nbalanceqty numeric, nbenefdays numeric, nfeedtypeid numeric, tldateofcalc date, tdentrydate date, tcreferenceno varchar(20), tdtransactiondate date, tnmoduleid numeric, tcfeedsrno varchar(10), tctransactioncode varchar(10), tcbranchcode varchar(20), tcfamilycode varchar(20), tcsubfamilycode varchar(20), tcteamleadercode varchar(20), tcintroducercode varchar(20), tcbackofficecode varchar(20));
CREATE TABLE irm_branchmaster (tcfirmnumber varchar(10), tcbranchcode varchar(20), tcbranchname varchar(60), tdstartdate date);
CREATE TABLE irdt_transactionmaster (tcfirmnumber varchar(10), tctransactioncode varchar(10), tcdescription varchar(100));
CREATE TABLE irm_clienttypemaster (tcfirmnumber varchar(10), tcclienttypecode varchar(10));

-- Bentobensebimtfmovementformula
CREATE TABLE tfplist_benclient (cfirmid varchar(10), cambeneficiaryaccountno varchar(20), ctaxstatus varchar(1), cbenownership varchar(10), cclass varchar(10), cbaltotlldist varchar(10), ntfnbal numeric, nlsttfnbal numeric, dentrytfndate date, nnewpct2 numeric, dacctfndate date, cmodificationtype varchar(1));

-- Pledgetoclientbreakup
CREATE TABLE itemp_benmode_to_client1all (dptype varchar(2), instrumentid varchar(12), scripcd varchar(10), dpid varchar(16), clientid varchar(16), relationshipid varchar(10), dpqty numeric, dpqtyf numeric, virtual_entry_flag integer, relationshipdescription varchar(60));
CALL oracle_temporary('itemp_benmode_to_client1all');
CREATE TABLE scrip_bengroup (firmnumber varchar(10), holder_sort numeric, clientid varchar(16), clienttypedesc varchar(30), branchid numeric, scripcd varchar(10), dpid varchar(16), statecode varchar(10), cspartytype varchar(10), cspartycode varchar(20), instrumentid varchar(12), benpos varchar(10));
CREATE TABLE relationship (cus_smic_code varchar(10), relationshipdesc varchar(60), shortname varchar(30), email varchar(60), tel_res_no varchar(20), cus_mobile_no1 varchar(20), cus_mobile_no2 varchar(20), cus_add1_x varchar(60), cus_add2_x varchar(60), cus_add3_x varchar(60));
CREATE TABLE scrip1 (scripcd varchar(10), isin varchar(12), downloaddate date, sectorcode varchar(10), industrycode varchar(10));
CREATE TABLE dpmbworking (firmnumber varchar(10), dpid varchar(16), clientid varchar(16), benpos varchar(10), benname varchar(60));
CREATE TABLE itemp_branch_detail (branchcode numeric, branchdesc varchar(60), drysegid varchar(1));
CREATE TABLE cliparty (firmnumber varchar(10), statecode varchar(10), cspartytype varchar(10), cspartycode varchar(20), cus_smic_code varchar(10), shortname varchar(30), sectorcode varchar(10), branchid numeric, cus_mobile_no1 varchar(20), cus_mobile_no2 varchar(20), cus_add1_x varchar(60), cus_add2_x varchar(60), cus_add3_x varchar(60));
CREATE TABLE industrycodes (industrycode varchar(10), subindustrycode varchar(10), industrydesc varchar(60));
-- The breakup of the work rows: each row's dpqtyf is the client's full quantity of the instrument over all
-- its rows, and its relationship description comes from the relationship master.
CREATE PROCEDURE pdtran_pro_ben_to_clientall() LANGUAGE sql AS $$
UPDATE itemp_benmode_to_client1all a
   SET dpqtyf = (SELECT sum(x.dpqty) FROM itemp_benmode_to_client1all x WHERE x.instrumentid = a.instrumentid AND x.scripcd = a.scripcd AND x.dpid = a.dpid AND x.clientid = a.clientid),
       relationshipdescription = coalesce((SELECT max(r.relationshipdesc) FROM relationship r WHERE r.cus_smic_code = a.relationshipid), a.relationshipdescription);
$$;
-- CopyFiletoServer
CREATE TABLE perssched (banefaccid numeric, perslmatno varchar(20), perslname varchar(100), perslrela varchar(20), persbday date, persperc varchar(10), contfirmcode varchar(10), schmclmstatus char(10), pipcode varchar(20), contpholdname varchar(100), contfrism varchar(20), susrid varchar(10), idnttype varchar(10));
-- Oracle compares a CHAR with a VARCHAR2 without blank-padding: the CHAR keeps its trailing blanks.
CREATE FUNCTION oracle_char_eq(bpchar, text) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT textin(bpcharout($1)) = $2';
CREATE OPERATOR = (FUNCTION = oracle_char_eq, LEFTARG = bpchar, RIGHTARG = text);
-- Imports the beneficiaries' dump that CopyFiletoServer uploaded to the transfer folder tcdumpdir (read by the server):
-- one perssched row a line, its columns but contfirmcode comma-separated in table order, for the firm tcfirm.
CREATE SCHEMA vafile_funcs;
CREATE PROCEDURE vafile_funcs.impexp(tcfirm varchar, tcfyear varchar, tcfilename varchar, tcdumpdir varchar) LANGUAGE sql AS $$
INSERT INTO perssched (contfirmcode, banefaccid, perslmatno, perslname, perslrela, persbday, persperc, schmclmstatus, pipcode, contpholdname, contfrism, susrid, idnttype)
SELECT tcfirm, f[1]::numeric, f[2], f[3], f[4], f[5]::date, f[6], f[7], f[8], f[9], f[10], f[11], f[12]
FROM (SELECT string_to_array(lcline, ',', '') AS f FROM regexp_split_to_table(rtrim(pg_read_file(rtrim(tcdumpdir, '/') || '/' || tcfilename), E'\r\n'), E'\r?\n') AS lcline WHERE lcline <> '') AS x
$$;

-- BentoBenAddition
CREATE SEQUENCE foobp_seq;
CREATE SEQUENCE foodt_refno_seq;
CREATE TABLE sdtlt (trbrcd varchar(10), trdt varchar(20), trexh varchar(10), trbkty varchar(10), trset numeric, trsubref numeric, trrefno varchar(20), trrtref varchar(20), trglob numeric, trtrty numeric, trinpt numeric, trtrdt date, trextref varchar(20), trqty numeric, trfqty numeric, trft varchar(2), trprd varchar(20), trproglvl numeric, trsgn varchar(20), trdelcust varchar(20), trft1 varchar(10), trrefdt date, trorigkey varchar(10), trstatuscd varchar(10), trorigcd varchar(10), trsubbrocd varchar(20), trdealer varchar(100));
-- bentobenformula
CREATE SCHEMA kyctmp;
CREATE TABLE kyctmp.tmp_short_open_debit_1 (firmnumber varchar(10), fdtransactiondate date, ldt_sebitrandatetime timestamp, fcintroducer varchar(20), fcdpid varchar(16), fcclientcode varchar(20), lead_inside_id varchar(20), fcbenacccode varchar(20), fnpledgableqty numeric);

-- bentobenexchangeunpledgeformula
-- Oracle's REPLACE with a NULL replacement ('' in Oracle) removes what it searches for.
CREATE FUNCTION replace(varchar, varchar, varchar) RETURNS varchar IMMUTABLE LANGUAGE sql AS $$ SELECT pg_catalog.replace($1, $2, coalesce($3, '')) $$;
CREATE TABLE scrips (id varchar(16), isin varchar(12), rowtype varchar(1), holdingid varchar(20), segment varchar(10), venbencode varchar(20), unitdesc varchar(60), parunitdesc varchar(60), unplguniquecode varchar(20), is_serialnum varchar(1), balanceunits numeric, free_unpledgableunits numeric, unpledgableunits numeric, pledgdunits numeric, ubalanceunits numeric, lockedunits numeric, unbalanceunits numeric, uunpblkunits numeric, parishid varchar(20), uc_formula_type varchar(10), uc_unpledge_formula varchar(100), pe_unpledgableunits numeric);
CREATE TABLE cdsl_benfile_family (vbenfirmnumber varchar(10), vdpid varchar(16), vcltidcode varchar(20), vbrancode varchar(20), vcltnumber varchar(20), vbencode varchar(1), vtrantype varchar(1), nidrow numeric, nmargincltamt numeric, tempdptype varchar(10), dpmaindptype varchar(10), vcdslexempted varchar(1), vdptype varchar(10), ngroupcode numeric, vngroupflag varchar(1), vsurplusflagexcludestype varchar(10), vcdslvoiregingrp varchar(10), ngrprato numeric, vsubbrokername varchar(20), vbroname varchar(20), vfamilyname varchar(20), vsubfamilyname varchar(20), tmobtelno varchar(20), semailid varchar(60), prcardno varchar(20), npanno numeric, vflag varchar(1), twhopened date, tclosed date, vcltnameminor varchar(60), vcltmdname varchar(60), vcltmdpan varchar(10), esigncardno varchar(20), vala1 varchar(60), vala2 varchar(60), vala3 varchar(60), vemail varchar(60), vpan varchar(10), uid_no varchar(20), rnrfi_no varchar(20), vnominee_name varchar(60), nominee_pan varchar(10), depository varchar(10), vbirth_proof varchar(20), vrelation_type varchar(20), renewingparticipant varchar(20), vsebimtf varchar(1), vbranchcode varchar(20));
CREATE TABLE cds_scheduleparameter (vconame varchar(100), vbenbenorpl varchar(20));
CREATE TABLE cds_clientpledge (vbenfirmnumber varchar(10), dpid varchar(16), vclientcode varchar(20), vunpledgescripcd varchar(1), vcollstatus varchar(1), dpledgedate date);
-- bentoclimarginformula
CREATE SCHEMA mgrtrans;
CREATE TABLE mgrtrans.pon_pedgeto_bentomrgn_code_tmp (bentomrgn_code varchar(20));
CALL oracle_temporary('mgrtrans.pon_pedgeto_bentomrgn_code_tmp');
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
CALL oracle_temporary('pledgerequest');
CREATE TABLE marginpledge (firmnumber varchar(10), finid numeric, depositoryid numeric, dpid numeric, actno varchar(16), securityisin varchar(12), pledgeref varchar(20), pledgeqty numeric, unpledgeqty numeric, pledgedate date, status varchar(1));
CREATE TABLE benpledge (firmnumber varchar(10), finid numeric, depositoryid numeric, dpid numeric, actno varchar(16), securityisin varchar(12), pledgeref varchar(20), pledgeqty numeric, releaseqty numeric, invokeqty numeric, closingrate numeric, haircut numeric, pledgedate date, status varchar(1), branchcode varchar(20));
-- BentoBentransfer
ALTER TABLE account ADD COLUMN cho varchar(20);
ALTER TABLE scrip ADD COLUMN nbfceligible numeric, ADD COLUMN mtfapproved numeric;
ALTER TABLE obligation ADD COLUMN productcode varchar(10);
ALTER TABLE trade_obligation ADD COLUMN productcode varchar(10);
ALTER TABLE margin_obligation ADD COLUMN productcode varchar(10);
CREATE TABLE poa (acc_type varchar(10), acccode varchar(20), bencode varchar(20), fromdate date, todate date, status varchar(1));
CREATE TABLE varmargin (acc_type varchar(10), scripcode varchar(20), vardate date, varrate numeric, elmrate numeric);
CREATE TABLE mtfshortage (acc_type varchar(10), acccode varchar(20), scripcode varchar(20), productcode varchar(10), transdate date, qty numeric);
-- bentocliformula
CREATE TABLE cln_temp_isins (sessionid numeric DEFAULT userenv('sessionid'), isin varchar(12), loaded integer DEFAULT 0, loadeddate date DEFAULT current_date);
-- cln_query_temp_isins(isin) lists one ISIN for this session; cln_query_temp_isins() makes the new list the one the query reads.
CREATE PROCEDURE cln_query_temp_isins(tcisin varchar) LANGUAGE sql AS $$ INSERT INTO cln_temp_isins (isin) VALUES (tcisin) $$;
CREATE PROCEDURE cln_query_temp_isins() LANGUAGE sql AS $$
    DELETE FROM cln_temp_isins WHERE sessionid = userenv('sessionid') AND (loaded = 1 OR isin IS NULL);
    UPDATE cln_temp_isins SET loaded = 1, loadeddate = current_date WHERE sessionid = userenv('sessionid') $$;
CREATE TABLE cln_security (isin varchar(12), scripname varchar(60), iscommodity varchar(1), productcode numeric, closerate numeric, prevcloserate numeric, haircut numeric, valfactor numeric, stockholddr numeric, lotsize numeric, mutualfund varchar(1), status varchar(1), facevalue numeric, series varchar(5), exchangecode varchar(10), sectorcode varchar(10));
CREATE TABLE cln_client (firmnumber varchar(10), clientcode varchar(20), finid numeric, branchcode varchar(20), familycode varchar(20), subfamilycode varchar(20), dealercode varchar(20), curdealercode varchar(20), teamleadercode varchar(20), introducercode varchar(20), relationshipcode varchar(20), status varchar(1), poaflag varchar(1), poaeffectivedate date);
CREATE TABLE cln_obligation (firmnumber varchar(10), branchcode varchar(20), clientcode varchar(20), isin varchar(12), productcode numeric, exchangecode varchar(10), segment varchar(5), settno varchar(20), settlementdate date, payoutdate date, buysell varchar(1), obltype varchar(1), qty numeric, deliveredqty numeric, receivedqty numeric, shortqty numeric, rate numeric, closeoutrate numeric, penaltypct numeric, status varchar(1));
CREATE TABLE cln_holding (firmnumber varchar(10), branchcode varchar(20), clientcode varchar(20), bencode varchar(20), isin varchar(12), productcode numeric, holdingdate date, pledgedate date, freeqty numeric, pledgeqty numeric, lockedqty numeric, mtfflag integer, holdingstatus varchar(1), approved integer);
CREATE TABLE cln_poa (firmnumber varchar(10), clientcode varchar(20), isin varchar(12), productcode numeric, poadate date, effectivedate date, pledgetype varchar(5), qty numeric, releaseqty numeric, invokedqty numeric, haircut numeric, mtfflag integer, status varchar(1));
CREATE TABLE cln_ledger (firmnumber varchar(10), branchcode varchar(20), clientcode varchar(20), isin varchar(12), productcode numeric, ledgertype varchar(10), datepart date, fin_year numeric, dramt numeric, cramt numeric, transfermode integer, clearflag varchar(1), status varchar(1));
CREATE TABLE cln_transfermode (firmnumber varchar(10), clientcode varchar(20), clearing varchar(1), noclearance varchar(1), effectivedate date);
CREATE TABLE cln_margin (firmnumber varchar(10), clientcode varchar(20), isin varchar(12), productcode numeric, margintype varchar(10), margindate date, spanmargin numeric, exposuremargin numeric, cashmargin numeric, mtfflag integer);
CREATE TABLE cln_purchase (firmnumber varchar(10), clientcode varchar(20), isin varchar(12), productcode numeric, tradedate date, settlementdate date, qty numeric, rate numeric, haircut numeric, paidamount numeric, status varchar(1));
