/*
 * Browser-like HTTP helper: GoToNext builds a fresh request for a URL that shares one cookie
 * container, the optional proxy, and a Referer of the previously visited URL.
 * SendRequestAndReadAllHtml sends it and returns the body decoded with the agent's encoding. Calls
 * must go GoToNext, then optionally ThePostHandler, then send, because GoToNext clears the
 * handler.
 */
namespace SolvaVo.Library.Web
{
    using System.IO;
    using System.Net;
    using System.Text;

    public class SWebAgent
    {
        Encoding TheEncoding;
        string TheLastUrl;
        public WebProxy TheProxy;
        public CookieContainer TheCookies = new CookieContainer();
        public HttpWebRequest Req;
        public StringPost ThePostHandler;

        public SWebAgent(Encoding encoding)
        {
            TheEncoding = encoding;
        }

        public void GoToNext(string url)
        {
            Req = (HttpWebRequest)WebRequest.Create(url);
            Req.CookieContainer = TheCookies;
            if (TheProxy != null)
                Req.Proxy = TheProxy;
            Req.Referer = TheLastUrl;
            TheLastUrl = url;
            ThePostHandler = null;
        }

        public string SendRequestAndReadAllHtml()
        {
            if (ThePostHandler != null)
            {
                // AddItem percent-encodes names and values, so ASCII bytes carry them.
                byte[] form = Encoding.ASCII.GetBytes(ThePostHandler.ToString());
                Req.Method = "POST";
                Req.ContentType = "application/x-www-form-urlencoded";
                Req.ContentLength = form.Length;
                using (Stream s = Req.GetRequestStream())
                    s.Write(form, 0, form.Length);
            }
            using (StreamReader r = new StreamReader(Req.GetResponse().GetResponseStream(), TheEncoding))
                return r.ReadToEnd();
        }
    }
}
