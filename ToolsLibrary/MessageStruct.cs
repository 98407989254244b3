namespace ToolsLibrary
{
    /// <summary>
    /// One message between the UI and the service: its id, its content, and the Sign that
    /// GlobalInfo.g_MsgFormat makes of the id, the MsgError and the quantity.
    /// </summary>
    public class MessageStruct
    {
        public int MsgId { get; set; }
        public object Content { get; set; }
        public string Sign { get; set; }
        public int MsgQuantity { get; set; }
    }

    /// <summary>
    /// The return code, message and function name of a reply's REP node.
    /// </summary>
    public class ServiceMsgHead
    {
        public long RetCode { get; set; } = -1;
        public string RetMessage { get; set; }
        public string MsgName { get; set; }
    }

    public class DataPageInfo
    {
        public long m_lTotalNum = 0;
    }

    public class ServerVersion
    {
        public string Version { get; set; } = "1.0";
    }

    public enum MsgError
    {
        Ok,
        Ex,
        Data
    }

    public enum enEncryptType
    {
        no,
        yse
    }
}
