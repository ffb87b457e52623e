/*
 * Builds a bulleted list inside a Grid, giving each element its own auto-height row with a bullet
 * label in column 0 and the text in column 1. Labels take their style from the application
 * resource named by TextStyle, and changing TextStyle later restyles every child.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BulletList : Grid
    {
        private List<string> elements = new List<string>();
        private string textStyle = "TextLabelBlack";

        public BulletList()
        {
            InitializeComponent();
        }

        public List<string> Elements
        {
            set {
                elements = value; 
                // Each element of the assigned list appends a row, and rows from an earlier
                // assignment are kept. Changing the list afterwards adds no rows.
                foreach (var element in elements)
                {
                AddElement(element);
                }
            }
            get {
                return elements;
            }
        }

        public string TextStyle
        {
            set {
                textStyle = value; 
                // A new style applies to the labels already present. Labels added later pick up
                // the current textStyle in AddElement.
                SetStyle(textStyle);
                }
            get {
                return textStyle;
                }
        }

        private void AddElement(string element)
        {
            RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            // RowDefinitions.Count - 1 is the row just added; for example, the third element goes
            // into row 2.
            Children.Add(new Label { Text = "•", Style = Application.Current.Resources[textStyle] as Style, VerticalTextAlignment = TextAlignment.Start, HorizontalTextAlignment = TextAlignment.Center }, 0, RowDefinitions.Count - 1);
            Children.Add(new Label { Text = element, Style = Application.Current.Resources[textStyle] as Style, VerticalTextAlignment = TextAlignment.Start }, 1, RowDefinitions.Count - 1);

        }

        private void SetStyle(string textStyle)
        {
            foreach (View child in Children)
            {
                // The cast with "as" leaves the style null when the resource is not a Style.
                child.Style = Application.Current.Resources[textStyle] as Style;

            }
        }
    }
}
