/*
 * An `Entry` subclass that adds no members of its own.
 */
using Xamarin.Forms;

namespace ValsaNix.Views.Account
{
    public class BorderlessEntry : Entry
    {
        public BorderlessEntry()
        {
        }
    }
}
