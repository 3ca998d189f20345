using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Dalvator.Widgets.WPF
{
    /// <summary>
    /// A dialog window without system frame: a title bar with a close button, the subclass's
    /// content, and a button bar (Cancel and OK unless SetButtons gives others). Built in code,
    /// not XAML, because a class defined in XAML cannot be the root of another XAML file, and
    /// every dialog derived from this one has its own XAML.
    /// </summary>
    public class Popup : Window
    {
        #region Fields

        private readonly DockPanel chrome;
        private readonly ContentControl body;
        private readonly Button btnClose;
        private readonly Border buttonPanelBorder;
        private readonly StackPanel buttonPanel;
        private readonly PopupButton btnOk;
        private readonly PopupButton btnCancel;

        #endregion

        #region Properties

        /// <summary>
        /// The response of the button that closed the dialog; Cancel after the close button.
        /// </summary>
        public ZalrorenMessageBoxResult Result { get; private set; }

        public bool OkEnabled
        {
            get => btnOk.IsEnabled;
            set => btnOk.IsEnabled = value;
        }

        /// <summary>
        /// A line between the content and the button bar.
        /// </summary>
        public bool ShowButtonpanelBorder
        {
            get => buttonPanelBorder.BorderThickness.Top > 0;
            set => buttonPanelBorder.BorderThickness = new Thickness(0, value ? 1 : 0, 0, 0);
        }

        #endregion

        #region Constructor

        public Popup()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(1);

            var title = new TextBlock { Margin = new Thickness(10, 5, 10, 5), FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center };
            title.SetBinding(TextBlock.TextProperty, new Binding("Title") { Source = this });
            btnClose = new Button { Content = "\u2715", Padding = new Thickness(8, 2, 8, 2), Background = Brushes.Transparent, BorderThickness = new Thickness(0) };
            btnClose.Click += (s, e) =>
            {
                Result = ZalrorenMessageBoxResult.Cancel;
                Close();
            };
            var titleBar = new DockPanel { Background = Brushes.Transparent };
            DockPanel.SetDock(btnClose, Dock.Right);
            titleBar.Children.Add(btnClose);
            titleBar.Children.Add(title);
            // There is no system frame, so the title bar moves the window. The close button
            // handles its own mouse press, so pressing it does not start a move.
            titleBar.MouseLeftButtonDown += (s, e) => DragMove();

            buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(10) };
            buttonPanelBorder = new Border { BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(0), Child = buttonPanel };
            body = new ContentControl();

            chrome = new DockPanel();
            DockPanel.SetDock(titleBar, Dock.Top);
            DockPanel.SetDock(buttonPanelBorder, Dock.Bottom);
            chrome.Children.Add(titleBar);
            chrome.Children.Add(buttonPanelBorder);
            chrome.Children.Add(body);
            Content = chrome;

            btnCancel = new PopupButton { ButtonType = PopupButton.PopupButtonType.Link, ResponseType = ZalrorenMessageBoxResult.Cancel, Content = "Cancel" };
            btnOk = new PopupButton { ButtonType = PopupButton.PopupButtonType.Primary, ResponseType = ZalrorenMessageBoxResult.OK, Content = "OK" };
            SetButtons(new List<PopupButton> { btnCancel, btnOk });
        }

        #endregion

        #region Public methods

        public void SetOkString(string text)
        {
            btnOk.Content = text;
        }

        public void SetCancelString(string text)
        {
            btnCancel.Content = text;
        }

        public void HideCancelButton(bool hide)
        {
            btnCancel.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
        }

        public void HideCloseButton(bool hide)
        {
            btnClose.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Replaces the buttons of the bar, shown left to right in list order.
        /// </summary>
        public void SetButtons(List<PopupButton> buttons)
        {
            buttonPanel.Children.Clear();
            foreach (var button in buttons)
            {
                button.Click += PopupButton_Click;
                buttonPanel.Children.Add(button);
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// The subclass's XAML sets Content; it is moved into the body, between title bar and
        /// button bar, and the chrome becomes the content again.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (newContent != chrome)
            {
                Content = chrome;
                body.Content = newContent;
            }
        }

        /// <summary>
        /// Runs at the end of the subclass's InitializeComponent: dialogs that give no size in
        /// their XAML fit their content.
        /// </summary>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            if (double.IsNaN(Width) && double.IsNaN(Height))
                SizeToContent = SizeToContent.WidthAndHeight;
        }

        #endregion

        private void PopupButton_Click(object sender, RoutedEventArgs e)
        {
            var button = (PopupButton)sender;
            // A button without a response only raises its own Click; its owner decides what
            // follows.
            if (button.ResponseType == ZalrorenMessageBoxResult.None)
                return;

            Result = button.ResponseType;
            // Setting DialogResult closes the dialog; ShowDialog returns true for OK and Yes.
            DialogResult = Result == ZalrorenMessageBoxResult.OK || Result == ZalrorenMessageBoxResult.Yes;
        }
    }
}
