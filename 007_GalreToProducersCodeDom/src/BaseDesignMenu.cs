using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Base class of a designer menu and its sub menus
    /// </summary>
    public class BaseDesignMenu : GalreTo.Model.IDesignProducerMenu
    {
        /// <summary>
        /// Constructor for a ProducerSubMenu item
        /// </summary>
        public BaseDesignMenu() { }
        
        /// <summary>
        /// Constructor for a ProducerSubMenu item
        /// </summary>
        /// <param name="text"></param>
        public BaseDesignMenu(string text)
            : this(text, true) 
        {  }

        /// <summary>
        /// Constructor for a ProducerSubMenu item
        /// </summary>
        /// <param name="text"></param>
        /// <param name="enabled"></param>
        public BaseDesignMenu(string text, bool enabled)
            : this(text, enabled, false) 
        { }

        /// <summary>
        /// Constructor for a ProducerSubMenu item
        /// </summary>
        /// <param name="text"></param>
        /// <param name="enabled"></param>
        /// <param name="checked"></param>
        public BaseDesignMenu(string text, bool enabled, bool @checked)
        {
            // No check on text; a null or empty Text is stored as given. The shorter constructors
            // default Enabled to true and Checked to false.
            this.Text = text;
            this.Enabled = enabled;
            this.Checked = @checked;
        }

        /// <summary>
        /// Text of the menu
        /// </summary>
        public string Text { get; set; }
        
        /// <summary>
        /// Enabled state of the menu
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Checked state of the menu
        /// </summary>
        public bool Checked { get; set; }

        /// <summary>
        /// Shows a <see cref="System.Windows.Forms.Design.IUIService" /> error dialog if a <see cref="System.IServiceProvider" /> is available else shows the standart <see cref="System.Windows.Forms.ThreadExceptionDialog" />.
        /// </summary>
        /// <param name="serviceProvider">Service provider.</param>
        /// <param name="exception">The exception to dislpay.</param>
        public static void ShowError(IServiceProvider serviceProvider, Exception exception)
        {
            if (serviceProvider != null)
            {
                IUIService uiService = GetUIService(serviceProvider);
                if (uiService != null)
                {
                    // Returning right after the host shows the error keeps the user from seeing
                    // the same exception twice.
                    uiService.ShowError(exception);
                    return;
                }
            }

            // Reached both when there is no provider and when the provider has no IUIService, so
            // the error is always shown one way or the other. ThreadExceptionDialog is a Form and
            // is shown modally here without being disposed.
            ThreadExceptionDialog dialog = new ThreadExceptionDialog(exception);
            dialog.ShowDialog();
        }

        /// <summary>
        /// Shows a <see cref="System.Windows.Forms.Design.IUIService" /> message box if a <see cref="System.IServiceProvider" /> is available else shows the standart message box.
        /// </summary>
        /// <param name="serviceProvider">Service provider.</param>
        /// <param name="message">The text to display in the message box.</param>
        /// <param name="caption">The text to display in the caption of the message box.</param>
        /// <param name="buttons">One of the <see cref="T:System.Windows.Forms.MessageBoxButtons"/> values that specifies which buttons to display in the message box.</param>
        /// <returns>One of the <see cref="T:System.Windows.Forms.DialogResult"/> values.</returns>
        public static DialogResult ShowMessage(IServiceProvider serviceProvider, string message, string caption, MessageBoxButtons buttons)
        {
            // Each helper tries the host service first so that dialogs are parented and styled by
            // the design-time environment when it runs inside one.
            if (serviceProvider != null)
            {
                IUIService uiService = GetUIService(serviceProvider);
                if (uiService != null)
                    return uiService.ShowMessage(message, caption, buttons);
            }
            // Only reached when no host UI service could be found; the standard message box
            // returns the button the user chose, just as the host service does.
            return MessageBox.Show(message, caption, buttons);
        }

        /// <summary>
        /// Shows a <see cref="System.Windows.Forms.Design.IUIService" /> message box if a <see cref="System.IServiceProvider" /> is available else shows the standart message box.
        /// </summary>
        /// <param name="serviceProvider">Service provider.</param>
        /// <param name="message">The text to display in the message box.</param>
        /// <param name="caption">The text to display in the caption of the message box.</param>
        public static void ShowMessage(IServiceProvider serviceProvider, string message, string caption)
        {
            if (serviceProvider != null)
            {
                IUIService uiService = GetUIService(serviceProvider);
                if (uiService != null)
                {
                    uiService.ShowMessage(message, caption);
                    return;
                }
            }

            // Same fallback rule as the other helpers: used only when no provider or no IUIService
            // is available.
            MessageBox.Show(message, caption);
        }

        /// <summary>
        /// Shows a <see cref="System.Windows.Forms.Design.IUIService" /> message box if a <see cref="System.IServiceProvider" /> is available else shows the standart message box.
        /// </summary>
        /// <param name="serviceProvider">Service provider.</param>
        /// <param name="message">The text to display in the message box.</param>
        public static void ShowMessage(IServiceProvider serviceProvider, string message)
        {
            if (serviceProvider != null)
            {
                IUIService uiService = GetUIService(serviceProvider);
                if (uiService != null)
                {
                    uiService.ShowMessage(message);
                    return;
                }
            }

            // Without the return in the host branch above, the message would show twice.
            MessageBox.Show(message);
        }

        /// <summary>
        /// Shows a form through the <see cref="System.Windows.Forms.Design.IUIService" /> if a <see cref="System.IServiceProvider" /> is available else shows it as a standart modal dialog.
        /// </summary>
        /// <param name="serviceProvider">Service provider.</param>
        /// <param name="form">The form to show.</param>
        /// <returns>One of the <see cref="T:System.Windows.Forms.DialogResult"/> values.</returns>
        public static DialogResult ShowDialog(IServiceProvider serviceProvider, Form form)
        {
            if (serviceProvider != null)
            {
                IUIService uiService = GetUIService(serviceProvider);
                if (uiService != null)
                    return uiService.ShowDialog(form);
            }
            // Fallback path: the form is shown modally with no owner window, so its parent is
            // whatever window is active at the time.
            return form.ShowDialog();
        }

        /// <summary>
        /// Gets a <see cref="IUIService" /> from a <see cref="IServiceProvider" />.
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns>A <see cref="IUIService" />.</returns>
        public static IUIService GetUIService(IServiceProvider serviceProvider)
        {
            // Uses "as" rather than a cast, so a registered service that is not an IUIService
            // yields null and callers fall back to standard dialogs instead of throwing. A null
            // serviceProvider throws here, which is why every caller checks for null first.
            return serviceProvider.GetService(typeof(IUIService)) as IUIService;
        }
    }
}
