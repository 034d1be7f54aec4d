/*
 * Sets how each record date, lab, imaging result and appointment is drawn on the medical history
 * page. SetItemTemplates builds the date-list row in code and gives the three bindable layouts
 * templates made by other methods.
 */
using ZenteTo.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Menus
{
    public partial class MedicalHistoryDetailPage : ContentPage
    {
        private void SetItemTemplates()
        {
            // The factory runs once for each row, so every row gets its own grid, state group and
            // label.
            RecordDatesListView.ItemTemplate = new DataTemplate(() =>
            {
                Grid grid = new Grid();

                // The list view switches its rows between the "Normal" and "Selected" states in
                // the "CommonStates" group. The empty Normal state removes the light-blue setter
                // again when a row is deselected.
                VisualStateGroup groupCommonState = new VisualStateGroup
                {
                    Name = "CommonStates"
                };

                #region VisualStates.
                VisualState stateNormal = new VisualState
                {
                    Name = "Normal",
                };

                VisualState stateSelected = new VisualState
                {
                    Name = "Selected",
                    Setters = {
                        new Setter { Property = Frame.BackgroundColorProperty, Value = Color.LightBlue }
                    }
                };

                groupCommonState.States.Add(stateNormal);
                groupCommonState.States.Add(stateSelected);
                #endregion

                VisualStateManager.GetVisualStateGroups(grid).Add(groupCommonState);
                Frame dateFrame = new Frame { Padding = new Thickness(15, 10), BackgroundColor = Color.Transparent, BorderColor = Color.Transparent, CornerRadius = 0F, HorizontalOptions = LayoutOptions.Start };

                Label dateLabel = new Label();
                // These converters read the same strings a XAML attribute would, so "14" gives a
                // font size of 14.
                dateLabel.FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold");
                dateLabel.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("14");
                // Shows the short month name, a two-digit day, the four-digit year and 12-hour
                // time with AM/PM.
                dateLabel.SetBinding(Label.TextProperty, new Binding { StringFormat = "{0:MMM dd, yyyy hh:mm tt}", Path = "DateCreated" });
                dateLabel.TextColor = Color.Gray;
                dateLabel.VerticalOptions = LayoutOptions.CenterAndExpand;

                dateFrame.Content = dateLabel;
                grid.Children.Add(dateFrame);

                return grid;
            });
            // A single LabCardTemplate instance supplies the factory for every lab card.
            BindableLayout.SetItemTemplate(OrderedLabs, new DataTemplate(new LabCardTemplate().LoadDataTemplate));
            BindableLayout.SetItemTemplate(OrderedImages, new DataTemplate(LoadImagingResultTemplate));
            BindableLayout.SetItemTemplate(AppointmentsView, new DataTemplate(CreateHistoryItemView));
        }
    }
}
