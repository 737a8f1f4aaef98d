using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ValsaNix.Navigation
{
    /// <summary>
    /// Shows the <see cref="INavigationView{TViewModel}"/> registered for a view model with Xamarin.Forms navigation:
    /// pushed on the stack shown, shown modally inside its own <see cref="NavigationPage"/>, or as the new main page.
    /// </summary>
    public class FormsNavigationService : INavigationService
    {
        private readonly Dictionary<Type, Type> viewTypes = new Dictionary<Type, Type>();

        /// <summary>
        /// The page last created for each view model, so navigating back finds it.
        /// </summary>
        private readonly ConditionalWeakTable<object, Page> pages = new ConditionalWeakTable<object, Page>();

        /// <summary>
        /// The number of main pages asked for, and the number of the one shown.
        /// </summary>
        private int replaceRequests, replaceShown;

        /// <inheritdoc />
        public void Register<TView, TViewModel>()
            where TView : INavigationView<TViewModel>
            where TViewModel : INavigationModel
        {
            this.viewTypes[typeof(TViewModel)] = typeof(TView);
        }

        /// <inheritdoc />
        public async Task<Page> CreatePage<TViewModel>(TViewModel viewModel) where TViewModel : INavigationModel
        {
            var viewType = this.GetViewType(viewModel.GetType());
            var page = (Page)Activator.CreateInstance(viewType);
            var viewInterface = viewType.GetInterfaces().First(type => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(INavigationView<>));

            page.BindingContext = viewModel;
            viewInterface.GetProperty(nameof(INavigationView<TViewModel>.ViewModel)).SetValue(page, viewModel);
            await (Task)viewInterface.GetMethod(nameof(INavigationView<TViewModel>.Initialize)).Invoke(page, null);

            this.pages.Remove(viewModel);
            this.pages.Add(viewModel, page);
            return page;
        }

        /// <inheritdoc />
        public Task NavigateTo<TViewModel>(TViewModel viewModel) where TViewModel : INavigationModel
        {
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                var request = viewModel.NavigationType == NavigationType.Replace ? ++this.replaceRequests : 0;
                var page = await this.CreatePage(viewModel);
                var mainPage = Application.Current.MainPage;

                switch (viewModel.NavigationType)
                {
                    case NavigationType.Replace:
                        // A main page asked for earlier, whose page took longer to create, does not replace a later one.
                        if (request < this.replaceShown)
                        {
                            break;
                        }

                        this.replaceShown = request;
                        Application.Current.MainPage = page is ContentPage ? new NavigationPage(page) : page;
                        break;
                    case NavigationType.Modal:
                        await mainPage.Navigation.PushModalAsync(new NavigationPage(page));
                        break;
                    case NavigationType.NoHistoryModal:
                        // The modal page shown is left for the new one, so back does not return to it.
                        if (mainPage.Navigation.ModalStack.Count > 0)
                        {
                            await mainPage.Navigation.PopModalAsync(false);
                        }

                        await mainPage.Navigation.PushModalAsync(new NavigationPage(page));
                        break;
                    case NavigationType.NoHistoryStack:
                        var navigation = CurrentNavigation();
                        var previous = navigation.NavigationStack.LastOrDefault();
                        await navigation.PushAsync(page);
                        if (previous != null)
                        {
                            navigation.RemovePage(previous);
                        }

                        break;
                    default:
                        if (mainPage is MasterDetailPage splitPage && viewModel is ISplitNavigationModel splitModel && mainPage.Navigation.ModalStack.Count == 0)
                        {
                            await NavigateInSplitView(splitPage, splitModel.SplitNavigationType, page);
                        }
                        else
                        {
                            await CurrentNavigation().PushAsync(page);
                        }

                        break;
                }
            });
        }

        /// <inheritdoc />
        public Task NavigateBackFrom<TViewModel>(TViewModel viewModel) where TViewModel : INavigationModel
        {
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                // A view model whose page is no longer shown (for example one already dismissed) is left as it is.
                if (!this.pages.TryGetValue(viewModel, out var page) || Application.Current?.MainPage == null)
                {
                    return;
                }

                var mainNavigation = Application.Current.MainPage.Navigation;
                var modalStack = mainNavigation.ModalStack;
                var modalIndex = modalStack.ToList().FindIndex(modal => modal == page || (modal as NavigationPage)?.RootPage == page);
                if (modalIndex >= 0)
                {
                    // Modal pages above it close together with it, as do pages pushed on its own stack.
                    for (var count = modalStack.Count - modalIndex; count > 0; count--)
                    {
                        if (mainNavigation.ModalStack.Last() is NavigationPage modalNavigation && modalNavigation.Navigation.NavigationStack.Count > 1)
                        {
                            await modalNavigation.PopToRootAsync(false);
                        }

                        await mainNavigation.PopModalAsync();
                    }

                    return;
                }

                var navigation = StackNavigations(Application.Current.MainPage).FirstOrDefault(stack => stack.NavigationStack.Contains(page));
                if (navigation == null || navigation.NavigationStack[0] == page)
                {
                    return;
                }

                if (navigation.NavigationStack.Last() == page)
                {
                    await navigation.PopAsync();
                }
                else
                {
                    navigation.RemovePage(page);
                }
            });
        }

        private Type GetViewType(Type viewModelType)
        {
            for (var type = viewModelType; type != null; type = type.BaseType)
            {
                if (this.viewTypes.TryGetValue(type, out var viewType))
                {
                    return viewType;
                }
            }

            throw new InvalidOperationException($"No page is registered for {viewModelType.Name}.");
        }

        /// <summary>
        /// The stack a page is pushed on: the one of the top modal page, else the selected tab of the shell, else the
        /// detail of the split view, else the main page's.
        /// </summary>
        private static INavigation CurrentNavigation()
        {
            var mainPage = Application.Current.MainPage;
            var modal = mainPage.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                return modal.Navigation;
            }

            switch (mainPage)
            {
                case Xamarin.Forms.Shell shell:
                    return shell.CurrentItem?.CurrentItem?.Navigation ?? shell.Navigation;
                case MasterDetailPage splitPage:
                    return splitPage.Detail.Navigation;
                default:
                    return mainPage.Navigation;
            }
        }

        private static async Task NavigateInSplitView(MasterDetailPage splitPage, SplitNavigationType splitNavigationType, Page page)
        {
            switch (splitNavigationType)
            {
                case SplitNavigationType.ReplaceOnDetail:
                    splitPage.Detail = new NavigationPage(page);
                    break;
                case SplitNavigationType.StackOnDetail:
                    await splitPage.Detail.Navigation.PushAsync(page);
                    break;
                case SplitNavigationType.ReplaceOnMaster:
                    page.Title = page.Title ?? splitPage.Master.Title;
                    splitPage.Master = page;
                    break;
                case SplitNavigationType.StackOnMaster:
                    await splitPage.Master.Navigation.PushAsync(page);
                    break;
            }
        }

        /// <summary>
        /// Every stack of pages that are pushed and popped below the main page: those of the modal pages, of each tab of
        /// a shell, of both sides of a split view, and the main page's own.
        /// </summary>
        private static IEnumerable<INavigation> StackNavigations(Page mainPage)
        {
            foreach (var modal in mainPage.Navigation.ModalStack)
            {
                yield return modal.Navigation;
            }

            switch (mainPage)
            {
                case Xamarin.Forms.Shell shell:
                    foreach (var section in shell.Items.SelectMany(item => item.Items))
                    {
                        yield return section.Navigation;
                    }

                    break;
                case MasterDetailPage splitPage:
                    yield return splitPage.Detail.Navigation;
                    yield return splitPage.Master.Navigation;
                    break;
            }

            yield return mainPage.Navigation;
        }
    }
}
