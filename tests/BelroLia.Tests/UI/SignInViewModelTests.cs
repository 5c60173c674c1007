/*
 * Tests SignInViewModel against a real DeviceDataService, passing null for every other dependency
 * but the dialogs and event aggregator. One test checks that picking a user after typing a
 * password enables LoginCommand. The other checks that a near-miss password is refused with one
 * alert, and that the right password then signs in with no further alert.
 */
using BelroLia.DataAccess.DeviceModel;
using BelroLia.Tests.Comms;
using BelroLia.UI.DataServices;
using BelroLia.UI.ViewModels;
using Prism.Events;
using System.Collections.Generic;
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
            var viewModel = new SignInViewModel(new DeviceDataService(new DeviceRepository()), null, null, new EventAggregator(), null, null);
            var password = new SecureString();
            password.AppendChar('x');
            viewModel.PasswordSecureString = password;
            bool enabled = false;
            // Keeps the CanExecute value read at each change; it stays false if CanExecuteChanged
            // is never raised.
            viewModel.LoginCommand.CanExecuteChanged += (sender, e) => enabled = viewModel.LoginCommand.CanExecute(null);

            viewModel.SelectedUser = viewModel.UserNames.First();

            Assert.True(enabled);
        }

        [Fact]
        public void OnlyTheAccountsOwnPasswordSignsIn()
        {
            var device = new DeviceDataService(new DeviceRepository());
            var alerts = new List<string>();
            var viewModel = new SignInViewModel(device, null, new UnitLink.Dialogs(alerts), new EventAggregator(), null, null);
            var account = device.GetUsers().First(user => user.UserName != "Engineer");
            // Altering a copy leaves the account's stored password untouched for the later
            // successful sign-in.
            var wrongLastCharacter = account.Password.Copy();
            wrongLastCharacter.RemoveAt(wrongLastCharacter.Length - 1);
            wrongLastCharacter.AppendChar('\u0001');
            viewModel.SelectedUser = account.UserName;

            viewModel.PasswordSecureString = wrongLastCharacter;
            viewModel.LoginCommand.Execute(null);
            Assert.Single(alerts);
            Assert.NotEqual(account.UserName, device.GetCurrentUser().UserName);

            viewModel.PasswordSecureString = account.Password.Copy();
            viewModel.LoginCommand.Execute(null);
            // A still-single alert list shows the correct password raised no new alert.
            Assert.Single(alerts);
            Assert.Equal(account.UserName, device.GetCurrentUser().UserName);
        }
    }
}
