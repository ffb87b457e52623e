// Stand-in for the Android Forms platform's screen: shows the main page and the modal pages, enables what it shows with the exported renderers and effects of its elements, and shows the Forms dialogs (FormsDialog).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Host;
using Xamarin.Forms.Internals;
using AButton = global::Android.Widget.Button;
using AContext = global::Android.Content.Context;
using AEditText = global::Android.Widget.EditText;
using AListView = global::Android.Widget.ListView;
using ATextView = global::Android.Widget.TextView;
using AView = global::Android.Views.View;
using AViewGroup = global::Android.Views.ViewGroup;
using AFrameLayout = global::Android.Widget.FrameLayout;

namespace Xamarin.Forms.Platform.Android
{
	sealed class FormsScreen : INavigation
	{
		static readonly List<FormsDialog> dialogs = new List<FormsDialog>();
		static readonly object dialogSubscriber = new object();
		readonly AContext context;
		readonly Application application;
		readonly List<Page> modals = new List<Page>();
		readonly ConditionalWeakTable<Element, object> rendered = new ConditionalWeakTable<Element, object>();
		Page mainPage;
		Page topPage;
		bool refreshPending;

		FormsScreen(AContext context, Application application)
		{
			this.context = context;
			this.application = application;
			application.PropertyChanged += (sender, e) => {
				if (e.PropertyName == nameof(Application.MainPage))
					SetMainPage();
			};
			application.DescendantAdded += OnTreeChanged;
			application.DescendantRemoved += OnTreeChanged;
			SetMainPage();
		}

		internal static FormsScreen Current { get; private set; }

		internal static IReadOnlyList<FormsDialog> Dialogs
		{
			get {
				lock (dialogs)
					return dialogs.ToList();
			}
		}

		internal Page ShownPage { get; private set; }

		public IReadOnlyList<Page> ModalStack => modals.ToList();

		public IReadOnlyList<Page> NavigationStack => new List<Page>();

		internal static void Show(AContext context, Application application)
		{
			Current = new FormsScreen(context, application);
		}

		internal static void ListenForDialogs()
		{
			MessagingCenter.Unsubscribe<Page, AlertArguments>(dialogSubscriber, Page.AlertSignalName);
			MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(dialogSubscriber, Page.ActionSheetSignalName);
			MessagingCenter.Subscribe<Page, AlertArguments>(dialogSubscriber, Page.AlertSignalName,
				(page, arguments) => Open(new FormsDialog(arguments)));
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(dialogSubscriber, Page.ActionSheetSignalName,
				(page, arguments) => Open(new FormsDialog(arguments)));
		}

		static void Open(FormsDialog dialog)
		{
			AndroidHost.Post(() => {
				lock (dialogs)
					dialogs.Add(dialog);
				AndroidHost.OnScreenChanged();
			});
		}

		internal static bool Close(FormsDialog dialog)
		{
			lock (dialogs)
				if (!dialogs.Remove(dialog))
					return false;
			AndroidHost.OnScreenChanged();
			return true;
		}

		internal static bool CancelDialog()
		{
			var dialog = Dialogs.LastOrDefault();
			dialog?.Cancel();
			return dialog != null;
		}

		internal static void RegisterEffect(Effect effect, AViewGroup container, AView control)
		{
			if (effect is PlatformEffect platformEffect) {
				platformEffect.SetContainer(container);
				platformEffect.SetControl(control);
			}
		}

		// The back key goes to the top modal page, then to the main page; a modal page that does not take it is closed.
		internal bool GoBack()
		{
			var modal = modals.LastOrDefault();
			if (modal == null)
				return application.MainPage?.SendBackButtonPressed() ?? false;
			if (!modal.SendBackButtonPressed())
				PopModalAsync(true);
			return true;
		}

		void SetMainPage()
		{
			modals.Clear();
			mainPage = application.MainPage;
			if (mainPage != null)
				mainPage.NavigationProxy.Inner = this;
			Refresh();
		}

		void OnTreeChanged(object sender, ElementEventArgs e) => Refresh();

		// Changes come in bursts, so the screen catches up once the main thread is free.
		void Refresh()
		{
			if (refreshPending)
				return;
			refreshPending = true;
			AndroidHost.Post(() => {
				refreshPending = false;
				var top = modals.LastOrDefault() ?? mainPage;
				if (top != null)
					Enable(top, null);
				var shown = Shown(top);
				if (top != topPage) {
					topPage?.SendDisappearing();
					topPage = top;
					top?.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
					top?.SendAppearing();
				}
				else if (shown != ShownPage) {
					ShownPage?.SendDisappearing();
					shown?.SendAppearing();
				}
				ShownPage = shown;
				AndroidHost.OnScreenChanged();
			});
		}

		// The page a person sees: the current page of the navigation, tabbed or flyout pages it is in.
		static Page Shown(Page page) => page switch {
			IPageContainer<Page> container when container.CurrentPage != null => Shown(container.CurrentPage),
			FlyoutPage flyout => Shown(flyout.Detail),
			_ => page
		};

		void Enable(Element element, AListView list)
		{
			if (element is VisualElement visual)
				visual.IsPlatformEnabled = true;
			if (!rendered.TryGetValue(element, out var renderer)) {
				renderer = Render(element, list);
				rendered.Add(element, renderer);
			}
			if (element is ListView listView) {
				var items = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
				var cells = listView.IsGroupingEnabled
					? Enumerable.Range(0, items.Count).SelectMany(i => new[] { items[i] }.Concat(items.GetGroup(i)))
					: items;
				foreach (var cell in cells.ToList())
					Enable(cell, renderer as AListView);
			}
			foreach (var child in ((IElementController)element).LogicalChildren.ToList())
				Enable(child, list);
		}

		// Makes the exported renderer of the element and hands it the element; an element with effects and no
		// renderer of its own gets a plain native view for them.
		object Render(Element element, AListView list)
		{
			var handler = Registrar.Registered.GetHandlerType(element.GetType());
			if (handler != null && typeof(IVisualElementRenderer).IsAssignableFrom(handler) && element is VisualElement visual) {
				var renderer = (IVisualElementRenderer)Activator.CreateInstance(handler, context);
				renderer.SetElement(visual);
				return renderer;
			}
			if (handler != null && typeof(CellRenderer).IsAssignableFrom(handler) && element is Cell cell) {
				var renderer = (CellRenderer)Activator.CreateInstance(handler);
				renderer.GetCell(cell, null, list, context);
				return renderer;
			}
			if (element is ListView listView) {
				((INotifyCollectionChanged)((ITemplatedItemsView<Cell>)listView).TemplatedItems).CollectionChanged += (sender, e) => Refresh();
				return new AListView(context);
			}
			if (element is WebView web)
				return new FormsWebView(web);
			if (element.Effects.Count > 0)
				element.EffectControlProvider = new PlainEffectProvider(element switch {
					Button => new AButton(context),
					Label => new ATextView(context),
					InputView => new AEditText(context),
					_ => new AFrameLayout(context)
				});
			return element;
		}

		public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);

		/// <summary>
		/// The animated flag is ignored and the task is already complete on return, though the page
		/// only appears at the next posted refresh, unlike Xamarin.Forms, whose task ends once the
		/// modal page is presented.
		/// </summary>
		public Task PushModalAsync(Page modal, bool animated)
		{
			modals.Add(modal);
			modal.NavigationProxy.Inner = this;
			modal.DescendantAdded += OnTreeChanged;
			modal.DescendantRemoved += OnTreeChanged;
			Refresh();
			return Task.CompletedTask;
		}

		public Task<Page> PopModalAsync() => PopModalAsync(true);

		/// <summary>
		/// As with pushing, animated is ignored and the task is complete at once, while the page
		/// below only comes back at the next posted refresh.
		/// </summary>
		public Task<Page> PopModalAsync(bool animated)
		{
			var modal = modals.LastOrDefault() ?? throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
			modals.Remove(modal);
			modal.DescendantAdded -= OnTreeChanged;
			modal.DescendantRemoved -= OnTreeChanged;
			Refresh();
			return Task.FromResult(modal);
		}

		static InvalidOperationException NotSupported(string method) =>
			new InvalidOperationException(method + " is not supported globally on Android, please use a NavigationPage.");

		public void InsertPageBefore(Page page, Page before) => throw NotSupported(nameof(InsertPageBefore));

		public Task<Page> PopAsync() => throw NotSupported(nameof(PopAsync));

		public Task<Page> PopAsync(bool animated) => throw NotSupported(nameof(PopAsync));

		public Task PopToRootAsync() => throw NotSupported(nameof(PopToRootAsync));

		public Task PopToRootAsync(bool animated) => throw NotSupported(nameof(PopToRootAsync));

		public Task PushAsync(Page page) => throw NotSupported(nameof(PushAsync));

		public Task PushAsync(Page page, bool animated) => throw NotSupported(nameof(PushAsync));

		public void RemovePage(Page page) => throw NotSupported(nameof(RemovePage));

		sealed class PlainEffectProvider : IEffectControlProvider
		{
			readonly AView control;

			public PlainEffectProvider(AView control)
			{
				this.control = control;
			}

			public void RegisterEffect(Effect effect) => FormsScreen.RegisterEffect(effect, control.Parent as AViewGroup, control);
		}
	}
}

namespace Android.Host
{
	using Xamarin.Forms.Platform.Android;

	/// <summary>
	/// An open DisplayAlert or DisplayActionSheet. Buttons lists what can be tapped: an alert's accept and cancel
	/// texts, a sheet's destruction, buttons and cancel texts. Answer(button) may be called from any thread: it
	/// closes the dialog and completes the awaiting call (an alert with true for its accept text).
	/// </summary>
	public sealed class FormsDialog
	{
		readonly AlertArguments alert;
		readonly ActionSheetArguments sheet;

		internal FormsDialog(AlertArguments alert)
		{
			this.alert = alert;
			Title = alert.Title;
			Message = alert.Message;
			Buttons = new[] { alert.Accept, alert.Cancel }.Where(b => b != null).ToList();
		}

		internal FormsDialog(ActionSheetArguments sheet)
		{
			this.sheet = sheet;
			Title = sheet.Title;
			Buttons = new[] { sheet.Destruction }.Concat(sheet.Buttons ?? new string[0]).Append(sheet.Cancel).Where(b => b != null).ToList();
		}

		public string Title { get; }

		public string Message { get; }

		public IReadOnlyList<string> Buttons { get; }

		public bool IsActionSheet => sheet != null;

		public void Answer(string button)
		{
			if (!Buttons.Contains(button))
				throw new ArgumentException($"The dialog has no button '{button}'", nameof(button));
			AndroidHost.Post(() => {
				if (!FormsScreen.Close(this))
					return;
				if (alert != null)
					alert.SetResult(button == alert.Accept);
				else
					sheet.SetResult(button);
			});
		}

		// The back key closes it without an answer.
		internal void Cancel()
		{
			FormsScreen.Close(this);
			if (alert != null)
				alert.SetResult(false);
			else
				sheet.SetResult(null);
		}
	}
}
