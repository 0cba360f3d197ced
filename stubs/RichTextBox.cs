// Stand-in for the maker's RichTextBox editor control (Syvivik.RichTextBox), which cannot be had here.
// It renders a plain editable text area, keeps what was posted in mlHtml across postbacks and takes
// the layout settings the forum sets; only the members the forum calls are here.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Syvivik
{
    public class RichTextBox : WebControl, IPostBackDataHandler
    {
        public enum AvailableEditModeEnum { Disabled, Design, Html, DesignAndHtml }
        public enum ResizeAbleEnum { None, Height, Width, HeightWidth }
        public enum Button { Bold, Underline, Italic, Strikethrough, BulletedList, OrderedList, Forecolor, Backcolor, Emoticon, Link }

        public class CountersClass
        {
            public int MaxChars = -1;
            public bool ShowCharCount;
            public bool ShowWordCount;
        }

        private CountersClass _counters = new CountersClass();
        private List<Button> _buttons = new List<Button>();

        public int mlWidth = 400;
        public int mlHeight = 150;
        public int mlHeightMaximum = -1;
        public bool mlShowHtmlContext = true;
        public AvailableEditModeEnum mlAvailableEditModes = AvailableEditModeEnum.DesignAndHtml;
        public ResizeAbleEnum mlResizeAble = ResizeAbleEnum.None;
        public string mlBorderColor = "#000000";
        public int mlBorderWidth = 1;
        public int mlMediaMaxFileSize = 10 * 1024;

        public CountersClass mlCounters { get { return _counters; } }
        public List<Button> mlButtons { get { return _buttons; } }

        public string mlHtml
        {
            get { return (string)ViewState["mlHtml"] ?? ""; }
            set { ViewState["mlHtml"] = value; }
        }

        public string mlHtmlToText()
        {
            return HttpUtility.HtmlDecode(Regex.Replace(mlHtml, "<[^>]+>", "")).Trim();
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page != null) Page.RegisterRequiresPostBack(this);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[UniqueID];
            if (posted == null) return false;
            if (_counters.MaxChars > 0 && posted.Length > _counters.MaxChars) posted = posted.Substring(0, _counters.MaxChars);
            mlHtml = posted;
            return false;
        }

        public void RaisePostDataChangedEvent() { }

        protected override void Render(HtmlTextWriter writer)
        {
            string width = Width.IsEmpty ? mlWidth + "px" : Width.ToString();
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddStyleAttribute("width", width);
            writer.AddStyleAttribute("height", mlHeight + "px");
            writer.AddStyleAttribute("border", mlBorderWidth + "px solid " + mlBorderColor);
            writer.AddStyleAttribute("resize", mlResizeAble == ResizeAbleEnum.None ? "none" : "both");
            if (_counters.MaxChars > 0) writer.AddAttribute("maxlength", _counters.MaxChars.ToString());
            writer.RenderBeginTag(HtmlTextWriterTag.Textarea);
            writer.WriteEncodedText(mlHtml);
            writer.RenderEndTag();
        }
    }
}
