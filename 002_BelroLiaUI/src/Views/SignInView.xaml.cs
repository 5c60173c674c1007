using BelroLia.UI.UtilityFunctions;
using System.Windows;
using System.Windows.Controls;

namespace BelroLia.UI.Views
{
    public partial class SignInView : UserControl
    {
        public SignInView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// PasswordBox.Password cannot be bound, and the attached property only clears the box when
        /// it is set to null. This hands each new password to the attached property, whose TwoWay
        /// binding passes it on to the view model's PasswordSecureString.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = (PasswordBox)sender;
            PasswordBoxAttachedProperties.SetEncryptedPassword(passwordBox, passwordBox.SecurePassword);
        }
    }
}
