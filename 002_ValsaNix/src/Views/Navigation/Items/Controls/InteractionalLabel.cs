/*
 * A Label that raises its own Tapped event when touched, by attaching a tap gesture recognizer in
 * its constructor.
 */
using System;
using Xamarin.Forms;

namespace ValsaNix.Views.Navigation.Items.Controls
{
    public class InteractionalLabel : Label
    {
        public InteractionalLabel()
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnLabelTapped;
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        public event EventHandler Tapped;

        void OnLabelTapped(object sender, EventArgs e)
        {
            // Passes the recognizer's sender and arguments through unchanged, and raises nothing
            // when no handler is subscribed.
            Tapped?.Invoke(sender, e);
        }
    }
}
