using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using TelleFen;

namespace Tellenex.ArcadeCollection
{
  /// <summary>
  /// Used for a common local online-ish leaderboard solution.
  /// </summary>
  public class Leaderboard
  {
    /// <summary>
    /// Local-only when WebKey is Guid.Empty. Otherwise the board goes to the web, falling back to
    /// LocalFile, with pending uploads kept in LocalFile + "_Cache".
    /// </summary>
    private const string DeviceTypeTag = "wp";
    private const string ServiceURL = "http://www.arcade-service.example/resources/api/leaderboard.aspx";

    /// <summary>
    /// Stores a leaderboard entry.
    /// </summary>
    public struct Entry
    {
      /// <summary>
      /// What was the person's name.
      /// </summary>
      public string Name;
      /// <summary>
      /// What was their skillz.
      /// </summary>
      public int Score;
      /// <summary>
      /// When did they earn this great skill past.
      /// </summary>
      public DateTime DateAchieved;
      /// <summary>
      /// Any additional optional information for display professionalism.
      /// </summary>
      public string AdditionalInformation;

      /// <summary>
      /// Initializes a new board entry with additional information.
      /// </summary>
      /// <param name="EntryName"></param>
      /// <param name="EntryScore"></param>
      /// <param name="EntryDate"></param>
      /// <param name="Additional"></param>
      public Entry(string EntryName, int EntryScore, DateTime EntryDate, string Additional)
      {
        Name = EntryName;
        Score = EntryScore;
        DateAchieved = EntryDate;
        AdditionalInformation = Additional;
      }
      /// <summary>
      /// Initializes a new board entry.
      /// </summary>
      /// <param name="EntryName"></param>
      /// <param name="EntryScore"></param>
      /// <param name="EntryDate"></param>
      public Entry(string EntryName, int EntryScore, DateTime EntryDate)
        : this(EntryName, EntryScore, EntryDate, "")
      { }

      /// <summary>
      /// Returns the entry in a serialized format.
      /// </summary>
      /// <returns></returns>
      public override string ToString()
      {
        // Format is name,score,ddMMyyyy,info. Fields must not contain '|', which separates records
        // in files and replies.
        return Name + "," + Score + "," + DateAchieved.ToString("ddMMyyyy") + "," + AdditionalInformation;
      }
      /// <summary>
      /// Deserializes an entry.
      /// </summary>
      /// <param name="serialisedEntry"></param>
      /// <returns></returns>
      public static Entry Parse(string serialisedEntry)
      {
        // The input must match EntrySplitter, otherwise the groups are empty and Convert.ToInt32
        // throws FormatException. Groups 3, 4 and 5 are day, month and year.
        Match M = EntrySplitter.Match(serialisedEntry);

        return new Entry(M.Groups[1].Value, Convert.ToInt32(M.Groups[2].Value),
          new DateTime(Convert.ToInt32(M.Groups[5].Value), Convert.ToInt32(M.Groups[4].Value), Convert.ToInt32(M.Groups[3].Value)),
          M.Groups[6].Value);
      }
    }

    private List<Entry> _Entries;
    private string _GameNamespace;
    private Guid _WebKey;
    private Guid _SecretKey;
    private string _DeviceID;
    private string _LocalFile;
    private int _TotalEntryCount;
    private int _EntriesPerPage;
    private bool _LocalOnly;
    private bool _IsAvailable;
    private bool _WebActionInProgress;
    private bool _HasRefreshed;
    private List<Entry> _CurrentDisplay;
    private int _LastDisplayedPageIndex;
    private Entry _TempEntry;
    private bool _TempEntryIsFromCache;
    private List<string> _CachedEntries;
    private List<string> _FailedCacheEntries;
    private int _CurrentCacheEntryIndex;

    /// <summary>
    /// Static, but every constructor replaces it, and Entry.Parse needs it. Parsing therefore
    /// requires at least one Leaderboard to have been constructed.
    /// </summary>
    protected static Regex EntrySplitter;

    /// <summary>
    /// True if the leaderboard data is loaded and ready for use.
    /// </summary>
    public bool IsAvailable
    {
      get { return _IsAvailable; }
    }
    /// <summary>
    /// True if we're in the middle of a web exchange.
    /// </summary>
    public bool WebActionInProgress
    {
      get { return _WebActionInProgress; }
    }

    /// <summary>
    /// Set to true to simulate a web failure and thus use the local environment.
    /// </summary>
    public bool SimulateWebFailure { get; set; }

    /// <summary>
    /// The cutoff date for entries at the start of each month.
    /// </summary>
    public DateTime CutoffDate { get; set; }

    /// <summary>
    /// An optional message to display at the top of the table
    /// </summary>
    public string RankedMessage { get; set; }

    /// <summary>
    /// Initializes a new leaderboard board handler.
    /// </summary>
    /// <param name="GameNamespace">A unique namespace for the game (e.g. MyCompany.MyGame).</param>
    /// <param name="WebKey">The key used to access a secured API (use Guid.Empty for LocalOnly).</param>
    /// <param name="SecretKey">The secret key pulled from Live for each device (Guid.Empty for local or test only).</param>
    /// <param name="LocalFileName">Name of local storage file.</param>
    /// <param name="MaxEntries">Max number of entries for display/storage.</param>
    /// <param name="PageEntries">Entry rows per page for display.</param>
    public Leaderboard(string GameNamespace, Guid WebKey, Guid SecretKey, string LocalFileName, int MaxEntries, int PageEntries)
    {
      _GameNamespace = GameNamespace;
      _WebKey = WebKey;
      _SecretKey = SecretKey;
      _LocalFile = LocalFileName;
      _TotalEntryCount = MaxEntries;
      _EntriesPerPage = PageEntries;
      _LocalOnly = (WebKey == Guid.Empty);
      _IsAvailable = true;
      _DeviceID = Helpers.GetDeviceID();

      _Entries = new List<Entry>();
      // Pre-filled with blank zero-score rows so pages and ranks work before any load.
      for (int i = 0; i < _TotalEntryCount; i++)
        _Entries.Add(new Entry("", 0, DateTime.Now));

      _WebActionInProgress = false;

      _HasRefreshed = false;
      _CurrentDisplay = new List<Entry>();
      _LastDisplayedPageIndex = -1;
      CutoffDate = new DateTime(1990, 1, 1);
      _CachedEntries = new List<string>();
      _FailedCacheEntries = new List<string>();
      SimulateWebFailure = false;
      RankedMessage = "";
      // Groups: 1 name, 2 score, 3 to 5 the eight date digits, 6 additional information.
      EntrySplitter = new Regex(@"^(.*),(\d*),(\d{2})(\d{2})(\d{4}),(.*)$", RegexOptions.Compiled);
    }
    
    /// <summary>
    /// Generates a local board from the specified inputs.
    /// </summary>
    /// <param name="DefaultNames">Default names for first entry.</param>
    /// <param name="TopScore">First entry top score.</param>
    /// <param name="Decrementer">Each entry scores less than the previous by this amount.</param>
    /// <param name="AdditionalInformation">Additional information for every entry.</param>
    public void Generate(string[] DefaultNames, int TopScore, int Decrementer, string[] AdditionalInformation)
    {
      // Web boards ignore this. Example: TopScore 1000, Decrementer 50 gives 1000, 950, 900...
      // Names and info cycle by index, so each array needs at least one element.
      if (_LocalOnly)
      {
        _Entries.Clear();
        for (int i = 0; i < _TotalEntryCount; i++)
          _Entries.Add(new Entry(DefaultNames[i % DefaultNames.Length], TopScore - (i * Decrementer), DateTime.Now, AdditionalInformation[i % AdditionalInformation.Length]));

        StoreLocally();
        _HasRefreshed = true;
        _IsAvailable = true;
      }
    }

    /// <summary>
    /// Attempts to add an entry to the leaderboard (locally and to the web),
    /// and either caches the score for uploading later or triggers a web-based download.
    /// </summary>
    /// <param name="Name">Player's name.</param>
    /// <param name="Score">Earned score.</param>
    /// <param name="AdditionalInformation">Any additional information to store.</param>
    /// <returns>The parsed entry for display purposes.</returns>
    public Entry AttemptEntryAdd(string Name, int Score, string AdditionalInformation)
    {
      lock (this)
      {
        // The local add finishes here. The web add returns at once and the board changes later on
        // a callback.
        if (_LocalOnly)
          return AddToLocalBoard(Name, Score, AdditionalInformation);
        else
          return AttemptWebEntryAdd(Name, Score, DateTime.Now, AdditionalInformation, false);
      } // lock(this)
    }
    /// <summary>
    /// Loads data from available local or web source and performs any necessary caching.
    /// </summary>
    public void Populate()
    {
      lock (this)
      {
        // The web branch only starts asynchronous work, so the padding below applies to the
        // current entries, not downloaded ones.
        if (_LocalOnly)
          _IsAvailable = LoadFromLocalFile();
        else // has web connectivity
          AttemptToUploadCachedEntries(); // will call RefreshLeaderboardFromWeb if completed

        // now tidy up the data - ensure there's enough entries by adding dummies if
        // needs be.
        if (_Entries.Count < _TotalEntryCount)
        {
          for (int i = _Entries.Count; i < _TotalEntryCount; i++)
            _Entries.Add(new Entry("", 0, new DateTime(2011, 1, 1), ""));
        }
      } // lock(this)
    }
    /// <summary>
    /// Gets the page of leader entries.
    /// </summary>
    /// <param name="PageIndex">Index of page to return (starting at 0).</param>
    /// <returns>List of entries on that page.</returns>
    public List<Entry> GetPage(int PageIndex)
    {
      lock (this)
      {
        // An out-of-range index returns the previously built page. The same list object is cleared
        // and refilled by later calls, so callers holding it see those changes.
        if (_IsAvailable && PageIndex > -1 &&
          PageIndex * _EntriesPerPage < _TotalEntryCount)
        {
          // Check whether we need to update the cache.
          if (_HasRefreshed || PageIndex != _LastDisplayedPageIndex)
          {
            _LastDisplayedPageIndex = PageIndex;
            _HasRefreshed = false;
            _CurrentDisplay.Clear();
            for (int i = PageIndex * _EntriesPerPage; i < (PageIndex + 1) * _EntriesPerPage; i++)
              // At the end of the list, it'll just carry on the empty entries added at the start.
              if (i < _Entries.Count)
                _CurrentDisplay.Add(_Entries[i]);
          }
        }
        return _CurrentDisplay;
      } // lock(this)
    }
    /// <summary>
    /// Clears the pending upload cache file.
    /// </summary>
    public void ClearCache()
    {
      FileHandler.DeleteFile(_LocalFile + "_Cache");
    }
    /// <summary>
    /// Checks the board to see if a score would be ranked.
    /// </summary>
    /// <param name="ScoreToCheck">Score to check ranking for.</param>
    /// <returns>Index on the leaderboard (with 0 being first place, and -1 if off the board).</returns>
    public int BoardRank(int ScoreToCheck)
    {
      // If it's not got a score thats of any use, there's no point calculating it.
      if(ScoreToCheck <= 0)
        return -1;

      int rank = -1;

      // Entries are assumed to be sorted highest first. Ties rank above the existing score, e.g.
      // 400 against 500, 400, 300 gives rank 1.
      for (int i = 0; i < _Entries.Count; i++) // larger scores first
      {
        if (ScoreToCheck >= _Entries[i].Score)
        {
          rank = i;
          break;
        }
      }

      // A score below every entry still ranks while the board is not full.
      if (rank < 0 && _Entries.Count < _TotalEntryCount)
        rank = _Entries.Count;

      return rank;
    }

    /// <summary>
    /// Adds a given score to the local level board.
    /// </summary>
    /// <param name="Name">Player name.</param>
    /// <param name="Score">Earned score.</param>
    /// <param name="AdditionalInformation"></param>
    private Entry AddToLocalBoard(string Name, int Score, string AdditionalInformation)
    {
      // Check where this beats.
      List<Entry> newEntries = new List<Entry>();
      bool added = false;
      Entry newEntry = new Entry(Name, Score, DateTime.Now, AdditionalInformation);
      // Inserted before the first equal or lower score. Truncating to the maximum may drop the new
      // entry, which is still returned.
      for (int i = 0; i < Math.Min(_Entries.Count, _TotalEntryCount); i++)
      {
        if (!added && Score >= _Entries[i].Score)
        {
          added = true;
          newEntries.Add(newEntry);
        }
        newEntries.Add(_Entries[i]);
      }
      if (!added)
        newEntries.Add(newEntry);

      _Entries.Clear();
      for (int i = 0; i < Math.Min(newEntries.Count,_TotalEntryCount); i++)
        _Entries.Add(newEntries[i]);

      // Marks the cached page stale so GetPage rebuilds it.
      _HasRefreshed = true;
      StoreLocally();
      return newEntry;
    }
    /// <summary>
    /// Store the entries locally in case WP resets in-between levels.
    /// </summary>
    private void StoreLocally()
    {
      List<string> storage = new List<string>();
      for (int i = 0; i < Math.Min(_Entries.Count,_TotalEntryCount); i++)
        storage.Add(_Entries[i].ToString());

      FileHandler.SavePipeDelimitedFile(_LocalFile, storage.ToArray(), true);
    }
    /// <summary>
    /// Attempts to add an entry to the web leaderboard, and either
    /// caches it for uploading later or triggers a web-based download.
    /// </summary>
    /// <param name="Name">Player name.</param>
    /// <param name="Score">Score to add.</param>
    /// <param name="DateAchieved">Date when they made this stunning achievement.</param>
    /// <param name="AdditionalInformation">Any additional information to store.</param>
    /// <param name="CachedEntry">Identifies whether we're trying to upload cached entries.</param>
    /// <returns>The parsed entry for display purposes.</returns>
    private Entry AttemptWebEntryAdd(string Name, int Score, DateTime DateAchieved, string AdditionalInformation, bool CachedEntry)
    {
      if (!SimulateWebFailure && NetworkInterface.GetIsNetworkAvailable())
      {
        // Only one outstanding upload is tracked. The callback reads this entry to add it locally
        // on failure.
        _TempEntry = new Entry(Name, Score, DateAchieved, AdditionalInformation);
        _TempEntryIsFromCache = CachedEntry;
        _WebActionInProgress = true;

        // Name and info are URL-escaped. The sum is score modulo name length, at least 1; e.g.
        // 1234 % 3 = 1 for "Ann".
        string URI = "action=postboard&" +
          "game=" + _GameNamespace + "&" +
          "key=" + _WebKey.ToString() + "&" +
          "deviceid=" + _DeviceID + "&" +
          "typetag=" + DeviceTypeTag + "&" +
          "name=" + Uri.EscapeDataString(Name) + "&" +
          "score=" + Score + "&" +
          "date=" + DateAchieved.ToString("ddMMyyyy") + "&" +
          "other=" + Uri.EscapeDataString(AdditionalInformation ?? "") + "&" +
          "hash=" + Helpers.GenerateHashCode((_GameNamespace + _WebKey.ToString()).ToLower(), _SecretKey.ToString()) + "&" +
          "sum=" + (Score % Math.Max(Name.Length, 1)).ToString();
        HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(ServiceURL + "?" + URI));

        webRequest.BeginGetResponse(new AsyncCallback(HandleWebAddAttemptCallback), webRequest);

        // The returned entry is not on the board yet. It appears only when the download callback
        // replaces the entries.
        return _TempEntry;
      }
      // This needs caching for uploading later if we don't get the web back afterwards.
      else
      {
        // This is the uncached entry we're talking about.
        if (!CachedEntry)
        {
          // Offline, the entry goes on the local board now and is queued for upload.
          Entry R = AddToLocalBoard(Name, Score, AdditionalInformation);
          CacheFailedWebEntry(Name, Score, AdditionalInformation);
          return R;
        }
        else
        {
          // Move to the next cached entry upload and cache this away for uploading later.
          HandleCachedEntryUploadFail();
          // AttemptNextCachedEntryUpload ignores the return value of the cached path.
          return new Entry();
        }
      }
    }
    /// <summary>
    /// Invoked when a leaderboard entry upload has completed.
    /// </summary>
    /// <param name="Result"></param>
    private void HandleWebAddAttemptCallback(IAsyncResult Result)
    {
      // Runs on a callback thread; the lock guards entries against the game thread.
      string result = Helpers.GetWebReturnString(Result);
      lock (this)
      {
        _WebActionInProgress = false;
        // The success or failure upload command of a non-cached entry.
        // If it's been added on the web, download the web version;
        // otherwise add the entry to the local board and cache it.
        if (!_TempEntryIsFromCache)
        {
          // Any reply not starting with "ERROR:" counts as accepted.
          if (!result.StartsWith("ERROR:"))
            AttemptBoardDownloadFromWeb();
          else
          {
            AddToLocalBoard(_TempEntry.Name, _TempEntry.Score, _TempEntry.AdditionalInformation);
            CacheFailedWebEntry(_TempEntry.Name, _TempEntry.Score, _TempEntry.AdditionalInformation);
          }
        }
        else // This is the case of an attempted re-upload of a cached entry.
        {
          if (result.StartsWith("ERROR:"))
            HandleCachedEntryUploadFail();
          else // Move to the next cached entry upload.
          {
            // Each callback starts the next upload, so cached entries go out one at a time in file
            // order.
            _CurrentCacheEntryIndex++;
            AttemptNextCachedEntryUpload();
          }
        }
      } // lock(this)
    }
    /// <summary>
    /// Caches away a failed web leaderboard entry for uploading later.
    /// </summary>
    /// <param name="Name">Player name.</param>
    /// <param name="Score">Score to add.</param>
    /// <param name="AdditionalInformation">Any additional information to store.</param>
    private void CacheFailedWebEntry(string Name, int Score, string AdditionalInformation)
    {
      List<string> entries = null;
      
      if (FileHandler.FileExists(_LocalFile + "_Cache"))
        entries = FileHandler.LoadPipeDelimitedFile(_LocalFile + "_Cache");
      else
        entries = new List<string>();

      // If the cache file exists but loads as null, the entry is not cached.
      if (entries != null)
      {
        // Stamped with the time of caching, in the same format as Entry.ToString.
        entries.Add(Name + "," + Score + "," + DateTime.Now.ToString("ddMMyyyy") + "," + AdditionalInformation);
        FileHandler.SavePipeDelimitedFile(_LocalFile + "_Cache", entries.ToArray(), true);
      }
    }
    /// <summary>
    /// Loads the entries from a local file.
    /// </summary>
    private bool LoadFromLocalFile()
    {
      if (FileHandler.FileExists(_LocalFile))
      {
        List<string> entries = FileHandler.LoadPipeDelimitedFile(_LocalFile);
        if (entries != null)
        {
          _Entries.Clear();
          // Every line must match EntrySplitter, or Parse throws.
          foreach (string e in entries)
            _Entries.Add(Entry.Parse(e));
          _HasRefreshed = true;
          return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Attempts to upload any online cached scores, or downloads the leaderboard directly if none.
    /// </summary>
    private void AttemptToUploadCachedEntries()
    {
      if (FileHandler.FileExists(_LocalFile + "_Cache"))
      {
        _CachedEntries.Clear();
        _FailedCacheEntries.Clear();
        _CachedEntries = FileHandler.LoadPipeDelimitedFile(_LocalFile + "_Cache");
        if (_CachedEntries != null && _CachedEntries.Count > 0)
        {
          _CurrentCacheEntryIndex = 0;
          AttemptNextCachedEntryUpload();
        }
      }
      else
        AttemptBoardDownloadFromWeb();
    }
    /// <summary>
    /// Attempts to upload the next pending cached entry.
    /// </summary>
    private void AttemptNextCachedEntryUpload()
    {
      // After the last entry, failures are written back or the cache is deleted, then the board is
      // downloaded.
      if (_CurrentCacheEntryIndex < _CachedEntries.Count)
      {
        // Parse the entry.
        Match M = EntrySplitter.Match(_CachedEntries[_CurrentCacheEntryIndex]);
        // The cached line's original date is resent.
        AttemptWebEntryAdd(M.Groups[1].Value, Convert.ToInt32(M.Groups[2].Value),
          new DateTime(Convert.ToInt32(M.Groups[5].Value), Convert.ToInt32(M.Groups[4].Value), Convert.ToInt32(M.Groups[3].Value)),
          M.Groups[6].Value, true);
      }
      else
      {
        // Write back locally any entries that failed.
        if (_FailedCacheEntries.Count > 0)
          FileHandler.SavePipeDelimitedFile(_LocalFile + "_Cache", _FailedCacheEntries.ToArray(), true);
        else // Delete the cache file.
          FileHandler.DeleteFile(_LocalFile + "_Cache");

        AttemptBoardDownloadFromWeb();
      }
    }
    private void HandleCachedEntryUploadFail()
    {
      // Failed lines are kept in order for the rewrite.
      _FailedCacheEntries.Add(_CachedEntries[_CurrentCacheEntryIndex]);
      _CurrentCacheEntryIndex++;
      AttemptNextCachedEntryUpload();
    }
    /// <summary>
    /// Initiates a web download of leaderboard.
    /// </summary>
    private void AttemptBoardDownloadFromWeb()
    {
      if (!SimulateWebFailure && NetworkInterface.GetIsNetworkAvailable())
      {
        _WebActionInProgress = true;

        // Fetches one page of the full row count. The cutoff is not zero-padded, e.g. 1990-1-1 for
        // the default.
        string URI = "action=getboard&" +
          "key=" + _WebKey.ToString() + "&" +
          "cutoff=" + CutoffDate.Year + "-" + CutoffDate.Month + "-" + CutoffDate.Day + "&" +
          "page=0&" +
          "rows=" + _TotalEntryCount;
        HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(ServiceURL + "?" + URI));
        webRequest.BeginGetResponse(new AsyncCallback(HandleWebDownloadAttemptCallback), webRequest);
      }
      else // Otherwise just find a local copy
        _IsAvailable = LoadFromLocalFile();
    }
    /// <summary>
    /// Invoked when leaderboard data has been downloaded, or failed to do so.
    /// </summary>
    /// <param name="Result"></param>
    private void HandleWebDownloadAttemptCallback(IAsyncResult Result)
    {
      string result = Helpers.GetWebReturnString(Result);
      lock (this)
      {
        _WebActionInProgress = false;
        // Cleared before the reply is checked. On error the board is reloaded from file, and if
        // that fails it stays empty with IsAvailable false.
        _Entries.Clear();

        // A leading < denotes an error page.
        if (result.StartsWith("ERROR:") || result.Trim().StartsWith("<"))
          _IsAvailable = LoadFromLocalFile();
        else
        {
          // An empty board, or a record that is not an entry, adds nothing.
          foreach (string e in result.Split(new char[] { '|' }))
            if (EntrySplitter.IsMatch(e))
              _Entries.Add(Entry.Parse(e));

          // Saved locally so the offline fallback has the latest board.
          _IsAvailable = true;
          _HasRefreshed = true;
          StoreLocally();
        }
      } // lock(this)
    }
  }
}
