using System;
using System.Linq;
using System.Windows.Forms;

namespace Zaldaren.IEUpdater
{
    /// <summary>
    /// UserControl to inherit from that defines a wizard page
    /// </summary>
    public class WizardPageBase : UserControl
    {
        /// <summary>
        /// Event for raising the DoWizardAction
        /// </summary>
        public event EventHandler<WizardActionEventArgs> DoWizardAction;

        /// <summary>
        /// Raises the DoWizardAction event
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnDoWizardAction(WizardActionEventArgs args)
        {
            // Copying the event to a local first means a handler removed on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            EventHandler<WizardActionEventArgs> handler = DoWizardAction;
            if (handler != null)
                handler(this, args);
        }

        /// <summary>
        /// Called when the page is visible and needs to perform any activities
        /// </summary>
        public virtual void ActivatePage()
        {            
        }

        /// <summary>
        /// Called to determine if the wizard can actually close
        /// </summary>
        /// <returns></returns>
        public virtual bool CanClose()
        {
            // Default lets the wizard close; a page overrides this to return false and block
            // closing.
            return true;
        }

    }
}
