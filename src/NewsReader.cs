/*
 * Keeps a local copy of news images matching a server's summary; Update must be called each frame
 * after DownloadNews. DownloadNews requests the summary, and Update acts on the finished request
 * according to mState. A verified summary lists image ids. Kept images not in that list are
 * deleted, and missing ones are queued and then fetched one request at a time. Each fetched image
 * is written under persistentDataPath, and its id is appended to a dense PlayerPrefs list of "NI_"
 * keys counted by "NUM_NEWS". The delegate fires once the sequence ends, whether by error, a
 * rejected summary or an empty queue.
 */
using UnityEngine;
using System.Collections.Generic;

public class NewsReader
{
	private const string mNewsURL = "http://localhost:8081/newssummary";
	private const string mGetNewsImageURL = "http://localhost:8081/images";

	private const string mOutputPassword = "NEWS_OUTPUT_PASSWORD_PLACEHOLDER";
	private const string mInputPassword = "NEWS_INPUT_PASSWORD_PLACEHOLDER";

	private const string mPrefsNumNewsKey = "NUM_NEWS";
	private const string mPrefsNewsKey = "NI_";	

	public delegate void OnNewsDownloadedDelegate();

	/// <summary>
	/// Tells Update how to read the reply of the request held in mWWW.
	/// </summary>
	private enum State
	{
		None,
		DownloadingSummary,
		DownloadingNewsImage
	}

	private WWW mWWW;
	private OnNewsDownloadedDelegate mDelegate;
	private State mState;
	/// <summary>
	/// Ids still to fetch; DownloadPieceOfNews takes them from the front.
	/// </summary>
	private List<string> mNewsToDownload = new List<string>();
	/// <summary>
	/// Id of the image request in flight; it names the file and the list entry once the image
	/// arrives.
	/// </summary>
	private string mIdPieceDownloading;
	
	public NewsReader()
	{
	 }
	
	public void DownloadNews(OnNewsDownloadedDelegate _delegate = null)
	{
		mWWW = new WWW(ComposeNewsHeader());
		mState = State.DownloadingSummary;
		mDelegate = _delegate;
    }	
	
	public void Update()
	{		
		if (mWWW != null)
		{
			if (mWWW.isDone)
			{
				// True ends the whole sequence. False means a follow-up request has already
				// replaced mWWW.
				bool __endRequest = false;
				
				if (mWWW.error != null)
				{
					Debug.Log("error: " + mWWW.error);
					__endRequest = true;
				}
				else
				{
					switch (mState)
					{
					case State.DownloadingSummary:
						__endRequest = UpdateDownloadingSummary();						
						break;
						
					case State.DownloadingNewsImage:						
						__endRequest = UpdateDownloadingNewsImage();						
						break;
					}
				}
				
				// Also reached on a network error or a rejected summary, so the delegate marks the
				// end of the sequence, not success.
				if (__endRequest)
				{
					if (mDelegate != null)
						mDelegate();
					
					mWWW = null;
					mState = State.None;
					mDelegate = null;
				}	
			}
		}
	}

	/// <summary>
	/// Each image is written to a file named by its id, and the id is kept in the news list.
	/// </summary>
	bool UpdateDownloadingNewsImage()
	{
		SaveTextureToDisk(mIdPieceDownloading, mWWW.texture);
		// PlayerPrefs.GetInt returns 0 for a missing key, so the first image is stored as "NI_0"
		// and the count becomes 1.
		int __numNews = PlayerPrefs.GetInt(mPrefsNumNewsKey);
		PlayerPrefs.SetString(mPrefsNewsKey + __numNews, mIdPieceDownloading);
		PlayerPrefs.SetInt(mPrefsNumNewsKey, __numNews + 1);
		if (mNewsToDownload.Count == 0)
		{
			return true;
		}
		else
		{
			DownloadPieceOfNews();
			return false;
		}
	}
	
	bool UpdateDownloadingSummary()
	{
		string __response = mWWW.text;

		// A reply not starting with '1', or one whose checksum fails, falls through to return true
		// and ends the sequence without touching stored news.
		if (__response[0] == '1')
		{
			int __idxSep = __response.IndexOf('#');
			string __buff = __response.Substring(0,__idxSep);
			string __checkSum = __response.Substring(__idxSep+1,__response.Length-__idxSep-1);

			string __hash = Utils.sha256(__buff + Core.mGameName + mInputPassword);

			// Check the response
			if (__checkSum == __hash)
			{	
				// Drops the leading '1'. For "1a|b|" the loop collects "a" and "b"; any text after
				// the last '|' is ignored.
				__buff = __buff.Substring(1,__buff.Length-1);
				
				// Init list of images
				int __idxSep2 = __buff.IndexOf('|');
				
				List<string> __newImageList = new List<string>();
				while (__idxSep2 != -1)
				{
					string __id = __buff.Substring(0,__idxSep2);
					__newImageList.Add(__id);
					__buff = __buff.Substring(__idxSep2+1,__buff.Length-(__idxSep2+1));
					__idxSep2 = __buff.IndexOf("|");					
				}

				// Old entries are deleted before the queue is built, so ExistPieceOfNews checks
				// the list as it stands after the deletions.
				DeleteOldNews(__newImageList);

				foreach(string __id in __newImageList)
				{
					if (!ExistPieceOfNews(__id))
					{
						mNewsToDownload.Add(__id);
					}
				}
				// With nothing to fetch the download ends here.
				if (mNewsToDownload.Count == 0)
				{
					return true;
				}
				else
				{
					DownloadPieceOfNews();
					// Set after the new request starts, so its reply is handled by
					// UpdateDownloadingNewsImage.
					mState = State.DownloadingNewsImage;
				}
				
				return false;
			}
		}
		
		return true;
	}
	
	
	/// <summary>
	/// Callers first check that the queue is not empty; an empty queue would make the index 0 read
	/// throw.
	/// </summary>
	void DownloadPieceOfNews()
	{
		mIdPieceDownloading = mNewsToDownload[0];
		mWWW = new WWW(ComposeGetNewsImageHeader(mIdPieceDownloading));
		mNewsToDownload.RemoveAt(0);
	}

	bool ExistPieceOfNews(string _id)
	{
		return IndexOfPieceOfNews(_id) != -1;
	}

	/// <summary>
	/// Deletes each kept piece of news that the new summary no longer lists.
	/// </summary>
	void DeleteOldNews(List<string> _newNews)
	{
		// Walks down from the last entry, because DeleteNews moves the last entry into the removed
		// slot. Every entry above i has then already been checked.
		for (int i = PlayerPrefs.GetInt(mPrefsNumNewsKey) - 1; i >= 0; --i)
		{
			string __id = PlayerPrefs.GetString(mPrefsNewsKey + i);
			if (!_newNews.Contains(__id))
			{
				DeleteNews(__id);
			}
		}
	}

	/// <summary>
	/// Removes the piece's file and its entry; the last entry takes its place, so the list stays dense.
	/// </summary>
	void DeleteNews(string _id)
	{
		int __idx = IndexOfPieceOfNews(_id);
		if (__idx == -1)
			return;

		// With entries [a, b, c], deleting a gives idx 0 and last 2, so NI_0 becomes c, NI_2 is
		// removed and the count drops to 2, giving [c, b].
		System.IO.File.Delete(Application.persistentDataPath + "/" + _id);
		int __last = PlayerPrefs.GetInt(mPrefsNumNewsKey) - 1;
		PlayerPrefs.SetString(mPrefsNewsKey + __idx, PlayerPrefs.GetString(mPrefsNewsKey + __last));
		PlayerPrefs.DeleteKey(mPrefsNewsKey + __last);
		PlayerPrefs.SetInt(mPrefsNumNewsKey, __last);
	}

	/// <summary>
	/// Index of the id among the kept news, or -1.
	/// </summary>
	int IndexOfPieceOfNews(string _id)
	{
		int __numNews = PlayerPrefs.GetInt(mPrefsNumNewsKey);
		for (int i = 0; i < __numNews; ++i)
		{
			if (PlayerPrefs.GetString(mPrefsNewsKey + i) == _id)
				return i;
		}
		return -1;
	}

	// --------------------------------------------------------------------------------	
	string ComposeNewsHeader()
	{
		string game = Core.mGameName.Replace(" ", "_");
		// The key hashes the game name with the output password; spaces are replaced only in the g
		// parameter.
		string __key = Utils.sha256(Core.mGameName + mOutputPassword);
		
		return mNewsURL + "?p=" + Utils.GetPlatformID() 
			+ "&g=" + game
			+ "&k=" + __key;
	}

	string ComposeGetNewsImageHeader(string _id)
	{
		// Each image request carries its own key, hashed from the id and the output password.
		return mGetNewsImageURL + "?t=news&image=" + _id + "&k=" + Utils.sha256(_id + mOutputPassword);
    }

    // --------------------------------------------
    // UTILS
    // --------------------------------------------
    void SaveTextureToDisk(string _file, Texture2D _texture)
    {
        string __path = Application.persistentDataPath + "/" + _file;
        System.IO.File.WriteAllBytes(__path, _texture.EncodeToPNG());
    }

    Texture2D LoadTextureFromDisk(string _file)
    {
        // Uses the same path scheme as SaveTextureToDisk, so an id maps to one file.
        string __path = Application.persistentDataPath + "/" + _file;
        WWW __www = new WWW(__path);
        return __www.texture;
    }
}
