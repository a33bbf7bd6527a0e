using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using TelleFen;

namespace Tellenex.ArcadeCollection
{
  /// <summary>
  /// Used for a one-click credit solution that is asynchronously updated.
  /// </summary>
  public class CreditHandler
  {
    /// <summary>
    /// The credit file is namespace + "_Credits". The pending-spend cache is that name + "_Cache",
    /// and holds one running total.
    /// </summary>
    private const string CreditDataFile = "_Credits";
    private const string DeviceTypeTag = "wp";
    private const string ServiceURL = "http://arcade-service.example/resources/api/creditcontrol.aspx";

    /// <summary>
    /// A fresh install starts with 50 credits, and the local balance is never set above 50.
    /// </summary>
    private const int MaxLocalCreditBalance = 50;
    private const int DefaultCreditsPerPlay = 10;

    private string _GameNamespace;
    private Guid _WebKey;
    private Guid _SecretKey;
    private string _DeviceID;
    private int _CreditsPerPlay;
    private bool _Freeplay;
    private int _WebCreditBalance;
    private int _LocalCreditBalance;
    private int _AllocatedCredits;
    private int _SpentCredits;
    private bool _WebActionInProgress;
    private bool _UnableToGetWebStats;

    /// <summary>
    /// True once Refresh has been called.
    /// </summary>
    public bool Initialized;

    /// <summary>
    /// True if the credit download has failed or device is in offline mode.
    /// </summary>
    public bool UnableToGetWebStats
    {
      get { return _UnableToGetWebStats; }
    }

    /// <summary>
    /// True if an asynchronous web action is currently in-progress.
    /// </summary>
    public bool WebActionInProgress
    {
      get { return _WebActionInProgress; }
    }

    /// <summary>
    /// Current allocated credit balance.
    /// </summary>
    public int AllocatedCredits
    {
      get { return _AllocatedCredits; }
    }

    /// <summary>
    /// How many credits are consumed per play of a game.
    /// </summary>
    public int CreditsPerPlay
    {
      get { return _CreditsPerPlay; }
    }

    /// <summary>
    /// True if game is set to be FREE TO PLAY.
    /// </summary>
    public bool Freeplay
    {
      get { return _Freeplay; }
    }

    /// <summary>
    /// True if the credit handler has been overdrawn.
    /// </summary>
    public bool CreditInDebt
    {
      // True when one more play would take the local balance to zero or below, e.g. local 10 with
      // 10 per play. Freeplay is not considered.
      get { return (_LocalCreditBalance - _CreditsPerPlay <= 0); }
    }

    /// <summary>
    /// Number of credits available.
    /// </summary>
    public int AvailableCredits
    {
      get { return _WebCreditBalance; }
    }

    /// <summary>
    /// Number of game credits allocated.
    /// </summary>
    public int GameCreditAllocated
    {
      // Divides by CreditsPerPlay, which is 0 until Initialize runs or when the file or service
      // supplies 0.
      get { return _AllocatedCredits / _CreditsPerPlay; }
    }

    /// <summary>
    /// How many games can be paid for with available credits.
    /// </summary>
    public int GameCreditAvailable
    {
      // Example: web 50, 10 per play, 10 allocated, 0 spent gives 5 - (1 + 0) = 4 games.
      get { return (_WebCreditBalance / _CreditsPerPlay) -
        (GameCreditAllocated + (_SpentCredits / _CreditsPerPlay)); }
    }

    /// <summary>
    /// Set to true to simulate a web failure and thus use the local environment.
    /// </summary>
    public bool SimulateWebFailure { get; set; }

    /// <summary>
    /// Initializes a new credit handler.
    /// </summary>
    /// <param name="GameNamespace">A unique namespace for the game (e.g. MyCompany.MyGame).</param>
    /// <param name="WebKey">The key used to access a secured API.</param>
    /// <param name="SecretKey">The secret key pulled from Live for each device.</param>
    public CreditHandler(string GameNamespace, Guid WebKey, Guid SecretKey)
    {
      _GameNamespace = GameNamespace;
      _WebKey = WebKey;
      _SecretKey = SecretKey;
      Initialized = false;
      _WebActionInProgress = false;
      _DeviceID = Helpers.GetDeviceID();

      _WebCreditBalance = 0;
      _LocalCreditBalance = 0;
      _AllocatedCredits = 0;
      _SpentCredits = 0;
      _CreditsPerPlay = 0;
      _Freeplay = false;
      _UnableToGetWebStats = false;
      SimulateWebFailure = false;
    }
    /// <summary>
    /// Attempts to upload cached information and download new credit information.
    /// WARNING: CAN BE LONG-RUNNING.
    /// </summary>
    public void Initialize()
    {
      // With no valid credit file, the offline default is saved so the next start loads it
      // instead.
      if (!LoadFromLocalFile())
      {
        _WebCreditBalance = MaxLocalCreditBalance;
        _LocalCreditBalance = MaxLocalCreditBalance;
        _CreditsPerPlay = DefaultCreditsPerPlay;
        _Freeplay = false;
        StoreLocally();
      }
      // Set before Refresh, because Refresh only starts asynchronous work whose results arrive
      // later on a callback.
      Initialized = true;

      Refresh();
    }
    /// <summary>
    /// Attempts to upload cached information and download new credit information.
    /// </summary>
    public void Refresh()
    {
      // A pending cached spend is uploaded first. Its path then ends in the stats download, so
      // both branches finish by fetching stats.
      if (FileHandler.FileExists(_GameNamespace + CreditDataFile + "_Cache"))
        AttemptCachedSpendUpload();
      else
        AttemptCreditStatsDownload();
    }
    /// <summary>
    /// Allocates a credit to the next game.
    /// </summary>
    public void AllocateCredit()
    {
      // Calls stack, one play's worth each; RefundCredit drops them all at once.
      _AllocatedCredits += _CreditsPerPlay;
    }
    /// <summary>
    /// Clears any allocated credits.
    /// </summary>
    public void RefundCredit()
    {
      _AllocatedCredits = 0;
    }
    /// <summary>
    /// Needs to be called upon end-of-game to consume the allocated credits.
    /// </summary>
    public void UpdateUsedCredit()
    {
      // Allocated credits move from the web balance into the spent total before the allocation is
      // cleared. Example: web 60, allocated 10 gives web 50, spent +10, local min(50, 50) = 50.
      _WebCreditBalance -= _AllocatedCredits;
      _SpentCredits += _AllocatedCredits;
      _AllocatedCredits = 0;

      // local credit cache is less than the maximum and what we know to be available online
      _LocalCreditBalance = Math.Min(_WebCreditBalance, MaxLocalCreditBalance);

      StoreLocally();
      AttemptUsedCreditUpload();
    }

    /// <summary>
    /// Loads the credit file if it exists
    /// </summary>
    /// <returns>True if successful.</returns>
    private bool LoadFromLocalFile()
    {
      // Locked so file access is serialised with the web callbacks, which run on other threads.
      lock (this)
      {
        if (FileHandler.FileExists(_GameNamespace + CreditDataFile))
        {
          List<string> contents = FileHandler.LoadPipeDelimitedFile(_GameNamespace + CreditDataFile);
          // One line of four pipe fields: local balance, constant 1, credits per play, freeplay
          // flag. The second field is ignored, and the web balance is assumed equal to the local
          // one.
          if (contents != null && contents.Count == 4)
          {
            // A failed parse zeroes the out field, but the false return makes Initialize overwrite
            // both fields with defaults.
            if (Int32.TryParse(contents[0], out _LocalCreditBalance) &&
              Int32.TryParse(contents[2], out _CreditsPerPlay))
            {
              _Freeplay = (contents[3] == "1");
              _WebCreditBalance = _LocalCreditBalance;
              return true;
            }
          }
        }
      } // lock(this)
      return false;
    }
    /// <summary>
    /// Stores the current cached value of the credits and last check time.
    /// </summary>
    private void StoreLocally()
    {
      lock (this)
      {
        List<string> contents = new List<string>();
        // Example: balance 50, 10 per play, not freeplay gives "50|1|10|0".
        string details = string.Format("{0}|{1}|{2}|", _LocalCreditBalance, 1, _CreditsPerPlay);
        
        if (_Freeplay) details += "1";
        else details += "0";

        contents.Add(details);

        FileHandler.SavePipeDelimitedFile(_GameNamespace + CreditDataFile, contents.ToArray(), true);
      }
    }
    /// <summary>
    /// Initiates a web action to upload any cached credit uses to the live service.
    /// </summary>
    private void AttemptCachedSpendUpload()
    {
      // Load the cache file and see if there's anything to upload.
      List<string> contents = null;
      int amount = 0;
      string URI = "";

      lock (this)
      {
        contents = FileHandler.LoadPipeDelimitedFile(_GameNamespace + CreditDataFile + "_Cache");
        
        _WebActionInProgress = true;

        // Check the results - expecting the total amount in the first row.
        if (contents != null && contents.Count > 0)
        {
          // The URI stays empty when the first line does not parse, which skips the upload. The
          // sum is namespace length modulo the amount, so the amount must be non-zero; e.g. 14 %
          // 20 = 14.
          if (Int32.TryParse(contents[0], out amount))
            URI = "action=postcache&" +
              "name=" + _GameNamespace + "&" +
              "deviceid=" + _DeviceID + "&" +
              "typetag=" + DeviceTypeTag + "&" +
              "key=" + _WebKey.ToString() + "&" +
              "delta=" + amount.ToString() + "&" +
              "hash=" + Helpers.GenerateHashCode((_GameNamespace + _WebKey.ToString()).ToLower(), _SecretKey.ToString()) + "&" +
              "sum=" + (_GameNamespace.Length % amount).ToString();
        }

        // Now scoop up any new credit data.
        if (!SimulateWebFailure && NetworkInterface.GetIsNetworkAvailable() && !String.IsNullOrEmpty(URI))
        {
          // The response is handled on a callback thread.
          HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(ServiceURL + "?" + URI));
          webRequest.BeginGetResponse(new AsyncCallback(HandleCacheSpendCallback), webRequest);
        }
        else // Just ignore it actually - upload war doesn't matter in this case.
          AttemptCreditStatsDownload();
      } // lock(this)
    }
    /// <summary>
    /// Callback from cached credit spend.
    /// </summary>
    /// <param name="Result"></param>
    private void HandleCacheSpendCallback(IAsyncResult Result)
    {
      // The cache file is deleted only on a reply starting with "Updated", otherwise it waits for
      // the next Refresh. Stats are downloaded either way.
      string result = Helpers.GetWebReturnString(Result);
      _WebActionInProgress = false;

      // If all good, clear the cache.
      if (result.StartsWith("Updated"))
        FileHandler.DeleteFile(_GameNamespace + CreditDataFile + "_Cache");

      // And also grab the latest credit stats.
      AttemptCreditStatsDownload();
    }
    /// <summary>
    /// Initiates a web download of credit information.
    /// </summary>
    private void AttemptCreditStatsDownload()
    {
      // Stays true unless the stats callback parses a full reply. With no network no request is
      // made, so it stays true.
      _UnableToGetWebStats = true; // Remain on this will regard as a failure.
      if (!SimulateWebFailure && NetworkInterface.GetIsNetworkAvailable())
      {
        _WebActionInProgress = true;
        string URI = "action=stats&" +
          "name=" + _GameNamespace + "&" +
          "deviceid=" + _DeviceID + "&" +
          "typetag=" + DeviceTypeTag;
        HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(ServiceURL + "?" + URI));
        webRequest.BeginGetResponse(new AsyncCallback(HandleStatsDownloadCallback), webRequest);
      }
    }
    /// <summary>
    /// Invoked when new credit information has been downloaded.
    /// </summary>
    /// <param name="Result"></param>
    private void HandleStatsDownloadCallback(IAsyncResult Result)
    {
      string result = Helpers.GetWebReturnString(Result);
      _WebActionInProgress = false;
      if (!result.StartsWith("ERROR"))
      {
        // The reply mirrors the local file: web balance, unused field, credits per play, freeplay
        // flag. TryParse writes straight into the fields, so a failed balance parse leaves it at
        // 0.
        if (result.Split(new char[] { '|' }).Length == 4)
        {
          if (Int32.TryParse(result.Split(new char[] { '|' })[0], out _WebCreditBalance))
          {
            if (Int32.TryParse(result.Split(new char[] { '|' })[2], out _CreditsPerPlay))
            {
              // Example: web 120 gives local 50.
              _LocalCreditBalance = Math.Min(_WebCreditBalance, MaxLocalCreditBalance);
              _Freeplay = result.Split(new char[] { '|' })[3].StartsWith("1");
              _UnableToGetWebStats = false;
              StoreLocally();
            }
          }
        }
      }
    }
    /// <summary>
    /// Attempts to upload a credit use to the live service, or caches it locally if no connection is available.
    /// </summary>
    private void AttemptUsedCreditUpload()
    {
      // While another web action is in flight, the spend is cached instead of uploaded, so it is
      // not lost.
      if (!SimulateWebFailure && NetworkInterface.GetIsNetworkAvailable() && !_WebActionInProgress)
      {
        _WebActionInProgress = true;

        // The delta is the whole un-uploaded spend total. The sum is namespace length modulo that
        // total, so the total must be non-zero.
        string URI = "action=usecredit&" +
          "name=" + _GameNamespace + "&" +
          "deviceid=" + _DeviceID + "&" +
          "typetag=" + DeviceTypeTag + "&" +
          "key=" + _WebKey.ToString() + "&" +
          "delta=" + _SpentCredits.ToString() + "&" +
          "hash=" + Helpers.GenerateHashCode((_GameNamespace + _WebKey.ToString()).ToLower(), _SecretKey.ToString()) + "&" +
          "sum=" + (_GameNamespace.Length % _SpentCredits).ToString();
        HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(ServiceURL + "?" + URI));
        webRequest.BeginGetResponse(new AsyncCallback(HandleUseCreditCallback), webRequest);
      }
      else
        // Cache this away for uploading later.
        CacheFailedCreditSpend();
    }
    /// <summary>
    /// Invoked when a credit use upload has completed.
    /// </summary>
    /// <param name="Result"></param>
    private void HandleUseCreditCallback(IAsyncResult Result)
    {
      string result = Helpers.GetWebReturnString(Result);
      _WebActionInProgress = false;
      // Only an "Updated" reply clears the spend. Any other reply, including the network error
      // constant, adds it to the cache.
      if (result.StartsWith("Updated"))
      {
        _SpentCredits = 0;
      }
      else
        // Cache this away for uploading later.
        CacheFailedCreditSpend();
    }
    /// <summary>
    /// Saves any failed credit uses to a local cache for uploading later.
    /// </summary>
    private void CacheFailedCreditSpend()
    {
      // The cache keeps one running total: the stored first line plus current spend, e.g. 20 + 10
      // = 30. A missing or unparsable value counts as 0.
      lock (this)
      {
        int amount = 0;
        List<string> contents = null;

        if (FileHandler.FileExists(_GameNamespace + CreditDataFile + "_Cache"))
        {
          contents = FileHandler.LoadPipeDelimitedFile(_GameNamespace + CreditDataFile + "_Cache");
          if (contents != null && contents.Count > 0)
            Int32.TryParse(contents[0], out amount);
        }

        // Add our failed amount on to the total used and store it.
        amount += _SpentCredits;
        if (contents == null)
          contents = new List<string>();
        else
          contents.Clear();
        // Spend is zeroed after saving, so the amount lives only in the cache file.
        contents.Add(amount.ToString());

        FileHandler.SavePipeDelimitedFile(_GameNamespace + CreditDataFile + "_Cache", contents.ToArray(), true);
        
        // Don't forget to empty our local spend cache.
        _SpentCredits = 0;
        
      } // lock(this)
    }
  }
}
