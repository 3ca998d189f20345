/*
 * Shows a modal message box with a title, a text and a row of response buttons, and returns the
 * response the user picked. Callers go through the static Show or ShowOptionally methods, each of
 * which builds an instance, sets its title and text, blocks in ShowDialog and then reads the
 * result or checkbox state. Of the two private constructors, one turns a button-set enum into a
 * list of PopupButton items plus an optional icon, and the other accepts a ready-made button list
 * and shows no icon. The static caption strings are shared by every instance and are read while
 * the buttons are built.
 */
using System.Collections.Generic;
using System.Windows; 
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Dalvator.Widgets.WPF
{
    public partial class ZalrorenMessageBox : Popup
    {
        #region captions
        // A bit more multilingual version of MessageBox

        public static string OKCaption = "OK";
        /// <summary>
        /// Captions are copied into the buttons when a box is constructed, so assigning these
        /// statics affects only boxes built afterwards, not one already open.
        /// </summary>
        public static string CancelCaption = "Cancel";
        public static string YesCaption = "Yes";
        public static string NoCaption = "No";
        public static string RetryCaption = "Retry";
        public static string IgnoreCaption = "Ignore";
        public static string DontShowAgainText = "Don't show this message again";
        #endregion

        #region properties
        /// <summary>
        /// Registered with a change callback so that every assignment to Text, including through
        /// binding, is pushed into the TxtContent block after newline conversion.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ZalrorenMessageBox),
                new PropertyMetadata(TextChanged));

        public string Text
        {
            // Returns null until Text has been assigned, because the metadata gives the property
            // no default value.
            get => GetValue(TextProperty)?.ToString();
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Runs only for instances of this class; for any other DependencyObject the new value is
        /// ignored.
        /// </summary>
        private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ZalrorenMessageBox messageBox)
            {
                // A null value is shown as an empty text instead of being passed on to the text
                // block.
                var text = (string)e.NewValue ?? string.Empty;

                // Do newline magic
                text = text.Replace("\\r", "\r");
                // Turns literal backslash sequences into real control characters, for example a
                // text holding a backslash, r, backslash, n becomes a CR LF pair and breaks the
                // line; \r is handled first so that both halves of such a pair are converted.
                text = text.Replace("\\n", "\n");

                messageBox.TxtContent.Text = text;
            }
        }

        #endregion

        #region constructors       
        // Default constructor
        private ZalrorenMessageBox(
            Window owner, 
            ZalrorenMessageBoxButton buttons, 
            ZalrorenMessageBoxImage icon)
        {
            InitializeComponent();

            // An owner that is null or not yet loaded is left unset, so the box then opens without
            // an owner.
            if ((owner != null) && owner.IsLoaded) Owner = owner;

            // Create buttons, with "Language dependent button names"
            var popupButtons = new List<PopupButton>();            
            // In every set the least prominent button is added first and the Primary one last; an
            // enum value not matched here leaves the list empty.
            switch (buttons)
            {
                case ZalrorenMessageBoxButton.OK:
                    // A single OK button, styled as the primary action.
                    popupButtons.Add(new PopupButton
                    {
                        ButtonType = PopupButton.PopupButtonType.Primary,
                        ResponseType = ZalrorenMessageBoxResult.OK,
                        Content = OKCaption
                    });
                    break;

                case ZalrorenMessageBoxButton.OKCancel:
                    // Cancel is styled as a link, ahead of the primary OK button.
                    popupButtons.Add(new PopupButton
                    {
                        ButtonType = PopupButton.PopupButtonType.Link,
                        Content = CancelCaption,
                        ResponseType = ZalrorenMessageBoxResult.Cancel
                    });
                    popupButtons.Add(new PopupButton
                    {
                        ButtonType = PopupButton.PopupButtonType.Primary,
                        ResponseType = ZalrorenMessageBoxResult.OK,
                        Content = OKCaption
                    });
                    break;

                case ZalrorenMessageBoxButton.YesNo:
                    // No is a normal button and Yes is the primary one.
                    popupButtons.Add(new PopupButton
                    {
                        ButtonType = PopupButton.PopupButtonType.Normal,
                        Content = NoCaption,
                        ResponseType = ZalrorenMessageBoxResult.No
                    });
                    popupButtons.Add(new PopupButton
                    {
                        ButtonType = PopupButton.PopupButtonType.Primary,
                        ResponseType = ZalrorenMessageBoxResult.Yes,
                        Content = YesCaption
                    });
                    break;


                case ZalrorenMessageBoxButton.YesNoCancel:
                    // Cancel as a link, then No as a normal button, then Yes as the primary one.
                    popupButtons.Add(new PopupButton
                    {
                        ButtonType = PopupButton.PopupButtonType.Link,
                        ResponseType = ZalrorenMessageBoxResult.Cancel,
                        Content = CancelCaption
                    });
                    popupButtons.Add(new PopupButton
                    {
                        ButtonType = PopupButton.PopupButtonType.Normal,
                        ResponseType = ZalrorenMessageBoxResult.No,
                        Content = NoCaption
                    });
                    popupButtons.Add(new PopupButton
                    {
                        ButtonType = PopupButton.PopupButtonType.Primary,
                        ResponseType = ZalrorenMessageBoxResult.Yes,
                        Content = YesCaption
                    });
                    break;

                case ZalrorenMessageBoxButton.RetryIgnoreCancel:
                    // Cancel as a link, then Ignore as a normal button, then Retry as the primary
                    // one.
                    popupButtons.Add(new PopupButton
                    {
                        ButtonType = PopupButton.PopupButtonType.Link,
                        ResponseType = ZalrorenMessageBoxResult.Cancel,
                        Content = CancelCaption
                    });
                    popupButtons.Add(new PopupButton
                    {
                        ButtonType = PopupButton.PopupButtonType.Normal,
                        ResponseType = ZalrorenMessageBoxResult.Ignore,
                        Content = IgnoreCaption
                    });
                    popupButtons.Add(new PopupButton
                    {
                        ButtonType = PopupButton.PopupButtonType.Primary,
                        ResponseType = ZalrorenMessageBoxResult.Retry,
                        Content = RetryCaption
                    });
                    break;
            }

            // Add buttons to form
            SetButtons(popupButtons);

            // Select image
            switch (icon)
            {
                // Images without a picture of their own show none.
                case ZalrorenMessageBoxImage.None:
                    ImgIcon.Visibility = Visibility.Collapsed;
                    // Return and break have the same effect here, because nothing follows this
                    // switch in the constructor.
                    return;

                // Alert and Warning share the same picture.
                case ZalrorenMessageBoxImage.Alert:
                case ZalrorenMessageBoxImage.Warning:
                    ImgIcon.Visibility = Visibility.Visible;
                    // A pack-style relative URI that points to an image resource compiled into the
                    // Dalvator.Widgets.WPF assembly.
                    ImgIcon.Source = new BitmapImage(new System.Uri("/Dalvator.Widgets.WPF;component/resources/alert.png", System.UriKind.RelativeOrAbsolute));
                    break;

                case ZalrorenMessageBoxImage.Error:
                    ImgIcon.Visibility = Visibility.Visible;
                    ImgIcon.Source = new BitmapImage(new System.Uri("/Dalvator.Widgets.WPF;component/resources/error.png", System.UriKind.RelativeOrAbsolute));
                    break;

                default:
                    // Any other image value shows no picture, just as None does.
                    ImgIcon.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        // Constructor where the popup buttons are supplied
        private ZalrorenMessageBox(
            Window owner, 
            List<PopupButton> buttonList)
        {
            InitializeComponent();            
            if ((owner != null) && owner.IsLoaded) Owner = owner;

            // Add buttons to form
            SetButtons(buttonList);
            // Boxes with caller-supplied buttons never show an icon.
            ImgIcon.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region static showers

        // Default show function
        public static ZalrorenMessageBoxResult Show(
            Window owner, 
            string messageBoxText, 
            string caption, 
            ZalrorenMessageBoxButton button = ZalrorenMessageBoxButton.OK, 
            ZalrorenMessageBoxImage icon = ZalrorenMessageBoxImage.None,
            double textMaxWidth = 320)
        {
            // The object initializer runs after the constructor, so the TxtContent block already
            // exists when setting Text fires TextChanged; the nested TxtContent initializer sets
            // MaxWidth on that existing block and does not replace it.
            var window = new ZalrorenMessageBox(owner, button, icon)
            {
                Title = caption,
                Text = messageBoxText,
                TxtContent = { MaxWidth = textMaxWidth }
            };
            // Blocks until the dialog closes; only after that is Result read.
            window.ShowDialog();

            // Done
            return window.Result;
        }

        // The optional dialog
        public static void ShowOptionally(
            Window owner,
            string messageBoxText,
            string caption,
            out bool dontRepeatPopup)
        {
            // Always uses a single OK button, no icon and a fixed 320 text width, and makes the
            // cbHide checkbox visible.
            var window = new ZalrorenMessageBox(owner, ZalrorenMessageBoxButton.OK, ZalrorenMessageBoxImage.None)
            {
                Title = caption,
                Text = messageBoxText,
                TxtContent = { MaxWidth = 320 },
                cbHide = { Visibility = Visibility.Visible }
            };
            // The out value is read with IsChecked.Value, so it expects the checkbox to be checked
            // or unchecked; a null state would make Value throw.
            window.ShowDialog();

            // Done
            dontRepeatPopup = window.cbHide.IsChecked.Value;
        }

        // Show while supplying your own set of buttons
        public static ZalrorenMessageBoxResult Show(
            Window owner,
            string messageBoxText,
            string caption,
            List<PopupButton> buttons,
            double textMaxWidth = 320)
        {
            // The caller's list goes straight to SetButtons, so the button set and its order are
            // decided entirely by the caller.
            var window = new ZalrorenMessageBox(owner, buttons)
            {
                Title = caption,
                Text = messageBoxText,
                TxtContent = { MaxWidth = textMaxWidth }
            };
            window.ShowDialog();

            // Done
            return window.Result;
        }
        #endregion
    }
}
