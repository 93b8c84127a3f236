/*
 * Declares the contract a free SMS provider meets and the plain data it exchanges: a message cut
 * into pages with a sender number and recipients, sent-history entries, account usage, and login
 * or server-response exceptions. Program creates one provider, may set its proxy, logs in, then
 * calls GetStatus, Send or GetHistories.
 */
namespace SolvaVo.App.FreeSMS
{
    using System;
    using System.Net;

    interface ISMSProvider
    {
        void ShowAboutDialog();
        void ShowSettingsDialog();
        WebProxy TheProxy { get; set; }
        bool SupportsHistory { get; }
        /// <summary>
        /// Page size in bytes, against which Program measures message text in EUC-KR when cutting
        /// pages.
        /// </summary>
        int BytesPerPage { get; }
        bool SupportsAddressBook { get; }

        string Name { get; }
        Contact[] GetAddressBook();
        SentHistory[] GetHistories();
        void Login(string id, string password);
        AccountStatistics GetStatus();
        void Send(SMS package);
    }

    class SMS
    {
        public string[] Pages;
        public string MyNumber;
        public string[] Recipients;
    }

    class SentHistory
    {
        public string ID;
        public string[] Recipients;
        public DateTime Sent;
        public string Status;
        public string Message;
    }

    class AccountStatistics
    {
        public string UserName;
        public int Used;
        public int Max;
    }

    class Contact
    {
    }

    class LoginException : Exception
    {
        public LoginException(string message) : base(message) { }
    }

    class UnexpectedServerResponseException : Exception
    {
        public UnexpectedServerResponseException(string url) : base(url) { }
    }
}
