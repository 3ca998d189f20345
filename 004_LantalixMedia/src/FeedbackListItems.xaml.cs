namespace Lantalix.Media {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    /// <summary>
    /// Interaction logic for FeedbackListItems.xaml
    /// </summary>
    public class FeedbackListItem : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.RegisterAttached(mediaplayer.OutlineHelper.ReplacePath(6396), typeof(bool), typeof(Lantalix.Media.FeedbackListItem));

        internal System.Windows.Controls.Border border;
        internal System.Windows.Controls.TextBlock feedbackTextBlock;
        internal System.Windows.Controls.TextBlock createdTextBlock;
        internal System.Windows.Controls.Button btnDelete;
        private bool contentLoaded;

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

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(mediaplayer.OutlineHelper.ReplacePath(6307), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                ((Lantalix.Media.FeedbackListItem)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.UserControl_MouseEnter);
                return;
            case 2:
                ((System.Windows.Controls.Grid)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.grid_MouseDown);
                return;
            case 3:
                this.border = ((System.Windows.Controls.Border)(target));
                return;
            case 4:
                this.feedbackTextBlock = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 5:
                this.createdTextBlock = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 6:
                this.btnDelete = ((System.Windows.Controls.Button)(target));
                this.btnDelete.Click += new System.Windows.RoutedEventHandler(this.BtnDelete_Click);
                return;
            }
            this.contentLoaded = true;
        }
    }
}
