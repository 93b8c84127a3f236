/*
 * Command-line entry point that drives one Xpeed provider: an optional leading "-proxy URL" pair
 * routes its web traffic through a proxy, the next two arguments log in, and the third picks
 * status, send or history. For send, Cut splits the message into pages that each fit the
 * provider's byte limit before Send is called. Any exception, bad usage included, becomes one line
 * on standard error and exit code 1; success returns 0.
 */
namespace SolvaVo.App.FreeSMS
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Text;

    static class Program
    {
        internal static int Main(string[] args)
        {
            try
            {
                ISMSProvider provider = new Xpeed();
                int first = 0;
                // first is the index of ID: 0 normally, 2 when "-proxy URL" leads, so every later
                // argument is read relative to it.
                if (args.Length > 1 && args[0] == "-proxy")
                {
                    provider.TheProxy = new WebProxy(args[1]);
                    first = 2;
                }
                // Only ID, password and command are checked here; send reads three more, and a
                // missing one throws while indexing, which the catch reports like any other error.
                if (args.Length < first + 3)
                    throw new ArgumentException("usage: Sms.exe [-proxy URL] ID PASSWORD status|history|send MYNUMBER RECIPIENT MESSAGE");
                Console.WriteLine(provider.Name);
                provider.Login(args[first], args[first + 1]);
                switch (args[first + 2])
                {
                    case "status":
                        AccountStatistics s = provider.GetStatus();
                        Console.WriteLine("{0} {1}/{2}", s.UserName, s.Used, s.Max);
                        break;
                    case "send":
                        SMS sms = new SMS() { MyNumber = args[first + 3], Recipients = new string[] { args[first + 4] } };
                        sms.Pages = Cut(args[first + 5], provider.BytesPerPage);
                        provider.Send(sms);
                        Console.WriteLine("{0} pages sent", sms.Pages.Length);
                        break;
                    case "history":
                        // A provider without history makes this command print nothing yet still
                        // exit with 0.
                        if (provider.SupportsHistory)
                            foreach (SentHistory h in provider.GetHistories())
                                Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1} {2} {3}", h.Sent, string.Join(",", h.Recipients), h.Status, h.Message);
                        break;
                    default:
                        throw new ArgumentException("unknown command: " + args[first + 2]);
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        /// <summary>
        /// Greedily fills each page with as many characters as stay within bytesPerPage in EUC-KR,
        /// starting a new page when the next character would overflow. With a limit of 4, "a가나"
        /// gives "a가" (3 bytes) and "나", because adding "나" would make 5. An empty message gives
        /// one empty page.
        /// </summary>
        static string[] Cut(string message, int bytesPerPage)
        {
            Encoding korean = Encoding.GetEncoding("EUC-KR");
            List<string> pages = new List<string>();
            string page = "";
            foreach (char c in message)
            {
                if (korean.GetByteCount(page + c) > bytesPerPage)
                {
                    pages.Add(page);
                    page = "";
                }
                page += c;
            }
            pages.Add(page);
            return pages.ToArray();
        }
    }
}
