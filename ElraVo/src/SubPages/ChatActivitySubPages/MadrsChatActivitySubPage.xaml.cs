/*
 * Shows one item of a multi-step rating questionnaire: its title, text, a counter, a background
 * and seven numbered checkboxes with tappable spacer areas. Picking a value, by button or by
 * tapping a spacer, stores it in the shared result at this question's index. The page then either
 * opens a new page for the next index, passing the same questions, backgrounds, result and start
 * time, or, on the last question, records the elapsed seconds, responds with the result and
 * dismisses every page of this type. A flag ignores further picks until navigation finishes.
 */
using ElraVo.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Svg.Forms;
using ElraVo.Views;
using CheckBox = ElraVo.Views.CheckBox;

namespace ElraVo.SubPages.ChatActivitySubPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MadrsChatActivitySubPage
    {
        #region Fields

        readonly IList<MadrsQuestionBackgroundModel> questionBackgrounds;
        /// <summary>
        /// Four response labels describe the even values; with the inclusive loops below,
        /// AnswerValuesNumber yields seven values, 0 through 6.
        /// </summary>
        const int AnswersNumber = 4;
        const int AnswerValuesNumber = 6;
        bool wasAnswerClicked;

        #endregion

        #region Properties

        readonly MadrsQuestionBackgroundModel questionBackground;
        int QuestionNumber { get; }
        IList<MadrsQuestionTextModel> Questions { get; }
        int? CheckValue { get; set; }
        MadrsResultModel Result { get; }
        readonly DateTimeOffset startTime;

        #endregion

        #region Constructors

        public MadrsChatActivitySubPage(IList<MadrsQuestionTextModel> questions, IList<MadrsQuestionBackgroundModel> questionBackgrounds, MadrsResultModel result, int questionNumber, DateTimeOffset startTime)
        {
            InitializeComponent();

            ShowToolbarBackButton = true;
            ShowToolbarStimulationButton = false;

            this.questionBackgrounds = questionBackgrounds;
            // The list must hold an entry at questionNumber or this throws, but the entry itself
            // may be null.
            this.questionBackground = this.questionBackgrounds[questionNumber];
            this.Questions = questions;
            this.QuestionNumber = questionNumber;
            this.Result = result;
            this.startTime = startTime;

            SetupQuestionAndAnswers();
        }

        #endregion

        #region Private Methods
        void SetupQuestionAndAnswers()
        {
            // Falls back to the app's FlowGreenLightColor resource when there is no background or
            // no color.
            BackgroundImage.BackgroundColor = questionBackground?.Color != null ? Color.FromHex(questionBackground.Color) : (Color)Application.Current.Resources["FlowGreenLightColor"];
            BackgroundImage.Source = questionBackground?.BackgroundUrl;

            InformationText.Text = Questions[QuestionNumber].Text;

            var tap = new TapGestureRecognizer();
            tap.Tapped += OnTapGestureRecognizerTapped;

            // The XAML must define CheckBox0..CheckBox6 and Space0..Space6; each spacer's ClassId
            // holds its value for the tap handler.
            for (int i = 0; i <= AnswerValuesNumber; i++)
            {
                var chkbox = (CheckBox)FindByName("CheckBox" + i);
                chkbox.Value = i;
                chkbox.Button.Text = i.ToString();
                chkbox.Button.Clicked += HandleIsCheckedChanged;
                chkbox.IsChecked = false;

                var spcbox = (StackLayout)FindByName("Space" + i);
                // Clearing first keeps a spacer from holding more than one tap recognizer.
                spcbox.GestureRecognizers.Clear();
                spcbox.GestureRecognizers.Add(tap);
                spcbox.ClassId = i.ToString();
            }

            CheckIfQuestionWasAnswered();

            for (int i = 0; i < AnswersNumber; i++)
            {
                // For i = 0..3 this fills Answer0, Answer2, Answer4 and Answer6; null Responses
                // leaves the labels empty.
                var mylabel = (Label)FindByName("Answer" + (i * 2).ToString());
                mylabel.Text = Questions[QuestionNumber].Responses?[i].Text;
            }

            TitleLabel.Text = Questions[QuestionNumber].Title;

            // For index 0 this shows "1 / 9".
            QuestionNumberLabel.Text = $"{QuestionNumber + 1} / 9";
        }

        void CheckIfQuestionWasAnswered() {
            if(Result.Scores[QuestionNumber].HasValue) {
                this.CheckValue = Result.Scores[QuestionNumber];
                // A stored score outside 0..6 finds no checkbox.
                var chkbox = (CheckBox)FindByName("CheckBox" + CheckValue);
                chkbox.IsChecked = true;
            }
        }

        void HandleIsCheckedChanged(object sender, EventArgs e)
        {
            if (!wasAnswerClicked) {
                wasAnswerClicked = true;
                // The sender is the button inside the custom checkbox, so its parent is the
                // checkbox.
                var chkBox = (CheckBox)((Button)sender).Parent;
                ValidateUserInput(chkBox);
                GoToNextQuestion();
            }
        }

        private void ValidateUserInput(CheckBox clickedCheckBox)
        {
            // An unchecked box leaves the other boxes as they are, and CheckValue keeps its
            // earlier value, possibly one restored from Result.
            if (clickedCheckBox.IsChecked)
            {
                for (int i = 0; i <= AnswerValuesNumber; i++)
                {
                    var chkbox = (CheckBox)FindByName("CheckBox" + i);
                    if (chkbox != clickedCheckBox)
                        chkbox.IsChecked = false;
                }

                this.CheckValue = clickedCheckBox.Value;
            }
        }

        async void GoToNextQuestion()
        {
            if (ParentContainer == null) return;

            // Stores CheckValue, which may be null, at this question's index.
            Result.Scores[QuestionNumber] = CheckValue;

            if (QuestionNumber == Questions.Count-1)
            {
                // Truncates toward zero, so 95.7 seconds becomes 95.
                Result.SecondsSpent = (int)(DateTimeOffset.Now - startTime).TotalSeconds;

                Respond(Result);
                await ParentContainer.DismissPageTypes(new Type[] { typeof(MadrsChatActivitySubPage) }, SubPageTransition.SlideHorizontal);
            }
            else
            {
                // Each page shares the same Result instance, so scores from earlier questions
                // carry forward.
                var page = new MadrsChatActivitySubPage(Questions, questionBackgrounds, Result, QuestionNumber + 1, startTime);
                await PresentActivitySubPage(page);
            }

            // Cleared only after the awaited navigation, so taps during the transition are
            // ignored.
            wasAnswerClicked = false;
        }

        void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            if (!wasAnswerClicked)
            {
                wasAnswerClicked = true;

                var stackLayer = (StackLayout)sender;
                // ClassId was set to the spacer's value during setup, so "3" selects CheckBox3.
                var viewType = Convert.ToInt16(stackLayer.ClassId);

                var chkbox = (CheckBox)FindByName("CheckBox" + viewType);
                chkbox.IsChecked = true;

                ValidateUserInput(chkbox);
                GoToNextQuestion();
            }
        }

        #endregion
    }
}
