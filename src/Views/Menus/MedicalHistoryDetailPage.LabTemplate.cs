/*
 * Builds in code the card for one lab entry: a rounded, light-gray-bordered Frame around a
 * vertical stack of labels, each bound by property name to whatever object becomes the card's
 * BindingContext. The tree is returned as object, which fits the Func<object> that a DataTemplate
 * constructor accepts. Five of the detail lines appear only when ResultFlag is true, while the lab
 * number, name and remark always show.
 */
using Xamarin.Forms;

namespace ZenteTo.Views.Menus
{
    public partial class MedicalHistoryDetailPage : ContentPage
    {
        private sealed partial class LabCardTemplate
        {
            /// <summary>
            /// Every call creates a new set of views and caches nothing, so each item that uses the
            /// template gets its own independent card.
            /// </summary>
            internal object LoadDataTemplate()
            {
                Frame parentFrame = new Frame();
                // The two-value Thickness gives 10 on the left and right and 2 on the top and
                // bottom.
                parentFrame.SetValue(View.MarginProperty, new Thickness(10d, 2d));
                parentFrame.SetValue(Frame.BorderColorProperty, Color.LightGray);
                parentFrame.SetValue(Frame.CornerRadiusProperty, 5f);

                StackLayout mainStack = new StackLayout();
                mainStack.SetValue(StackLayout.OrientationProperty, StackOrientation.Vertical);

                Label countLabel = new Label();
                countLabel.SetValue(Label.FontSizeProperty, 14d);
                countLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
                // The format wraps the bound value, so a Count of 3 displays "Lab 3". EndAndExpand
                // pushes this label to the right edge of the card.
                countLabel.SetBinding(Label.TextProperty, new Binding("Count", stringFormat: "Lab {0}"));
                // The colour is read once from the application's resources while the card is
                // built, so a later change to that resource does not update cards that already
                // exist. Application.Current must be set and the key must be present.
                countLabel.SetValue(Label.TextColorProperty, Application.Current.Resources["PrimaryDarkColor"]);
                mainStack.Children.Add(countLabel);

                // This horizontal row holds only the name label.
                StackLayout secondStack = new StackLayout();
                secondStack.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);

                Label nameLabel = new Label();
                nameLabel.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
                nameLabel.SetValue(Label.FontSizeProperty, 14d);
                nameLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Fill);
                // Caps a long lab name at two lines.
                nameLabel.SetValue(Label.MaxLinesProperty, 2);
                nameLabel.SetBinding(Label.TextProperty, new Binding("LabName"));
                nameLabel.SetValue(Label.TextColorProperty, Application.Current.Resources["PrimaryColor"]);
                secondStack.Children.Add(nameLabel);
                mainStack.Children.Add(secondStack);

                Label remarkLabel = new Label();
                remarkLabel.SetValue(Label.FontSizeProperty, 12d);
                // Remark has no visibility binding, so it shows whatever ResultFlag is.
                remarkLabel.SetBinding(Label.TextProperty, new Binding("Remark", stringFormat: "Remark: {0}"));
                remarkLabel.SetValue(Label.TextColorProperty, Color.Gray);
                mainStack.Children.Add(remarkLabel);

                Label refLabel = new Label();
                refLabel.SetValue(Label.FontSizeProperty, 12d);
                // ResultFlag should be a bool, since it drives IsVisible. The same flag is bound
                // on the reference range, unit, result, submitter and submitted-date labels, so
                // those five show or hide together.
                refLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ResultFlag"));
                refLabel.SetValue(Label.MaxLinesProperty, 2);
                refLabel.SetBinding(Label.TextProperty, new Binding("ReferenceRange", stringFormat: "Ref.Range: {0}"));
                refLabel.SetValue(Label.TextColorProperty, Color.Gray);
                mainStack.Children.Add(refLabel);

                Label unitLabel = new Label();
                unitLabel.SetValue(Label.FontSizeProperty, 12d);
                unitLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ResultFlag"));
                unitLabel.SetBinding(Label.TextProperty, new Binding("Unit", stringFormat: "Unit: {0}"));
                unitLabel.SetValue(Label.TextColorProperty, Color.Gray);
                mainStack.Children.Add(unitLabel);

                Label resultLabel = new Label();
                resultLabel.SetValue(Label.FontSizeProperty, 12d);
                resultLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ResultFlag"));
                resultLabel.SetBinding(Label.TextProperty, new Binding("Result", stringFormat: "Result: {0}"));
                resultLabel.SetValue(Label.TextColorProperty, Color.Gray);
                mainStack.Children.Add(resultLabel);

                Label mByLabel = new Label();
                mByLabel.SetValue(Label.FontSizeProperty, 12d);
                mByLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ResultFlag"));
                mByLabel.SetBinding(Label.TextProperty, new Binding("ModifiedBy", stringFormat: "Submitted by: {0}"));
                mByLabel.SetValue(Label.TextColorProperty, Color.Gray);
                mainStack.Children.Add(mByLabel);

                Label submitDLabel = new Label();
                submitDLabel.SetValue(Label.FontSizeProperty, 12d);
                submitDLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ResultFlag"));
                // "{0}" has no format specifier, so the date appears in the value's default string
                // form.
                submitDLabel.SetBinding(Label.TextProperty, new Binding("SubmittedDate", stringFormat: "Submitted date: {0}"));
                submitDLabel.SetValue(Label.TextColorProperty, Color.Gray);
                mainStack.Children.Add(submitDLabel);

                // The order of the Children.Add calls sets the top-to-bottom order of the lines,
                // and the stack becomes the frame's content only once it is fully built.
                parentFrame.SetValue(ContentView.ContentProperty, mainStack);
                return parentFrame;
            }
        }
    }
}
