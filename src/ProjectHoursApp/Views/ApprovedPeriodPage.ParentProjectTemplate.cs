namespace ProjectHoursApp.Views {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    public partial class ApprovedPeriodPage : ContentPage {
        
        /// <summary>
        /// Builds the row for one parent project: a bold header with the name on the left and the total on
        /// the right, then its sub-projects stacked below. Binding paths are strings, so a renamed
        /// property shows blank instead of failing.
        /// </summary>
        private DataTemplate CreateParentProjectTemplate() {
            return new DataTemplate(() => {
                var nameLabel = new Label {
                    HorizontalOptions = LayoutOptions.Start,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold
                };
                nameLabel.SetBinding(Label.TextProperty, "DecodedName");

                // EndAndExpand lets this label take the leftover width so the total sits at the
                // right edge. The fixed 50 width keeps totals aligned across rows.
                var totalLabel = new Label {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    HorizontalTextAlignment = TextAlignment.End,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    WidthRequest = 50d
                };
                totalLabel.SetBinding(Label.TextProperty, "ProjectTotalTime");

                var header = new StackLayout {
                    Orientation = StackOrientation.Horizontal
                };
                header.Children.Add(nameLabel);
                header.Children.Add(totalLabel);

                var subProjects = new StackLayout {
                    Orientation = StackOrientation.Vertical
                };
                // BindableLayout creates one child per item with no scrolling or virtualization,
                // so every sub-project is built at once.
                subProjects.SetBinding(BindableLayout.ItemsSourceProperty, "SubProjects");
                BindableLayout.SetItemTemplate(subProjects, CreateSubProjectTemplate());

                var container = new StackLayout {
                    Orientation = StackOrientation.Vertical
                };
                container.Children.Add(header);
                container.Children.Add(subProjects);
                return container;
            });
        }

        // Parent-project rows: the view of CreateParentProjectTemplate, as a Func<object> for new DataTemplate(...).
        private object LoadParentProjectTemplate() => CreateParentProjectTemplate().CreateContent();

        // Sub-project rows of a parent project: name, total and activities (SubProjectTemplate.LoadDataTemplate).
        private DataTemplate CreateSubProjectTemplate() => new DataTemplate(new ApprovalTemplate.GroupTemplate.SubProjectTemplate { root = this, parentValues = new object[0] }.LoadDataTemplate);
    }
}
