// A stand-in for the SMS service's web site, which cannot be reached here. Reached as the
// program's HTTP proxy, it answers the pages that src/Xpeed.cs reads by host and path, in EUC-KR.
namespace XpeedSite
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Web;

    public class Site
    {
        static Encoding TheEncoding = Encoding.GetEncoding("EUC-KR");
        Dictionary<string, string[]> TheAccounts = new Dictionary<string, string[]>();
        Dictionary<string, string> TheSessions = new Dictionary<string, string>();
        List<string[]> ThePages = new List<string[]>(); // user, number, recipient, message, time, status

        static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Start(int port, string accounts)
        {
            Site site = new Site();
            foreach (string line in File.ReadAllLines(accounts))
            {
                string[] account = line.Split(' ');
                if (account.Length == 4)
                    site.TheAccounts[account[0]] = account;
            }
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            new Thread(() => { while (true) site.Answer(listener.GetContext()); }) { IsBackground = true }.Start();
        }

        string Session(HttpListenerRequest req, string cookie)
        {
            Cookie c = req.Cookies[cookie];
            string id;
            return c != null && TheSessions.TryGetValue(c.Value, out id) ? id : null;
        }

        void Answer(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            HttpListenerResponse res = context.Response;
            NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(req.InputStream).ReadToEnd(), TheEncoding);
            string user = Session(req, "_userXpeedMem"), html = null;
            string[] account;
            switch (req.Url.Host + req.Url.PathAndQuery)
            {
                case "www.xpeed.com/xpeed/ImoryLogin.pcj":
                    string message = "";
                    if (!TheAccounts.TryGetValue(form["mbrId"] ?? "", out account))
                        message = "등록되지 않은 아이디입니다.";
                    else if (account[1] != form["mbrPasswd"])
                        message = "비밀번호가 일치하지 않습니다.";
                    else
                    {
                        string sid = Guid.NewGuid().ToString("N");
                        TheSessions[sid] = account[0];
                        res.AppendHeader("Set-Cookie", "SID=" + sid + "; domain=.xpeed.com; path=/");
                    }
                    html = "<input type=\"hidden\" name=\"imErrMsg\" value=\"" + message + "\">";
                    break;
                case "imory.xpeed.com/member.im?cmd=xpeedLoginChk":
                    string id = Session(req, "SID");
                    html = "<html></html>";
                    if (id != null && TheAccounts[id][3] == "Y")
                        res.AppendHeader("Set-Cookie", "_userXpeedMem=" + req.Cookies["SID"].Value + "; domain=.xpeed.com; path=/");
                    else
                        html = "<script>location.replace('/imory/member/');</script>";
                    break;
                case "imory10.xpeed.com/imory/sms/mobile/mobile2.php":
                    html = user == null ? "초고속 회원들에게만 제공되는 서비스 입니다"
                        : "무료건수 :" + (300 - ThePages.FindAll(q => q[0] == user).Count) + "'<td class=\"white\"><b>" + TheAccounts[user][2] + "</b></td>";
                    break;
                case "imory10.xpeed.com/imory/sms/mobile/msg_send.php":
                    if (user != null)
                        ThePages.Add(new string[] { user, (ThePages.Count + 1).ToString(), form["recv"], form["msg"], DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            Regex.IsMatch(form["recv"] ?? "", "^01[0-9]{8,9}$") ? "성공" : "실패" });
                    html = "";
                    break;
                case "imory10.xpeed.com/imory/sms/mobile/s_sendlist_new1.php":
                    html = "";
                    foreach (string[] p in ThePages.FindAll(q => q[0] == user))
                        html += "<tr><td width='20' class='line14' align='center'>" + p[1] + "</td><td width='94' class='line14' align='center'>" + p[2]
                            + "</td><td class=\"line14\">" + p[5] + "</td><td width='114' class='line14' align='center'>" + p[4] + "</td></tr>";
                    break;
                case "smszone.hanafos.com/MyPage/SMS_List_Details2_pop.asp": // no .xpeed.com cookie here: every account's failed pages
                    html = "";
                    foreach (string[] p in ThePages.FindAll(q => q[5] == "실패"))
                        html += "<textarea name=\"msg\" wrap=\"hard\">" + p[3] + "</textarea><input type=\"checkbox\" name=\"no\">" + p[2] + "<br>";
                    break;
            }
            res.StatusCode = html == null ? 404 : 200;
            res.ContentType = "text/html; charset=euc-kr";
            byte[] page = TheEncoding.GetBytes(html ?? "Not Found");
            res.OutputStream.Write(page, 0, page.Length);
            res.Close();
        }
    }
}
