/*
 * Builds, in code, the card shown for one imaging result and hands it back as a plain object.
 * Every label and the attachment section are bound by property name, so their values come from
 * whatever item becomes the card's BindingContext. Colors are looked up through FindColor, which
 * checks the page's resources before the application's. Both the tap on the download row and a
 * click on its image call DownloadFile with the row layout as sender, and that layout's recognizer
 * carries the bound item as its CommandParameter.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Menus
{
    public partial class MedicalHistoryDetailPage : ContentPage
    {
        /// <summary>
        /// Each call builds a new, separate tree of views, so several cards never share a label,
        /// layout or recognizer.
        /// </summary>
        private object LoadImagingResultTemplate()
        {
            var frame = new Frame
            {
                Margin = new Thickness(10, 2),
                BorderColor = Color.LightGray,
                CornerRadius = 5f
            };

            var content = new StackLayout { Orientation = StackOrientation.Vertical };

            var countLabel = new Label
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = FindColor("PrimaryDarkColor")
            };
            // The count is shown with a prefix; for example, a Count of 3 shows as "Image: 3".
            countLabel.SetBinding(Label.TextProperty, new Binding("Count", stringFormat: "Image: {0}"));
            content.Children.Add(countLabel);

            var nameLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            // MaxLines 2 cuts long imaging names off at two lines instead of letting the card
            // grow.
            var nameLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Fill,
                MaxLines = 2,
                TextColor = FindColor("PrimaryColor")
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("ImagingName"));
            nameLayout.Children.Add(nameLabel);
            content.Children.Add(nameLayout);

            var remarkLabel = new Label
            {
                FontSize = 12,
                MaxLines = 3,
                TextColor = Color.Gray
            };
            // Remark, Result, ModifiedBy and SubmittedDate below are all formatted with a fixed
            // prefix and drawn in the same small gray style.
            remarkLabel.SetBinding(Label.TextProperty, new Binding("Remark", stringFormat: "Remark: {0}"));
            content.Children.Add(remarkLabel);

            var resultLabel = new Label
            {
                FontSize = 12,
                TextColor = Color.Gray
            };
            resultLabel.SetBinding(Label.TextProperty, new Binding("Result", stringFormat: "Result: {0}"));
            content.Children.Add(resultLabel);

            var submittedByLabel = new Label
            {
                FontSize = 12,
                TextColor = Color.Gray
            };
            submittedByLabel.SetBinding(Label.TextProperty, new Binding("ModifiedBy", stringFormat: "Submitted by: {0}"));
            content.Children.Add(submittedByLabel);

            var submittedDateLabel = new Label
            {
                FontSize = 12,
                TextColor = Color.Gray
            };
            submittedDateLabel.SetBinding(Label.TextProperty, new Binding("SubmittedDate", stringFormat: "Submitted date: {0}"));
            content.Children.Add(submittedDateLabel);

            var attachmentLayout = new StackLayout
            {
                Margin = new Thickness(0, 20),
                Orientation = StackOrientation.Vertical
            };
            // The whole attachment block, including the separator and the download row, is shown
            // or hidden by the item's AttachmentFlag, so a false value hides every part of it.
            attachmentLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("AttachmentFlag"));

            var separator = new Xamarin.Forms.Shapes.Line
            {
                Margin = new Thickness(0, 5),
                BackgroundColor = Color.LightGray,
                HeightRequest = 2
            };
            attachmentLayout.Children.Add(separator);

            var attachmentContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            var attachmentLabel = new Label
            {
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Result Attachment",
                TextColor = Color.Gray,
                VerticalOptions = LayoutOptions.Center
            };
            attachmentContent.Children.Add(attachmentLabel);

            var downloadLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            var downloadTap = new TapGestureRecognizer();
            // The "." path binds CommandParameter to the BindingContext itself, so the handler can
            // get the whole item from the recognizer rather than a single property.
            downloadTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            // Tapped is hooked on the surrounding layout. The ImageButton takes the touch itself,
            // so its Clicked hands the layout to the same handler.
            downloadTap.Tapped += DownloadFile;
            downloadLayout.GestureRecognizers.Add(downloadTap);

            var downloadImage = new ImageButton
            {
                HeightRequest = 20,
                Source = "download.png"
            };
            // The lambda captures this card's own downloadLayout, so a click always reports the
            // row of the card that was clicked.
            downloadImage.Clicked += (sender, e) => DownloadFile(downloadLayout, e);
            downloadLayout.Children.Add(downloadImage);

            var downloadLabel = new Label
            {
                FontSize = 16,
                Text = "Download",
                TextColor = FindColor("PrimaryColor")
            };
            downloadLayout.Children.Add(downloadLabel);

            attachmentContent.Children.Add(downloadLayout);
            attachmentLayout.Children.Add(attachmentContent);
            content.Children.Add(attachmentLayout);

            frame.Content = content;
            // Only the Frame is returned; it holds the vertical stack as its single child.
            return frame;
        }

        /// <summary>
        /// The lookup tries page resources first and falls back to application resources. A key
        /// missing from both makes the application dictionary's indexer throw, and a value that is
        /// not a Color makes the cast throw.
        /// </summary>
        private Color FindColor(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Color)value;
            return (Color)Application.Current.Resources[key];
        }
    }
}
