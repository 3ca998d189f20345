using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Lantalix.Gui
{
    /// <summary>
    /// Shows the seconds left and raises Elapsed when they run out.
    /// </summary>
    public partial class CountDown : UserControl
    {
        public event RoutedEventHandler Elapsed;

        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private int secondsLeft;

        public CountDown()
        {
            InitializeComponent();
            timer.Tick += Timer_Tick;
        }

        /// <summary>
        /// Starts again from the given number of seconds, also while running.
        /// </summary>
        public void Run(int seconds)
        {
            secondsLeft = seconds;
            TxtSeconds.Text = secondsLeft.ToString();
            timer.Stop();
            timer.Start();
        }

        /// <summary>
        /// Stops without raising Elapsed.
        /// </summary>
        public void Stop()
        {
            timer.Stop();
            TxtSeconds.Text = "";
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            secondsLeft--;
            TxtSeconds.Text = secondsLeft.ToString();
            if (secondsLeft <= 0)
            {
                Stop();
                Elapsed?.Invoke(this, new RoutedEventArgs());
            }
        }
    }
}
