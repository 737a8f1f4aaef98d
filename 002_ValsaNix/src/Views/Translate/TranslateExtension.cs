/*
 * Markup extension that resolves Text as a key in the AppResources resources, using the device
 * culture from ILocalize on iOS and Android and the current UI culture elsewhere.
 */
using VelreBex.Resx;
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace ValsaNix.Views.Translate
{
    [ContentProperty("Text")]
	public class TranslateExtension : IMarkupExtension
	{
		private const string ResourceId = "VelreBex.Resx.AppResources";

		/// <summary>
		/// Created on first lookup and shared by every instance.
		/// </summary>
		private static readonly Lazy<ResourceManager> ResMgr = new Lazy<ResourceManager>(
			() => new ResourceManager(ResourceId, typeof(AppResources).GetTypeInfo().Assembly));
		readonly CultureInfo ci = null;
		public TranslateExtension()
		{
			if (
				Device.RuntimePlatform == Device.iOS ||
				Device.RuntimePlatform == Device.Android
				)
			{
				ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
			}
		}
		public string Text { get; set; }

		public object ProvideValue(IServiceProvider serviceProvider)
		{
			if (Text == null)
			{
				return "";
			}

			object translation = null;

			// A missing key yields the key itself; if lookup throws, null is returned.
			try
			{
				translation = ResMgr.Value.GetString(Text, ci);
				if (translation == null)
				{
					translation = Text;
				}
			}
			catch (Exception)
			{
			}

			return translation;
		}
	}
}
