/*
 * Builds a log viewer in code from two bindable properties bound to the BindingContext.
 * PageContent chooses between a red "No Log" label and the log layout. FileNamesPaths fills the
 * top-left column with one LogButton per file, each passing its path to ExtractLogCommand, while
 * the editor shows LogBody. File buttons are only added once ShowLogs has created the layouts, so
 * a file list set before PageContent becomes Logs is skipped and not redrawn later.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Log;
using Xamarin.Forms;

namespace ValsaNix.Views.Log
{
	public class LogPage : ContentPage, INavigationView<LogViewModel>
	{
		#region Fields
		StackLayout mainLayout;
		StackLayout topLayout;
		StackLayout topLeftLayout;
		Button copy;
		Editor editor;

		/// <summary>
		/// The view model.
		/// </summary>
		private LogViewModel viewModel;
		#endregion

		#region Constructors
		public LogPage()
		{
			CreateCancelButton();
			SetBindings();
		}
		#endregion
		#region Properties
		/// <summary>
		/// Callbacks run on propertyChanging, before the new value is stored, so they read newValue
		/// rather than the property.
		/// </summary>
		public static readonly BindableProperty PageContentProperty = BindableProperty.Create(
			nameof(PageContent),
			typeof(LogViewModel.PageContent),
			typeof(LogPage),
			LogViewModel.PageContent.Unknown,
			BindingMode.TwoWay,
			propertyChanging: PageContentChanging);
		public LogViewModel.PageContent PageContent
		{
			get => (LogViewModel.PageContent)GetValue(PageContentProperty);
			set
			{
				if (PageContent == value)
					return;
				SetValue(PageContentProperty, value);
				OnPropertyChanged(nameof(PageContent));
			}
		}
		/// <summary>
		/// The default empty dictionary is created once and shared by every LogPage that has not
		/// been given a value.
		/// </summary>
		public static readonly BindableProperty FileNamesPathsProperty = BindableProperty.Create(
			nameof(FileNamesPaths),
			typeof(Dictionary<string, string>),
			typeof(LogPage),
			new Dictionary<string, string>(),
			BindingMode.TwoWay,
			propertyChanging: FileNamesPathsChanging);
		public Dictionary<string, string> FileNamesPaths
		{
			get => (Dictionary<string, string>)GetValue(FileNamesPathsProperty);
			set
			{
				// Equals on a Dictionary compares references, so a new dictionary with identical
				// entries still rebuilds the buttons.
				if (Equals(FileNamesPaths, value))
					return;
				SetValue(FileNamesPathsProperty, value);
				OnPropertyChanged(nameof(FileNamesPaths));
			}
		}
		public LogViewModel ViewModel
		{
			get => viewModel;
			set
			{
				if (Equals(viewModel, value))
					return;

				viewModel = value;
				OnPropertyChanged(nameof(ViewModel));
			}
		}
		#endregion

		#region Methods
		public Task Initialize()
		{
			return Task.CompletedTask;
		}
		#endregion

		#region PropertiesChanging
		private static void PageContentChanging(BindableObject bindable, object oldValue, object newValue)
		{
			var me = (LogPage)bindable;
			// Any value other than Logs, including the default Unknown, shows the empty label.
			if (((LogViewModel.PageContent)newValue) == LogViewModel.PageContent.Logs)
				me.ShowLogs();
			else
				me.EmptyPage();
		}
		private static void FileNamesPathsChanging(BindableObject bindable, object oldValue, object newValue)
		{
			var me = (LogPage)bindable;
			me.ExtractLogButtons((Dictionary<string, string>)newValue);
		}
		#endregion
		#region Privates
		/// <summary>
		/// If there are no Logs, Empty Page appears
		/// </summary>
		void EmptyPage() => Content = new Label
		{
			Text = "No Log",
			HorizontalTextAlignment = TextAlignment.Center,
			FontSize = 20,
			TextColor = Color.Red
		};

		void ShowLogs()
		{
			// Each call builds fresh controls, so the new file column starts empty until
			// FileNamesPaths changes again.
			CreateUI();
			ArrangeTheView();
		}

		void ExtractLogButtons(Dictionary<string, string> fileNamesPaths)
		{
			// Before ShowLogs has run there is no column to fill, so the list is ignored.
			if (topLeftLayout == null) return;
			// Clearing first means setting the same two files twice leaves two buttons, not four.
			topLeftLayout.Children.Clear();
			foreach (var keyVal in fileNamesPaths)
			{
				LogButton button = CreateButton(keyVal.Key, keyVal.Value);
				topLeftLayout.Children.Add(button);
			}
		}

		void CreateUI()
		{

			CreateMainLayout();
			CreateTopLayout();
			CreateLeftTopLayout();
			CreateCopyButton();
			CreateEditor();
		}
		LogButton CreateButton(string fileName, string path)
		{
			var button = new LogButton()
			{
				Text = fileName,
				FilePath = path
			};
			// The path is also the command parameter, so ExtractLogCommand receives which file to
			// show.
			button.CommandParameter = path;
			button.SetBinding(Button.CommandProperty, new Binding("ExtractLogCommand"));
			return button;
		}
		void CreateEditor()
		{
			editor = new Editor
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(10)
			};
			editor.SetBinding(Editor.TextProperty, new Binding("LogBody"));
		}
		void ArrangeTheView()
		{
			// topLeftLayout expands to take free width, pushing the Copy button to the right end.
			topLayout.Children.Add(topLeftLayout);
			topLayout.Children.Add(copy);

			mainLayout.Children.Add(topLayout);
			mainLayout.Children.Add(editor);
			Content = mainLayout;
			Title = "Logs";
		}
		void CreateMainLayout()
		{
			mainLayout = new StackLayout();
		}
		void CreateTopLayout()
		{
			topLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start
			};
		}
		void CreateLeftTopLayout()
		{
			topLeftLayout = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand

			};
		}
		void CreateCopyButton()
		{
			// Copy is a LogButton, so it gets the same iOS styling; its FilePath stays null.
			copy = new LogButton()
			{
				Text = "Copy",
				HorizontalOptions = LayoutOptions.End
			};
			copy.SetBinding(Button.CommandProperty, new Binding("CopyCommand"));
		}
		void SetBindings()
		{
			// Bindings have no explicit source and resolve against the page's BindingContext, not
			// the ViewModel property.
			SetBinding(PageContentProperty, new Binding("PageContents"));
			SetBinding(FileNamesPathsProperty, new Binding("FileNamePaths"));
		}
		void CreateCancelButton()
		{
			var button = new ToolbarItem { Text = "Cancel" };
			button.SetBinding(MenuItem.CommandProperty, new Binding("CancelCommand"));
			ToolbarItems.Add(button);
		}
		#endregion
	}
}
