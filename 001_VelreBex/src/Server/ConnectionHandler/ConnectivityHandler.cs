/*
 * Turns platform connectivity changes from Xamarin.Essentials into argument-free OnFire events, so
 * a listener only learns that something changed and must recheck itself.
 */
using System;
using VelreBex.Server.ConnectionHandler;
using VelreBex.Server.Session;
using Xamarin.Essentials;

namespace VelreBex.Server.ConnectionHandler
{
    public class ConnectivityHandler : IFireEvent
    {
        public event EventHandler<FireEventArgs> OnFire;

        public void Start()
        {
            try
            {
                // Where Connectivity has no implementation, the exception is swallowed, so Start
                // and Stop quietly do nothing.
                Connectivity.ConnectivityChanged += ConnectivityChanged;
            }
            catch (NotImplementedInReferenceAssemblyException)
            {
            }
        }

        public void Stop()
        {

            try
            {
                Connectivity.ConnectivityChanged -= ConnectivityChanged;
            }
            catch (NotImplementedInReferenceAssemblyException)
            {
            }

        }

        private void ConnectivityChanged(object sender, ConnectivityChangedEventArgs args)
        {
            OnFire?.Invoke(this, new FireEventArgs());
        }
    }
}
