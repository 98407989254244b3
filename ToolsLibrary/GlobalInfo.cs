using System.Collections.Generic;
using System.Net;
using System.Text;

namespace ToolsLibrary
{
    /// <summary>
    /// Settings and cached state shared by the communication layer.
    /// </summary>
    public static class GlobalInfo
    {
        public static bool g_bIsInitFundsPwd = false;

        public static IWebProxy g_oWebProxy = null;

        /// <summary>HTTP request timeout in seconds.</summary>
        public static int g_iHttpRequestOverTime = 30;

        public static ServerVersion g_oServerVersion = new ServerVersion();

        /// <summary>Function name of each message id, sent as the REQ name and checked against the REP name.</summary>
        public static Dictionary<int, string> g_dirTradeFunKey = new Dictionary<int, string>()
        {
            { 30001, "MoneyInOut_BankInfo" },
            { 30002, "MoneyInOut_InitFundsPWD" }
        };

        /// <summary>Sign format: message id, MsgError, quantity.</summary>
        public static string g_MsgFormat = "{0}_{1}_{2}";

        public static enEncryptType g_enIsEncrypt = enEncryptType.no;

        public static byte[] g_byterSeKey = Encoding.ASCII.GetBytes("BizCommTradeKey1");

        /// <summary>Key name written into the request package.</summary>
        public static string g_szSrvKey = "BizComm";
    }
}
