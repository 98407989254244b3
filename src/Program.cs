/*
 * Turns each typed input line into a numbered message and runs it through the request chain.
 * DataTrans builds the request, NetWorkBase posts it, and DataTrans then parses the reply back
 * into the same message. SaveCache keeps only replies whose Sign shows success. The session cookie
 * returned by one send is passed into the next send, so every line of one run shares a server
 * session. GlobalInfo.g_enIsEncrypt is set once, before the loop, so all requests in a run use the
 * same mode.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using ToolsLibrary;

namespace BizComm
{
    /// <summary>
    /// Console start: reads "msgid [name=value ...]" lines from standard input and sends each
    /// through DataTrans, NetWorkBase and SaveCache to the server named by the first argument.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Returns 1 only when the server url is missing and 0 once standard input ends. A line
        /// that fails to parse or send is reported, and the loop goes on.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: BizComm <server url> [encrypt]");
                return 1;
            }

            string url = args[0];
            // Only the exact word "encrypt" as the second argument turns encryption on; any other
            // value leaves requests plain.
            GlobalInfo.g_enIsEncrypt = (args.Length > 1 && args[1] == "encrypt") ? enEncryptType.yse : enEncryptType.no;

            // Starting empty means the first request carries no session; ProgramTests shows the
            // server's JSESSIONID then travels with the second request.
            string cookie = string.Empty;
            int quantity = 0;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // RemoveEmptyEntries keeps runs of spaces from making empty words, so a blank or
                // all-space line gives zero words and is skipped.
                string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                int msgid;
                // A line whose first word is not a number is skipped before quantity is raised, so
                // the numbering of sent messages has no gaps.
                if (!int.TryParse(words[0], out msgid))
                {
                    Console.WriteLine("usage: <msgid> [name=value ...]");
                    continue;
                }

                Dictionary<string, object> content = new Dictionary<string, object>();
                for (int i = 1; i < words.Length; i++)
                {
                    // Splitting with a count of 2 keeps any later '=' in the value: "A=b=c" gives
                    // key A with value "b=c". A word with no '=' gets an empty value, and a
                    // repeated key keeps its last value.
                    string[] pair = words[i].Split(new char[] { '=' }, 2);
                    content[pair[0]] = pair.Length > 1 ? pair[1] : string.Empty;
                }

                MessageStruct msg = new MessageStruct();
                msg.MsgId = msgid;
                msg.Content = content;
                // Pre-increment numbers messages from 1. The number ends up in the Sign, so two
                // lines give signs ending _1 and _2.
                msg.MsgQuantity = ++quantity;
                cookie = Send(url, msg, cookie);
            }

            return 0;
        }

        /// <summary>
        /// Sends one message and prints the reply. Returns the cookie for the next call.
        /// </summary>
        private static string Send(string url, MessageStruct msg, string cookie)
        {
            Encoding encoder = Encoding.UTF8;
            string errmessage;
            // A null request means the message could not be built; DataTransTests shows this for
            // an id missing from g_dirTradeFunKey, with the error naming the id.
            object request = DataTrans.Instance().TransUiToService(msg, encoder, out errmessage);
            if (request == null)
            {
                Console.WriteLine(errmessage);
                // On failure the incoming cookie is returned unchanged, so the next line keeps the
                // current session.
                return cookie;
            }

            string outcookie;
            object backdata;
            if (!NetWorkBase.Instance().HttpWebResponse_Post_Object(url, request, encoder, cookie, out outcookie, out backdata, out errmessage))
            {
                Console.WriteLine(errmessage);
                return cookie;
            }

            // TransServiceToUi fills msg.Sign and msg.Content in place; msg is not replaced.
            DataTrans.Instance().TransServiceToUi(msg, backdata, encoder);
            // Caching happens only when the Sign equals the success form for this id and quantity.
            // For example, id 30001 with quantity 2 must give "30001_0_2"; signs carrying Ex (1)
            // or Data (2) are not cached.
            if (msg.Sign == string.Format(GlobalInfo.g_MsgFormat, msg.MsgId, (int)MsgError.Ok, msg.MsgQuantity))
            {
                SaveCache.Instance().SaveToCache(msg);
            }

            Console.WriteLine(msg.Sign);
            Print(msg.Content);
            // For id 30001, the flag printed here is the one CacheAndXmlTests shows SaveToCache
            // setting from the reply's IsInitFundsPWD field.
            if (msg.MsgId == 30001)
            {
                Console.WriteLine("IsInitFundsPwd={0}", GlobalInfo.g_bIsInitFundsPwd);
            }

            return outcookie;
        }

        private static void Print(object content)
        {
            // Content takes one of three shapes. A ServiceMsgHead comes from a failed reply. A
            // field dictionary comes from a successful reply; MyDictionary qualifies because it
            // derives from Dictionary<string, object>. Anything else, such as the string message
            // of a 30002 reply, is printed as it is.
            ServiceMsgHead head = content as ServiceMsgHead;
            IDictionary<string, object> fields = content as IDictionary<string, object>;
            if (head != null)
            {
                Console.WriteLine("{0} {1}", head.RetCode, head.RetMessage);
            }
            else if (fields != null)
            {
                foreach (KeyValuePair<string, object> field in fields)
                {
                    // A table value such as RESULTLIST prints one line per row, e.g.
                    // "RESULTLIST[0] A=1"; a field with no rows prints nothing.
                    DataTable table = field.Value as DataTable;
                    if (table == null)
                    {
                        Console.WriteLine("{0}={1}", field.Key, field.Value);
                        continue;
                    }

                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        List<string> cells = new List<string>();
                        foreach (DataColumn column in table.Columns)
                        {
                            cells.Add(string.Format("{0}={1}", column.ColumnName, table.Rows[i][column]));
                        }
                        Console.WriteLine("{0}[{1}] {2}", field.Key, i, string.Join(" ", cells));
                    }
                }
            }
            else
            {
                Console.WriteLine(content);
            }
        }
    }
}
