/*
 * Computes each listed client's margin position for a firm in one SQL statement run through the
 * login context's Lookup. The two public methods differ only in the date the holdings are priced
 * at: MarginFundingriskfactor prices them at the ledger date, and RelMarginFundingriskfactor at a
 * separate market date. Both pass the firm number, the default haircut and the two dates to the
 * private Margins, which builds the query and returns Lookup's table, or null on a database error.
 * The caller must fill mgrtrans.pon_pedgeto_bentomrgn_code_tmp with the client codes beforehand.
 */
using System;
using System.Data;
using System.Globalization;

namespace riskdetails
{
    // The maker's risk engine: how much margin each client has.
    public class riskinfo
    {
        public riskinfo()
        {
        }

        // Margin funding of the firm's clients on tdStartdate (ledger and holdings at that date); see Margins.
        public DataTable MarginFundingriskfactor(string tcBackend, int tnDatasessionid, string tcDbfalias, double tnHaircut, DateTime tdStartdate,
            double tnlosspercentage, double tnProfitpercentage, int tnExcludevb, int tnAngleselection, DateTime tdCashpayindate, DateTime tdFopayindate, string tcMainstring,
            string tcSubstring, bool tlCategoryclient, int tnIgnorespan, int tnClearbalance, double tnOssalesper, int tnClearStocks, string tcFirmFilter, string tcExchangeFilter, string tcDatacriteria, string tcFirmnumber,
            int tnBalancemargin, int tnProductgroup, Ldcommon.ldclasslibrary loLdcommon, int tnLoginfirm, int tnFlag27, int tnFuturereceipt, int tnExcludeSuspendedscrip, DateTime tdSpandate,
            int tnIgnorePoabenefitflag, int tnChargeInterest, int tnCreditInterest, DateTime tdIntstartdate, DateTime tdIntenddate, int tnExcludefo, int tnSetoff, string tcExchangecode,
            double tnChargeabove, int tnIncludemargin, int tnTransfermodeclearance, bool tlFlag42, int tnFlag43, int tnFlag44, bool tlFlag45, string tcFlag46, int tnIgnorecusaaccount, int tnAboveage,
            int tnIgnorePoavaluation, int tnDeducttodayqty, DateTime tdPoadate, int tnFlag52, int tnExcludeSebimtfledgerbalance, int tnFastmethod, int tnIgnoreFundedstocks, int tnIntradaymargin, int tnFlag57, int tnFlag58, int tnFlag59, int tnFlag60,
            int tnInterestNetMethod, bool tlFlag62, int tnInterest5050mtf)
        {
            // Of all its arguments, the result depends on loLdcommon, tcFirmnumber, tnHaircut and
            // tdStartdate. tdStartdate serves as both the ledger date and the rate date, so
            // holdings are priced at the last rates known on that same day.
            return Margins(loLdcommon, tcFirmnumber, tnHaircut, tdStartdate, tdStartdate);
        }

        // The same figures with the holdings valued at the rates of tdMarketdate.
        public DataTable RelMarginFundingriskfactor(string tcBackend, int tnDatasessionid, string tcDbfalias, double tnHaircut, DateTime tdStartdate,
            double tnlosspercentage, double tnProfitpercentage, int tnExcludevb, int tnAngleselection, DateTime tdCashpayindate, DateTime tdFopayindate, string tcMainstring, string tcSubstring, bool tlCategoryclient, int tnIgnorespan, int tnClearbalance, double tnOssalesper, int tnClearStocks,
            string tcFirmFilter, string tcExchangeFilter, string tcDatacriteria, string tcFirmnumber, int tnBalancemargin, int tnProductgroup, int tnClitypeusd, int tnProdtypeusd, int tnBdrcodeusd, int tnClicatusd,
            int tnChargeInterest, int tnCreditInterest, DateTime tdIntstartdate, DateTime tdIntenddate, int tnExcludefo, int tnSetoff, string tcExchangecode, double tnChargeabove, int tnIncludemargin, DateTime tdCommoditydate,
            string tcComFirmnumber, double tnSchemeper, Ldcommon.ldclasslibrary loLdcommon, int tnDelayedpaycharges, int tnDpcharges, DateTime tdDpstartdate, DateTime tdDpenddate, double tnBentopoolcharge, double tnIntercharge, double tnOffmarket, DateTime tdMarketdate,
            int tnInpercentage, int tnBothside, int tnPerscriponlyonce, string tcDematfilter, int tnExcludepoa, int tnFlag55, int tnLoginfirm, bool tlFlag57, int tnSpanchargecode, int tnFuturereceipt, DateTime tdSpandate, string tcFlag61, int tnIgnorecusaaccount,
            int tnIgnorePoabenefitflag, int tnAboveage, int tnDeducttodayqty, DateTime tdPoadate, int tnIgnoreFundedstocks, int tnExcludeSebimtfledgerbalance, int tnFastmethod, int tnIntradaymargin)
        {
            // Ledger balance and holdings are taken as at tdStartdate, while rates come from
            // tdMarketdate. With tdStartdate 31/03/2024 and tdMarketdate 05/06/2024, the March
            // holdings are priced at June rates.
            return Margins(loLdcommon, tcFirmnumber, tnHaircut, tdStartdate, tdMarketdate);
        }

        // One row per active client (BENCODE) of the firm whose code the caller listed in mgrtrans.pon_pedgeto_bentomrgn_code_tmp:
        // its ledger balance up to tdLedgerdate (credit positive) and its holdings valued at each scrip's last rate up to
        // tdRatedate less the scrip's haircut (tnHaircut where it has none).
        // BENMARGIN = balance + holdings value (negative: the shortfall), CURMARGIN = the debit funded,
        // REMMARGIN = the debit the holdings do not cover. gcErrormessage is "OK" on success.
        private DataTable Margins(Ldcommon.ldclasslibrary loLdcommon, string tcFirmnumber, double tnHaircut, DateTime tdLedgerdate, DateTime tdRatedate)
        {
            // Dates are written with the invariant culture, so the day/month/year text always
            // matches the 'DD/MM/YYYY' mask whatever the current culture is; 5 June 2024 becomes
            // TO_DATE('05/06/2024', 'DD/MM/YYYY').
            string lcLedgerdate = "TO_DATE('" + tdLedgerdate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "', 'DD/MM/YYYY')";
            string lcRatedate = "TO_DATE('" + tdRatedate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "', 'DD/MM/YYYY')";
            // NVL turns a missing ledger or holding figure into 0, and GREATEST clamps a credit to
            // zero. Balance -10000 with holdings 6000 gives benmargin -4000, curmargin 10000 and
            // remmargin 4000. Balance 5000 with holdings 2000 gives 7000, 0 and 0.
            string lcSql = "SELECT ac.acccode bencode, NVL(lg.balance, 0) + NVL(hl.holdvalue, 0) benmargin";
            lcSql += ", GREATEST(-NVL(lg.balance, 0), 0) curmargin, GREATEST(-NVL(lg.balance, 0) - NVL(hl.holdvalue, 0), 0) remmargin";
            // Both joins are LEFT OUTER, so a listed client with no ledger entries and no holdings
            // still gets a row, with all three figures 0.
            lcSql += " FROM account ac";
            // Every entry up to and including the ledger date counts, since the sum has no lower
            // date bound.
            lcSql += " LEFT OUTER JOIN (SELECT acccode, SUM(amount) balance FROM finledger WHERE acc_type = '" + tcFirmnumber + "' AND vdate <= " + lcLedgerdate + " GROUP BY acccode) lg ON lg.acccode = ac.acccode";
            // A holding adds qty times close rate times (100 minus haircut) percent: 100 shares at
            // 50 with a haircut of 20 give 100*50*80/100 = 4000. The default haircut is formatted
            // invariantly, so 12.5 is written with the dot that SQL needs.
            lcSql += " LEFT OUTER JOIN (SELECT ch.acccode, SUM(ch.qty * sr.closerate * (100 - NVL(sr.haircut, " + tnHaircut.ToString(CultureInfo.InvariantCulture) + ")) / 100) holdvalue";
            // Holdings are cut off at the ledger date, not the rate date. Only rows with status
            // 'A' whose acc_type and acc_firm both equal the firm number count.
            lcSql += " FROM client_holding ch, scriprate sr WHERE ch.acc_type = '" + tcFirmnumber + "' AND ch.acc_firm = '" + tcFirmnumber + "' AND ch.status = 'A' AND ch.holdingdate <= " + lcLedgerdate;
            lcSql += " AND sr.acc_type = ch.acc_type AND sr.scripcode = ch.scripcode";
            // This correlated subquery keeps, for each scrip, the latest rate on or before the
            // rate date. A scrip with no rate by then has no scriprate row to join, so its
            // holdings add nothing to holdvalue.
            lcSql += " AND sr.ratedate = (SELECT MAX(r.ratedate) FROM scriprate r WHERE r.acc_type = sr.acc_type AND r.scripcode = sr.scripcode AND r.ratedate <= " + lcRatedate + ")";
            lcSql += " GROUP BY ch.acccode) hl ON hl.acccode = ac.acccode";
            lcSql += " WHERE ac.acc_type = '" + tcFirmnumber + "' AND ac.ac_type = '2' AND ac.status != 'C'";
            // With no codes listed, the result is an empty table; rows come out in acccode order.
            lcSql += " AND ac.acccode IN (SELECT bentomrgn_code FROM mgrtrans.pon_pedgeto_bentomrgn_code_tmp) ORDER BY ac.acccode";
            // Lookup sets gcErrormessage to "OK" or to the error, and returns null on failure, so
            // callers must test the table for null before reading its rows.
            return loLdcommon.Lookup(lcSql);
        }
    }
}
