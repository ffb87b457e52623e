using FFImageLoading.Forms;
using ElraVo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Licensing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeadsetAccountSubPage : BaseSubPage
    {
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
            var memberTemplateLoader = new MemberTemplateLoader { root = this };
            var memberTemplate = new DataTemplate(memberTemplateLoader.LoadDataTemplate);
            memberTemplateLoader.parentValues = new object[] { memberTemplate, MembersList, membersLayout, MembersFrame, contentLayout, scrollView, this };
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
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private T StaticResource<T>(string key)
        {
            // Page resources win over application resources with the same key; a key missing from
            // both makes the application dictionary lookup throw.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                // A stored value of another type throws InvalidCastException here.
                return (T)value;
            }

            return (T)Application.Current.Resources[key];
        }
    }
}
