/*
 * Declares an attached SecureString property, EncryptedPassword, with static get and set
 * accessors; its change callback acts only when the new value is null, emptying the PasswordBox's
 * Password, so clearing the bound value clears the box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Security;

namespace BelroLia.UI.UtilityFunctions
{
    public static class PasswordBoxAttachedProperties
    {
        public static SecureString GetEncryptedPassword(DependencyObject obj)
        {
            return (SecureString)obj.GetValue(EncryptedPasswordProperty);
        }

        public static void SetEncryptedPassword(DependencyObject obj, SecureString value)
        {
            obj.SetValue(EncryptedPasswordProperty, value);
        }

        public static readonly DependencyProperty EncryptedPasswordProperty =
            DependencyProperty.RegisterAttached("EncryptedPassword",
                typeof(SecureString), typeof(PasswordBoxAttachedProperties),
                new PropertyMetadata(OnSourcePropertyChanged));

        private static void OnSourcePropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = d as PasswordBox;

            // Only a change to null is acted on: a non-null SecureString never reaches the box's
            // text, and nothing here copies typed text into the property.
            if (e.NewValue == null)
                passwordBox.Password = null;
        }
    }
}
