/*
 * Builds the item template for a list of relations, where each item shows one relation's Name in a
 * bordered box. The page resources or the application resources supply the text colour, and the
 * item turns light green while it is selected.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenteTo.Controls;
using System.CodeDom.Compiler;
using Rg.Plugins.Popup.Extensions;
using ZenteTo.Views.SponserDependant;
using Xamarin.Essentials;
using ZenteTo.ViewModels;
using ZenteTo.Models;
using Rg.Plugins.Popup.Services;


namespace ZenteTo.Views.SponserDependant
{
    public partial class AddFamilyMemberPage : ContentPage
    {
        private DataTemplate CreateRelationItemTemplate()
        {
            // The factory runs once for each displayed item, so every item gets its own grid,
            // visual states and label.
            return new DataTemplate(() =>
            {
                var grid = new Grid();

                // Xamarin.Forms applies these group and state names to list items on selection,
                // and the empty Normal state restores the default background when an item is
                // deselected.
                var commonStates = new VisualStateGroup { Name = "CommonStates" };
                commonStates.States.Add(new VisualState { Name = "Normal" });
                var selectedState = new VisualState { Name = "Selected" };
                selectedState.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = Color.LightGreen
                });
                commonStates.States.Add(selectedState);
                VisualStateManager.GetVisualStateGroups(grid).Add(commonStates);

                var nameLabel = new Label
                {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                object textColor;
                // The page's own resources win over the application's, and if neither holds the
                // key the label keeps its default colour.
                if (Resources != null && Resources.TryGetValue("PrimaryDarkColor", out textColor))
                {
                    nameLabel.TextColor = (Color)textColor;
                }
                else if (Application.Current != null && Application.Current.Resources.TryGetValue("PrimaryDarkColor", out textColor))
                {
                    nameLabel.TextColor = (Color)textColor;
                }

                // A transparent frame lets the grid's selected background show through around the
                // label.
                var frame = new Frame
                {
                    CornerRadius = 5,
                    BackgroundColor = Color.Transparent,
                    BorderColor = Color.LightGray,
                    Padding = new Thickness(10),
                    HorizontalOptions = LayoutOptions.Start,
                    Content = nameLabel
                };

                grid.Children.Add(frame);
                return grid;
            });
        }
    }

    /// <summary>
    /// Items bound to this template supply the Name property.
    /// </summary>
    public class Relation
    {
        public string Name { get; set; }
    }
}
