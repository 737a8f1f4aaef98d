/*
 * Shows the app's log files. On construction it asks the resolved log source whether logs exist,
 * sets the page state and builds a file-name-to-path map. Commands then read a chosen file on a
 * background task into a shared message that becomes LogBody, copy that message to the clipboard
 * with a halving retry, or navigate back. Each extraction resets the copy retry counter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using VelreBex.Resx;
using ValsaNix.Navigation;
using PropertyChanged;
using Splat;
using System.IO.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ValsaNix.ViewModels.Log
{
  [AddINotifyPropertyChangedInterface]
  public class LogViewModel : INavigationModel, IEnableLogger
  {
    private IFileSystem fileSystem;
    private ILogSource logSource;

    private string logMessage;

    public enum PageContent
    {
      Logs,
      Empty,
      Unknown
    }

    /// <summary>
    /// Services must be resolved before the availability checks use logSource; FileNamePaths stays
    /// null when no logs exist.
    /// </summary>
    public LogViewModel()
    {
      ResolveDependencies();
      UpdatePageContent();
      UpdateFileNamesPathsIfLogsAvailable();
      InitializeCommands();
    }

    private void ResolveDependencies()
    {
      logSource = Locator.Current.GetService<ILogSource>();
      fileSystem = Locator.Current.GetService<IFileSystem>();
    }

    private bool AreLogsAvailable()
    {
      return logSource.AreLogsAvailable();
    }

    private string[] GetFilePaths()
    {
      return logSource.GetFilePaths();
    }

    #region content

    public PageContent PageContents { private set; get; }

    private void UpdatePageContent()
    {
      PageContents = AreLogsAvailable() ? PageContent.Logs : PageContent.Empty;
    }

    #endregion

    #region names and paths

    public Dictionary<string, string> FileNamePaths { private set; get; }

    private void UpdateFileNamesPathsIfLogsAvailable()
    {
      if (AreLogsAvailable())
      {
        UpdateFileNamesPaths();
      }
    }

    private void UpdateFileNamesPaths()
    {
      var result = new Dictionary<string, string>();
      // Keys come from FileName, so two paths with the same trimmed name make Add throw.
      foreach (var path in GetFilePaths())
      {
        result.Add(FileName(path), path);
      }
      FileNamePaths = result;
    }

    #endregion

    #region log

    public ICommand ExtractLogCommand { private set; get; }
    public ICommand CopyCommand { private set; get; }
    public ICommand CancelCommand { private set; get; }

    private void ExtractLog(object sender)
    {
      tryCount = 3;
      // The read runs off the calling thread. The command parameter must be the file path string,
      // and a missing file leaves LogBody unchanged.
      Task.Run(() =>
      {
        var path = (string)sender;
        if (fileSystem.File.Exists(path))
        {
          ReadTheLogAndSetTheLogBody(path);
        }
      });
    }

    private void ReadTheLogAndSetTheLogBody(string path)
    {
      ReadTheLog(path);
      SetTheLogBody();
    }

    public string LogBody { private set; get; }

    private void SetTheLogBody()
    {
      LogBody = logMessage;
    }

    private void ReadTheLog(string path)
    {
      logMessage = fileSystem.File.ReadAllText(path);
    }

    private void InitializeCommands()
    {
      ExtractLogCommand = new Command(ExtractLog);
      CopyCommand = new Command(CopyLog);
      CancelCommand = new Command(Cancel);
    }

    private string FileName(string path)
    {
      // Keeps the text after the last slash and removes ".txt", so "/logs/app.txt" becomes "app".
      return path.Substring(path.LastIndexOf("/", StringComparison.Ordinal) + 1)
        .Replace(".txt", string.Empty);
    }

    private void CopyLog()
    {
      if (logMessage != null)
      {
        CopyTheLogMessages();
      }
    }

    /// <summary>
    /// Attempts left before copying gives up; ExtractLog resets it to 3, CopyLog does not.
    /// </summary>
    int tryCount = 3;
    private void CopyTheLogMessages()
    {
      try
      {
        Clipboard.SetTextAsync(logMessage);
        // A count below 3 means earlier attempts failed and the text was cut, so the user is told
        // only part was copied.
        if (tryCount < 3)
        {
          DisplayAlert(AppResources.Log_ErrorTitle_Copy, 
                       AppResources.Log_ErrorMessage_PartialCopy);
        }
      }
      catch (Exception ex)
      {
        tryCount--;
        this.Log().Info(ex.ToString());
        HandleTheCopyException();
      }
    }

    private void HandleTheCopyException()
    {
      // Each failure keeps the second half of the message and retries. From 3 the count goes to 2,
      // 1 and 0 with retries, then -1 shows the error, for at most four attempts and three
      // halvings. The shortened text stays in logMessage for later copies.
      if (0 <= tryCount)
      {
        logMessage = logMessage.Substring(logMessage.Length / 2);
        CopyTheLogMessages();
      }
      else
      {
        DisplayAlert(AppResources.Log_ErrorTitle_Copy, 
                     AppResources.Log_ErrorMessage_Copy);
      }
    }

    private void DisplayAlert(string title, string message)
    {
      var config = new AlertConfig {Title = title, Message = message};
      UserDialogs.Instance.AlertAsync(config);
    }

    private void Cancel()
    {
      Locator.Current
        .GetService<INavigationService>()
        .NavigateBackFrom(this);
    }

    public NavigationType NavigationType => NavigationType.Modal;

    #endregion
  }
}
