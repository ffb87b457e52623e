/*
 * Turns a seat member record into one row of a plan member list, with a title, status text, status
 * icon and an optional management menu. AttemptCreate is the factory that fills the row and keeps
 * the record. The menu command shows an action sheet on MainPage.Instance and reports the picked
 * action through ResendInvite or RemoveMember, while a plain tap only raises ItemTapped. Rows
 * built with the public constructor hold no record, so their menu can raise neither event.
 */
using System;
using System.Windows.Input;
using ElraVo.Localization;
using ElraVo.Models;
using ElraVo.Pages;
using Xamarin.Forms;

namespace ElraVo.ViewModels
{
    public class LicenseMemberViewModel
    {
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
        public ImageSource Icon { get; set; } = "";
        public ICommand ShowMenuCommand { get; set; }
        public ICommand ItemTappedCommand { get; set; }
        public bool IsDividerVisible { get; set; } = true;
        public bool IsMenuButtonVisible { get; set; }
        
        /// <summary>
        /// Set only by AttemptCreate; the menu handler checks it for null before raising events.
        /// </summary>
        private SeatMemberModel memberModel;

        public LicenseMemberViewModel()
        {
            // The menu command can run only while IsMenuButtonVisible is true; the tap command can
            // always run.
            ShowMenuCommand = new Command(() => { OnShowMenuCommand(); }, () => IsMenuButtonVisible);
            ItemTappedCommand = new Command(OnItemTappedCommand, () => true);
        }

        /// <summary>
        /// Returns null for any status other than active or pending, so callers must drop null
        /// results. For the same reason, the default switch arms below are never reached from here.
        /// </summary>
        public static LicenseMemberViewModel AttemptCreate(SeatMemberModel memberModel)
        {
            if (memberModel.Status != "active" && memberModel.Status != "pending")
            {
                return null;
            }
            
            var viewModel = new LicenseMemberViewModel
            {
                memberModel = memberModel
            };
            
            if (memberModel.IsCaller)
            {
                viewModel.Title = string.Format(Lang.HeadsetAccountPage_PlanMemberYou, memberModel.Email);
            }
            else
            {
                viewModel.Title = memberModel.Email ?? "";
            }

            // An owner gets the owner text whatever its status, and its menu stays hidden because
            // only type member shows it.
            if (memberModel.Type == "owner")
            {
                viewModel.Description = Lang.HeadsetAccountPage_PlanOwner;
            }
            else
            {
                viewModel.Description = memberModel.Status switch
                {
                    "active" => Lang.HeadsetAccountPage_PlanMember,
                    "pending" => Lang.HeadsetAccountPage_PendingInvitation,
                    _ => ""
                };
            }

            viewModel.Icon = memberModel.Status switch
            {
                "active" => "resource://ElraVo.Resources.circle_with_checkmark.svg",
                "pending" => "resource://ElraVo.Resources.circle_with_spinner.svg",
                _ => ""
            };

            viewModel.IsMenuButtonVisible = memberModel.Type == "member";
            
            return viewModel;
        }
        
        public delegate void RemoveMemberEventHandler(SeatMemberModel member);
        public delegate void ResendInviteEventHandler(SeatMemberModel member);
        public event ResendInviteEventHandler ResendInvite;
        public event RemoveMemberEventHandler RemoveMember;
        public event Action ItemTapped;

        private async System.Threading.Tasks.Task OnShowMenuCommand()
        {
            if (MainPage.Instance == null)
            {
                return;
            }

            string[] buttons;
            // Pending is checked before IsCaller, so a pending caller is offered resend and remove
            // rather than remove myself.
            if (memberModel?.Status == "pending")
            {
                buttons = new[]
                {
                    Lang.HeadsetAccountPage_ResendInviteMenuItem,
                    Lang.HeadsetAccountPage_RemoveMemberMenuItem
                };
            }
            else if (memberModel?.IsCaller ?? false)
            {
                buttons = new[]
                {
                    Lang.HeadsetAccountPage_RemoveMyselfMenuItem
                };
            }
            else
            {
                buttons = new[]
                {
                    Lang.HeadsetAccountPage_RemoveMemberMenuItem
                };
            }
            
            var action = await MainPage.Instance.DisplayActionSheet(
                Lang.HeadsetAccountPage_ManageMemberTitle, 
                Lang.HeadsetAccountPage_CancelMenuItem,
                null,
                buttons);
            
            // The picked label is compared with the localized strings, and any other result, such
            // as cancel or dismissal, raises nothing.
            if (action == Lang.HeadsetAccountPage_ResendInviteMenuItem && memberModel != null)
            {
                ResendInvite?.Invoke(memberModel);
            }
            else if (action == Lang.HeadsetAccountPage_RemoveMemberMenuItem || action == Lang.HeadsetAccountPage_RemoveMyselfMenuItem)
            {
                if (memberModel != null)
                {
                    RemoveMember?.Invoke(memberModel);
                }
            }
        }

        private void OnItemTappedCommand()
        {
            ItemTapped?.Invoke();
        }
    }
}
