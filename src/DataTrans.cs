/*
 * Converts messages between the UI-side MessageStruct form and the service's wire format.
 * TransUiToService builds a request XML document: a version attribute on the root, a request node
 * carrying a fresh GUID and the function name mapped from MsgId, then one child element per
 * content entry. It passes the text through EncryptReqMessage. TransServiceToUi runs the reverse
 * path: DecryptReqMessage, parse, check the response name against the same MsgId mapping, then
 * write Sign and Content back into the caller's MessageStruct. Both directions read GlobalInfo for
 * the encryption mode, keys and version, so those must be set before either is called.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data;
using ToolsLibrary;



namespace BizComm
{
    /// <summary>
    /// Holds no fields, and Instance builds a new object on every call, so instances share only
    /// what sits in GlobalInfo.
    /// </summary>
    class DataTrans
    {
        public static DataTrans Instance()
        {
            return new DataTrans();
        }

        /// <summary>
        /// Returns the package to send (a byte[] when encryption is on, otherwise the XML string
        /// itself) or null on any failure, with the exception text placed in errmessage.
        /// </summary>
        public object TransUiToService(MessageStruct msg, Encoding encoder, out string errmessage)
        {
            errmessage = string.Empty;
            object retdata = null;

            try
            {
                XmlData t = new XmlData(encoder, SystemKey.xml_req_tpme);

                Dictionary<string, string> reqattributes = new Dictionary<string, string>();
                reqattributes.Add(SystemKey.xml_req_tpme_version, GlobalInfo.g_oServerVersion.Version);
                // The path is just the root name, so no element is created here; the version
                // attribute lands on the root element made by the constructor.
                t.InserNode_Attribute(string.Format("{0}", SystemKey.xml_req_tpme), reqattributes);

                Dictionary<string, string> reqHeadatt = new Dictionary<string, string>();
                reqHeadatt.Add(SystemKey.xml_req_req_id, Guid.NewGuid().ToString());
                // The same MsgId lookup is repeated in TransServiceToUi, where the reply's name
                // must equal this value or the reply is rejected.
                reqHeadatt.Add(SystemKey.xml_req_req_name, GlobalInfo.g_dirTradeFunKey[msg.MsgId]);
                t.InserNode_Attribute(string.Format("{0}/{1}", SystemKey.xml_req_tpme, SystemKey.xml_req_req), reqHeadatt);
                // If Content is not a Dictionary<string, object>, the cast yields null and
                // InserNodes_InnerText adds nothing, so the request node carries only its two
                // attributes.
                t.InserNodes_InnerText(string.Format("{0}/{1}", SystemKey.xml_req_tpme, SystemKey.xml_req_req), msg.Content as Dictionary<string, object>);
                
                string xmldata = t.GetXmlString();
                retdata = this.EncryptReqMessage(xmldata, encoder);
            }
            catch (Exception er)
            {
                errmessage = er.Message;
                Logger.wirte(MsgType.Error, er.Message);
            }

            return retdata;
        }

        /// <summary>
        /// Writes its result into msg instead of returning it. Sign always gets the id, a MsgError
        /// code and MsgQuantity through g_MsgFormat. Content becomes a MyDictionary on success, the
        /// header message text for message 30002, a ServiceMsgHead on a service or name error, or
        /// an error string when decoding or parsing throws.
        /// </summary>
        public void TransServiceToUi(MessageStruct msg, object backdata, Encoding encoder)
        {
            try
            {
                object retcontent = this.DecryptReqMessage(backdata, encoder);

                // A null decrypt result (an unknown body mode) makes LoadXml throw, which the
                // catch below reports as a data error.
                XmlData t = new XmlData(retcontent as string);

                ServiceMsgHead reqheaderinfo = t.GetRespHeadInfo(
                    string.Format("{0}/{1}", SystemKey.xml_resp_tpme, SystemKey.xml_resp_rep),
                    SystemKey.xml_resp_rep_retcode, SystemKey.xml_resp_rep_message, SystemKey.xml_resp_rep_name);

                string query_uiInterfaseName = GlobalInfo.g_dirTradeFunKey[msg.MsgId];
                string query_serviceInterfaseName = reqheaderinfo.MsgName;
                // An empty name on either side also counts as a mismatch. The reply is then
                // refused with RetCode -1, whatever its own return code says.
                if (string.IsNullOrEmpty(query_uiInterfaseName) || string.IsNullOrEmpty(query_serviceInterfaseName) || !query_uiInterfaseName.Equals(query_serviceInterfaseName))
                {
                    msg.Sign = string.Format(GlobalInfo.g_MsgFormat, msg.MsgId, (int)MsgError.Ex, msg.MsgQuantity);

                    ServiceMsgHead tmpMsghead = new ServiceMsgHead();
                    tmpMsghead.RetCode = -1;
                    tmpMsghead.RetMessage = "协议接口名称错误!";
                    msg.Content = tmpMsghead;

                    return;
                }

                if (reqheaderinfo.RetCode == 0)
                {
                    msg.Sign = string.Format(GlobalInfo.g_MsgFormat, msg.MsgId, (int)MsgError.Ok, msg.MsgQuantity);

                    // For this id only the header message text is handed back, and the child nodes
                    // are not read.
                    if (msg.MsgId == 30002)
                    {
                        msg.Content = reqheaderinfo.RetMessage;
                        return;
                    }

                    // GetNodes_Dir returns every child of the response node as name-to-text pairs,
                    // including the result list flattened to its inner text. The result list is
                    // parsed separately as a table just below.
                    MyDictionary<string, object> resultdir = t.GetNodes_Dir(string.Format("{0}/{1}", SystemKey.xml_resp_tpme, SystemKey.xml_resp_rep));
                    object resultobj = t.GetNodes_Table(string.Format("{0}/{1}/{2}", SystemKey.xml_resp_tpme, SystemKey.xml_resp_rep, SystemKey.xml_resp_resultlist));

                    // The flattened text entry for the result list is dropped and replaced by the
                    // DataTable. The key is left out when table parsing failed and returned null;
                    // an empty table is still added.
                    if (resultdir.ContainsKey(SystemKey.xml_resp_resultlist))
                    {
                        resultdir.Remove(SystemKey.xml_resp_resultlist);
                    }
                    if (resultobj != null)
                    {
                        resultdir.Add(SystemKey.xml_resp_resultlist, resultobj);
                    }

                    msg.Content = resultdir;
                }
                else
                {
                    // Nonzero service codes are passed through unchanged in a new ServiceMsgHead.
                    // An unparsable code has already become -1 in GetRespHeadInfo.
                    msg.Sign = string.Format(GlobalInfo.g_MsgFormat, msg.MsgId, (int)MsgError.Ex, msg.MsgQuantity);

                    ServiceMsgHead tmpMsghead = new ServiceMsgHead();
                    tmpMsghead.RetCode = reqheaderinfo.RetCode;
                    tmpMsghead.RetMessage = reqheaderinfo.RetMessage;
                    msg.Content = tmpMsghead;
                }
            }
            catch (Exception x)
            {
                // Any exception here, from decryption, XML parsing or the MsgId lookup, becomes a
                // MsgError.Data sign with the exception text as Content.
                msg.Sign = String.Format(GlobalInfo.g_MsgFormat, msg.MsgId, (int)MsgError.Data, msg.MsgQuantity);
                msg.Content = string.Format("应答数据异常-{0}", x.Message);
                Logger.wirte(MsgType.Error, x.Message);
            }
        }

        /// <summary>
        /// With encryption on, a string is encoded with encoder and a byte[] is taken as is. Either
        /// is AES-encrypted with g_byterSeKey, then wrapped as: Int16 -1 flag, Int16 body mode (2
        /// string, 1 bytes), Int16 key length, key bytes, Int32 body length, body, all
        /// little-endian. For an 8-character key taking one byte per character and a 32-byte
        /// ciphertext, the package is 2+2+2+8+4+32 = 50 bytes. Any other content type yields null.
        /// With encryption off, content is returned unchanged.
        /// </summary>
        public object EncryptReqMessage(object content, Encoding encoder)
        {
            object requestPackage = null;
            if (GlobalInfo.g_enIsEncrypt == enEncryptType.yse)
            {
                if (content is string)
                {
                    // The string is turned into bytes with the caller's encoder. DecryptReqMessage
                    // uses the same encoder to turn mode-2 bodies back into text.
                    byte[] encryptmsg = AESCrypto.EncryptAsBytes(encoder.GetBytes(content.ToString()), GlobalInfo.g_byterSeKey);
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (BinaryWriter writer = new BinaryWriter(ms))
                        {
                            /* 加密标识(默认为0） -1.表示加密  1.表示客户端加密方式TransData 2.表示客户端加密方式字符串*/
                            int type = -1;
                            writer.Write((Int16)type);

                            /* 加密方式 默认1.TransData 2.表示字符串 */
                            int msgdecryptway = 2;
                            writer.Write((Int16)msgdecryptway);

                            /* 服务器密钥长度  */
                            writer.Write(Convert.ToInt16(GlobalInfo.g_szSrvKey.Length));

                            /* 服务器密钥 */
                            writer.Write(encoder.GetBytes(GlobalInfo.g_szSrvKey));

                            /* 正文长度  */
                            writer.Write(encryptmsg.Length);

                            /* 正文  */
                            writer.Write(encryptmsg);

                            // ToArray holds only the bytes written, so the package ends with its body.
                            requestPackage = ms.ToArray();
                        }
                    }
                }
                else if (content is byte[])
                {
                    /*如果内容是byte数组，传输时采用TransData*/
                    byte[] transdata = content as byte[];
                    // Raw bytes are encrypted without any text encoding, and the mode written
                    // below is 1 so the body is read back as bytes.
                    byte[] encryptmsg = AESCrypto.EncryptAsBytes(transdata, GlobalInfo.g_byterSeKey);
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (BinaryWriter writer = new BinaryWriter(ms))
                        {
                            /* 加密标识(默认为0） -1.表示加密  1.表示客户端加密方式TransData 2.表示客户端加密方式字符串*/
                            int type = -1;
                            writer.Write((Int16)type);

                            /* 加密方式 默认1.TransData 2.表示字符串 */
                            int msgdecryptway = 1;
                            writer.Write((Int16)msgdecryptway);

                            /* 服务器密钥长度  */
                            writer.Write(Convert.ToInt16(GlobalInfo.g_szSrvKey.Length));

                            /* 服务器密钥 */
                            writer.Write(encoder.GetBytes(GlobalInfo.g_szSrvKey));

                            /* 正文长度  */
                            writer.Write(encryptmsg.Length);

                            /* 正文  */
                            writer.Write(encryptmsg);

                            requestPackage = ms.ToArray();
                        }
                    }
                }
            }
            else
            {
                // Encryption off: the XML string goes out as text, which makes NetWorkBase take
                // its string POST route.
                requestPackage = content;
            }

            return requestPackage;
        }

        /// <summary>
        /// Reads the reply layout: an Int16 that is skipped, an Int16 body mode, an Int32 body
        /// length, then the body. Mode 2 returns the decrypted bytes as a string through encoder,
        /// mode 1 returns the decrypted bytes, and any other mode returns null. With encryption
        /// off, content passes through unchanged. Content that is not a byte[] makes the
        /// MemoryStream constructor throw to the caller.
        /// </summary>
        public object DecryptReqMessage(object content, Encoding encoder)
        {
            object returnPackage = null;

            if (GlobalInfo.g_enIsEncrypt == enEncryptType.yse)
            {
                MemoryStream ms = new MemoryStream(content as byte[]);
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    reader.ReadInt16();
                    Int16 ismsgdecrypt = reader.ReadInt16();
                    int msglen = reader.ReadInt32();
                    // ReadBytes returns fewer bytes than msglen if the stream ends early, so a
                    // short reply reaches AES as a truncated body.
                    byte[] msgcontent = reader.ReadBytes(msglen);
                    if (ismsgdecrypt == 2)
                    {
                        byte[] decryptmsg = AESCrypto.DecryptAsBytes(msgcontent, GlobalInfo.g_byterSeKey);
                        returnPackage = encoder.GetString(decryptmsg);
                    }
                    else if (ismsgdecrypt == 1)
                    {
                        returnPackage = AESCrypto.DecryptAsBytes(msgcontent, GlobalInfo.g_byterSeKey);
                    }
                }
            }
            else
            {
                returnPackage = content;
            }

            return returnPackage;
        }





    }
}
