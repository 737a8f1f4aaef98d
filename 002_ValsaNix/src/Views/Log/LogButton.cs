/*
 * A Button carrying a file path, styled gray with black text on iOS.
 */
using System;
using Xamarin.Forms;

namespace ValsaNix.Views.Log
{
	public class LogButton:Button
	{
		private string filePath;
		public LogButton()
		{

			if (Device.RuntimePlatform == "iOS")
			{
				BackgroundColor = Color.LightGray;
				TextColor = Color.Black;
				Padding = 5;
			}

		}
		public string FilePath
		{
			get => filePath;
			set
			{
				// Ordinal comparison is case-sensitive, so only a real change raises the
				// notification.
				if (string.Equals(filePath,
								  value,
								  StringComparison.Ordinal))
					return;

				filePath = value;
				OnPropertyChanged(nameof(FilePath));
			}
		}
	}
}
