/*
 * Runs Program.Main end to end against a TestListener by feeding standard input from a string and
 * capturing standard output. Two typed lines must each produce a numbered success Sign, the
 * printed fields and table row, and the funds-password flag line. The session from the first reply
 * must travel with the second request. Console streams and the GlobalInfo statics Main touches are
 * restored in a finally block.
 */
using System;
using System.IO;
using System.Text;
using ToolsLibrary;
using Xunit;

namespace BizComm.Tests
{
    [Collection("GlobalInfo")]
    public class ProgramTests
    {
        [Fact]
        public void TypedLinesGoThroughTheChain()
        {
            string reply = DataTransTests.Reply("MoneyInOut_BankInfo", "0", "<IsInitFundsPWD>Y</IsInitFundsPWD><RESULTLIST><ROW><A>1</A></ROW></RESULTLIST>");
            TextReader stdin = Console.In;
            TextWriter stdout = Console.Out;
            bool before = GlobalInfo.g_bIsInitFundsPwd;
            enEncryptType encrypt = GlobalInfo.g_enIsEncrypt;
            StringWriter output = new StringWriter();
            using (TestListener listener = new TestListener(body => Encoding.UTF8.GetBytes(reply)))
            {
                try
                {
                    // The first line carries a field and the second carries none; both are sent
                    // with id 30001.
                    Console.SetIn(new StringReader("30001 IsInitFundsPWD=Y\n30001\n"));
                    Console.SetOut(output);
                    // Main returns once the StringReader runs out of lines.
                    Assert.Equal(0, Program.Main(new string[] { listener.Url }));
                }
                finally
                {
                    Console.SetIn(stdin);
                    Console.SetOut(stdout);
                    GlobalInfo.g_bIsInitFundsPwd = before;
                    GlobalInfo.g_enIsEncrypt = encrypt;
                }

                Assert.Equal(new string[] { null, "S1" }, listener.Sessions);
                // The typed field must reach the server inside the request XML.
                Assert.Contains("<IsInitFundsPWD>Y</IsInitFundsPWD>", Encoding.UTF8.GetString(listener.Bodies[0]));
            }

            string text = output.ToString();
            // Quantities 1 and 2 show that the two lines were numbered in order.
            Assert.Contains("30001_0_1", text);
            Assert.Contains("30001_0_2", text);
            Assert.Contains("IsInitFundsPWD=Y", text);
            Assert.Contains("RESULTLIST[0] A=1", text);
            Assert.Contains("IsInitFundsPwd=True", text);
        }
    }
}
