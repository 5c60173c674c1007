using BelroLia.DataAccess.DeviceModel;
using BelroLia.UI.DataServices;
using BelroLia.UI.ViewModels;
using Prism.Events;
using System.Linq;
using System.Security;
using Xunit;

namespace BelroLia.Tests.UI
{
    public class SignInViewModelTests
    {
        [Fact]
        public void PickingTheAccountAfterTypingThePasswordEnablesSignIn()
        {
            // Only the device service and the event aggregator are supplied; the other
            // dependencies are null.
            var viewModel = new SignInViewModel(new DeviceDataService(new DeviceRepository()), null, null, new EventAggregator(), null, null);
            var password = new SecureString();
            password.AppendChar('x');
            // The password is set before any user is chosen.
            viewModel.PasswordSecureString = password;
            bool enabled = false;
            // Records CanExecute at the moment the command announces a change.
            viewModel.LoginCommand.CanExecuteChanged += (sender, e) => enabled = viewModel.LoginCommand.CanExecute(null);

            // Choosing a user must raise CanExecuteChanged so that sign-in becomes enabled.
            viewModel.SelectedUser = viewModel.UserNames.First();

            Assert.True(enabled);
        }
    }
}
