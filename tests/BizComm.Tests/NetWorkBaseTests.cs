/*
 * Posts to a local TestListener to check NetWorkBase in both forms. The string form must
 * round-trip UTF-8 text and return and resend the JSESSIONID cookie. The object form must deliver
 * bytes unchanged in both directions. A post to a port with nothing listening must fail and give
 * an error message.
 */
using System.Text;
using Xunit;

namespace BizComm.Tests
{
    [Collection("GlobalInfo")]
    public class NetWorkBaseTests
    {
        [Fact]
        public void StringPostCarriesBodyAndSession()
        {
            using (TestListener listener = new TestListener(body => Encoding.UTF8.GetBytes("echo " + Encoding.UTF8.GetString(body))))
            {
                string cookie;
                string outdata;
                string err;
                // The é checks that the body is encoded and decoded with the given encoding rather
                // than as ASCII.
                Assert.True(NetWorkBase.Instance().HttpWebResponse_Post_String(listener.Url, "<a>é</a>", Encoding.UTF8, "", out cookie, out outdata, out err));
                Assert.Equal("echo <a>é</a>", outdata);
                // The returned cookie is the full "JSESSIONID=S1" pair, in the form the next call
                // takes back.
                Assert.Equal("JSESSIONID=S1", cookie);

                Assert.True(NetWorkBase.Instance().HttpWebResponse_Post_String(listener.Url, "x", Encoding.UTF8, cookie, out cookie, out outdata, out err));
                // The listener saw no session on the first post and S1 on the second, so the
                // returned cookie was resent.
                Assert.Equal(new string[] { null, "S1" }, listener.Sessions);
                Assert.Equal("JSESSIONID=S1", cookie);
            }
        }

        [Fact]
        public void BinaryPostReturnsExactlyTheReplyBytes()
        {
            // A 40-byte reply with a non-zero last byte reveals any trimmed or padded bytes.
            byte[] reply = new byte[40];
            reply[39] = 9;
            using (TestListener listener = new TestListener(body => reply))
            {
                string cookie;
                object outdata;
                string err;
                Assert.True(NetWorkBase.Instance().HttpWebResponse_Post_Object(listener.Url, new byte[] { 5, 6 }, Encoding.UTF8, "JSESSIONID=S7", out cookie, out outdata, out err));
                Assert.Equal(new byte[] { 5, 6 }, listener.Bodies[0]);
                Assert.Equal("S7", listener.Sessions[0]);
                Assert.Equal(reply, outdata);
            }
        }

        [Fact]
        public void PostToClosedPortFails()
        {
            // FreePort returns a port it has just released, so nothing is expected to be listening
            // there.
            string url = string.Format("http://127.0.0.1:{0}/", TestListener.FreePort());
            string cookie;
            string outdata;
            string err;
            Assert.False(NetWorkBase.Instance().HttpWebResponse_Post_String(url, "x", Encoding.UTF8, "", out cookie, out outdata, out err));
            Assert.False(string.IsNullOrEmpty(err));
        }
    }
}
