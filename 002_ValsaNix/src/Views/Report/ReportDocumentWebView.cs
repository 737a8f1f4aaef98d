/*
 * Extends WebView with bindable Url, FileName, Cookies and LoadDocument properties, so a report
 * document's address, name, cookies and a load delegate can be set from bindings. Each CLR setter
 * returns early when the value is equal. Otherwise it stores the value through SetValue and raises
 * a property-changed notification.
 */
using System;
using System.Net;
using Xamarin.Forms;

namespace ValsaNix.Views.Report
{
    public class ReportDocumentWebView : WebView
    {
        public static readonly BindableProperty UrlProperty = BindableProperty.Create("Url", typeof(Uri), typeof(ReportDocumentWebView), null, BindingMode.OneWay);
        public static readonly BindableProperty FileNameProperty = BindableProperty.Create("FileName", typeof(string), typeof(ReportDocumentWebView), null, BindingMode.OneWay);
        public static readonly BindableProperty CookiesProperty = BindableProperty.Create("Cookies", typeof(CookieContainer), typeof(ReportDocumentWebView), null, BindingMode.OneWay);
        /// <summary>
        /// Two-way, so a delegate assigned on the view is written back to the bound source, which
        /// can then call it.
        /// </summary>
        public static readonly BindableProperty LoadDocumentProperty = BindableProperty.Create("LoadDocument", typeof(Action), typeof(ReportDocumentWebView), null, BindingMode.TwoWay);

        public Uri Url
        {
            get => (Uri)GetValue(UrlProperty);
            set
            {
                // Uri's == compares by value, so a separately built but equal Uri is ignored, and
                // nulls compare without throwing.
                if (Url == value) { return; }

                SetValue(UrlProperty, value);
                OnPropertyChanged(nameof(Url));
            }
        }

        public string FileName
        {
            get => (string)GetValue(FileNameProperty);
            set
            {
                // Static String.Equals is ordinal and null-safe, so setting null over null is a
                // no-op.
                if (String.Equals(FileName, value)) { return; }

                SetValue(FileNameProperty, value);
                OnPropertyChanged(nameof(FileName));
            }
        }

        public CookieContainer Cookies
        {
            get => (CookieContainer)GetValue(CookiesProperty);
            set
            {
                if (Equals(Cookies, value)) { return; }

                SetValue(CookiesProperty, value);
                OnPropertyChanged(nameof(Cookies));
            }
        }

        public Action LoadDocument
        {
            get => (Action)GetValue(LoadDocumentProperty);
            set
            {
                // Delegate equality compares target and method, so assigning the same method on
                // the same target again changes nothing.
                if (Equals(LoadDocument, value)) { return; }

                SetValue(LoadDocumentProperty, value);
                OnPropertyChanged(nameof(LoadDocument));
            }
        }
    }
}
