// Stand-in for the maker's FlexCaptcha control (Syvivik.FlexCaptcha), which cannot be had here.
// It draws a random code into a PNG with System.Drawing, keeps the code in the ASP.NET session
// and checks the typed answer in mlValidate(); only the members the forum calls are here.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Syvivik
{
    public class FlexCaptcha : WebControl
    {
        private const string Chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private static readonly Random _random = new Random();

        private string SessionKey { get { return "FlexCaptcha_" + UniqueID; } }
        private string AnswerKey { get { return UniqueID + "$answer"; } }

        public bool mlValidate()
        {
            HttpContext context = HttpContext.Current;
            string expected = context.Session[SessionKey] as string;
            string answer = context.Request.Form[AnswerKey];
            context.Session.Remove(SessionKey);
            return !string.IsNullOrEmpty(expected) && answer != null
                && string.Equals(expected, answer.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            string code = "";
            lock (_random)
                for (int i = 0; i < 5; i++) code += Chars[_random.Next(Chars.Length)];
            HttpContext.Current.Session[SessionKey] = code;

            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.AddAttribute(HtmlTextWriterAttribute.Src, "data:image/png;base64," + Convert.ToBase64String(DrawCode(code)));
            writer.AddAttribute(HtmlTextWriterAttribute.Alt, "captcha");
            writer.RenderBeginTag(HtmlTextWriterTag.Img);
            writer.RenderEndTag();
            writer.Write("<br />");
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, AnswerKey);
            writer.AddAttribute("autocomplete", "off");
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
            writer.RenderEndTag();
        }

        private static byte[] DrawCode(string pCode)
        {
            using (Bitmap bmp = new Bitmap(120, 40))
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, 18, FontStyle.Bold))
            using (MemoryStream ms = new MemoryStream())
            {
                g.Clear(Color.White);
                lock (_random)
                    for (int i = 0; i < 6; i++)
                        g.DrawLine(Pens.LightGray, _random.Next(120), _random.Next(40), _random.Next(120), _random.Next(40));
                g.DrawString(pCode, font, Brushes.DarkBlue, 8, 6);
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
