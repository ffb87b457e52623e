/*
 * Builds and fills a settings sub-page for the caller's headset license, with sections for the
 * activation code, the plan, the seat members and ordering pads. InitializeComponent builds the
 * whole view tree in code and keeps in fields the controls that later refreshes change.
 * OnAppearing calls ReloadLicense, which hands three callbacks to the license cacher: one for
 * cached data, one for fresh data with an update flag, and one for errors. Each success path ends
 * in RefreshLicenseUi, which stores the model in mainLicense and then redraws each section; each
 * section checks ownership against the member list. The member, add-member and payment actions
 * either open other sub-pages or call the API, then reload the license and show a toast.
 */
using ElraVo.Api;
using ElraVo.Api.V2;
using ElraVo.Localization;
using ElraVo.Models;
using ElraVo.Utils;
using ElraVo.ViewModels;
using ElraVo.Views;
using FFImageLoading.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Licensing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeadsetAccountSubPage : BaseSubPage
    {
        /// <summary>
        /// Last model passed to RefreshLicenseUi. It is null until the first load, so every reader
        /// uses null-conditional access.
        /// </summary>
        private ElraVo.Api.V2.MainLicenseResponseModel mainLicense = null;
        private const int TOAST_DELAY = 500; // This is to make sure that all modal pages have finished closing before the toast shows.

        /// <summary>
        /// Built in InitializeComponent and shown or hidden by the Show methods on every refresh.
        /// </summary>
        private Frame SubscriptionPausedFrame, TooManyMembersFrame, ActivationCodeFrame, PlanFrame, MembersFrame, OrderPadsFrame;
        private Label ActivationCodeLabel, PlanLabel, ManagePaymentMethodLabel;
        private StackLayout MembersList;
        private LargeButton AddMemberButton;

        public HeadsetAccountSubPage()
        {
            // The view tree and the control fields must exist before OnAppearing, because the
            // refresh methods assign to them without null checks.
            InitializeComponent();

            Title = Lang.Settings_HeadsetAccountHeader;
            ShowToolbarBackButton = true;
        }

        public override void OnAppearing()
        {
            // Reloads on every appearance, so the page also refreshes when it becomes visible
            // again.
            ReloadLicense();
        }

        void ReloadLicense()
        {
            // The cached model is drawn as soon as it is available. The fresh one goes through
            // LicenseLoaded's checks, and failures go to LicenseLoadError.
            App.AppManager.UserManager.MainLicenseResponseCacher.LoadResponse(CachedLicenseLoaded, LicenseLoaded, LicenseLoadError);
        }
        void CachedLicenseLoaded(MainLicenseResponseModel responseModel)
        {
            // Draws the cached model straight away, without the missing-key check that
            // LicenseLoaded makes.
            RefreshLicenseUi(responseModel);
        }
        async void LicenseLoaded(MainLicenseResponseModel responseModel, bool? isUpdated)
        {
            // A fresh response with no license key replaces this page with
            // InactiveHeadsetAccountSubPage. The new page is presented first and this one is
            // removed afterwards, with no transition.
            if (responseModel.License?.Key == null)
            {
                // A page that has already left its container has nothing to swap, so it returns.
                if (ParentContainer == null) return;
                await ParentContainer.PresentSubPage(new InactiveHeadsetAccountSubPage(), SubPageTransition.None);
                ParentContainer.RemoveSubPage(this);
                return;
            }

            // Only an explicit false skips the redraw; a null or true flag redraws.
            if (isUpdated == false)
            {
                // We don't need to process the data again if it's the same data that we loaded earlier
                return;
            }

            RefreshLicenseUi(responseModel);
        }
        async void LicenseLoadError(ApiClientException exception)
        {
            // The alert is awaited before the page slides away, so the error shows first.
            await Alert.ShowFromException(exception);
            await Dismiss(SubPageTransition.SlideHorizontal);
        }
        void RefreshLicenseUi(MainLicenseResponseModel responseModel)
        {
            // This must be assigned first, because every Show method and IsLicenseOwner read
            // mainLicense.
            this.mainLicense = responseModel;
            ShowActivationCode();
            ShowPlan();
            ShowMembers();
            ShowOrderPadsFrame();
        }
        void ShowActivationCode()
        {
            // For non-owners the frame is hidden and the label keeps its old text. For owners the
            // key is shown upper-cased, or null when there is no key.
            ActivationCodeFrame.IsVisible = IsLicenseOwner();
            if (!IsLicenseOwner()) return;

            ActivationCodeLabel.Text = mainLicense?.License?.Key?.ToUpper();
        }
        void ShowPlan()
        {
            PlanFrame.IsVisible = IsLicenseOwner();
            if (!IsLicenseOwner()) return;

            // Only the first plan error is checked. A "payment-failed" code shows the paused
            // banner and greys the plan text.
            if (mainLicense?.License?.Plan?.Errors?.FirstOrDefault()?.Code == "payment-failed")
            {
                SubscriptionPausedFrame.IsVisible = true;
                PlanLabel.TextColor = (Color)Application.Current.Resources["TwilightGreyColor"];
            }
            else
            {
                // Resets the banner and colour, because a later refresh may follow one that showed
                // the paused state.
                SubscriptionPausedFrame.IsVisible = false;
                PlanLabel.TextColor = (Color)Application.Current.Resources["FlowDefaultDarkTextColor"];
            }

            // The three text cases are tried in order: plan managed by someone else, then
            // subscription, then any other plan. Only the subscription case shows the payment
            // link.
            if (mainLicense?.License?.Plan?.ManagedByOther == true)
            {
                var managedBy = mainLicense?.License?.Plan?.ManagedBy ?? "";
                PlanLabel.Text = string.Format(Lang.HeadsetAccountPage_RentalPlanManagedByOther, managedBy);
                ManagePaymentMethodLabel.IsVisible = false;
            }
            else if (mainLicense?.License?.Plan?.IsSubscription == true)
            {
                var name = mainLicense.License?.Plan?.Name ?? "";
                // The amount is formatted with two decimals, so 9.5 becomes "9.50". When Payment
                // or Next is missing, the whole chain is null and "" is used instead.
                var amount = mainLicense.License?.Plan?.Payment?.Next?.Amount.ToString("0.00") ?? "";
                var currency = mainLicense.License?.Plan?.Payment?.Next?.Currency ?? "";
                var dueDate = mainLicense.License?.Plan?.Payment?.Next?.LocalDateTime.ToString("MMM d") ?? "";
                PlanLabel.Text = name + Environment.NewLine + string.Format(Lang.HeadsetAccountPage_RentalPlanCharge, amount, currency, dueDate);
                ManagePaymentMethodLabel.IsVisible = true;
            }
            else
            {
                var name = mainLicense?.License?.Plan?.Name ?? "";
                // The next date is appended on its own line only when it is present; otherwise the
                // label holds just the plan name.
                var dueDate = mainLicense?.License?.Plan?.Payment?.Next?.LocalDateTime.ToString("d MMM yyyy") ?? "";
                PlanLabel.Text = name;
                if (dueDate.HasValue()) PlanLabel.Text += Environment.NewLine + dueDate;
                ManagePaymentMethodLabel.IsVisible = false;
            }

            // The wording depends only on HasOtherPlans and is set even while the label is hidden.
            ManagePaymentMethodLabel.Text = mainLicense?.License?.Plan?.HasOtherPlans == true
                ? Lang.HeadsetAccountPage_ManageMultiplePaymentMethods
                : Lang.HeadsetAccountPage_ManageOnePaymentMethod;
        }
        void ShowMembers()
        {
            // Builds a new list of row view models on each refresh, so handlers are attached to
            // fresh objects.
            var memberModels = new List<LicenseMemberViewModel>();
            foreach (var memberModel in mainLicense?.Seats?.Members
                ?? new List<SeatMemberModel>()
            )
            {
                var viewModel = LicenseMemberViewModel.AttemptCreate(memberModel);
                // AttemptCreate can refuse a member; that member gets no row.
                if (viewModel == null) continue;
                viewModel.ResendInvite += LicenseMember_ResendInvite;
                viewModel.RemoveMember += LicenseMember_RemoveMember;
                
                memberModels.Add(viewModel);
            }

            // A missing count is read as 0. For an owner, 2 adds a "2 available" row and shows the
            // button; -1 shows the too-many-members warning with no add row; 0 shows neither.
            var numAvailableSeats = mainLicense?.Seats?.NumAvailable ?? 0;
            if (IsLicenseOwner() && numAvailableSeats > 0)
            {
                var itemModel = new LicenseMemberViewModel()
                {
                    Title = string.Format(Lang.HeadsetAccountPage_SeatsAvailable, numAvailableSeats),
                    Description = Lang.HeadsetAccountPage_AddMembers,
                    Icon = "resource://ElraVo.Resources.circle_with_add_icon.svg"
                };
                itemModel.ItemTapped += AvailableItems_Tapped;
                memberModels.Add(itemModel);
            }
            else
            {
                // With no trailing add row, the last member row loses its divider so the list does
                // not end with a line.
                var lastModel = memberModels.LastOrDefault();
                if (lastModel != null) lastModel.IsDividerVisible = false;
            }
            TooManyMembersFrame.IsVisible = IsLicenseOwner() && numAvailableSeats < 0;
            AddMemberButton.IsVisible = IsLicenseOwner() && numAvailableSeats > 0;

            // Replaces every row; each item is drawn through LoadDataTemplate.
            BindableLayout.SetItemsSource(MembersList, memberModels);
        }
        void ShowOrderPadsFrame()
        {
            // Shown to non-owners, or to owners whose plan is explicitly not a subscription. An
            // owner whose IsSubscription is null does not see it.
            OrderPadsFrame.IsVisible = mainLicense?.License?.Plan?.IsSubscription == false || !IsLicenseOwner();
        }

        bool IsLicenseOwner()
        {
            // The caller counts as owner only when their own seat entry has type "owner". It is
            // false when no license or members are loaded.
            return
                mainLicense?.Seats?.Members?.Any(
                    (member) => member?.IsCaller == true && member?.Type == "owner"
                ) ?? false;
        }
        string GetLicenseOwnerEmail()
        {
            // Email of the first "owner" entry, whether or not it is the caller, or "" when there
            // is none. It is passed to the removal page.
            return mainLicense?.Seats?.Members?.FirstOrDefault((member) => member?.Type == "owner")?.Email ?? "";
        }

        private async void ManagePaymentMethodLabel_Tapped(object sender, EventArgs e)
        {
            if (ParentContainer == null) return;

            // Does nothing when the plan has no shop link.
            var url = mainLicense?.License?.Plan?.ShopLink;
            if (url.HasValue() == false) return;

            // The shop link opens in the browser through ExitWarning.ExecuteWithExitWarning.
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url), false, true);
        }
        private async void LicenseMember_ResendInvite(SeatMemberModel member)
        {
            try
            {
                // A null email becomes "" and is sent to the API anyway.
                var email = member.Email?.Trim() ?? "";
                await App.AppManager.MainApiClient.InviteLicenseMember(email);
                // The toast is not awaited and has no delay, because no modal page is closing
                // here. The reload starts at once.
                ShowToast(Lang.HeadsetAccountPage_InviteSentToast);
                ReloadLicense();
            }
            catch (ApiClientException exception)
            {
                // Only ApiClientException is caught and shown as an alert.
                await Alert.ShowFromException(exception);
            }
        }
        private void LicenseMember_RemoveMember(SeatMemberModel member)
        {
            // The removal page gets the member and the owner's email. When it reports a removal,
            // the toast waits TOAST_DELAY and the license reloads.
            var subPage = new RemoveHeadsetAccountMemberSubPage(member, GetLicenseOwnerEmail());
            subPage.MemberRemoved += delegate
            {
                ShowToast(Lang.HeadsetAccountPage_MemberRemovedToast, TOAST_DELAY);
                ReloadLicense();
            };
            ParentContainer?.PresentSubPage(subPage, SubPageTransition.SlideHorizontal);
        }
        private void AvailableItems_Tapped()
        {
            // Tapping the add row runs the same flow as the add-member button.
            AddMemberButton_Clicked(this, EventArgs.Empty);
        }
        private void AddMemberButton_Clicked(object sender, EventArgs e)
        {
            // When the add page raises InviteSent, the toast waits TOAST_DELAY and the license
            // reloads.
            var subPage = new AddHeadsetAccountMemberSubPage();
            subPage.InviteSent += delegate
            {
                ShowToast(Lang.HeadsetAccountPage_InviteSentToast, TOAST_DELAY);
                ReloadLicense();
            };
            ParentContainer?.PresentSubPage(subPage, SubPageTransition.SlideHorizontal);
        }
        async Task ShowToast(string message, int delay = 0)
        {
            await Task.Delay(delay);
            // The container is checked after the delay, so a page detached during the wait shows
            // no toast.
            if (ParentContainer == null) return;

            await ParentContainer.ShowToast(new ToastView { Text = message }, 3000);
        }
        private async void OrderPadsLabel_Tapped(object sender, EventArgs e)
        {
            if (ParentContainer == null) return;

            // Appends fixed tracking query parameters to the localized pads website address.
            var url = Lang.WebsitePadsUrl + "/?utm_source=flow_app&utm_medium=app&utm_campaign=App_HeadsetAccountPage";
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url), false, true);
        }

        /// <summary>
        /// Sections are stacked in a scroll view in this order: paused banner, too-many-members
        /// banner, activation code, plan, members, order pads, support. The fields assigned here
        /// are the ones the refresh methods show, hide or fill.
        /// </summary>
        private void InitializeComponent()
        {
            var scrollView = new ScrollView();
            var contentLayout = new StackLayout { Margin = new Thickness(20, 15, 20, 30) };

            BackgroundColor = StaticResource<Color>("DefaultBackgroundColorDark");

            SubscriptionPausedFrame = new Frame
            {
                Margin = new Thickness(0, 30, 0, 0),
                IsVisible = false,
                Padding = new Thickness(20),
                HasShadow = false,
                CornerRadius = 12,
                BackgroundColor = StaticResource<Color>("ErrorFrameBackground"),
                Content = new StackLayout
                {
                    Children =
                    {
                        new Label
                        {
                            Text = TranslateText("HeadsetAccountPage_SubscriptionPausedTitle"),
                            Style = StaticResource<Style>("TextLabelBlackBold")
                        },
                        new Label
                        {
                            Margin = new Thickness(0, 10, 0, 0),
                            Text = TranslateText("HeadsetAccountPage_SubscriptionPausedDescription1"),
                            Style = StaticResource<Style>("TextLabelBlack")
                        },
                        new Label
                        {
                            Margin = new Thickness(0, 10, 0, 0),
                            Text = TranslateText("HeadsetAccountPage_SubscriptionPausedDescription2"),
                            Style = StaticResource<Style>("TextLabelBlack")
                        }
                    }
                }
            };
            contentLayout.Children.Add(SubscriptionPausedFrame);

            TooManyMembersFrame = new Frame
            {
                Margin = new Thickness(0, 30, 0, 0),
                IsVisible = false,
                Padding = new Thickness(20),
                HasShadow = false,
                CornerRadius = 12,
                BackgroundColor = StaticResource<Color>("ErrorFrameBackground"),
                Content = new StackLayout
                {
                    Children =
                    {
                        new Label
                        {
                            Text = TranslateText("HeadsetAccountPage_TooManyMembers1"),
                            Style = StaticResource<Style>("TextLabelBlack")
                        },
                        new Label
                        {
                            Margin = new Thickness(0, 10, 0, 0),
                            Text = TranslateText("HeadsetAccountPage_TooManyMembers2"),
                            Style = StaticResource<Style>("TextLabelBlack")
                        },
                        new Label
                        {
                            Margin = new Thickness(0, 10, 0, 0),
                            Text = TranslateText("HeadsetAccountPage_TooManyMembers3"),
                            Style = StaticResource<Style>("TextLabelBlack")
                        }
                    }
                }
            };
            contentLayout.Children.Add(TooManyMembersFrame);

            ActivationCodeLabel = new Label
            {
                Margin = new Thickness(20, 10, 20, 0),
                Style = StaticResource<Style>("TextLabelBlack")
            };
            ActivationCodeFrame = new Frame
            {
                Margin = new Thickness(0, 15, 0, 0),
                Padding = new Thickness(0),
                CornerRadius = 12,
                HasShadow = false,
                BackgroundColor = Color.White,
                Content = new StackLayout
                {
                    Margin = new Thickness(0, 20, 0, 20),
                    Children =
                    {
                        new Label
                        {
                            Margin = new Thickness(20, 0, 20, 0),
                            Text = TranslateText("HeadsetAccountPage_ActivationCode"),
                            Style = StaticResource<Style>("TextLabelBlackBold")
                        },
                        new BoxView
                        {
                            Margin = new Thickness(0, 10, 0, 0),
                            HeightRequest = 1,
                            Color = StaticResource<Color>("DefaultBackgroundColorDark")
                        },
                        ActivationCodeLabel
                    }
                }
            };
            contentLayout.Children.Add(ActivationCodeFrame);

            PlanLabel = new Label
            {
                Margin = new Thickness(20, 10, 20, 0),
                Style = StaticResource<Style>("TextLabelBlack")
            };
            var managePaymentMethodTap = new TapGestureRecognizer();
            managePaymentMethodTap.Tapped += ManagePaymentMethodLabel_Tapped;
            ManagePaymentMethodLabel = new Label
            {
                Margin = new Thickness(20, 10, 20, 0),
                Style = StaticResource<Style>("TextLabelBlackBold"),
                TextDecorations = TextDecorations.Underline,
                TextColor = StaticResource<Color>("FlowGreenDarkColor")
            };
            ManagePaymentMethodLabel.GestureRecognizers.Add(managePaymentMethodTap);
            PlanFrame = new Frame
            {
                Margin = new Thickness(0, 15, 0, 0),
                Padding = new Thickness(0),
                CornerRadius = 12,
                HasShadow = false,
                BackgroundColor = Color.White,
                Content = new StackLayout
                {
                    Margin = new Thickness(0, 20, 0, 20),
                    Children =
                    {
                        new Label
                        {
                            Margin = new Thickness(20, 0, 20, 0),
                            Text = TranslateText("HeadsetAccountPage_Plan"),
                            Style = StaticResource<Style>("TextLabelBlackBold")
                        },
                        new BoxView
                        {
                            Margin = new Thickness(0, 10, 0, 0),
                            HeightRequest = 1,
                            Color = StaticResource<Color>("DefaultBackgroundColorDark")
                        },
                        PlanLabel,
                        ManagePaymentMethodLabel
                    }
                }
            };
            contentLayout.Children.Add(PlanFrame);

            var membersLayout = new StackLayout
            {
                Margin = new Thickness(0, 20, 0, 5),
                Spacing = 0
            };
            MembersFrame = new Frame
            {
                Margin = new Thickness(0, 15, 0, 0),
                Padding = new Thickness(0),
                CornerRadius = 12,
                HasShadow = false
            };
            membersLayout.Children.Add(new Label
            {
                Margin = new Thickness(20, 0, 20, 0),
                Text = TranslateText("HeadsetAccountPage_PlanMembers"),
                Style = StaticResource<Style>("TextLabelBlackBold")
            });
            membersLayout.Children.Add(new BoxView
            {
                Margin = new Thickness(0, 20, 0, 0),
                HeightRequest = 1,
                Color = StaticResource<Color>("DefaultBackgroundColorDark")
            });
            MembersList = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                Spacing = 0
            };
            var memberTemplate = new DataTemplate(LoadDataTemplate);
            BindableLayout.SetItemTemplate(MembersList, memberTemplate);
            membersLayout.Children.Add(MembersList);
            AddMemberButton = new LargeButton
            {
                Margin = new Thickness(18, 20, 18, 15),
                IsExtraLarge = true,
                Text = TranslateText("HeadsetAccountPage_AddMemberButton"),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.Fill
            };
            AddMemberButton.Clicked += AddMemberButton_Clicked;
            membersLayout.Children.Add(AddMemberButton);
            MembersFrame.Content = membersLayout;
            contentLayout.Children.Add(MembersFrame);

            var orderPadsTap = new TapGestureRecognizer();
            orderPadsTap.Tapped += OrderPadsLabel_Tapped;
            var orderPadsLinkLabel = new Label
            {
                Margin = new Thickness(0, 10, 0, 0),
                VerticalOptions = LayoutOptions.EndAndExpand,
                Text = TranslateText("HeadsetAccountPage_OrderPadsLink"),
                Style = StaticResource<Style>("TextLabelBlackBold"),
                TextColor = StaticResource<Color>("FlowGreenDarkColor")
            };
            orderPadsLinkLabel.GestureRecognizers.Add(orderPadsTap);
            OrderPadsFrame = new Frame
            {
                Padding = new Thickness(0, 15, 0, 0),
                HasShadow = false,
                BackgroundColor = StaticResource<Color>("DefaultBackgroundColorDark"),
                Content = new Frame
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(0),
                    HasShadow = false,
                    IsClippedToBounds = true,
                    CornerRadius = 12,
                    Content = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                Padding = new Thickness(20, 20, 0, 20),
                                Children =
                                {
                                    new Label
                                    {
                                        Text = TranslateText("HeadsetAccountPage_OrderPadsTitle"),
                                        Style = StaticResource<Style>("TextLabelBlackBold")
                                    },
                                    new Label
                                    {
                                        Text = TranslateText("HeadsetAccountPage_OrderPadsDescription"),
                                        Style = StaticResource<Style>("TextLabelBlack")
                                    },
                                    orderPadsLinkLabel
                                }
                            },
                            new CachedImage
                            {
                                Margin = new Thickness(0, -75, -70, -85),
                                HorizontalOptions = LayoutOptions.End,
                                WidthRequest = 200,
                                Aspect = Aspect.AspectFit,
                                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://ElraVo.Resources.pad_box_masked.png")
                            }
                        }
                    }
                }
            };
            contentLayout.Children.Add(OrderPadsFrame);

            contentLayout.Children.Add(new Frame
            {
                Margin = new Thickness(0, 15, 0, 50),
                BackgroundColor = Color.White,
                HasShadow = false,
                Padding = new Thickness(0),
                CornerRadius = 12,
                Content = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(20),
                    Spacing = 0,
                    Children =
                    {
                        new Label
                        {
                            Text = TranslateText("ActivateHeadsetPage_TroubleCodeHeading"),
                            Style = StaticResource<Style>("TextLabelBlackBold")
                        },
                        new Label
                        {
                            Text = TranslateText("ActivateHeadsetPage_ContactSupport"),
                            Style = StaticResource<Style>("TextLabelBlack"),
                            HorizontalTextAlignment = TextAlignment.Start
                        }
                    }
                }
            });

            scrollView.Content = contentLayout;
            Content = scrollView;
        }

        private static string TranslateText(string key)
        {
            // Resolves a localized string through TranslateExtension, passing a null service
            // provider.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private T StaticResource<T>(string key)
        {
            // Page resources are tried first, then application resources. The application indexer
            // throws KeyNotFoundException when the key is missing, and the cast throws on a wrong
            // type.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (T)value;
            }

            return (T)Application.Current.Resources[key];
        }

        private object LoadDataTemplate()
        {
            // Each member row is a grid of 4 rows (12 padding, content, 12 padding, 1 for the
            // divider) and 3 columns (70 for the icon, the rest for text, 40 for the more button).
            // Content sits in row 1.
            var layout =
                new Grid
                {
                    ColumnSpacing = 0d, RowSpacing = 0d,
                    RowDefinitions =
                    {
                        new RowDefinition
                            { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("12") },
                        new RowDefinition
                            { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                        new RowDefinition
                            { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("12") },
                        new RowDefinition
                            { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1") }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition
                            { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("70") },
                        new ColumnDefinition
                            { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                        new ColumnDefinition
                            { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("40") }
                    }
                };

            // Create Tap elements
            var itemTapGestureRecognizer = new TapGestureRecognizer();
            // A tap on the whole row runs the item's ItemTappedCommand; for the add row that leads
            // to AvailableItems_Tapped.
            itemTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding(nameof(LicenseMemberViewModel.ItemTappedCommand)));
            layout.GestureRecognizers.Add(itemTapGestureRecognizer);

            // Member icon
            var headsetPhotoImage =
                new FFImageLoading.Svg.Forms.SvgCachedImage
                {
                    HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 42d,
                    WidthRequest = 42d
                };
            Grid.SetRow(headsetPhotoImage, 1);
            Grid.SetColumn(headsetPhotoImage, 0);
            // The icon comes from the view model, as a resource SVG path for the add row.
            headsetPhotoImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty,
                new Binding(nameof(LicenseMemberViewModel.Icon)));
            
            layout.Children.Add(headsetPhotoImage);

            // Create a new stack for our content
            var
                infoGridContainer
                    =
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    };
            Grid.SetRow(infoGridContainer, 1);
            Grid.SetColumn(infoGridContainer, 1);

            var
                memberTitleLabel =
                    new Xamarin.Forms.Label
                    {
                        Margin = new Thickness(0d, 0d),
                        Style = (Style)Application.Current.Resources["TextLabelBlack"]
                    };
            memberTitleLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding(nameof(LicenseMemberViewModel.Title)));
            infoGridContainer.Children.Add(memberTitleLabel);

            var
                memberDescriptionLabel =
                    new Xamarin.Forms.Label
                    {
                        Margin = new Thickness(0d, -5d, 0d, 0d),
                        Style = (Style)Application.Current.Resources["TextLabelBlack"],
                        TextColor = (Color)Application.Current.Resources["TwilightGreyColor"]
                    };
            memberDescriptionLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding(nameof(LicenseMemberViewModel.Description)));
            infoGridContainer.Children.Add(memberDescriptionLabel);

            layout.Children.Add(infoGridContainer);

            // More Button
            string
                moreButtonUrl = "resource://ElraVo.Resources.more_icon_vertical.svg";
            var
                moreButtonImage =
                    new FFImageLoading.Svg.Forms.SvgCachedImage
                    {
                        HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center,
                        HeightRequest = 24d,
                        WidthRequest = 24d
                    };
            Grid.SetRow(moreButtonImage, 1);
            Grid.SetColumn(moreButtonImage, 2);
            // The more icon's visibility and the enabled state of the tap area over it share one
            // flag, so a hidden menu button is also disabled.
            moreButtonImage.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(nameof(LicenseMemberViewModel.IsMenuButtonVisible)));
            moreButtonImage.Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(moreButtonUrl);
            layout.Children.Add(moreButtonImage);

            // A transparent BoxView placed in the same cell as the icon receives the taps for
            // ShowMenuCommand.
            View
                moreButton =
                    new BoxView
                    {
                        BackgroundColor = Color.Transparent
                    };
            Grid.SetRow(moreButton, 1);
            Grid.SetColumn(moreButton, 2);
            moreButton.SetBinding(VisualElement.IsEnabledProperty,
                new Binding(nameof(LicenseMemberViewModel.IsMenuButtonVisible)));
            var moreButtonTapGestureRecognizer = new TapGestureRecognizer();
            moreButtonTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding(nameof(LicenseMemberViewModel.ShowMenuCommand)));
            moreButton.GestureRecognizers.Add(moreButtonTapGestureRecognizer);
            layout.Children.Add(moreButton);

            var
                footerDividerBoxView =
                    new BoxView
                    {
                        HeightRequest = 1d, Color = (Color)Application.Current.Resources["DefaultBackgroundColorDark"]
                    };
            Grid.SetRow(footerDividerBoxView, 3);
            Grid.SetColumn(footerDividerBoxView, 0);
            // The divider spans all three columns in the 1-unit bottom row. It follows
            // IsDividerVisible, which ShowMembers clears on the last member row when no add row
            // follows.
            Grid.SetColumnSpan(footerDividerBoxView, 3);
            footerDividerBoxView.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(nameof(LicenseMemberViewModel.IsDividerVisible)));
            layout.Children.Add(footerDividerBoxView);

            return layout;
        }
    }
}
