using System;
using System.Linq;
using System.Threading.Tasks;
using ValsaNix.Navigation;
using Xamarin.Forms;
using Xunit;

namespace Tests.App
{
    public class NavigationTests
    {
        public class PageModel : INavigationModel
        {
            public NavigationType NavigationType { get; set; }
        }

        public class ShellModel : PageModel
        {
        }

        public class UnregisteredModel : INavigationModel
        {
            public NavigationType NavigationType => NavigationType.Stack;
        }

        public class TestPage : ContentPage, INavigationView<PageModel>
        {
            public PageModel ViewModel { get; set; }

            public bool Initialized { get; private set; }

            public Task Initialize()
            {
                Initialized = ViewModel != null;
                return Task.CompletedTask;
            }
        }

        public class TestShell : Xamarin.Forms.Shell, INavigationView<ShellModel>
        {
            public TestShell()
            {
                Items.Add(new ShellContent { Content = new ContentPage() });
            }

            public ShellModel ViewModel { get; set; }

            public Task Initialize() => Task.CompletedTask;
        }

        private static Page Shown(PageModel model, INavigation navigation) =>
            navigation.NavigationStack.LastOrDefault(page => page?.BindingContext == model);

        [Fact]
        public async Task PagesAreReplacedPushedShownModallyAndLeft()
        {
            FormsTestPlatform.Start();
            var service = new FormsNavigationService();
            service.Register<TestPage, PageModel>();
            service.Register<TestShell, ShellModel>();

            var start = new PageModel { NavigationType = NavigationType.Replace };
            await service.NavigateTo(start);
            var main = Assert.IsType<NavigationPage>(Application.Current.MainPage);
            var startPage = Assert.IsType<TestPage>(main.RootPage);
            Assert.Same(start, startPage.ViewModel);
            Assert.True(startPage.Initialized);

            var pushed = new PageModel { NavigationType = NavigationType.Stack };
            await service.NavigateTo(pushed);
            Assert.Equal(2, main.Navigation.NavigationStack.Count);

            // A modal page gets its own stack; pages pushed meanwhile go on it.
            var modal = new PageModel { NavigationType = NavigationType.Modal };
            await service.NavigateTo(modal);
            var modalPage = Assert.IsType<NavigationPage>(Assert.Single(main.Navigation.ModalStack));
            var inModal = new PageModel { NavigationType = NavigationType.Stack };
            await service.NavigateTo(inModal);
            Assert.NotNull(Shown(inModal, modalPage.Navigation));
            Assert.Equal(2, main.Navigation.NavigationStack.Count);

            await service.NavigateBackFrom(inModal);
            Assert.Single(modalPage.Navigation.NavigationStack);
            await service.NavigateBackFrom(modal);
            Assert.Empty(main.Navigation.ModalStack);
            await service.NavigateBackFrom(pushed);
            Assert.Same(startPage, Assert.Single(main.Navigation.NavigationStack));
            await service.NavigateBackFrom(pushed);
            Assert.Same(startPage, Assert.Single(main.Navigation.NavigationStack));

            // A shell becomes the main page as it is; pushes go on its selected tab.
            var shellModel = new ShellModel { NavigationType = NavigationType.Replace };
            await service.NavigateTo(shellModel);
            var shell = Assert.IsType<TestShell>(Application.Current.MainPage);
            Assert.Same(shellModel, shell.BindingContext);
            var inShell = new PageModel { NavigationType = NavigationType.Stack };
            await service.NavigateTo(inShell);
            Assert.NotNull(Shown(inShell, shell.CurrentItem.CurrentItem.Navigation));
            await service.NavigateBackFrom(inShell);
            Assert.Null(Shown(inShell, shell.CurrentItem.CurrentItem.Navigation));

            await Assert.ThrowsAsync<InvalidOperationException>(() => service.NavigateTo(new UnregisteredModel()));
        }
    }
}
