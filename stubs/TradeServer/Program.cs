// Stand-in for the trading server, not the server itself: it lets BizComm run here. It reads the
// request XML (plain, or the encrypted package), echoes the request's fields under REP and in a
// one-row RESULTLIST with retcode 0, and hands out a JSESSIONID to requests that bring none.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using ToolsLibrary;

namespace TradeServer
{
    class Program
    {
        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:8080/");
            listener.Start();
            Console.WriteLine("TradeServer stand-in listening on {0}", string.Join(" ", listener.Prefixes));

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context);
                }
                catch (Exception x)
                {
                    Logger.wirte(MsgType.Error, x.Message);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        static void Answer(HttpListenerContext context)
        {
            byte[] body;
            using (MemoryStream ms = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }

            bool encrypted = context.Request.ContentType == "binary";
            string name = string.Empty;
            XmlDocument reply = new XmlDocument();
            reply.LoadXml(string.Format(@"<?xml version=""1.0"" encoding=""utf-8"" ?><{0}><{1}/></{0}>", SystemKey.xml_resp_tpme, SystemKey.xml_resp_rep));
            XmlElement rep = (XmlElement)reply.DocumentElement.FirstChild;
            try
            {
                if (encrypted)
                {
                    // Int16 flag, Int16 mode, Int16 key length, key, Int32 body length, body.
                    BinaryReader reader = new BinaryReader(new MemoryStream(body));
                    reader.ReadInt16();
                    reader.ReadInt16();
                    reader.ReadBytes(reader.ReadInt16());
                    body = AESCrypto.DecryptAsBytes(reader.ReadBytes(reader.ReadInt32()), GlobalInfo.g_byterSeKey);
                }

                XmlDocument request = new XmlDocument();
                request.LoadXml(Encoding.UTF8.GetString(body));
                XmlElement req = (XmlElement)request.SelectSingleNode(SystemKey.xml_req_tpme + "/" + SystemKey.xml_req_req);
                name = req.GetAttribute(SystemKey.xml_req_req_name);

                XmlElement row = reply.CreateElement("ROW");
                foreach (XmlNode field in req.ChildNodes)
                {
                    rep.AppendChild(reply.ImportNode(field, true));
                    row.AppendChild(reply.ImportNode(field, true));
                }
                rep.AppendChild(reply.CreateElement(SystemKey.xml_resp_resultlist)).AppendChild(row);
                rep.SetAttribute(SystemKey.xml_resp_rep_retcode, "0");
                rep.SetAttribute(SystemKey.xml_resp_rep_message, "request " + req.GetAttribute(SystemKey.xml_req_req_id));
            }
            catch (Exception x)
            {
                rep.SetAttribute(SystemKey.xml_resp_rep_retcode, "-1");
                rep.SetAttribute(SystemKey.xml_resp_rep_message, x.Message);
            }
            rep.SetAttribute(SystemKey.xml_resp_rep_name, name);

            Cookie session = context.Request.Cookies["JSESSIONID"];
            string sessionid = session != null ? session.Value : Guid.NewGuid().ToString("N");
            if (session == null)
            {
                context.Response.AppendHeader("Set-Cookie", "JSESSIONID=" + sessionid + "; Path=/");
            }
            Console.WriteLine("session {0} {1} {2}", sessionid, name, encrypted ? "encrypted" : "plain");

            byte[] answer = Encoding.UTF8.GetBytes(reply.InnerXml);
            if (encrypted)
            {
                // Int16 -1, Int16 mode 2, Int32 body length, body.
                byte[] crypted = AESCrypto.EncryptAsBytes(answer, GlobalInfo.g_byterSeKey);
                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryWriter writer = new BinaryWriter(ms);
                    writer.Write((Int16)(-1));
                    writer.Write((Int16)2);
                    writer.Write(crypted.Length);
                    writer.Write(crypted);
                    answer = ms.ToArray();
                }
            }
            context.Response.ContentLength64 = answer.Length;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
        }
    }
}
