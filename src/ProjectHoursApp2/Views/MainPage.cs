/*
 * Root master-detail page: the master is a list of menu entries showing MasterPageItem titles, and
 * the detail is the chosen page wrapped in a NavigationPage. On start it shows the hours list or
 * the landing page, depending on whether a user is logged in. Tapping an entry creates its page
 * from the stored type, swaps the detail and rebuilds the menu, because the entries depend on the
 * login, role, organisation settings and approval group. When a detail is replaced or a modal is
 * popped, the pages leaving the screen stop answering the "popped" message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectHours;
using ProjectHours.Security;
using ProjectHours.Services;
using ProjectHoursApp.Views;
using ProjectHoursApp2.Models;
using Xamarin.Forms;

namespace ProjectHoursApp2.Views
{
    /// <summary>
    /// The root of the app: a menu of MasterPageItems, and the chosen page as the detail. The
    /// entries follow the session, so ResetMenu builds them again for the current state.
    /// </summary>
    public class MainPage : MasterDetailPage
    {
        private readonly ListView menuList;
        /// <summary>
        /// Replaced on every ResetMenu. It maps each entry type to its item, so a type can be
        /// marked and a tapped item traced back to its type.
        /// </summary>
        private Dictionary<MenuItemType, MasterPageItem> menuItems;

        public MainPage()
        {
            menuList = new ListView
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    var cell = new TextCell();
                    cell.SetBinding(TextCell.TextProperty, nameof(MasterPageItem.Title));
                    return cell;
                })
            };
            menuList.ItemTapped += MenuList_ItemTapped;

            Master = new ContentPage
            {
                Title = L10n.Localize("Menu"),
                Content = menuList
            };

            // ResetMenu marks the entry that matches the start page: AddHours for the hours list,
            // Home for the landing page.
            if (new LoginManager().IsLoggedIn())
            {
                Detail = new NavigationPage(new ListHoursPage());
                ResetMenu(MenuItemType.AddHours);
            }
            else
            {
                Detail = new NavigationPage(new LandingPage());
                ResetMenu(MenuItemType.Home);
            }

            // Registered once per app, however many main pages a launch creates.
            Application.Current.ModalPopped -= Application_ModalPopped;
            // The handler is static, so the -= from a new MainPage removes the handler an earlier
            // one added.
            Application.Current.ModalPopped += Application_ModalPopped;
        }

        /// <summary>
        /// This runs before Detail takes its new value, so Detail still holds the outgoing page,
        /// whose pages are then unsubscribed. The null check skips the first assignment in the
        /// constructor, when there is no detail yet.
        /// </summary>
        protected override void OnPropertyChanging(string propertyName = null)
        {
            base.OnPropertyChanging(propertyName);
            if (propertyName == nameof(Detail) && Detail != null)
            {
                StopAnsweringPopped(Detail);
            }
        }

        /// <summary>
        /// Modals leave through this application event, not through Detail, so they are cleaned up
        /// here.
        /// </summary>
        private static void Application_ModalPopped(object sender, ModalPoppedEventArgs e)
        {
            StopAnsweringPopped(e.Modal);
        }

        /// <summary>
        /// A page that is gone, or the pages of its NavigationPage, stop answering "popped";
        /// until the runtime collects them they would otherwise reload their data with a later
        /// session's token.
        /// </summary>
        private static void StopAnsweringPopped(Page page)
        {
            // For a NavigationPage, every page on its stack, root included, is handled; any other
            // page is handled alone.
            IEnumerable<Page> pages = page is NavigationPage navigationPage ? navigationPage.Navigation.NavigationStack : new[] { page };
            foreach (var gone in pages)
            {
                // Unsubscribe must name the sender type used when subscribing, so each sender type
                // is listed. A page that never subscribed to a given type is simply passed over.
                MessagingCenter.Unsubscribe<HourEntryPage>(gone, "popped");
                MessagingCenter.Unsubscribe<TimerSavePage>(gone, "popped");
                MessagingCenter.Unsubscribe<ListHoursPage>(gone, "popped");
                MessagingCenter.Unsubscribe<MaterialEntryPage>(gone, "popped");
                MessagingCenter.Unsubscribe<ProjectPage>(gone, "popped");
                MessagingCenter.Unsubscribe<ListActivitiesPage>(gone, "popped");
                MessagingCenter.Unsubscribe<ActivityPage>(gone, "popped");
            }
        }

        /// <summary>
        /// Builds the entries for the current state and marks the one of the given type.
        /// </summary>
        public void ResetMenu(MenuItemType menuItemType)
        {
            // A fresh dictionary means no entry from the previous session state lingers, and Add
            // below throws if one type is added twice.
            menuItems = new Dictionary<MenuItemType, MasterPageItem>();
            if (new LoginManager().IsLoggedIn())
            {
                AddMenuItem(MenuItemType.AddHours, "Hours", typeof(ListHoursPage));
                AddMenuItem(MenuItemType.AddMaterials, "Materials", typeof(ListMaterialEntriesPage));
                // While no organisation is loaded, the Timer entry is left out.
                if (App.Organisation != null && App.Organisation.TimerEnabled)
                {
                    AddMenuItem(MenuItemType.Timer, "Timer", typeof(TimerPage));
                }
                // This waits synchronously on the secure-storage read; with no stored account, ?.
                // gives null and the admin entry is left out.
                if (SecureStorageAccountStore.GetAccountAsync().Result?.Role == "Admin")
                {
                    AddMenuItem(MenuItemType.ManageProjects, "ManageProjects", typeof(ListProjectsPage));
                }
                if (new ApprovalService().IsInApprovalGroup())
                {
                    AddMenuItem(MenuItemType.ApproveHours, "ApproveHours", typeof(ListApprovedPeriodsPage));
                }
                AddMenuItem(MenuItemType.Reports, "Reports", typeof(ReportsPage));
                AddMenuItem(MenuItemType.Settings, "Settings", typeof(SettingsPage));
                // Log off opens a LoginPage, as Login does; MenuList_ItemTapped gives that page
                // the Application.
                AddMenuItem(MenuItemType.LogOff, "LogOff", typeof(LoginPage));
            }
            else
            {
                AddMenuItem(MenuItemType.Home, "Home", typeof(LandingPage));
                AddMenuItem(MenuItemType.Login, "Login", typeof(LoginPage));
                if (App.EnableNewOrganisationSignup)
                {
                    AddMenuItem(MenuItemType.TryOut, "TryOut", typeof(TryOutPage));
                }
            }
            menuList.ItemsSource = menuItems.Values.ToList();

            // TryOutNext has no entry of its own, so TryOut is marked instead. After a Log off
            // tap, the rebuilt menu is the logged-out one, which has no LogOff entry, so Login is
            // marked.
            if (menuItemType == MenuItemType.TryOutNext)
            {
                menuItemType = MenuItemType.TryOut;
            }
            else if (menuItemType == MenuItemType.LogOff && !menuItems.ContainsKey(MenuItemType.LogOff))
            {
                menuItemType = MenuItemType.Login;
            }
            // A type with no entry leaves selectedItem null, so nothing is marked.
            menuItems.TryGetValue(menuItemType, out MasterPageItem selectedItem);
            menuList.SelectedItem = selectedItem;
        }

        private void AddMenuItem(MenuItemType menuItemType, string titleKey, Type targetType)
        {
            // The title is localized by key; a key with no text in the resources shows as the key
            // itself.
            menuItems.Add(menuItemType, new MasterPageItem { Title = L10n.Localize(titleKey), TargetType = targetType });
        }

        private void MenuList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (MasterPageItem)e.Item;
            // LoginPage is the only page that needs an argument; opened from Log off, its
            // constructor ends the session.
            Page page = item.TargetType == typeof(LoginPage)
                ? new LoginPage(Application.Current)
                : (Page)Activator.CreateInstance(item.TargetType);

            Detail = new NavigationPage(page);
            // The argument is evaluated before ResetMenu replaces the dictionary, so the tapped
            // item is found by reference among the old entries. The new page is already built by
            // then, so a LoginPage that ended the session makes this rebuild produce the
            // logged-out menu.
            ResetMenu(menuItems.First(m => m.Value == item).Key);
            // Closes the menu drawer so the new detail is visible.
            IsPresented = false;
        }
    }
}
