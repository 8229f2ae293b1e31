// Working replacement of the Awesomium web control: hands on to WPF's own WebBrowser. Only the
// members MoviePoster calls.
using System;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.awesomium.com/winfx", "Awesomium.Windows.Controls")]

namespace Awesomium.Windows.Controls
{
    public class WebControl : ContentControl
    {
        private readonly WebBrowser browser = new WebBrowser();
        private Uri source;

        public WebControl()
        {
            Content = browser;
        }

        public Uri Source
        {
            get { return source; }
            set
            {
                source = value;
                browser.Navigate(value);
            }
        }

        public void LoadHTML(string html)
        {
            source = null;
            browser.NavigateToString(html);
        }

        public void ExecuteJavascript(string script)
        {
            browser.InvokeScript("eval", script);
        }

        public void Reload(bool ignoreCache)
        {
            browser.Refresh(ignoreCache);
        }
    }
}
