/*
 * Builds an application/x-www-form-urlencoded body that SWebAgent posts: AddItem URL-encodes name
 * and value with the chosen encoding and puts "&" between pairs. For example, AddItem("a", 1) then
 * AddItem("b") gives "a=1&b=".
 */
namespace SolvaVo.Library.Web
{
    using System.Text;
    using System.Web;

    public class StringPost
    {
        Encoding TheEncoding;
        StringBuilder TheItems = new StringBuilder();

        public StringPost(Encoding encoding)
        {
            TheEncoding = encoding;
        }

        public void AddItem(string name, string value)
        {
            if (TheItems.Length > 0)
                TheItems.Append('&');
            TheItems.Append(HttpUtility.UrlEncode(name, TheEncoding)).Append('=').Append(HttpUtility.UrlEncode(value, TheEncoding));
        }

        public void AddItem(string name, int value)
        {
            AddItem(name, value.ToString());
        }

        public void AddItem(string name)
        {
            AddItem(name, "");
        }

        /// <summary>
        /// Nothing is encoded or separated here, so the text must bring its own "&amp;" when items
        /// precede it.
        /// </summary>
        public void AddRawItems(string text)
        {
            TheItems.Append(text);
        }

        public void Clear()
        {
            TheItems.Length = 0;
        }

        public override string ToString()
        {
            return TheItems.ToString();
        }
    }
}
