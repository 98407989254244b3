/*
 * Tests both directions of DataTrans. In plain mode the request XML carries the version, a GUID
 * id, the function name and the content fields. In encrypted mode the package is exactly its
 * binary frame. Successful, failed and malformed replies map to Sign values with Ok (0), Ex (1) or
 * Data (2) and to matching Content shapes. The encryption mode is a static setting shared by the
 * whole program, so the test that changes it restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using ToolsLibrary;
using Xunit;

namespace BizComm.Tests
{
    [Collection("GlobalInfo")]
    public class DataTransTests
    {
        /// <summary>
        /// Quantity 7 makes every Sign in these tests end in _7, e.g. "30001_0_7".
        /// </summary>
        private static MessageStruct Message(int msgid, object content)
        {
            MessageStruct msg = new MessageStruct();
            msg.MsgId = msgid;
            msg.Content = content;
            msg.MsgQuantity = 7;
            return msg;
        }

        /// <summary>
        /// Internal so that ProgramTests can reuse it; every reply built here carries
        /// message="done", which is what the tests expect back as the message text.
        /// </summary>
        internal static string Reply(string name, string retcode, string inner)
        {
            return string.Format(@"<?xml version=""1.0"" encoding=""utf-8"" ?><TPME><REP name=""{0}"" retcode=""{1}"" message=""done"">{2}</REP></TPME>", name, retcode, inner);
        }

        [Fact]
        public void RequestCarriesVersionIdNameAndFields()
        {
            string err;
            MessageStruct msg = Message(30001, new Dictionary<string, object> { { "Bank", "B1" }, { "Acct", 42 } });
            XmlDocument doc = new XmlDocument();
            doc.LoadXml((string)DataTrans.Instance().TransUiToService(msg, Encoding.UTF8, out err));

            Assert.Equal("1.0", doc.DocumentElement.GetAttribute("version"));
            XmlElement req = (XmlElement)doc.SelectSingleNode("TPME/REQ");
            // The request id must parse as a GUID; its value is not otherwise checked.
            Assert.True(Guid.TryParse(req.GetAttribute("id"), out _));
            Assert.Equal("MoneyInOut_BankInfo", req.GetAttribute("name"));
            Assert.Equal("B1", req.SelectSingleNode("Bank").InnerText);
            // A non-string field value (int 42) must appear in the XML as its text form.
            Assert.Equal("42", req.SelectSingleNode("Acct").InnerText);

            // Id 39999 has no entry in g_dirTradeFunKey, so no request is built and the error text
            // names the id.
            Assert.Null(DataTrans.Instance().TransUiToService(Message(39999, null), Encoding.UTF8, out err));
            Assert.Contains("39999", err);
        }

        [Fact]
        public void EncryptedPackageIsExactlyItsFrame()
        {
            GlobalInfo.g_enIsEncrypt = enEncryptType.yse;
            try
            {
                string err;
                // In encrypted mode the result is a byte array rather than a string. Its frame is:
                // Int16 -1, Int16 mode 2, Int16 key length, key bytes, Int32 body length, then the
                // AES body.
                byte[] package = (byte[])DataTrans.Instance().TransUiToService(Message(30001, null), Encoding.UTF8, out err);
                BinaryReader reader = new BinaryReader(new MemoryStream(package));
                Assert.Equal(-1, reader.ReadInt16());
                Assert.Equal(2, reader.ReadInt16());
                // The key-length field equals g_szSrvKey.Length, which is 7 for "BizComm".
                Assert.Equal(GlobalInfo.g_szSrvKey.Length, reader.ReadInt16());
                Assert.Equal(GlobalInfo.g_szSrvKey, Encoding.UTF8.GetString(reader.ReadBytes(GlobalInfo.g_szSrvKey.Length)));
                byte[] body = reader.ReadBytes(reader.ReadInt32());
                // Reading ends exactly at the package length, so nothing may follow the encrypted
                // body.
                Assert.Equal(package.Length, reader.BaseStream.Position);
                string xml = Encoding.UTF8.GetString(AESCrypto.DecryptAsBytes(body, GlobalInfo.g_byterSeKey));
                Assert.StartsWith("<?xml", xml);
                Assert.Contains("name=\"MoneyInOut_BankInfo\"", xml);

                byte[] plain = new byte[] { 1, 2, 3 };
                // The reply frame's mode selects the result type: mode 1 returns the decrypted
                // bytes as they are, and mode 2 returns them as text.
                Assert.Equal(plain, DataTrans.Instance().DecryptReqMessage(ReplyFrame(1, plain), Encoding.UTF8));
                Assert.Equal("<TPME/>", DataTrans.Instance().DecryptReqMessage(ReplyFrame(2, Encoding.UTF8.GetBytes("<TPME/>")), Encoding.UTF8));
            }
            finally
            {
                GlobalInfo.g_enIsEncrypt = enEncryptType.no;
            }
        }

        /// <summary>
        /// Builds a reply frame. Unlike a request frame it has no key field: Int16 -1, Int16 mode,
        /// Int32 length, encrypted body.
        /// </summary>
        private static byte[] ReplyFrame(short mode, byte[] plain)
        {
            byte[] body = AESCrypto.EncryptAsBytes(plain, GlobalInfo.g_byterSeKey);
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms);
            writer.Write((short)-1);
            writer.Write(mode);
            writer.Write(body.Length);
            writer.Write(body);
            return ms.ToArray();
        }

        [Fact]
        public void OkReplyGivesFieldsAndResultTable()
        {
            MessageStruct msg = Message(30001, null);
            DataTrans.Instance().TransServiceToUi(msg, Reply("MoneyInOut_BankInfo", "0",
                "<IsInitFundsPWD>Y</IsInitFundsPWD><RESULTLIST><ROW><A>1</A><B>2</B></ROW><ROW><A>3</A><B>4</B></ROW></RESULTLIST>"), Encoding.UTF8);

            // Sign is id, the MsgError value of Ok (0) and quantity, joined by g_MsgFormat.
            Assert.Equal("30001_0_7", msg.Sign);
            // Simple fields arrive as strings, while RESULTLIST becomes a DataTable with one row
            // per ROW element.
            MyDictionary<string, object> content = Assert.IsType<MyDictionary<string, object>>(msg.Content);
            Assert.Equal("Y", content.GetTypeData<string>("IsInitFundsPWD"));
            DataTable table = content.GetTypeData<DataTable>("RESULTLIST");
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("4", table.Rows[1]["B"]);

            MessageStruct pwd = Message(30002, null);
            DataTrans.Instance().TransServiceToUi(pwd, Reply("MoneyInOut_InitFundsPWD", "0", ""), Encoding.UTF8);
            Assert.Equal("30002_0_7", pwd.Sign);
            // A successful 30002 reply puts the REP message text itself into Content instead of a
            // field dictionary.
            Assert.Equal("done", pwd.Content);
        }

        [Fact]
        public void FailedRepliesGiveExOrData()
        {
            MessageStruct msg = Message(30001, null);
            // A non-zero retcode gives Ex (1) and a ServiceMsgHead holding the reply's code and
            // message.
            DataTrans.Instance().TransServiceToUi(msg, Reply("MoneyInOut_BankInfo", "12", ""), Encoding.UTF8);
            Assert.Equal("30001_1_7", msg.Sign);
            ServiceMsgHead head = Assert.IsType<ServiceMsgHead>(msg.Content);
            Assert.Equal(12, head.RetCode);
            Assert.Equal("done", head.RetMessage);

            // A REP name that differs from the one mapped to the message id also gives Ex. RetCode
            // stays -1, which is the default of ServiceMsgHead.RetCode.
            DataTrans.Instance().TransServiceToUi(msg, Reply("MoneyInOut_InitFundsPWD", "0", ""), Encoding.UTF8);
            Assert.Equal("30001_1_7", msg.Sign);
            Assert.Equal(-1, Assert.IsType<ServiceMsgHead>(msg.Content).RetCode);

            // XML cut short gives Data (2), and Content becomes a string instead of a head or
            // dictionary.
            DataTrans.Instance().TransServiceToUi(msg, "<TPME><REP", Encoding.UTF8);
            Assert.Equal("30001_2_7", msg.Sign);
            Assert.IsType<string>(msg.Content);
        }
    }
}
