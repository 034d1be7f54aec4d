using Xamarin.Forms;

namespace ZenteTo.Controls
{
    /// <summary>
    /// A WebView for PDF documents. Uri is the document's address, which the Android renderer opens
    /// in a PDF viewer when IsPDF is set; elsewhere the document is shown through Source.
    /// </summary>
    public class PDFView : WebView
    {
        public static readonly BindableProperty IsPDFProperty =
            BindableProperty.Create(nameof(IsPDF), typeof(bool), typeof(PDFView), false);

        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(string), typeof(PDFView), default(string));

        public bool IsPDF
        {
            get => (bool)GetValue(IsPDFProperty);
            set => SetValue(IsPDFProperty, value);
        }

        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }
    }
}
