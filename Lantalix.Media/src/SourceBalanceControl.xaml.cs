/*
 * Links a 0–100 Balance value with a slider that runs the opposite way, so the slider shows 100
 * minus Balance. Moving the slider only refreshes the text readout. Balance, and with it the
 * BalanceChanged event, is updated when the left mouse button is released or a key is pressed on
 * the slider, or when a button handler sets 0, 50 or 100. The property callback then writes the
 * inverted value back to the slider and raises the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using mediaplayer;

namespace Lantalix.Media
{
    /// <summary>
    /// Interaction logic for SourceBalanceControl.xaml
    /// </summary>
    public partial class SourceBalanceControl : UserControl
    {
        public SourceBalanceControl()
        {
            //first set suppressTextUpdate = true => no refresh of TextBlock when mouse moving
            suppressTextUpdate = true;
            // While the flag is true, any ValueChanged raised during InitializeComponent leaves
            // txtBalance untouched.
            InitializeComponent();

            //two events for updating position textblock
            sldBalance.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(sldBalance_MouseLeftButtonUp), true);
            // Passing true registers the handlers even for events the slider has already marked
            // handled.
            sldBalance.AddHandler(KeyDownEvent, new KeyEventHandler(sldBalance_KeyDown), true);

            suppressTextUpdate = false;
            // The registered default is 0, so assigning 50 runs balanceChanged and moves the
            // slider to 50; no listener is attached yet, so the event reaches no one.
            Balance = 50;
        }

        #region Dependency/Routed Properties

        // Using a DependencyProperty as the backing store for Balance.
        public static readonly DependencyProperty BalanceProperty =
                    DependencyProperty.RegisterAttached(OutlineHelper.ReplacePath(5275), typeof(Int32), typeof(SourceBalanceControl), new PropertyMetadata(balanceChanged));


        public event BalanceHandler BalanceChanged;
        public delegate void BalanceHandler(Int32 value);
        public int Balance
        {
            get { return (int)GetValue(BalanceProperty); }
            set { SetValue(BalanceProperty, value); }
        }


        // ********** CALL BACK FUNCTIONS ******************
        private static void balanceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SourceBalanceControl myUserObject = o as SourceBalanceControl;
            if (myUserObject != null)
            {
                // Example: Balance 30 puts the slider at 70.
                myUserObject.sldBalance.Value = 100 -(int)e.NewValue;

                // The callback runs only when the value really changes, so releasing the mouse
                // without moving the slider raises nothing.
                if (myUserObject.BalanceChanged != null)
                {
                    myUserObject.BalanceChanged((int)e.NewValue);
                }
            }
        }
        #endregion //Dependency/Routed Properties

        #region private properties
        private bool suppressTextUpdate = true; // if true: ValueChanged eventHandler does not update the TextBlock
        #endregion //private properties

        #region event handling
        /**************** ValueChange EventHandler ****************/
        private void sldBalance_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!suppressTextUpdate)
            {
                // The first figure is the rounded slider position and the second its complement;
                // with the slider at 70 they read 70 and 30.
                txtBalance.Text = string.Format(OutlineHelper.ReplacePath(5159), (int)System.Math.Round(sldBalance.Value), (int)(100 - System.Math.Round(sldBalance.Value)));
            }
        }

        private void sldBalance_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Example: slider 69.6 rounds to 70, so Balance becomes 30.
            Balance = 100 - (int)Math.Round(sldBalance.Value);
        }

        private void sldBalance_KeyDown(object sender, KeyEventArgs e)
        {
            Balance = 100 - (int)Math.Round(sldBalance.Value);
        }

        private void btnLeft_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Balance = 0;
            // Marking the event handled stops it from routing further up the tree.
            e.Handled = true;
        }

        private void btnMid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Balance = 50;
            e.Handled = true;
        }

        private void btnRight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Balance = 100;
            e.Handled = true;
        }
        #endregion //event handling
    }
}
