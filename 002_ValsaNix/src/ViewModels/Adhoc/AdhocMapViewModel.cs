/*
 * Turns the first row axis of the view data into map pins, and switches between a full-opacity map
 * with pins and a dimmed map with an explanatory label. OnViewDataChanged keeps the most deeply
 * indented row elements that have a value in the first column and passes them to ProcessElements.
 * An empty result, or an exception while the pins are built, goes to NoDataForMap instead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VelreBex.UnifiedView.Model;
using ValsaNix.ViewModels.Adhoc.Charts;
using Splat;
using Xamarin.Forms.Maps;

namespace ValsaNix.ViewModels.Adhoc
{
    public class AdhocMapViewModel : ChartViewModel
    {
        private ObservableCollection<ViewAxisElementPin> _pins;
        private string _labelText;
        private bool _isLabelVisible;
        private double _opacity;

        public ObservableCollection<ViewAxisElementPin> Pins
        {
            get => _pins;
            set
            {
                // ObservableCollection compares by reference here, so assigning any new
                // collection, even an empty one, raises the notification.
                if (Equals(_pins, value))
                {
                    return;
                }

                _pins = value;
                RaisePropertyChanged(nameof(Pins));
            }
        }

        public string LabelText
        {
            get => _labelText;
            set
            {
                if (string.Equals(_labelText, value))
                {
                    return;
                }

                _labelText = value;
                RaisePropertyChanged(nameof(LabelText));
            }
        }

        public bool IsLabelVisible
        {
            get => _isLabelVisible;
            set
            {
                if (_isLabelVisible == value)
                {
                    return;
                }

                _isLabelVisible = value;
                RaisePropertyChanged(nameof(IsLabelVisible));
            }
        }

        public double MapOpacity
        {
            get => _opacity;
            set
            {
                if (_opacity == value)
                {
                    return;
                }

                _opacity = value;
                RaisePropertyChanged(nameof(MapOpacity));
            }
        }

        public override void OnViewDataChanged()
        {
            // Returns early when there are no rows, leaving the pins and the label as they were.
            if (ViewData?.Rows == null || ViewData?.Rows.Count == 0)
            {
                return;
            }

            // Cleared first, so a rebuild that falls back to NoDataForMap leaves no pins from the
            // previous data.
            Pins = new ObservableCollection<ViewAxisElementPin>();
            // Highest Indent in the first row, seeded with 0. For indents 0, 1, 2, 2 this is 2,
            // and only elements within 0.1 of it can become pins.
            var maxIndent = ViewData.Rows.FirstOrDefault().Aggregate(
                0.0,
                (arg1, arg2) => Math.Max(arg1, arg2.Indent));

            // Each row element goes with its row's value in the first column; elements whose value
            // is null produce no pin.
            var pins = ViewData.Rows.FirstOrDefault().Zip(ViewData.Values.Select(row => row.FirstOrDefault()), (first, second) =>
            {
                if (second.HasValue)
                {
                    return new Tuple<AxisElement, double>(
                        first,
                        second.Value);
                }

                return null;
            }).Where(c => c != null && Math.Abs(c.Item1.Indent - maxIndent) < 0.1).Select(c =>
                new ViewAxisElementPin(c.Item1, c.Item2));
            // The query is deferred, so the pins are built inside ToList. An element without a
            // Location throws there, and the map then shows the no-data state instead of a partial
            // set.
            try
            {
                var pinList = pins.ToList();
                pinList.RemoveAll(entry => entry == null);
                ProcessElements(maxIndent, pinList);
            }
            catch
            {
                NoDataForMap(maxIndent);
            }
        }

        private void ProcessElements(double maxIndent, IEnumerable<ViewAxisElementPin> elements)
        {
            if (elements.Any())
            {
                MapOpacity = 1;
                IsLabelVisible = false;
                Pins = new ObservableCollection<ViewAxisElementPin>(elements);
            }
            else
            {
                NoDataForMap(maxIndent);
            }
        }

        private void NoDataForMap(double maxIndent)
        {
            // Names an element of the first row whose Indent is within 0.1 of maxIndent + 1; when
            // none matches, the generic message is used.
            var element = ViewData.Rows.FirstOrDefault()
                .FirstOrDefault(c => Math.Abs(c.Indent - maxIndent - 1) < 0.1);
            LabelText = element != null
                ? element.Name + " has no child elements with location data."
                : "The selected row dimension has no location data";
            MapOpacity = 0.3;
            IsLabelVisible = true;
        }
    }
}
