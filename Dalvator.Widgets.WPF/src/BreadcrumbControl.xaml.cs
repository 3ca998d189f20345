using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dalvator.Widgets.WPF
{
    /// <summary>
    /// Interaction logic for BreadcrumbControl.xaml. Steps are numbered 1 to 3.
    /// </summary>
    public partial class BreadcrumbControl : UserControl
    {
        #region Events

        public delegate void ClickedHandler(int step);

        /// <summary>
        /// Raised for a click on a step that is clickable, not disabled and not the current one.
        /// </summary>
        public event ClickedHandler Clicked;

        #endregion

        private readonly TextBlock[] steps;
        private readonly bool[] clickable = new bool[3];
        private readonly bool[] disabled = new bool[3];
        private int currentStep;

        #region Public methods

        public void SetCaption(int step, string caption)
        {
            steps[step - 1].Text = caption;
        }

        public void SetCurrentStep(int step)
        {
            currentStep = step;
            Refresh();
        }

        public void SetClickable(int step, bool value)
        {
            clickable[step - 1] = value;
            Refresh();
        }

        public void SetDisabled(int step, bool value)
        {
            disabled[step - 1] = value;
            Refresh();
        }

        #endregion

        public BreadcrumbControl()
        {
            InitializeComponent();
            steps = new[] { TxtStep1, TxtStep2, TxtStep3 };
        }

        private bool CanClick(int step)
        {
            return step != currentStep && clickable[step - 1] && !disabled[step - 1];
        }

        /// <summary>
        /// The current step is green and bold, a disabled one faded; a clickable one shows the
        /// hand cursor.
        /// </summary>
        private void Refresh()
        {
            for (int i = 0; i < steps.Length; i++)
            {
                steps[i].FontWeight = (i + 1 == currentStep) ? FontWeights.Bold : FontWeights.Normal;
                if (i + 1 == currentStep)
                    steps[i].Foreground = new SolidColorBrush(Color.FromRgb(0x66, 0xCE, 0x1F));
                else
                    steps[i].ClearValue(TextBlock.ForegroundProperty);
                steps[i].Opacity = disabled[i] ? 0.4 : 1;
                steps[i].Cursor = CanClick(i + 1) ? Cursors.Hand : null;
            }
        }

        private void Step_MouseDown(object sender, MouseButtonEventArgs e)
        {
            int step = Array.IndexOf(steps, sender) + 1;
            if (CanClick(step))
                Clicked?.Invoke(step);
        }
    }
}
