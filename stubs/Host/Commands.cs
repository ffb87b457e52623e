// The start (stand-in for the phone): what a finger and the keyboard do to a shown element, as the Android renderers pass it on to Forms.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Acr.UserDialogs;
using Android.Host;
using Xamarin.Forms;

namespace ElraVo.Host
{
	/// <summary>A command that cannot be done on this screen; its message is printed.</summary>
	sealed class CommandException : Exception
	{
		public CommandException(string message) : base(message)
		{
		}
	}

	static class Commands
	{
		static VisualElement focused;

		public static bool IsInput(Item item) =>
			item.Target is InputView || item.Target is DatePicker || item.Target is TimePicker || item.Target is Slider || item.Target is Picker;

		public static void Tap(Item item)
		{
			if (item.Target is VisualElement { IsEnabled: false })
				throw new CommandException("disabled: " + item);
			var tap = TapOf((Element)item.Target) ?? throw new CommandException("nothing happens on a tap at " + item);
			tap();
		}

		/// <summary>Whether a tap on the item does something (so a button goes before a label of the same text).</summary>
		public static bool CanTap(Item item) => item.Target is Element element && TapOf(element) != null;

		// What a tap on the element does, or null: a control takes it; else a tap target that lies over it, else the
		// element's own tap recognizers, else those of what it holds, else up to what holds it: a view with recognizers,
		// the row of a list, the item of a collection.
		static Action TapOf(Element element)
		{
			switch (element) {
				case Button button:
					return () => {
						button.SendPressed();
						button.SendReleased();
						button.SendClicked();
					};
				case Switch toggle:
					return () => toggle.IsToggled = !toggle.IsToggled;
				case Xamarin.Forms.CheckBox box:
					return () => box.IsChecked = !box.IsChecked;
				case RadioButton radio:
					return () => radio.IsChecked = true;
				case InputView or DatePicker or TimePicker or Picker:
					return () => Focus((VisualElement)element);
			}
			var tapped = Screen.Cover(element) ?? Descendants(element).OfType<View>().FirstOrDefault(HasTaps);
			for (var up = element; tapped == null && up != null; up = up.Parent) {
				if (up is View view && HasTaps(view))
					tapped = view;
				else if (up is Cell cell && cell.Parent is ListView list)
					return () => {
						var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
						if (list.IsGroupingEnabled) {
							var (group, index) = rows.GetGroupAndIndexOfItem(cell.BindingContext);
							list.NotifyRowTapped(group, index, cell);
						}
						else
							list.NotifyRowTapped(rows.GetGlobalIndexOfItem(cell.BindingContext), cell);
					};
				else if (Screen.IsItem(up, out var items, out var shown) && items is SelectableItemsView selectable)
					return () => {
						if (selectable.SelectionMode == SelectionMode.Single)
							selectable.SelectedItem = shown;
						else if (selectable.SelectionMode == SelectionMode.Multiple && !selectable.SelectedItems.Remove(shown))
							selectable.SelectedItems.Add(shown);
					};
			}
			if (tapped == null)
				return null;
			return () => {
				foreach (var recognizer in tapped.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired <= 1).ToList())
					recognizer.SendTapped(tapped);
			};
		}

		static bool HasTaps(View view) =>
			view.IsEnabled && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.NumberOfTapsRequired <= 1);

		static IEnumerable<Element> Descendants(Element element) =>
			new[] { element }.Concat(((IElementController)element).LogicalChildren
				.Where(c => c is not VisualElement v || v.IsVisible).SelectMany(Descendants));

		// Typing goes into the element that has the focus, as the keyboard's text does.
		static void Focus(VisualElement element)
		{
			if (focused == element)
				return;
			focused?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
			focused = element;
			element.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
		}

		public static void Type(Item item, string text)
		{
			var element = (VisualElement)item.Target;
			if (!element.IsEnabled)
				throw new CommandException("disabled: " + item);
			Focus(element);
			var invariant = CultureInfo.InvariantCulture;
			try {
				switch (element) {
					case InputView input:
						input.Text = text;
						break;
					case DatePicker date:
						date.Date = DateTime.ParseExact(text, "yyyy-MM-dd", invariant);
						break;
					case TimePicker time:
						time.Time = TimeSpan.ParseExact(text, @"h\:mm", invariant);
						break;
					case Slider slider:
						slider.Value = double.Parse(text, invariant);
						break;
					case Picker picker:
						var index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, text, StringComparison.OrdinalIgnoreCase)));
						if (index < 0)
							throw new CommandException($"{item.Name} has no choice {text}: {string.Join(" | ", picker.Items)}");
						picker.SelectedIndex = index;
						break;
				}
			}
			catch (FormatException) {
				throw new CommandException($"{text} is no {(element is DatePicker ? "date (yyyy-mm-dd)" : element is TimePicker ? "time (hh:mm)" : "number")}");
			}
		}

		// The keyboard's return key.
		public static void Enter(Item item)
		{
			Focus((VisualElement)item.Target);
			if (item.Target is Entry entry)
				entry.SendCompleted();
			else
				((Editor)item.Target).SendCompleted();
		}

		// Presses a button of the top dialog, by its text or its number (from 1); false when no dialog is open.
		public static bool Answer(IReadOnlyList<object> dialogs, string button)
		{
			var dialog = dialogs.LastOrDefault(d => d is FormsDialog || d is OpenDialog { Buttons.Count: > 0 });
			if (dialog == null)
				return false;
			var buttons = dialog is FormsDialog forms ? forms.Buttons : ((OpenDialog)dialog).Buttons;
			var index = buttons.ToList().FindIndex(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase));
			if (index < 0 && int.TryParse(button, out var number) && number >= 1 && number <= buttons.Count)
				index = number - 1;
			if (index < 0)
				throw new CommandException($"the dialog has no button {button}: {string.Join(" | ", buttons)}");
			if (dialog is FormsDialog shown)
				shown.Answer(buttons[index]);
			else
				((OpenDialog)dialog).Answer(index);
			return true;
		}

		// A swipe over the named element, else over the first shown view that takes one in that direction.
		public static bool Swipe(Screen screen, Item item, SwipeDirection direction)
		{
			IEnumerable<Element> candidates = item != null
				? Ancestors((Element)item.Target)
				: screen.Items.SelectMany(i => Ancestors((Element)i.Target)).Distinct();
			foreach (var view in candidates.OfType<View>())
				foreach (var swipe in view.GestureRecognizers.OfType<SwipeGestureRecognizer>().Where(s => s.Direction.HasFlag(direction)).ToList()) {
					swipe.SendSwiped(view, direction);
					return true;
				}
			return false;
		}

		static IEnumerable<Element> Ancestors(Element element)
		{
			for (; element != null; element = element.Parent)
				yield return element;
		}
	}
}
