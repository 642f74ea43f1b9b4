/*
 * Shows a fixed-size, borderless dialog hosting a WebBrowser at the given address and takes an
 * authorization code from the page once its title contains "success". The constructor pumps
 * messages with a wait cursor until the first page loads, and the DocumentCompleted handler can
 * already run during that loop.
 */
using System;
using System.Windows.Forms;

namespace BelroDex.AuthorizationUI
{
    public partial class GoogleDriveBrowser : Form
    {
        private Uri _navigateUrl;

        public GoogleDriveBrowser(Uri postUrl)
        {
            NavigateURL = postUrl;
            // _webBrowser exists only after InitializeComponent, so the Url assignment has to
            // follow it.
            InitializeComponent();
            _webBrowser.Url = NavigateURL;

            WebBrowserReadyState state ;
            do
            {
                Application.UseWaitCursor = true;
                Application.DoEvents();
                state = _webBrowser.ReadyState;
            } while (state != WebBrowserReadyState.Complete);
            Application.UseWaitCursor = false;

        }

        /// <summary>
        /// The consent code read from the page, kept for the caller once the dialog has closed.
        /// </summary>
        public string AuthorizationCode { get; private set; }

        private Uri NavigateURL
        {
            get
            {
                return _navigateUrl;
            }
            set
            {
                _navigateUrl = value;
            }
        }
        
        private void documentCompleted_detectUrl(object sender, WebBrowserDocumentCompletedEventArgs e)
        {

            if (sender is WebBrowser)
            {
                WebBrowser browser = sender as WebBrowser;

                string title = browser.DocumentTitle.ToLower();

                if (title.IndexOf("success") > -1)
                {
                    _webBrowser.Visible = false;

                    // The "success" test ignores case but this Replace does not: a title "Success
                    // code=XYZ" yields "XYZ", while a title that is exactly "Success code=" yields
                    // an empty string and falls back to the page text.
                    string code = _webBrowser.DocumentTitle.Replace("Success code=", "");
                    
                    if (string.IsNullOrEmpty(code))
                    {
                        // retrieve code from page text
                        string text = browser.DocumentText;
                        int ixStart = text.IndexOf("The authorization workflow is completed");
                        if (ixStart > -1)
                        {
                            // code is empty here, so IndexOf returns ixStart unchanged and the
                            // substring runs from the marker sentence to the closing heading tag.
                            ixStart = text.IndexOf(code, ixStart);
                            int ixEnd = text.IndexOf("</H1>",ixStart);
                            if (ixEnd > -1)
                                code = text.Substring(ixStart, ixEnd - ixStart);
                        }
                    }
                    AuthorizationCode = code;
                    Close();
                }
            }

        }
    }
}
