/*
 * Shows feedback markers in a list sorted by position and turns user input into events (new,
 * selected, deleted and typed feedback) for the host, which keeps the markers and calls
 * UpdateFeedbackList to redraw. Collapsing animates the panel width between 0 and WIDTH. Setting
 * CanCollapse to false stores the current Collapsed value and forces Collapsed to true; setting it
 * back to true restores the stored value. When there are no markers, one shared TextBlock is shown
 * instead of list items.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Lantalix.Media.Properties;
using System.Windows.Threading;
using Dalvator.Widgets.WPF;

namespace Lantalix.Media
{
    /// <summary>
    /// Interaction logic for FeedbackPanel.xaml
    /// This is a panel that slides in from the right page of the outline tool (commentaar and opmerkingen).
    /// </summary>
    public partial class FeedbackPanel : UserControl
    {
        /// <summary>
        /// This event is raised when the collapsed status of the feedback panel changes.
        /// You can bind directly to the CollapsedProperty instead also.
        /// </summary>
        public event EventHandler CollapsedChanged;
        /// <summary>
        /// Handler for new feedback item.
        /// </summary>
        public event EventHandler<string> OnNewFeedback;
        /// <summary>
        /// Handler for delete request of feedback marker
        /// </summary>
        public event EventHandler<Marker> OnDeleteFeedback;
        /// <summary>
        /// Handler for click on existing feedback marker
        /// </summary>
        public event EventHandler<Marker> OnFeedbackSelected;
        /// <summary>
        /// Handler for key down on feedback text box
        /// </summary>
        public event EventHandler OnFeedbackTyped; 

        private const int WIDTH = 250;
        /// <summary>
        /// A single instance is reused. UpdateFeedbackList clears the list before adding it, which
        /// matters because a WPF element can only have one parent at a time.
        /// </summary>
        private TextBlock emptyListMessage;

        public FeedbackPanel()
        {
            // InitializeComponent must run first, because InitializeResources writes to the named
            // XAML elements. emptyListMessage must also exist before that call, since its Text is
            // set there.
            InitializeComponent();

            emptyListMessage = new TextBlock();
            emptyListMessage.FontSize = 13;
            emptyListMessage.FontStyle = FontStyles.Italic;
            // FindResource throws if the key "FieldForeground" cannot be found, and the cast fails
            // if the resource is not a SolidColorBrush.
            emptyListMessage.Foreground = (SolidColorBrush)FindResource("FieldForeground");
            emptyListMessage.Margin = new Thickness(10);
            InitializeResources();

        }

        #region dependency properties
        public bool CanCollapse
        {
            get
            {
                return (bool)GetValue(CanCollapseProperty);
            }
            set
            {
                SetValue(CanCollapseProperty, value);
            }
        }
        public static readonly DependencyProperty CanCollapseProperty = DependencyProperty.RegisterAttached(
         "CanCollapse",
         typeof(bool),
         typeof(FeedbackPanel),
         new PropertyMetadata(true, canCollapseChanged));
        /// <summary>
        /// Holds the Collapsed value from the moment CanCollapse became false. Example: the panel
        /// is open, CanCollapse goes false, so the backup is false and the panel closes; when
        /// CanCollapse goes true again, Collapsed is set back to false and the panel reopens.
        /// </summary>
        private bool collapsedBackup;
        private static void canCollapseChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FeedbackPanel instance = o as FeedbackPanel;
            if ((bool)e.NewValue)
            {
                // restore
                instance.Collapsed = instance.collapsedBackup;
            }
            else
            {
                // backup
                instance.collapsedBackup = instance.Collapsed;
                instance.Collapsed = true;
            }
        }

        /// <summary>
        /// Indicates whether the feedback panel is collapsed.
        /// </summary>
        public bool Collapsed
        {
            get
            {
                return (bool)GetValue(CollapsedProperty);
            }
            set
            {
                SetValue(CollapsedProperty, value);
            }
        }
        /// <summary>
        /// No default value is given, so it starts as false (expanded). WPF only calls
        /// collapsedChanged when the value actually changes, so setting the same value again
        /// neither animates nor raises CollapsedChanged.
        /// </summary>
        public static readonly DependencyProperty CollapsedProperty = DependencyProperty.RegisterAttached(
         "Collapsed",
         typeof(bool),
         typeof(FeedbackPanel),
         new PropertyMetadata(collapsedChanged));
        private static void collapsedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FeedbackPanel instance = o as FeedbackPanel;
            if (instance != null)
                instance.AnimateCollapse();

            if (instance != null)
            {
                // Raised after the animation has started, so subscribers see the new Collapsed
                // value while the width is still moving.
                instance.CollapsedChanged?.Invoke(instance, EventArgs.Empty);
            }
        }

        private void AnimateCollapse()
        {
            leftBorder.BorderThickness = new Thickness(Collapsed ? 0 : 1, 0, 0, 0);

            //slide anim base, duurtermijn 0.15 seconde

            DoubleAnimation collapseAnimation = new DoubleAnimation();
            // Collapsing animates 250 to 0 and expanding animates 0 to 250 over 150 ms. The start
            // value is fixed, so a toggle in the middle of an animation jumps to that start value.
            collapseAnimation.From = Collapsed ? WIDTH : 0;
            collapseAnimation.To = Collapsed ? 0 : WIDTH;
            collapseAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(150));
            collapseAnimation.Completed += collapseAnimation_Completed;

            // BeginAnimation replaces any animation already running on Width, and the final value
            // stays in effect after completion.
            panelGrid.BeginAnimation(FrameworkElement.WidthProperty, collapseAnimation);
        }

        private void collapseAnimation_Completed(object sender, EventArgs e)
        {
        }
        #endregion



        public void InitializeResources()
        {
            //waarden terug initialiseren
            txtFeedbackHeader.Text = Properties.Resources.Feedback.ToUpper();
            // Setting Text, Watermark and the empty message here lets these texts be reapplied by
            // calling this public method again.
            txtFeedback.Watermark = Properties.Resources.FeedbackText;

            emptyListMessage.Text = Properties.Resources.NoFeedbackYet + "...";
        }


        private void btnNewFeedback_Click(object sender, RoutedEventArgs e)
        {
            HandleNewFeedback();
        }

        private void HandleNewFeedback()
        {
            // Empty input raises nothing. The text box is not cleared here; it is cleared when the
            // host calls UpdateFeedbackList.
            if (txtFeedback.Text.Length > 0)
            {
                OnNewFeedback?.Invoke(this, txtFeedback.Text);
            }
        }

        /// <summary>
        /// updaten van de feedback lijst, sorteren door te roepen methode 
        /// </summary>
        /// <param name="feedbackMarkers"></param>
        public void UpdateFeedbackList(List<Marker> feedbackMarkers)
        {
            pnlFeedbackList.Children.Clear();

            if (feedbackMarkers.Count > 0)
            {
                // Sorts the caller's list in place. List.Sort is unstable, so markers with equal
                // positions may appear in any order.
                feedbackMarkers.Sort((a, b) => a.Position.CompareTo(b.Position));
                feedbackMarkers.ForEach(p => ConfigureFeedbackListItem(p));
                // Scrolling to the bottom shows the markers with the highest positions.
                scrollViewer.ScrollToBottom();
            }
            else
            {
                pnlFeedbackList.Children.Add(emptyListMessage);
            }
            // The input box is emptied on every refresh, including the empty-list case.
            txtFeedback.Text = "";
        }

        private void ConfigureFeedbackListItem(Marker marker)
        {
            FeedbackListItem item = new FeedbackListItem(marker);
            item.Clicked += ItemClicked;
            item.DeleteRequested += ItemDeleteRequested;
            pnlFeedbackList.Children.Add(item);
        }

        private void ItemClicked(object sender, Marker e)
        {
            OnFeedbackSelected?.Invoke(this, e);
        }

        private void ItemDeleteRequested(object sender, Marker e)
        {
            OnDeleteFeedback?.Invoke(this, e);
        }

        /// <summary>
        /// Selects the item of the given marker and deselects the others.
        /// </summary>
        /// <param name="marker"></param>
        public void SelectFeedback(Marker marker)
        {
            for (int i = 0; i < pnlFeedbackList.Children.Count; i++)
            {
                FeedbackListItem item = pnlFeedbackList.Children[i] as FeedbackListItem;
                if (item != null)
                {
                    // Items are matched by Position, not by reference. If several markers share a
                    // position, all of them are selected and the text box ends up with the comment
                    // of the last one. A null marker deselects every item.
                    item.IsSelected = marker != null && item.FeedbackMarker.Position == marker.Position;
                    if (item.IsSelected)
                    {
                        item.BringIntoView();
                        txtFeedback.Text = marker.Comment;
                    }
                }
            }
        }

        internal void ClearSelection()
        {
            txtFeedback.Text = "";
            // Passing null deselects every item. No item matches, so the text stays empty.
            SelectFeedback(null);
        }

        private void txtFeedback_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The KeyEventArgs are passed on typed only as EventArgs, so a subscriber has to cast
            // them to read the key.
            OnFeedbackTyped?.Invoke(this, e);
        }
    }
}
