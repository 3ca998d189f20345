/*
 * A user control that shows one feedback marker and turns mouse input into events that carry that
 * marker. Clicking the grid raises Clicked, the pointer entering the control raises GotTheFocus,
 * and the delete button raises DeleteRequested. Subscribers receive the control as sender and the
 * marker as the event argument.
 */
namespace Lantalix.Media {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    /// <summary>
    /// Interaction logic for FeedbackListItems.xaml
    /// </summary>
    public partial class FeedbackListItem : System.Windows.Controls.UserControl {
        /// <summary>
        /// Registered without metadata, so an unset value reads as false; the IsSelected property
        /// below wraps it.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.RegisterAttached(mediaplayer.OutlineHelper.ReplacePath(6396), typeof(bool), typeof(Lantalix.Media.FeedbackListItem));

        /// <summary>
        /// The marker is stored before InitializeComponent so the text properties can already
        /// return it while the XAML content is being built.
        /// </summary>
        public FeedbackListItem(Marker marker) {
            FeedbackMarker = marker;
            InitializeComponent();
            RemoveCommand();
        }

        public event EventHandler<Marker> Clicked;

        public event EventHandler<Marker> DeleteRequested;

        public event EventHandler GotTheFocus;

        public Marker FeedbackMarker { get; private set; }

        public string FeedbackText { get {
                return this.FeedbackMarker?.Comment;
            }
        }

        public string CreatedText { get {
                // Joins the creator's name with the marker position as formatted by
                // Utils.ToTimeString.
                return this.FeedbackMarker?.CreatedBy + " at " + Utils.ToTimeString(this.FeedbackMarker.Position);
            }
        }

        public bool IsSelected { get {
                return ((bool)(this.GetValue(IsSelectedProperty)));
            }
            set {
                this.SetValue(IsSelectedProperty, value);
            }
        }

        private void RemoveCommand() {
        }

        private void grid_MouseDown(object sender, MouseButtonEventArgs e) {
            EventHandler<Marker> handler = this.Clicked;
            handler?.Invoke(this, this.FeedbackMarker);
            // Marking the event handled keeps the mouse-down from bubbling up to parent elements.
            e.Handled = true;
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e) {
            EventHandler handler = this.GotTheFocus;
            handler?.Invoke(this, System.EventArgs.Empty);
            e.Handled = true;
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e) {
            EventHandler<Marker> handler = this.DeleteRequested;
            if (handler == null) {
                return;
            }

            handler(this, this.FeedbackMarker);
        }
    }
}
