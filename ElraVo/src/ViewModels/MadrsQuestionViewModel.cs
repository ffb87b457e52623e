/*
 * Holds the fixed list of nine questionnaire screens. Each screen pairs a localized heading,
 * subheading and description with a background color and exactly four localized answer strings.
 * The whole set lives in one static list that is built once, when the type is first used, so every
 * consumer reads the same instances in the same order. No score or id is stored with an answer, so
 * its position inside Answers is the only thing that tells it apart from the others.
 */
using System.Collections.Generic;
using ElraVo.Localization;
using ElraVo.Utils;
using Xamarin.Forms;

namespace ElraVo.ViewModels
{
    /// <summary>
    /// Plain data holder with settable properties and no change notification, so a value changed
    /// after a view has bound to it is not pushed to that view.
    /// </summary>
    public class MadrsQuestionViewModel
    {
        /// <summary>
        /// Backing fields start as empty strings, so an instance created without an initializer
        /// returns "" rather than null from the three text properties.
        /// </summary>
        string heading = "";
        string subHeading = "";
        string description = "";

        #region Properties

        /// <summary>
        /// Has no backing field or default of its own; each entry in Questions sets it from a
        /// six-digit hex string parsed by Color.FromHex.
        /// </summary>
        public Color BackgroundColor { get; set; }

        /// <summary>
        /// The accessors only pass values through to the field, so assigning null stores null and
        /// replaces the empty-string default.
        /// </summary>
        public string Heading { get => heading; set => heading = value; }

        public string SubHeading { get => subHeading; set => subHeading = value; }

        public string Description { get => description; set => description = value; }

        /// <summary>
        /// Each instance starts with its own new empty list, so two instances share an answer list
        /// only if a caller assigns the same list to both.
        /// </summary>
        public List<string> Answers { get; set; } = new List<string>();

        #endregion
        /// <summary>
        /// Exists for the object initializers below and leaves every property at its default.
        /// </summary>
        public MadrsQuestionViewModel()
        {
        }

        /// <summary>
        /// Built once by the static initializer, and each Lang property is read only at that moment
        /// with its result stored in the entry, so later changes to what Lang returns do not reach
        /// these entries. readonly only stops the field from being reassigned, so callers can still
        /// add, remove or edit entries, and every other reader sees the change.
        /// </summary>
        public static readonly List<MadrsQuestionViewModel> Questions =
            new List<MadrsQuestionViewModel>() {
            new MadrsQuestionViewModel()
                    {
                        // Every entry has the same shape: title, subtitle and text from the
                        // matching numbered Lang keys, a hex background color, and four answers in
                        // Answer1 to Answer4 order. The seventh entry differs in one way: its
                        // Description is an empty string instead of a Lang text, so a view that
                        // shows Description gets nothing for that question.
                        Heading = Lang.MadrsQuestion1_Title,
                        SubHeading = Lang.MadrsQuestion1_SubTitle,
                        Description = Lang.MadrsQuestion1_Text,
                        BackgroundColor = Color.FromHex("36856B"),
                        Answers = new List<string>()
                        {
                            Lang.MadrsQuestion1_Answer1,
                            Lang.MadrsQuestion1_Answer2,
                            Lang.MadrsQuestion1_Answer3,
                            Lang.MadrsQuestion1_Answer4
                        },
                    },
            new MadrsQuestionViewModel()
                    {
                        Heading = Lang.MadrsQuestion2_Title,
                        SubHeading = Lang.MadrsQuestion2_SubTitle,
                        Description = Lang.MadrsQuestion2_Text,
                        BackgroundColor = Color.FromHex("458B8B"),
                        Answers = new List<string>()
                        {
                            Lang.MadrsQuestion2_Answer1,
                            Lang.MadrsQuestion2_Answer2,
                            Lang.MadrsQuestion2_Answer3,
                            Lang.MadrsQuestion2_Answer4
                        },
                    },
            new MadrsQuestionViewModel()
                    {
                        Heading = Lang.MadrsQuestion3_Title,
                        SubHeading = Lang.MadrsQuestion3_SubTitle,
                        Description = Lang.MadrsQuestion3_Text,
                        BackgroundColor = Color.FromHex("2B4659"),
                        Answers = new List<string>()
                        {
                            Lang.MadrsQuestion3_Answer1,
                            Lang.MadrsQuestion3_Answer2,
                            Lang.MadrsQuestion3_Answer3,
                            Lang.MadrsQuestion3_Answer4
                        },
                    },
            new MadrsQuestionViewModel()
                    {
                        Heading = Lang.MadrsQuestion4_Title,
                        SubHeading = Lang.MadrsQuestion4_SubTitle,
                        Description = Lang.MadrsQuestion4_Text,
                        BackgroundColor = Color.FromHex("CA772B"),
                        Answers = new List<string>()
                        {
                            Lang.MadrsQuestion4_Answer1,
                            Lang.MadrsQuestion4_Answer2,
                            Lang.MadrsQuestion4_Answer3,
                            Lang.MadrsQuestion4_Answer4
                        },
                    },
            new MadrsQuestionViewModel()
                    {
                        Heading = Lang.MadrsQuestion5_Title,
                        SubHeading = Lang.MadrsQuestion5_SubTitle,
                        Description = Lang.MadrsQuestion5_Text,
                        BackgroundColor = Color.FromHex("574B77"),
                        Answers = new List<string>()
                        {
                            Lang.MadrsQuestion5_Answer1,
                            Lang.MadrsQuestion5_Answer2,
                            Lang.MadrsQuestion5_Answer3,
                            Lang.MadrsQuestion5_Answer4
                        },
                    },
            new MadrsQuestionViewModel()
                    {
                        Heading = Lang.MadrsQuestion6_Title,
                        SubHeading = Lang.MadrsQuestion6_SubTitle,
                        Description = Lang.MadrsQuestion6_Text,
                        BackgroundColor = Color.FromHex("793D65"),
                        Answers = new List<string>()
                        {
                            Lang.MadrsQuestion6_Answer1,
                            Lang.MadrsQuestion6_Answer2,
                            Lang.MadrsQuestion6_Answer3,
                            Lang.MadrsQuestion6_Answer4
                        },
                    },
            new MadrsQuestionViewModel()
                    {
                        Heading = Lang.MadrsQuestion7_Title,
                        SubHeading = Lang.MadrsQuestion7_SubTitle,
                        Description = "",
                        BackgroundColor = Color.FromHex("D3675D"),
                        Answers = new List<string>()
                        {
                            Lang.MadrsQuestion7_Answer1,
                            Lang.MadrsQuestion7_Answer2,
                            Lang.MadrsQuestion7_Answer3,
                            Lang.MadrsQuestion7_Answer4
                        },
                    },
            new MadrsQuestionViewModel()
                    {
                        Heading = Lang.MadrsQuestion8_Title,
                        SubHeading = Lang.MadrsQuestion8_SubTitle,
                        Description = Lang.MadrsQuestion8_Text,
                        BackgroundColor = Color.FromHex("34789F"),
                        Answers = new List<string>()
                        {
                            Lang.MadrsQuestion8_Answer1,
                            Lang.MadrsQuestion8_Answer2,
                            Lang.MadrsQuestion8_Answer3,
                            Lang.MadrsQuestion8_Answer4
                        },
                    },
            new MadrsQuestionViewModel()
                    {
                        Heading = Lang.MadrsQuestion9_Title,
                        SubHeading = Lang.MadrsQuestion9_SubTitle,
                        Description = Lang.MadrsQuestion9_Text,
                        BackgroundColor = Color.FromHex("CAA02B"),
                        Answers = new List<string>()
                        {
                            Lang.MadrsQuestion9_Answer1,
                            Lang.MadrsQuestion9_Answer2,
                            Lang.MadrsQuestion9_Answer3,
                            Lang.MadrsQuestion9_Answer4
                        },
                    },
            };
    }
}
