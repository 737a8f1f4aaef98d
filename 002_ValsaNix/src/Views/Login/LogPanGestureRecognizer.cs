/*
 * Turns completed pan gestures into a double-pan trigger that runs a bindable command. Each
 * completed pan increments a counter. The first pan of a pair records the time of day, and the
 * second compares the elapsed time against two thresholds. From that comparison it either executes
 * the command, drops the pair, or treats both pans as one touch.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ValsaNix.Views.Login
{
    public class LogPanGestureRecognizer : PanGestureRecognizer
    {
        /// <summary>
        /// Holds 0 or 1 between pans; it reaches 2 only for a moment before being reset.
        /// </summary>
        private int numberOdCounts = 0;
        private TimeSpan firstTouchTime = DateTime.Now.TimeOfDay;

        public LogPanGestureRecognizer()
        {
            // Subscribes in the constructor, so each instance reacts to its own pan events without
            // extra wiring.
            PanUpdated += OnPanUpdated;
        }

        // ------------------------------------------------------------
        // BINDABLE PROPERTIES
        // ------------------------------------------------------------

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand),
                                                                                           typeof(LogPanGestureRecognizer),
                                                                                           null, BindingMode.OneWay);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set
            {
                if (Equals(Command, value))
                    return;

                SetValue(CommandProperty, value);
                OnPropertyChanged(nameof(Command));
            }
        }

        // ------------------------------------------------------------
        // EVENT HANDLER
        // ------------------------------------------------------------


        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {

            // Only finished gestures count; Started and Running updates are ignored.
            if (e.StatusType == GestureStatus.Completed)
            {
                ExecuteCommandIfPossible(e);
            }
        }

        private void ExecuteCommandIfPossible(PanUpdatedEventArgs e)
        {
            numberOdCounts++;
            if (numberOdCounts == 2)
            {
                ExecuteCommandIfTimeDifferenceIsOk(e);
            }
            else
            {
                // A first pan of a pair (count 1) restarts the timing window.
                firstTouchTime = DateTime.Now.TimeOfDay;
            }

        }

        private void ExecuteCommandIfTimeDifferenceIsOk(PanUpdatedEventArgs e)
        {
            numberOdCounts = 0;
            TimeSpan timeSinceFirstTouch = DateTime.Now.TimeOfDay.Subtract(firstTouchTime);
            // A second completion under 5 ms, for example 3 ms, counts as the same touch: count
            // goes back to 1 and the first timestamp is kept.
            if (timeSinceFirstTouch.TotalMilliseconds < 5)
            {
                numberOdCounts = 1;
            }
            else if (timeSinceFirstTouch.TotalSeconds < 2)
            {
                Command.Execute(e);
            }

        }
    }
}
