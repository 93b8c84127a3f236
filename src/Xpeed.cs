/*
 * Sends and tracks SMS through a Korean web portal by driving its web pages with one SWebAgent
 * that keeps cookies between calls. Login runs first: it posts credentials in two steps and copies
 * the resulting cookies to the host that serves the SMS pages. GetStatus, GetHistories and Send
 * then request pages on that host. Results are read by scanning the returned HTML for fixed markup
 * fragments with IndexOf and Substring, and every page and form post uses the EUC-KR encoding held
 * beside the agent.
 */
namespace SolvaVo.App.FreeSMS
{
    using System;
    using System.Text;
    using System.Net;
    using System.Windows.Forms;
    using System.Globalization;
    using System.Collections.Generic;
    using SolvaVo.Library.Web;


    /// <summary>
    /// Its only state is the agent and the encoding, so whatever session the site grants travels in
    /// the agent's cookies; the about and settings dialogs do nothing.
    /// </summary>
    class Xpeed : ISMSProvider
    {
        /// <summary>
        /// Shared by every call, so cookies set during Login go out with the later status, history
        /// and send requests.
        /// </summary>
        SWebAgent TheWebAgent;
        Encoding TheKoreanEncoding;


        public Xpeed()
        {
            // The same encoding goes to the agent and to each StringPost, so posted Korean text
            // and the pages that are read agree.
            TheKoreanEncoding = Encoding.GetEncoding("EUC-KR");
            TheWebAgent = new SWebAgent(TheKoreanEncoding);
        }

        #region ISMSProvider 멤버

        public void ShowAboutDialog()
        {
        }

        public void ShowSettingsDialog()
        {
        }

        public WebProxy TheProxy
        {
            // Passes straight through to the agent, so a proxy set here applies to every later
            // request.
            get { return TheWebAgent.TheProxy; }
            set { TheWebAgent.TheProxy = value; }
        }

        public bool SupportsHistory
        {
            get { return true; }
        }

        public int BytesPerPage
        {
            // Each page of an SMS holds up to 80 bytes, and Send makes a separate post for each
            // page.
            get { return 80; }
        }

        public bool SupportsAddressBook
        {
            get { return false; }
        }

        #endregion

        #region ISMSProvider 멤버

        public string Name
        {
            get { return "엑스피드(파워콤)"; }
        }

        public Contact[] GetAddressBook()
        {
            // Returns null rather than an empty array, which matches SupportsAddressBook being
            // false.
            return null;
        }

        public SentHistory[] GetHistories()
        {
            // Dates in the sent list are parsed with Korean culture rules.
            CultureInfo ci = new CultureInfo("ko-KR");

            TheWebAgent.GoToNext("http://imory10.xpeed.com/imory/sms/mobile/s_sendlist_new1.php");
            string html = TheWebAgent.SendRequestAndReadAllHtml();
            // index and end work as a cursor: each search starts at end, the close of the field
            // before, so a record's fields are read in page order after the previous one.
            int index = 0;
            int end = 0;
            List<SentHistory> list = new List<SentHistory>();

            string id, phone, status, date;

            while (true)
            {
                //글번호 찾기
                index = html.IndexOf("<td width='20' class='line14' align='center'>", end);
                // No further record-number cell means the list is exhausted.
                if (index == -1)
                    break;
                index += "<td width='20' class='line14' align='center'>".Length;
                end = html.IndexOf("<", index);
                id = html.Substring(index, end - index);

                //전화번호 찾기
                index = html.IndexOf("<td width='94' class='line14' align='center'>", end);
                index += "<td width='94' class='line14' align='center'>".Length;
                end = html.IndexOf("<", index);
                phone = html.Substring(index, end - index);

                //결과
                index = html.IndexOf("\">", end);
                // The status is the text after the first quote-and-bracket that follows the phone
                // cell, so it is read from inside whatever element wraps it.
                index += "\">".Length;
                end = html.IndexOf("<", index);
                status = html.Substring(index, end - index);

                //전송시각
                index = html.IndexOf("<td width='114' class='line14' align='center'>", end);
                index += "<td width='114' class='line14' align='center'>".Length;
                end = html.IndexOf("<", index);
                date = html.Substring(index, end - index);

                SentHistory h = new SentHistory();
                h.ID = id;
                h.Recipients = new string[] { phone };
                // DateTime.Parse throws FormatException if the cell text is not a date the Korean
                // culture accepts.
                h.Sent = DateTime.Parse(date, ci);
                h.Status = status;
                list.Add(h);

            }

            // This second page lists reserved messages, and they are added with a message and one
            // recipient but no ID or sent time.
            TheWebAgent.GoToNext("http://smszone.hanafos.com/MyPage/SMS_List_Details2_pop.asp");
            html = TheWebAgent.SendRequestAndReadAllHtml();

            // 예약 메세지 가져오기
            index = 0;
            end = 0;

            while (true)
            {
                string message, number;
                // Each message is the text of an element with a hard wrap attribute, and its
                // number is the text right after the next checkbox tag.
                index = html.IndexOf("wrap=\"hard\">", end);
                if (index == -1)
                    break;
                index += "wrap=\"hard\">".Length;
                end = html.IndexOf("<", index);
                message = html.Substring(index, end - index);

                index = html.IndexOf("checkbox", end);
                index = html.IndexOf(">", index);
                index += ">".Length;
                end = html.IndexOf("<", index);
                number = html.Substring(index, end - index);

                SentHistory h = new SentHistory();
                h.Message = message;
                h.Recipients = new string[] { number };
                // Every entry from this page gets the same fixed status string.
                h.Status = "실패";

                list.Add(h);
            }

            return list.ToArray();
        }

        public void Login(string id, string password)
        {
            TheWebAgent.GoToNext("http://www.xpeed.com/xpeed/ImoryLogin.pcj");
            
            string htmlresult;
            // The fixed, already URL-encoded fields go in through AddRawItems, while the user's id
            // and password go through AddItem.
            StringPost ps = new StringPost(TheKoreanEncoding);
            ps.AddRawItems("retUrl=http%3A%2F%2Fimory.xpeed.com%2Fmember.im%3Fcmd%3DxpeedLoginChk&imErrUrl=http%3A%2F%2Fimory.xpeed.com%2Fmember.im%3Fcmd%3DloginForm%26redirect%3DY&siteGb=IMORY&imTarget=self&imSaveUserIdYn=&aspcode=PWCOM&cmd=&imRetUrl=http%3A%2F%2Fimory.xpeed.com&memberGb=on");
            ps.AddItem("mbrId", id);
            ps.AddItem("mbrPasswd", password);

            TheWebAgent.ThePostHandler = ps;
            htmlresult = TheWebAgent.SendRequestAndReadAllHtml();

            List<Cookie> list = new List<Cookie>();


            // Cookies set by the first post are collected for a host in the site's domain, so they
            // can be copied to the SMS host at the end.
            foreach (Cookie c in TheWebAgent.TheCookies.GetCookies(new Uri("http://dummy.xpeed.com")))
            {
                list.Add(c);
            }
            int index = 0, end = 0;
            // The login response carries its error in a hidden imErrMsg value: a missing field
            // means an unexpected page, and an empty value means the credentials were accepted.
            index = htmlresult.IndexOf("\"imErrMsg\" value=\"");
            if (index == -1)
                throw new UnexpectedServerResponseException("http://www.xpeed.com/xpeed/ImoryLogin.pcj");
            index += "\"imErrMsg\" value=\"".Length;
            end = htmlresult.IndexOf("\"", index);
            string message = htmlresult.Substring(index, end - index);
            if (message.Length > 0)
                throw new LoginException(message);

            TheWebAgent.GoToNext("http://imory.xpeed.com/member.im?cmd=xpeedLoginChk");
            // The same StringPost is cleared and reused for the second step, which posts the id
            // without the password.
            ps.Clear();
            ps.AddItem("mbrId", id);
            ps.AddRawItems("&dbSize=&svcYn=&imErrMsg=&imTarget=self&imSaveUserIdYn=&imRetUrl=http%3A%2F%2Fimory.xpeed.com%2Fimory%2Findex.html&retUrl=http%3A%2F%2Fimory.xpeed.com%2Fimory%2Flogin%2FloginCheck.html&addYn=Y");
            TheWebAgent.ThePostHandler = ps;
            htmlresult = TheWebAgent.SendRequestAndReadAllHtml();

            foreach (Cookie c in TheWebAgent.TheCookies.GetCookies(new Uri("http://dummy.xpeed.com")))
            {
                // From the second step only this one cookie is kept, and only its first match.
                if (c.Name == "_userXpeedMem")
                {
                    list.Add(c);
                    break;
                }
            }
            // A redirect script to the member page means the account lacks the extra service
            // registration, so login fails. Otherwise every collected cookie is added for the SMS
            // host, so later requests carry the session.
            if (htmlresult.Contains("<script>location.replace('/imory/member/');</script>"))
            {
                throw new Exception("http://imory.xpeed.com/에 가서 부가 사용 등록을 하신 후 문자 메시지를 보낼 수 있습니다. " + message);
            }
            else
            {
                foreach (Cookie c in list)
                {
                    TheWebAgent.TheCookies.Add(new Uri("http://imory10.xpeed.com"), c);
                }
            }
        }

        public AccountStatistics GetStatus()
        {
            TheWebAgent.GoToNext("http://imory10.xpeed.com/imory/sms/mobile/mobile2.php");

            // The Referer header is set empty before this request.
            TheWebAgent.Req.Referer = "";
            string html = TheWebAgent.SendRequestAndReadAllHtml();

            if (html.Contains("초고속 회원들에게만 제공되는 서비스 입니다"))
                throw new LoginException("초고속 회원들에게만 제공되는 서비스입니다.");

            string freeCount = string.Empty, userName = string.Empty;
            int index = 0, end = 0;

            // The free count is the text between this label and the next single quote.
            index = html.IndexOf("무료건수 :");

            if (index == -1)
            {
                throw new UnexpectedServerResponseException(
                    "http://imory10.xpeed.com/imory/sms/mobile/mobile2.php");
            }

            index += "무료건수 :".Length;
            end = html.IndexOf("'", index);
            freeCount = html.Substring(index, end - index);


            index = html.IndexOf("class=\"white\"><b>", end);
            if (index == -1)
            {
                throw new UnexpectedServerResponseException(
                    "http://imory10.xpeed.com/imory/sms/mobile/mobile2.php");
            }

            index += "class=\"white\"><b>".Length;
            end = html.IndexOf("<", index);
            userName = html.Substring(index, end - index);

            // Usage comes from a fixed quota of 300: a free count of 120 gives Used 180 and Max
            // 300. int.Parse accepts surrounding spaces and throws if the text is not a number.
            return new AccountStatistics()
            {
                UserName = userName,
                Used = 300 - int.Parse(freeCount),
                Max = 300
            };
        }

        public void Send(SMS package)
        {
            // Pages form the outer loop, so a two-page message to three recipients makes six
            // posts, with all of page one sent before page two. Each post names a single recipient
            // with counts of 1, and the response is read but not checked.
            foreach (string s in package.Pages)
            foreach (string recipient in package.Recipients)
            {
                TheWebAgent.GoToNext("http://imory10.xpeed.com/imory/sms/mobile/msg_send.php");

                StringPost ps = new StringPost(TheKoreanEncoding);
                ps.AddItem("msg", s);
                ps.AddItem("msglen");
                ps.AddItem("remainFreeStr");
                ps.AddItem("recv_temp");
                ps.AddItem("rCount", 1);
                ps.AddItem("phone", package.MyNumber);
                // Fixed schedule fields are posted together with resvFlag N and sendTime NOW.
                ps.AddItem("year", "2008");
                ps.AddItem("month", "02");
                ps.AddItem("day", "29");
                ps.AddItem("hour");
                ps.AddItem("minute");
                ps.AddItem("recv", recipient);
                ps.AddItem("sendCount", 1);
                ps.AddItem("svcId", "SMS");
                ps.AddItem("resvFlag", "N");
                ps.AddItem("sendTime", "NOW");
                ps.AddItem("msg_type", 0);

                TheWebAgent.ThePostHandler = ps;
                TheWebAgent.SendRequestAndReadAllHtml();

            }
        }

        #endregion
    }
}
