/*
 * Posts a request body to a URL over HTTP and returns the response plus the session cookie to use
 * next. HttpWebResponse_Post_Object picks the text or binary route by the body's runtime type.
 * Both routes build an HttpWebRequest with the shared proxy and second-based timeout from
 * GlobalInfo, and seed a fresh cookie container from the caller's cookie string. After the
 * response they pull out JSESSIONID through GetUrlCookie. The two routes catch every exception:
 * they log it, return false and hand back its message.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using ToolsLibrary;

namespace BizComm
{
    /// <summary>
    /// Holds no fields; Instance returns a new object on each call.
    /// </summary>
    class NetWorkBase
    {
        public static NetWorkBase Instance()
        {
            return new NetWorkBase();
        }

        /// <summary>
        /// Dispatches on the runtime type of indata: a string goes to the text route and returns a
        /// string, a byte[] goes to the binary route and returns a byte[]. Any other value,
        /// including null, sends nothing and returns true with outdata null and outcookie empty.
        /// </summary>
        public bool HttpWebResponse_Post_Object(string url, object indata, Encoding encode, string cookie, out string outcookie, out object outdata, out string strErrMessage)
        {
            outcookie = string.Empty;
            outdata = null;
            strErrMessage = string.Empty;
            bool ret = true;

            if (indata is string)
            {
                string t = string.Empty;
                ret = this.HttpWebResponse_Post_String(url, indata.ToString(), encode, cookie, out outcookie, out t, out strErrMessage);
                outdata = t;
            }
            else if (indata is byte[])
            {
                outdata = null;
                byte[] t = null;
                ret = this.HttpWebResponse_Post_Binary(url, indata as byte[], cookie, out outcookie, out t, out strErrMessage);
                outdata = t;
            }

            return ret;
        }

        /// <summary>
        /// Sends indata encoded with encode as a form POST and reads the whole reply as text with
        /// the same encoding. outcookie starts as the caller's cookie and is replaced only when the
        /// reply leaves a JSESSIONID in the container. On failure outdata stays empty and the
        /// method returns false.
        /// </summary>
        public bool HttpWebResponse_Post_String(string url, string indata, Encoding encode, string cookie, out string outcookie, out string outdata, out string strErrMessage)
        {
            outcookie = cookie;
            outdata = string.Empty;
            strErrMessage = string.Empty;
            bool flag = true;

            Stream newStream = null;
            Stream stream = null;
            HttpWebResponse response = null;
            HttpWebRequest request = null;
            try
            {
                byte[] data = encode.GetBytes(indata);

                request = (HttpWebRequest)WebRequest.Create(new Uri(url));

                if (GlobalInfo.g_oWebProxy != null)
                {
                    request.Proxy = GlobalInfo.g_oWebProxy;
                }

                // A new container per request means only the cookie string passed in is sent.
                // Cookies set by the response are stored in this container and read back below.
                request.CookieContainer = new CookieContainer();
                if (!string.IsNullOrEmpty(cookie))
                {
                    request.CookieContainer.SetCookies(new Uri(url), cookie);
                }

                // g_iHttpRequestOverTime is in seconds; HttpWebRequest.Timeout takes milliseconds,
                // so 30 becomes 30000.
                request.Timeout = GlobalInfo.g_iHttpRequestOverTime * 1000;
                request.AllowAutoRedirect = true;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = data.Length;
                newStream = request.GetRequestStream();
                newStream.Write(data, 0, data.Length);
                newStream.Close();

                response = (HttpWebResponse)request.GetResponse();

                stream = response.GetResponseStream();

                // Read after GetResponse because only then does the container hold cookies from
                // the response headers.
                string gainnewcookie = this.GetUrlCookie(request.CookieContainer.GetCookies(new Uri(url)));
                if (!string.IsNullOrEmpty(gainnewcookie))
                {
                    outcookie = gainnewcookie;
                }

                using (StreamReader reader = new StreamReader(stream, encode))
                {
                    outdata = reader.ReadToEnd();
                }
            }
            catch (Exception x)
            {
                flag = false;
                strErrMessage = x.Message;
                Logger.wirte(MsgType.Error, x.Message);
            }
            finally
            {
                // Runs on success and failure alike. Closing an already closed stream is allowed,
                // so the request stream closed above can be closed again here.
                if (newStream != null)
                {
                    newStream.Close();
                    newStream.Dispose();
                }
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
                if (response != null)
                {
                    response.Close();
                }
            }

            return flag;
        }

        /// <summary>
        /// Binary counterpart of the text route: the body is written as is, and the reply is read
        /// whole into a byte[] by CopyStream_ToByte. It has the same cookie, timeout, proxy and
        /// error rules.
        /// </summary>
        public bool HttpWebResponse_Post_Binary(string url, byte[] indata, string cookie, out string outcookie, out byte[] outdata, out string strErrMessage)
        {
            outdata = null;
            outcookie = cookie;
            strErrMessage = string.Empty;
            bool flag = true;

            Stream newStream = null;
            Stream stream = null;
            HttpWebResponse response = null;
            HttpWebRequest request = null;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(new Uri(url));
                if (GlobalInfo.g_oWebProxy != null)
                {
                    request.Proxy = GlobalInfo.g_oWebProxy;
                }

                request.CookieContainer = new CookieContainer();
                if (!string.IsNullOrEmpty(cookie))
                {
                    request.CookieContainer.SetCookies(new Uri(url), cookie);
                }

                request.Timeout = GlobalInfo.g_iHttpRequestOverTime * 1000;
                request.AllowAutoRedirect = true;
                request.Method = "POST";
                request.ContentType = "binary";
                request.ContentLength = indata.Length;
                // Sends the body at once, without first waiting for a 100-Continue answer from the
                // server.
                request.ServicePoint.Expect100Continue = false;

                newStream = request.GetRequestStream();
                newStream.Write(indata, 0, indata.Length);
                newStream.Close();

                response = (HttpWebResponse)request.GetResponse();

                stream = response.GetResponseStream();

                string gainnewcookie = this.GetUrlCookie(request.CookieContainer.GetCookies(new Uri(url)));
                if (!string.IsNullOrEmpty(gainnewcookie))
                {
                    outcookie = gainnewcookie;
                }


                outdata = this.CopyStream_ToByte(stream);
            }
            catch (Exception x)
            {
                flag = false;
                strErrMessage = x.Message;
                Logger.wirte(MsgType.Error, x.Message);
            }
            finally
            {
                if (newStream != null)
                {
                    newStream.Close();
                    newStream.Dispose();
                }
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
                if (response != null)
                {
                    response.Close();
                }
            }

            return flag;
        }

        /// <summary>
        /// Scans from the last cookie to the first and takes the first one whose upper-cased name
        /// is JSESSIONID, so the last match in collection order wins. Returns "JSESSIONID=value",
        /// or an empty string when there is none, which leaves the caller's cookie in place.
        /// </summary>
        private string GetUrlCookie(CookieCollection cookieCollection)
        {
            string CookieString = string.Empty;

            if (cookieCollection != null && cookieCollection.Count > 0)
            {
                int iCount = cookieCollection.Count;
                for (int i = iCount - 1; i >= 0; --i)
                {
                    if (cookieCollection[i].Name.ToUpper().Equals("JSESSIONID"))
                    {
                        CookieString = string.Format("JSESSIONID={0}", cookieCollection[i].Value);
                        break;
                    }
                }
            }

            return CookieString;
        }

        private MemoryStream CopyStream(Stream source)
        {
            MemoryStream dest = new MemoryStream();

            MemoryStream result = new MemoryStream();
            int num = 1024 * 1;
            do
            {
                byte[] bytes = new byte[num];
                num = source.Read(bytes, 0, bytes.Length);
                result.Write(bytes, 0, num);
            }
            while (num > 0);
            result.WriteTo(dest);

            dest.Seek(0, SeekOrigin.Begin);
            return result;
        }

        /// <summary>
        /// Reads until Read returns 0 and returns exactly the bytes read.
        /// </summary>
        private byte[] CopyStream_ToByte(Stream source)
        {
            byte[] result = null;

            using (MemoryStream dest = new MemoryStream())
            {
                int num = 1024 * 1;
                do
                {
                    byte[] bytes = new byte[num];
                    num = source.Read(bytes, 0, bytes.Length);
                    // Only num bytes are written, so a partly filled buffer adds just its data and
                    // the final zero-length read adds nothing.
                    dest.Write(bytes, 0, num);
                }
                while (num > 0);

                result = dest.ToArray();
            }

            return result;
        }



    }
}
