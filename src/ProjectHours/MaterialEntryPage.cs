/*
 * Builds a modal Xamarin.Forms page for recording a material amount against a project, either as a
 * new entry or by editing an existing one. Both constructors put the project into a view model,
 * load the material units and build the controls. The edit constructor then copies the stored
 * entry's values into those controls. The material picker is bound to the view model, so the
 * chosen unit is read back as SelectedMaterial, while amount, costs, comment and date are read
 * straight from the controls. Saving validates the texts, then posts a new entry or puts the
 * edited one, and on success closes the modal page and sends a "popped" message.
 */
using System;
using System.Linq;
using System.Text;
using ProjectHours.Services;
using ProjectHoursApp.Model;
using ProjectHoursApp.UIComponents;
using ProjectHoursApp.Utilities;
using ProjectHoursApp2.Views;
using Xamarin.Forms;

namespace ProjectHours
{
    public class MaterialEntryPage : ContentPage
    {
        /// <summary>
        /// Holds the project, the material list and the selected material; MaterialEntry stays null
        /// for a new entry, which is how SaveMaterialsEntry chooses between creating and updating.
        /// </summary>
        private MaterialsEntryPageViewModel viewModel;

        private DatePicker datePicker;
        private Picker materialPicker;
        private Entry amountEntry;
        private Entry costsEntry;
        private Entry commentEntry;
        private Button saveButton;
        private Button cancelButton;
        private Grid buttonGrid;
        /// <summary>
        /// Wraps the stack of input fields; the button grid sits below it in the same outer stack.
        /// </summary>
        private ScrollView dataEntryScrollView;

        /// <summary>
        /// Constructor for a new entry: MaterialEntry is left unset, so saving posts a new record.
        /// </summary>
        public MaterialEntryPage(Project project)
        {
            bool isLoggedIn = new LoginManager().IsLoggedIn();

            // When no user is logged in the application's main page is replaced, and construction
            // still continues below.
            if (!isLoggedIn)
            {
                Application.Current.MainPage = new MainPage();
            }

            viewModel = new MaterialsEntryPageViewModel();
            viewModel.SelectedProject = project;

            SetupPageUI();
        }

        /// <summary>
        /// Constructor for editing: MaterialEntry is set before the UI is built, and the controls
        /// are filled from it only after SetupPageUI has created them.
        /// </summary>
        public MaterialEntryPage(MaterialsEntry materialsEntry, Project project)
        {
            bool isLoggedIn = new LoginManager().IsLoggedIn();

            if (!isLoggedIn)
            {
                Application.Current.MainPage = new MainPage();
            }

            viewModel = new MaterialsEntryPageViewModel();
            viewModel.SelectedProject = project;
            viewModel.MaterialEntry = materialsEntry;

            SetupPageUI();

            // SetupPageUI has already loaded the material list; the entry's own unit is fetched
            // separately so that an inactive unit can be decoded and appended, letting the lookup
            // below find it even when the loaded list leaves it out.
            MaterialUnit currentMaterial = new MaterialUnitHours.Services.MaterialUnitService().GetMaterialUnit(materialsEntry.MaterialUnitId);

            if (!currentMaterial.Active)
            {
                currentMaterial.Name = System.Net.WebUtility.HtmlDecode(currentMaterial.Name);
                viewModel.Materials.Add(currentMaterial);
            }
            

            // First throws if no unit with the entry's id is in the list; setting SelectedItem
            // also updates SelectedMaterial through the binding made in SetupPageUI.
            materialPicker.SelectedItem = viewModel.Materials.Where(m => m.Id == materialsEntry.MaterialUnitId).First();
            datePicker.Date = materialsEntry.Date;
            commentEntry.Text = materialsEntry.Description;
            // ToString formats with the current culture, the same culture Convert.ToDecimal parses
            // with when the entry is saved.
            amountEntry.Text = materialsEntry.Amount.ToString();
            costsEntry.Text = materialsEntry.Costs.ToString();
        }


        private void GetMaterials()
        {
            // Names arrive HTML-encoded and are decoded in place, so the picker shows plain text,
            // for example "&amp;" as "&".
            viewModel.Materials = new MaterialUnitHours.Services.MaterialUnitService().GetMaterialUnits();

            foreach (var material in viewModel.Materials)
            {
                material.Name = System.Net.WebUtility.HtmlDecode(material.Name);
            }
        }

        /// <summary>
        /// Must run before any other code touches the control fields, since they are null until
        /// assigned here; GetMaterials runs first so Materials exists before the picker binds to
        /// it.
        /// </summary>
        private void SetupPageUI()
        {
            GetMaterials();

            materialPicker = new Picker
            {
                Title = L10n.Localize("SelectMaterial"),
                VerticalOptions = LayoutOptions.CenterAndExpand
                
            };

            // The view model is the binding source: ItemsSource follows Materials, each item shows
            // its Name, and the chosen item is written to SelectedMaterial.
            materialPicker.BindingContext = viewModel;
            materialPicker.SetBinding(Picker.ItemsSourceProperty, "Materials");
            materialPicker.ItemDisplayBinding = new Binding("Name", BindingMode.Default, null, null, null, null);
            materialPicker.SetBinding(Picker.SelectedItemProperty, "SelectedMaterial");


            // "D" is the .NET long date pattern, so the date is shown with the weekday and month
            // name of the current culture.
            datePicker = new DatePicker()
            {
                    Format = "D"
            };

            amountEntry = new Entry
            {
                TextColor = Color.Black,
                Keyboard = Keyboard.Numeric
            };

            // Keeps typed input to at most two decimal places.
            amountEntry.Behaviors.Add(new LimitNumericDecimalPlacesBehavior { MaxNumberOfDecimalPlaces = 2 });

            // Always created, but only added to the layout when the organisation requires costs
            // per entry; Validate and both save paths check that same flag before reading its
            // text.
            costsEntry = new Entry
            {
                TextColor = Color.Black,
                Keyboard = Keyboard.Numeric
            };

            costsEntry.Behaviors.Add(new LimitNumericDecimalPlacesBehavior { MaxNumberOfDecimalPlaces = 2 });


            commentEntry = new Entry
            {
                TextColor = Color.Black
            };

            dataEntryScrollView = new ScrollView();

            var stackLayout = new StackLayout
            {
                Children =
                {
                    new Label
                    {
                        TextColor = Color.Black,
                        HorizontalTextAlignment = TextAlignment.Start,
                        Text = viewModel.SelectedProject.Name,
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
                    },
                    new Label
                    {
                        TextColor = Color.Black,
                        HorizontalTextAlignment = TextAlignment.Start,
                        Text = L10n.Localize("SelectDate")
                    },
                    datePicker,
                    materialPicker,
                    new Label
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        Text = L10n.Localize("EnterAmount"),
                        TextColor = Color.Black
                    },
                    amountEntry
                }
            };


            // The costs label and field appear only under this flag, between the amount and the
            // comment.
            if (App.Organisation.SpecifyCostsPerMaterialEntry)
            {
                stackLayout.Children.Add(new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    Text = L10n.Localize("EnterCosts"),
                    TextColor = Color.Black
                });

                stackLayout.Children.Add(costsEntry);
            }

            stackLayout.Children.Add(new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Text = L10n.Localize("EnterComment"),
                TextColor = Color.Black
            });

            stackLayout.Children.Add(commentEntry);

            dataEntryScrollView.Content = stackLayout;

            saveButton = new Button
            {
                Text = L10n.Localize("SaveButton")
            };

            saveButton.Style = (Style)Application.Current.Resources["ButtonStyle"];

            cancelButton = new Button
            {
                Text = L10n.Localize("CancelButton"),
            };

            cancelButton.Style = (Style)Application.Current.Resources["ButtonStyle"];

            // Two equal star columns split the width in half: cancel goes in column 0 on the left,
            // save in column 1 on the right.
            buttonGrid = new Grid
            {
                Padding = new Thickness(5),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                    {
                        new RowDefinition
                        {
                            Height = GridLength.Auto
                        }
                    },
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) }
                    }
            };

            buttonGrid.Children.Add(cancelButton, 0, 0);
            buttonGrid.Children.Add(saveButton, 1, 0);

            saveButton.Clicked += SaveButton_Clicked;
            cancelButton.Clicked += CancelButton_Clicked;

            var pageLayout = new StackLayout
            {
                Padding = 0,
                Children = {
                    new PageTitleModal { HorizontalOptions = LayoutOptions.FillAndExpand },
                    new StackLayout
                    {
                        BackgroundColor = Color.White,
                        Padding = new Thickness(10,40,10,10),
                        VerticalOptions = LayoutOptions.Start,
                        Children = {
                            dataEntryScrollView,
                            buttonGrid
                        }
                    }
                }
            };
            this.Content = pageLayout;
        }

        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            this.Navigation.PopModalAsync();
        }

        private void SaveButton_Clicked(object sender, EventArgs e)
        {
            Save();
        }

        public DateTime SelectedDate
        {
            get { return datePicker.Date; }
        }

        /// <summary>
        /// Validate returns an empty string when every check passes; otherwise all collected
        /// messages are shown in one alert and nothing is saved.
        /// </summary>
        private void Save()
        {
            string validationResult = Validate(amountEntry.Text, costsEntry.Text, viewModel.SelectedProject, viewModel.SelectedMaterial);


            if (string.IsNullOrEmpty(validationResult))
            {
                SaveMaterialsEntry();
            }
            else
            {
                DisplayAlert(L10n.Localize("Error"), validationResult, "OK");
            }
        }

        /// <summary>
        /// Creates or updates depending on whether the page was opened with an existing entry. The
        /// page closes and "popped" is sent only when the service reports success, so after a
        /// failed save the user's input stays on screen.
        /// </summary>
        private bool SaveMaterialsEntry()
        {
            bool result;

            if (viewModel.MaterialEntry == null)
            {
                MaterialsEntry materialsEntry = CreateMaterialsEntry(amountEntry.Text, costsEntry.Text, commentEntry.Text, viewModel.SelectedProject.Id, viewModel.SelectedMaterial.Id);
                result = new ProjectHours.Services.MaterialsEntryService().PostMaterialsEntry(materialsEntry);
            }
            else
            {
                MaterialsEntry materialsEntry = UpdateModifiedMaterialsEntry();
                result = new ProjectHours.Services.MaterialsEntryService().PutMaterialsEntry(materialsEntry);
            }


            if (result)
           {
                this.Navigation.PopModalAsync();
                // Lets subscribers to the "popped" message from MaterialEntryPage react once a
                // save has succeeded.
                MessagingCenter.Send<MaterialEntryPage>(this, "popped");
           }

            return result;
        }

        /// <summary>
        /// Changes the object held in viewModel.MaterialEntry and returns that same object rather
        /// than a new one.
        /// </summary>
        private MaterialsEntry UpdateModifiedMaterialsEntry()
        {
            MaterialsEntry entry = viewModel.MaterialEntry;
            entry.MaterialUnitId = viewModel.SelectedMaterial.Id;
            // Rebuilds the date at midnight, so a picker value with a time of 14:30 is stored as
            // 00:00 on the same day.
            entry.Date = new DateTime(datePicker.Date.Year, datePicker.Date.Month, datePicker.Date.Day, 0, 0, 0);
            entry.Amount = Convert.ToDecimal(amountEntry.Text);

            // Costs are overwritten only when the organisation requires them; otherwise the value
            // already on the entry is kept.
            if (App.Organisation.SpecifyCostsPerMaterialEntry)
            {
                entry.Costs = Convert.ToDecimal(costsEntry.Text);
            }
            

            entry.FromRestService = true;
            entry.Description = commentEntry.Text;
            // The cast expects a string stored under "UserId" in the application's property store;
            // the dictionary indexer throws if that key is absent.
            entry.ApplicationUserId = (string)Application.Current.Properties["UserId"];
            // The creation timestamp is set to the current local time on every update as well.
            entry.EntryCreated = DateTime.Now;

            return entry;
        }

        /// <summary>
        /// Builds a new entry with a fresh Guid and the date at midnight. The texts go through
        /// Convert.ToDecimal, so they must already have passed Validate; the costs text is read
        /// only when costs are required, otherwise Costs is 0.
        /// </summary>
        private MaterialsEntry CreateMaterialsEntry(string amountText, string costsText, string commentText, Guid projectId, Guid materialId)
        {
            MaterialsEntry materialEntry = new MaterialsEntry()
            {
                Id = Guid.NewGuid(),
                Date = new DateTime(datePicker.Date.Year, datePicker.Date.Month, datePicker.Date.Day, 0, 0, 0),
                MaterialUnitId = materialId,
                ProjectId = projectId,
                Amount = Convert.ToDecimal(amountText),
                Costs = App.Organisation.SpecifyCostsPerMaterialEntry ? Convert.ToDecimal(costsText) : 0M,
                Description = commentText,
                ApplicationUserId = (string)Application.Current.Properties["UserId"],
                EntryCreated = DateTime.Now,
                FromRestService = true
            };

            return materialEntry;
        }

        /// <summary>
        /// Runs every check instead of stopping at the first failure, ending each message with a
        /// new line, and returns an empty string when all pass. For example, an empty amount with
        /// no material chosen yields two lines: the amount message and the material message.
        /// </summary>
        private string Validate(string amountText, string costsText, Project project, MaterialUnit material)
        {
            var result = new StringBuilder();

            if (string.IsNullOrEmpty(amountText))
            {
                result.Append(L10n.Localize("ValidateAmount") + Environment.NewLine);
            }
            else
            {
                if (!string.IsNullOrEmpty(amountText))
                {
                    Decimal amount;

                    // TryParse and the later Convert.ToDecimal both use the current culture, so
                    // text accepted here converts the same way when saving.
                    if (!Decimal.TryParse(amountText, out amount))
                    {
                        result.Append(L10n.Localize("ValidateAmount") + Environment.NewLine);
                    }
                }
            }


            // Costs are checked only when the organisation requires them, matching when the field
            // is shown.
            if (App.Organisation.SpecifyCostsPerMaterialEntry)
            {
                if (string.IsNullOrEmpty(costsText))
                {
                    result.Append(L10n.Localize("ValidateCosts") + Environment.NewLine);
                }
                else
                {
                    if (!string.IsNullOrEmpty(costsText))
                    {
                        Decimal costs;

                        if (!Decimal.TryParse(costsText, out costs))
                        {
                            result.Append(L10n.Localize("ValidateCosts") + Environment.NewLine);
                        }
                    }
                }
            }
            if (project == null)
            {
                result.Append(L10n.Localize("ValidateSelectProject") + Environment.NewLine);
            }
            if (material == null)
            {
                result.Append(L10n.Localize("ValidateSelectMaterial") + Environment.NewLine);
            }

            // Comments longer than 140 characters fail; the localized message is formatted with
            // the actual length, so a 150-character comment puts 150 into its placeholder.
            if (!string.IsNullOrEmpty(commentEntry.Text) && commentEntry.Text.Length > 140)
            {
                result.Append(string.Format(L10n.Localize("ValidateComment"), commentEntry.Text.Length));
            }

            return result.ToString();
        }
    }
}
