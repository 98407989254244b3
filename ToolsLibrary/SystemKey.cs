/*
 * Holds the element, attribute and field names that requests and replies use. A request is a TPME
 * root with a version attribute and a REQ child carrying id and name. A reply is a TPME root with
 * a REP child carrying retcode, message and name, plus a RESULTLIST. One field name is shared by
 * the bank-info reply and the cache.
 */
namespace ToolsLibrary
{
    /// <summary>
    /// Element, attribute and field names of the request and reply XML.
    /// </summary>
    public static class SystemKey
    {
        public const string xml_req_tpme = "TPME";
        public const string xml_req_tpme_version = "version";
        public const string xml_req_req = "REQ";
        public const string xml_req_req_id = "id";
        public const string xml_req_req_name = "name";

        public const string xml_resp_tpme = "TPME";
        public const string xml_resp_rep = "REP";
        public const string xml_resp_rep_retcode = "retcode";
        public const string xml_resp_rep_message = "message";
        public const string xml_resp_rep_name = "name";
        public const string xml_resp_resultlist = "RESULTLIST";

        public const string Key_MoneyInOut_BankInfo_IsInitFundsPWD = "IsInitFundsPWD";
    }
}
