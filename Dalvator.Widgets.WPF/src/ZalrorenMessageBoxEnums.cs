namespace Dalvator.Widgets.WPF
{
    /// <summary>
    /// The button sets ZalrorenMessageBox builds; the Primary answer is always the last button.
    /// </summary>
    public enum ZalrorenMessageBoxButton { OK, OKCancel, YesNo, YesNoCancel, RetryIgnoreCancel }

    public enum ZalrorenMessageBoxImage { None, Alert, Error, Information, Question, Warning }

    /// <summary>
    /// None is also the response of a PopupButton that only raises Click and leaves the dialog
    /// open.
    /// </summary>
    public enum ZalrorenMessageBoxResult { None, OK, Cancel, Yes, No, Retry, Ignore }
}
