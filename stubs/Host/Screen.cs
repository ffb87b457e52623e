// The start (stand-in for the phone): its text screen, what a person sees of the shown page and sub-page, the dialogs, the notification shade and the picture-in-picture window, with the elements that the typed commands reach.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using Android.Host;
using ElraVo.SubPages;
using ElraVo.Views;
using Plugin.LocalNotification;
using Xamarin.Forms;

namespace ElraVo.Host
{
	/// <summary>A shown element: one line of the screen, "[Kind Name] Text".</summary>
	sealed class Item
	{
		public Item(string kind, string name, string text, object target)
		{
			Kind = kind;
			Name = name;
			Text = text ?? "";
			Target = target;
		}

		public string Kind { get; }

		public string Name { get; }

		public string Text { get; }

		public object Target { get; }

		public override string ToString() => ($"[{Kind}{(Name == null ? "" : " " + Name)}] " + Text).TrimEnd();
	}

	/// <summary>
	/// One look at the screen, taken on the app's main thread. Key holds the "==" lines (page, sub-page, dialogs,
	/// notifications, picture-in-picture): a change there is shown at once.
	/// </summary>
	sealed class Screen
	{
		static readonly List<object> dialogOrder = new List<object>();
		static readonly Dictionary<Type, FieldInfo[]> nameFields = new Dictionary<Type, FieldInfo[]>();
		static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> realized = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
		static readonly ConditionalWeakTable<ListView, Dictionary<object, Cell>> recycled = new ConditionalWeakTable<ListView, Dictionary<object, Cell>>();
		static IReadOnlyList<NotificationRequest> requests = new List<NotificationRequest>();

		readonly Dictionary<Element, string> names = new Dictionary<Element, string>();
		readonly List<string> head = new List<string>();

		public static bool AtHome { get; set; }

		public List<Item> Items { get; } = new List<Item>();

		/// <summary>The open dialogs (FormsDialog or OpenDialog), the one on top last.</summary>
		public List<object> Dialogs { get; } = new List<object>();

		public string Key => string.Join("\n", head);

		/// <summary>A spinner runs: the screen is still on its way (unless a dialog in front of it waits for an answer).</summary>
		public bool Busy => Dialogs.LastOrDefault() is not (FormsDialog or OpenDialog { Buttons.Count: > 0 })
			&& (Items.Any(i => i.Kind == "Busy" || i.Text.EndsWith(" (busy)")) || Dialogs.Any(d => d is OpenDialog { Kind: "loading" }));

		public string Text => string.Join("\n", head.Take(1).Concat(Items.Select(i => i.ToString())).Concat(head.Skip(1)));

		public static void ReadRequests() => requests = LocalNotificationCenter.Requests;

		/// <summary>The screen now, or null while the app is starting and shows nothing yet.</summary>
		public static Screen Take()
		{
			var screen = new Screen();
			var page = AndroidHost.ShownPage;
			if (AndroidHost.IsInPictureInPicture)
				screen.head.Add("== PiP: buttons: " + string.Join(" | ", AndroidHost.PictureInPictureActions.Select(a => a.Title)));
			else if (AtHome || AndroidHost.CurrentActivity == null)
				screen.head.Add("== Home");
			else if (page == null)
				return null;
			else {
				var subPage = screen.Walk(page, screen.Items);
				screen.head.Add($"== Page: {page.GetType().Name}" + (subPage == null ? "" : $" / SubPage: {subPage.GetType().Name}"));
			}
			screen.AddDialogs();
			foreach (var notification in AndroidHost.Notifications)
				screen.head.Add($"== Notification {notification.Id}: {notification.Title} / {notification.Text}");
			foreach (var request in requests.Where(r => !(r.Schedule.NotifyTime > DateTime.Now)))
				screen.head.Add($"== Local notification {request.NotificationId}: {request.Title} / {request.Description}");
			return screen;
		}

		void AddDialogs()
		{
			var open = AndroidHost.Dialogs.Cast<object>().Concat(UserDialogs.Open).ToList();
			dialogOrder.RemoveAll(d => !open.Contains(d));
			dialogOrder.AddRange(open.Except(dialogOrder));
			Dialogs.AddRange(dialogOrder);
			foreach (var dialog in Dialogs)
				head.Add(dialog switch {
					FormsDialog d when d.IsActionSheet => $"== Sheet: {d.Title} / buttons: {string.Join(" | ", d.Buttons)}",
					FormsDialog d => $"== Dialog: {d.Title} / {d.Message} / buttons: {string.Join(" | ", d.Buttons)}",
					OpenDialog d when d.Kind == "loading" => $"== Loading: {d.Title}",
					OpenDialog d when d.Kind == "actionsheet" => $"== Sheet: {d.Title} / buttons: {string.Join(" | ", d.Buttons)}",
					OpenDialog d => $"== Dialog: {d.Title} / {d.Message} / buttons: {string.Join(" | ", d.Buttons)}",
					_ => ""
				});
		}

		// Adds the visible elements under element to items, in reading order; returns the sub-page shown in it, if any.
		BaseSubPage Walk(Element element, List<Item> items)
		{
			if (element is VisualElement visual && (!visual.IsVisible || visual.Opacity <= 0))
				return null;
			AddNames(element);
			var name = names.TryGetValue(element, out var field) ? field : (element as VisualElement)?.AutomationId;
			void Add(string kind, string text) => items.Add(new Item(kind, name, text, element));
			// A picture from the server shows as its address.
			if (((element as Image)?.Source ?? (element as FFImageLoading.Forms.CachedImage)?.Source) is UriImageSource { Uri.Scheme: "http" or "https" } picture) {
				Add("Image", picture.Uri.OriginalString);
				return null;
			}
			switch (element) {
				case Label label:
					Add("Label", LabelText(label));
					return null;
				case Button button:
					Add("Button", button.Text + (button.GetType().GetProperty("IsActivityIndicatorVisible")?.GetValue(button) is true ? " (busy)"
						: button.IsEnabled ? "" : " (disabled)"));
					return null;
				case InputView input:
					var text = input is Entry { IsPassword: true } ? new string('*', input.Text?.Length ?? 0) : input.Text;
					Add(input.GetType() == typeof(SearchBar) ? "SearchBar" : input is Editor ? "Editor" : "Entry",
						string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(input.Placeholder) ? $"({input.Placeholder})" : text);
					return null;
				case Switch toggle:
					Add("Switch", toggle.IsToggled ? "on" : "off");
					return null;
				case Xamarin.Forms.CheckBox box:
					Add("CheckBox", box.IsChecked ? "on" : "off");
					return null;
				case RadioButton radio:
					Add("RadioButton", (radio.IsChecked ? "(x) " : "( ) ") + radio.Content);
					return null;
				case DatePicker date:
					Add("DatePicker", date.Date.ToString("yyyy-MM-dd"));
					return null;
				case TimePicker time:
					Add("TimePicker", time.Time.ToString(@"hh\:mm"));
					return null;
				case Slider slider:
					Add("Slider", slider.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
					return null;
				case Picker picker:
					Add("Picker", picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : $"({picker.Title})");
					return null;
				case ActivityIndicator busy:
					if (busy.IsRunning)
						Add("Busy", "");
					return null;
				case WebView web:
					Add("WebView", (web.Source as UrlWebViewSource)?.Url ?? Regex.Replace((web.Source as HtmlWebViewSource)?.Html ?? "", @"\s+", " ").Trim());
					return null;
				case TextCell cell:
					Add("Cell", cell.Text + (string.IsNullOrEmpty(cell.Detail) ? "" : " / " + cell.Detail));
					return null;
				case ViewCell cell:
					return cell.View == null ? null : Walk(cell.View, items);
				case ListView list:
					var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
					var cells = list.IsGroupingEnabled
						? Enumerable.Range(0, templated.Count).SelectMany(i => new[] { templated[i] }.Concat(templated.GetGroup(i)))
						: list.CachingStrategy == ListViewCachingStrategy.RetainElement ? templated
						: list.ItemsSource?.Cast<object>().Select(i => Recycle(list, i)) ?? Enumerable.Empty<Cell>();
					return WalkAll(Framed(list.Header, cells, list.Footer), items);
				case ItemsView view:
					var shown = view.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
					if (view is CarouselView carousel)
						shown = shown.Where(i => Equals(i, carousel.CurrentItem)).ToList();
					if (shown.Count == 0 && view.EmptyView is string empty)
						Add("Label", empty);
					var rows = shown.Count == 0 ? new[] { view.EmptyView } : shown.Select(i => (object)Realize(view, i));
					return WalkAll(Framed((view as StructuredItemsView)?.Header, rows, (view as StructuredItemsView)?.Footer), items);
			}
			var children = ((IElementController)element).LogicalChildren.ToList();
			var subPage = (element as SubPageContainer)?.CurrentSubPage;
			if (subPage != null)
				children.RemoveAll(c => c is BaseSubPage && c != subPage);
			if (!IsTappable(element)) {
				var count = items.Count;
				var found = WalkAll(children, items) ?? subPage;
				// A named view with nothing to read that a tap target lies over (an icon under a clear touch area) shows its name.
				if (items.Count == count && name != null && UnderUnnamedTap(element))
					Add(element.GetType().Name, "");
				return found;
			}
			// A tappable view that shows only texts is one line; else its name comes first, then what it holds. What a
			// tap target of its own lies over (the close icon of a card) comes after it.
			var inner = new List<Item>();
			var innerSubPage = WalkAll(children, inner);
			var covered = inner.Where(i => UnderUnnamedTap((Element)i.Target)).ToList();
			inner.RemoveAll(covered.Contains);
			// (A picture in it, such as a card's background, is left out of that line, unless the view shows nothing else.)
			if (inner.All(i => i.Kind == "Label" || i.Kind == "Image")) {
				var texts = inner.Where(i => i.Kind == "Label").Select(i => i.Text).ToList();
				// An icon with a tap, or a clear tap target over an unnamed icon, shows the name of its command.
				if (texts.Count == 0)
					texts.Add(element.GetType().GetProperty("Header")?.GetValue(element) as string
						?? element.GetType().GetProperty("Text")?.GetValue(element) as string
						?? inner.FirstOrDefault()?.Text
						?? (children.Count > 0 || OverUnnamedIcon(element) ? CommandName(element) : null));
				var text = string.Join(" / ", texts.Where(t => !string.IsNullOrEmpty(t)));
				if (name != null || text != "")
					Add(element.GetType().Name, text);
			}
			else {
				if (name != null)
					Add(element.GetType().Name, "");
				items.AddRange(inner);
			}
			items.AddRange(covered);
			return innerSubPage ?? subPage;
		}

		/// <summary>The tap target that lies over the element: the topmost later view of its grid in the same cells that takes taps.</summary>
		public static View Cover(Element element)
		{
			if (!(element is View view && view.Parent is Grid grid))
				return null;
			bool Over(View v) => Grid.GetRow(v) <= Grid.GetRow(view) && Grid.GetRow(view) < Grid.GetRow(v) + Grid.GetRowSpan(v)
				&& Grid.GetColumn(v) <= Grid.GetColumn(view) && Grid.GetColumn(view) < Grid.GetColumn(v) + Grid.GetColumnSpan(v);
			return grid.Children.Skip(grid.Children.IndexOf(view) + 1)
				.LastOrDefault(v => v.IsVisible && v.IsEnabled && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && Over(v));
		}

		// A tap target without a name of its own lies over the element: a tap is aimed at the element.
		bool UnderUnnamedTap(Element element) => Cover(element) is View cover && !names.ContainsKey(cover);

		// The element is the tap target over an icon without a name (the previous-day arrow of the activity charts).
		bool OverUnnamedIcon(Element element) => element.Parent is Grid grid
			&& grid.Children.Any(v => v is Image or FFImageLoading.Forms.CachedImage && !names.ContainsKey(v) && Cover(v) == element);

		// The name of the view model's command that the element's tap runs.
		static string CommandName(Element element)
		{
			var command = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault()?.Command;
			return command == null ? null : element.BindingContext?.GetType().GetProperties()
				.FirstOrDefault(p => typeof(System.Windows.Input.ICommand).IsAssignableFrom(p.PropertyType) && p.GetValue(element.BindingContext) == command)?.Name;
		}

		// A list's rows with its header and footer, where they are views.
		static IEnumerable<Element> Framed(object header, IEnumerable<object> rows, object footer) =>
			new[] { header }.Concat(rows).Concat(new[] { footer }).OfType<Element>().ToList();

		BaseSubPage WalkAll(IEnumerable<Element> children, List<Item> items)
		{
			BaseSubPage subPage = null;
			foreach (var child in children)
				subPage = Walk(child, items) ?? subPage;
			return subPage;
		}

		// The names the XAML gives (x:Name): the fields that XamlG writes into the class of each page and view.
		void AddNames(Element owner)
		{
			var type = owner.GetType();
			if (!nameFields.TryGetValue(type, out var fields))
				nameFields[type] = fields = Hierarchy(type)
					.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					.Where(f => typeof(Element).IsAssignableFrom(f.FieldType) && f.GetCustomAttribute<GeneratedCodeAttribute>() != null)
					.ToArray();
			foreach (var field in fields)
				if (field.GetValue(owner) is Element named && !names.ContainsKey(named))
					names[named] = field.Name;
		}

		static IEnumerable<Type> Hierarchy(Type type)
		{
			for (; type != null && type.Assembly != typeof(Element).Assembly; type = type.BaseType)
				yield return type;
		}

		// A view with a tap recognizer, or a view of the app that raises Tapped or Clicked itself.
		public static bool IsTappable(Element element) =>
			element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
			|| Hierarchy(element.GetType()).Any(t => t.GetEvent("Tapped") != null || t.GetEvent("Clicked") != null);

		// An item of a CollectionView or CarouselView, made from its template once and kept.
		static View Realize(ItemsView view, object item)
		{
			var made = realized.GetOrCreateValue(view);
			if (!made.TryGetValue(item, out var shown)) {
				var template = view.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, view) : view.ItemTemplate;
				var content = template?.CreateContent();
				shown = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
				shown.BindingContext = item;
				shown.Parent = view;
				made[item] = shown;
			}
			return shown;
		}

		// A row of a list that recycles its cells (whose rows are made anew on each look): made once and kept, as the
		// phone keeps the rows it shows.
		static Cell Recycle(ListView list, object item)
		{
			var made = recycled.GetOrCreateValue(list);
			if (!made.TryGetValue(item, out var cell)) {
				var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
				cell = template?.CreateContent() as Cell ?? new TextCell { Text = item?.ToString() };
				cell.BindingContext = item;
				cell.Parent = list;
				made[item] = cell;
			}
			return cell;
		}

		/// <summary>The item of a CollectionView that element was made for, if it is one.</summary>
		public static bool IsItem(Element element, out ItemsView view, out object item)
		{
			view = element.Parent as ItemsView;
			item = null;
			if (view == null || !realized.TryGetValue(view, out var made))
				return false;
			foreach (var entry in made)
				if (entry.Value == element) {
					item = entry.Key;
					return true;
				}
			return false;
		}

		static string LabelText(Label label)
		{
			var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text ?? "";
			if (label.TextType == TextType.Html)
				text = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(text, @"<br\s*/?>|</p>", "\n"), "<[^>]+>", ""));
			return Regex.Replace(text.Trim(), @"\s*\n\s*", " / ");
		}
	}
}
