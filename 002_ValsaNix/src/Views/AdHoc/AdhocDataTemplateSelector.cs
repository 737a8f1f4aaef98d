/*
 * Chooses the grid cell template from the cell model's runtime type: empty cells get the corner
 * template, header cells the header one, and value cells the value one.
 */
using ValsaNix.Models.AdHoc;
using System;
using Xamarin.Forms;

namespace ValsaNix.Views.AdHoc
{
	public class AdhocDataTemplateSelector : DataTemplateSelector
	{
		public DataTemplate CornerTemplate { get; set; }
		public DataTemplate HeaderTemplate { get; set; }
		public DataTemplate ValueTemplate { get; set; }

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			if (item is GridEmptyCellModel)
			{
				return CornerTemplate;
			}
			else if (item is GridHeaderCellModel)
			{
				return HeaderTemplate;
			}
			else if (item is GridValueCellModel)
			{
				return ValueTemplate;
			}

			// Items of any other type are rejected, including null.
			throw new NotSupportedException();
		}

	}
}
