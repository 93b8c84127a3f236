namespace SolvaVo.App.FreeSMS
{
    using System;
    using System.Net;

    static class Program
    {
        static int Main(string[] args)
        {
            try
            {
                ISMSProvider provider = new Xpeed();
                int a = 0;
                if (args.Length > 1 && args[0] == "-proxy")
                {
                    provider.TheProxy = new WebProxy(args[1]);
                    a = 2;
                }
                if (args.Length < a + 3)
                    throw new ArgumentException("usage: Sms.exe [-proxy URL] ID PASSWORD status");
                Console.WriteLine(provider.Name);
                provider.Login(args[a], args[a + 1]);
                if (args[a + 2] == "status")
                {
                    AccountStatistics s = provider.GetStatus();
                    Console.WriteLine("{0} {1}/{2}", s.UserName, s.Used, s.Max);
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
