/*
 * Pools detached views in one stack per type identifier, so the most recently added view of a type
 * is the first one handed back.
 */
using System.Collections.Generic;
using Android.Views;

namespace ValsaNix.Droid.CustomRenderers.Adhoc.View
{
    public class Recycler
    {
        private readonly IDictionary<string, Stack<global::Android.Views.View>> views = new Dictionary<string, Stack<global::Android.Views.View>>();

        public void AddRecycledView(global::Android.Views.View view, string identifier)
        {
            if (!views.ContainsKey(identifier))
            {
                views[identifier] = new Stack<global::Android.Views.View>();
            }

            views[identifier].Push(view);
        }

        public global::Android.Views.View GetRecycledView(string identifier)
        {
            try
            {
                // An unknown identifier and an empty stack both throw here. Either case is turned
                // into null, meaning the caller must create a view.
                return views[identifier].Pop();
            }
            catch
            {
                return null;
            }
        }
    }
}
