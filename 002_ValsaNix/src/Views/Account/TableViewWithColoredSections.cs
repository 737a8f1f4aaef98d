using System;
using System.Collections.Generic;
using ValsaNix.ViewModels.Account;
using Xamarin.Forms;

namespace ValsaNix.Views.Account
{
    /// <summary>
    /// A table view built from section models: each cell model is shown by the cell view
    /// registered for its type, and a model type not registered has no view. Section titles take
    /// SectionColor.
    /// </summary>
    public class TableViewWithColoredSections : TableView
    {
        public static readonly BindableProperty SectionColorProperty =
            BindableProperty.Create(nameof(SectionColor), typeof(Color), typeof(TableViewWithColoredSections), Color.Default);

        public static readonly BindableProperty SectionsProperty =
            BindableProperty.Create(nameof(Sections), typeof(IList<ITableSectionModel>), typeof(TableViewWithColoredSections), null,
                                    propertyChanged: (bindable, oldValue, newValue) => ((TableViewWithColoredSections)bindable).BuildRoot());

        private readonly Dictionary<Type, Func<Cell>> cellFactories = new Dictionary<Type, Func<Cell>>();

        /// <summary>
        /// Gets or sets the colour of the section titles.
        /// </summary>
        public Color SectionColor
        {
            get => (Color)GetValue(SectionColorProperty);
            set => SetValue(SectionColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the sections; each new value rebuilds the table.
        /// </summary>
        public IList<ITableSectionModel> Sections
        {
            get => (IList<ITableSectionModel>)GetValue(SectionsProperty);
            set => SetValue(SectionsProperty, value);
        }

        /// <summary>
        /// Shows each cell model of type TModel with a new cell of type TCell.
        /// </summary>
        public void Register<TCell, TModel>() where TCell : Cell, new()
        {
            cellFactories[typeof(TModel)] = () => new TCell();
            BuildRoot();
        }

        private void BuildRoot()
        {
            if (Sections == null)
            {
                return;
            }

            var root = new TableRoot();
            foreach (var section in Sections)
            {
                var tableSection = new TableSection(section.Title ?? string.Empty);
                foreach (var model in section.Cells)
                {
                    if (model != null && cellFactories.TryGetValue(model.GetType(), out var createCell))
                    {
                        var cell = createCell();
                        cell.BindingContext = model;
                        tableSection.Add(cell);
                    }
                }

                root.Add(tableSection);
            }

            Root = root;
        }
    }
}
