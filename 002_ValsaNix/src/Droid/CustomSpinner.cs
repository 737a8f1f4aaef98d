/*
 * An Android Spinner that shows a list of strings through an ArrayAdapter and treats the selected
 * string itself as the selection. ItemsSource fills the adapter, and SelectedObject maps a string
 * to its position.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using ValsaNix.Models;
using Xamarin.Forms;
using Xamarin.Forms.Platform;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

namespace ValsaNix.Droid
{
    public class CustomSpinner : Spinner
    {
        private readonly ArrayAdapter adapter;
        private IList<string> items;

        public CustomSpinner(Context context) : base(context)
        {
            this.ItemSelected += this.OnBindableSpinnerItemSelected;
            this.adapter = new ArrayAdapter(context, global::Android.Resource.Layout.SimpleSpinnerItem);
            this.adapter.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
            this.Adapter = this.adapter;
        }

        public IList<string> ItemsSource
        {
            get => this.items;
            set
            {
                // Assigning the same list object again is skipped, so changes made inside that
                // list do not reach the adapter.
                if (this.items == value)
                {
                    return;
                }

                this.items = value;
                // The adapter is emptied first, so it holds exactly the new list in its order.
                this.adapter.Clear();

                foreach (var item in this.items)
                {
                    this.adapter.Add(item);
                }
            }
        }

        public string SelectedObject
        {
            get => (string)this.GetItemAtPosition(this.SelectedItemPosition);

            set
            {
                if (this.items == null)
                {
                    return;
                }

                // IndexOf returns the first match, so with duplicate strings the earliest one is
                // selected.
                var selectedPosition = this.items.IndexOf(value);

                // A string not in the list leaves the current selection unchanged.
                if (selectedPosition != -1)
                {
                    this.SetSelection(selectedPosition);
                }
            }
        }

        public void OnBindableSpinnerItemSelected(object sender, AdapterView.ItemSelectedEventArgs args)
        {
            // The picked string is written back through SelectedObject, which selects the same
            // position again.
            this.SelectedObject = (string)this.GetItemAtPosition(args.Position);
        }
    }
}
