/*
 * Passes the platform name and main-thread dispatch through to the static Xamarin.Forms Device API
 * behind IXamarinFormsDevice.
 */
using System;
using Xamarin.Forms;

namespace ValsaNix.Models.Account
{
	public class FormsDeviceWrapper : IXamarinFormsDevice
	{
		public string RuntimePlatform => Device.RuntimePlatform;

		public void BeginInvokeOnMainThread(Action action)
		{
			Device.BeginInvokeOnMainThread(action);
		}
	}
}
