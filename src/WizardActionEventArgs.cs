/*
 * Carries a wizard command string, such as gotonextpage, and an optional payload from a page.
 */
using System;

namespace Zaldaren.IEUpdater
{
    public class WizardActionEventArgs : EventArgs
    {
        public WizardActionEventArgs(string _action, object _data)
        {
            Action = _action;
            Data = _data;
        }

        public string Action { get; set; }
        public object Data { get; set; }
    }
}
