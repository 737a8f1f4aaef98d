/*
 * Holds what a report page needs to load a document: cookies, address, file name and a load action
 * that runs as soon as it is assigned. The page stacks on the detail side of a split view.
 */
using System;
using System.Collections.Generic;
using System.Net;
using ValsaNix.Navigation;
using PropertyChanged;
using Splat;

namespace ValsaNix.ViewModels.Report
{
  public class WebViewReference
  {
    public object ObjectRef { set; get; } = null;
    public object KeyRef { set; get; } = null;
  }

  [AddINotifyPropertyChangedInterface]
  public class ReportDocumentViewModel: ISplitNavigationModel, IEnableLogger
  {
    public CookieContainer Cookies { set; get; } = null;

    public Uri Url { set; get; } = null;

    public string FileName { set; get; } = null;

    public Action LoadDocument { set; get; } = null;

    /// <summary>
    /// PropertyChanged.Fody calls this after LoadDocument changes, so assigning a non-null action
    /// runs it at once.
    /// </summary>
    private void OnLoadDocumentChanged()
    {
      if (LoadDocument != null)
      {
        LoadDocument();
      }
    }

    public NavigationType NavigationType { get; } = NavigationType.Stack;

    public SplitNavigationType SplitNavigationType { get; } = SplitNavigationType.StackOnDetail;
  }
}
