/*
 * xUnit tests that run Xpeed, and Program.Main once, against the XpeedSite.Site listener used as
 * the HTTP proxy. The static TheSite starts one listener for the whole class, so all tests share
 * its sessions and sent pages. The two sending tests use accounts no other test uses (lee, choi),
 * which keeps lee's Used count exact. Account lines hold id, password, display name and a Y/N
 * flag.
 */
namespace SolvaVo.App.FreeSMS
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using Xunit;

    public class XpeedTests
    {
        static readonly string TheSite = StartSite();

        static string StartSite()
        {
            // Binding to port 0 lets the system pick a free port, which is read and released for
            // the site to take.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string accounts = Path.GetTempFileName();
            File.WriteAllText(accounts, "kim pw1 김철수 Y\nlee pw2 이영희 Y\npark pw3 박민수 N\nchoi pw4 최지우 Y\n");
            XpeedSite.Site.Start(port, accounts);
            return "http://127.0.0.1:" + port + "/";
        }

        static Xpeed NewXpeed()
        {
            return new Xpeed() { TheProxy = new WebProxy(TheSite) };
        }

        [Fact]
        public void LogsInAndReadsTheStatus()
        {
            Xpeed xpeed = NewXpeed();
            xpeed.Login("kim", "pw1");
            AccountStatistics s = xpeed.GetStatus();
            Assert.Equal("김철수", s.UserName);
            Assert.Equal(0, s.Used);
            Assert.Equal(300, s.Max);
        }

        [Fact]
        public void RefusesWhatTheSiteRefuses()
        {
            Assert.Equal("비밀번호가 일치하지 않습니다.", Assert.Throws<LoginException>(() => NewXpeed().Login("kim", "bad")).Message);
            Assert.Contains("부가 사용 등록", Assert.ThrowsAny<Exception>(() => NewXpeed().Login("park", "pw3")).Message);
            Assert.Throws<LoginException>(() => NewXpeed().GetStatus());
        }

        [Fact]
        public void SendsTwoPagesThroughTheStart()
        {
            // One byte for "a" plus two for each "가" makes 81 bytes in EUC-KR, which the test
            // expects Cut to split into two pages, each recorded by the site as a sent page.
            string message = "a" + new string('가', 40);
            Assert.Equal(0, Program.Main(new string[] { "-proxy", TheSite, "lee", "pw2", "send", "01099998888", "01012345678", message }));
            Xpeed xpeed = NewXpeed();
            xpeed.Login("lee", "pw2");
            Assert.Equal(2, Array.FindAll(xpeed.GetHistories(), h => h.Status == "성공" && h.Recipients[0] == "01012345678").Length);
            Assert.Equal(2, xpeed.GetStatus().Used);
        }

        [Fact]
        public void SendsToEachRecipientAndKeepsTheKoreanTextOfAFailedPage()
        {
            Xpeed xpeed = NewXpeed();
            xpeed.Login("choi", "pw4");
            // "0101234" lacks the digits the site's pattern needs, so that page is recorded as 실패,
            // and the test checks that its Korean text comes back unchanged. "01055556666" matches
            // and is recorded as 성공.
            xpeed.Send(new SMS() { Pages = new string[] { "안녕하세요 반갑습니다" }, MyNumber = "01099998888", Recipients = new string[] { "0101234", "01055556666" } });
            SentHistory[] histories = xpeed.GetHistories();
            Assert.Contains(histories, h => h.Status == "실패" && h.Message == "안녕하세요 반갑습니다" && h.Recipients[0] == "0101234");
            Assert.Contains(histories, h => h.Status == "성공" && h.Recipients[0] == "01055556666");
        }
    }
}
