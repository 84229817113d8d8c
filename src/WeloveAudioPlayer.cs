/*
 * Bridges a Unity scene to the native wla audio engine through P/Invoke. Start checks for an
 * AudioSource and for the project file under StreamingAssets, then initializes the engine, sets
 * its data path, attaches the project and an optional start page. It then plays a looping streamed
 * AudioClip whose read callback pulls 16-bit stereo samples from the engine. Update polls the
 * engine's project error bit flags every frame and logs a combined message only when they change.
 * A static, lazily found Instance serves game code, and OnApplicationQuit and OnDestroy set a
 * shared static flag that makes Instance return null; quitting also shuts the engine down.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Result codes returned by the engine; here only AVALON_IS_SHUT_DOWN is compared, against the
/// value from _GetLastNextSampleResult in OnAudioRead.
/// </summary>
static class AVALON_RESULT
{
	public const int AVALON_SUCCESS = 0;
	public const int AVALON_ERROR = 1;
	public const int AVALON_SHUTTING_DOWN = 2;
	public const int AVALON_IS_SHUT_DOWN = 3;
	public const int AVALON_INITIALIZING = 4;
	public const int AVALON_MEMORY_ERROR = 5;
	public const int AVALON_FILE_ACCESS_ERROR = 6;
	public const int AVALON_FORMAT_ERROR = 7;
	public const int AVALON_RESOURCE_IN_USE = 8;
	public const int AVALON_SOCKET_NOT_FOUND = 9;
	public const int AVALON_OBJECT_NOT_FOUND = 10;
	public const int AVALON_RESOURCE_ALREADY_EXISTS = 11;
	public const int AVALON_OBJECTS_DEPEND_ON_THIS_OBJECT = 12;
};

/// <summary>
/// Single-bit flags that combine into the value from _GetProjectErrorFlags; DisplayAnyErrors tests
/// each bit on its own, so several problems can be reported in one message. PS_ALL_FLAGS covers the
/// low 16 bits.
/// </summary>
static class AVALON_PROJECT_ERROR_CODES
{
	public const uint PS_NONE = 0;
	public const uint PS_VERSION_MISMATCH_ENGINE = 1;
	public const uint PS_VERSION_MISMATCH_FILE = 2;
	public const uint PS_PARSE_ERROR = 4;
	public const uint PS_EXPIRED_DLL = 8;
	public const uint PS_EXPIRED_PROJECT = 16;
	public const uint PS_SIGNATURE_FAILED = 32;
	public const uint PS_SHA3_FAILED = 64;
	public const uint PS_SHA3_MODULE_FAILED = 128;
	public const uint PS_SHA3_BANK_FAILED = 256;
	public const uint PS_SHA3_PAGE_FAILED = 512;
	public const uint PS_NO_PROJECT = 0x8000;
	public const uint PS_ALL_FLAGS = 0xFFFF;
};

//-----------------------------------------------------------------------------------------
// Interface class with welove.audio Player
//-----------------------------------------------------------------------------------------
public class WeloveAudioPlayer : MonoBehaviour
{
#region Public members
	/// <summary>
	/// Returns null once the shutdown flag is set, so callers during quit or after destruction must
	/// handle null. Otherwise the first call, under the lock, searches the scene with
	/// FindObjectOfType and caches the result; if none is found it logs an error, returns null and
	/// searches again on the next call.
	/// </summary>
	public static WeloveAudioPlayer Instance
    {
        get
		{
			if (m_bShuttingDown)
			{
				return null;
			}
			
            lock (m_Lock)
            {
                if (m_Instance == null)
                {
					m_Instance = (WeloveAudioPlayer)FindObjectOfType(typeof(WeloveAudioPlayer));
                    
                    if (m_Instance == null)
                    {
                        Debug.LogError("Please create a GameAudio object and add WeloveAudioPlayer.cs as its component.");
                    }
                }

                return m_Instance;
            }
        }
    }

	//-----------------------------------------------------------------------------------------
	// Public interface
	//-----------------------------------------------------------------------------------------

	public bool WlaActivatePage(string page_production_code)
	{
		return _ActivatePage(page_production_code);
	}

	public bool WlaDeactivatePage(string page_production_code)
	{		
		return _DeactivatePage(page_production_code);
	}

	public bool WlaSetRegisterValue(string register_name, float value)
	{		
		// Passes an empty string as the page name; the float value is widened to the double that
		// the native signature takes.
		return _SetRegisterValue("", register_name, value);
	}

	public void WlaTransportPause()
	{
		_TransportPause();
	}

	public void WlaTransportPlay()
	{
		_TransportPlay();
	}

	public void WlaEnableDebugLog()
	{
		_EnableDebugLog();
	}

    //-----------------------------------------------------------------------------------------
    // WlaGetActivePatterns()
    //-----------------------------------------------------------------------------------------
    public PatternsList WlaGetActivePatterns()
    {
        // The builder's capacity and the limit given to the native side are both 2048 characters;
        // the returned text is parsed by JsonUtility, so PatternsList field names must match the
        // JSON keys.
        StringBuilder sb = new StringBuilder(2048);
        _GetStatusAsJson(sb, 2048);

        return JsonUtility.FromJson<PatternsList>(sb.ToString());
    }

    //-----------------------------------------------------------------------------------------
    // WlaGetActivePages()
    //-----------------------------------------------------------------------------------------
    public ActivePageList WlaGetActivePages()
	{
        StringBuilder sb = new StringBuilder(2048);
        // Uses the same 2048-character exchange as WlaGetActivePatterns, parsed into the
        // active_pages array of ActivePageList.
        _GetActivePagesAsJson(sb, 2048);

        return JsonUtility.FromJson<ActivePageList>(sb.ToString());
    }

    //-----------------------------------------------------------------------------------------
    // WlaGetProjectErrorFlags()
    //-----------------------------------------------------------------------------------------
    public uint WlaGetProjectErrorFlags()
    {
        return _GetProjectErrorFlags();
    }

    //-----------------------------------------------------------------------------------------
    // AttachToProject()
    //-----------------------------------------------------------------------------------------
    private void AttachToProject(string project_production_code)
    {
        _AttachToProject(project_production_code);
        Debug.Log("[wla] Attaching to project " + project_production_code);
    }

    //-----------------------------------------------------------------------------------------
    // DisplayAnyErrors()
    //-----------------------------------------------------------------------------------------
    private void DisplayAnyErrors()
    {
        uint flags = WlaGetProjectErrorFlags();

        // Don't keep reporting same error
        if(m_nLastErrorFlagsReported == flags) return;
        // Called from Update every frame. If the flags later drop back to 0, the 0 is stored but
        // nothing is logged, because no bit matches.
        m_nLastErrorFlagsReported = flags;
        
        // Messages are appended in bit order with no separator; for flags 0x8004 the text is the
        // parse-error message followed directly by the no-project message.
        string error_string = "";
        if((flags & AVALON_PROJECT_ERROR_CODES.PS_VERSION_MISMATCH_ENGINE) > 0) error_string += "Engine version mismatch.";
        if((flags & AVALON_PROJECT_ERROR_CODES.PS_VERSION_MISMATCH_FILE) > 0) error_string += "File version mismatch.";
        if((flags & AVALON_PROJECT_ERROR_CODES.PS_PARSE_ERROR) > 0) error_string += "Error parsing files.";
        if((flags & AVALON_PROJECT_ERROR_CODES.PS_EXPIRED_DLL) > 0) error_string += "DLL validity expired. Please check readme.txt.";
        if((flags & AVALON_PROJECT_ERROR_CODES.PS_EXPIRED_PROJECT) > 0) error_string += "The music project has expired. Please go to app.welove.audio and re-export to extend the period or check out the project for unlimited time validity.";
        if((flags & AVALON_PROJECT_ERROR_CODES.PS_SIGNATURE_FAILED) > 0) error_string += "Signature failed.";
        if((flags & AVALON_PROJECT_ERROR_CODES.PS_SHA3_FAILED) > 0) error_string += "Project SHA3 failed";
        if((flags & AVALON_PROJECT_ERROR_CODES.PS_SHA3_MODULE_FAILED) > 0) error_string += "A module SHA3 failed. One or more of the .avalon_module files have a different SHA3 value than expected.";
        if((flags & AVALON_PROJECT_ERROR_CODES.PS_SHA3_BANK_FAILED) > 0) error_string += "A bank SHA3 failed. One or more of the .avalon_bank files have a different SHA3 value than expected.";
        if((flags & AVALON_PROJECT_ERROR_CODES.PS_SHA3_PAGE_FAILED) > 0) error_string += "A page SHA3 failed. One or more of the .avalon_page files have a different SHA3 value than expected.";
        if((flags & AVALON_PROJECT_ERROR_CODES.PS_NO_PROJECT) > 0) error_string += "No project associated with this WLA Player.";

        // The string stays empty when none of the tested bits is set, so nothing is logged for 0
        // or for bits that have no message here.
        if(error_string.Length>0)
        {
            error_string = "[wla] welove.audio Engine error: " + error_string + "\nPlease refer to https://help.welove.audio/index.php?title=WeloveAudioPlayer for details";
            Debug.LogError(error_string);
        }
    }

	//-----------------------------------------------------------------------------------------
	// Unity MonoBehaviour object callbacks
	//-----------------------------------------------------------------------------------------

	void Start()
	{
		// Each early return in Start leaves the engine uninitialized and no clip playing, while
		// Update still polls the error flags every frame.
		AudioSource audioSource = GetComponent<AudioSource>();
		if(audioSource == null)
		{
			Debug.LogError("[wla] welove.audio Engine integration error: The game object hosting this script must also contain an Audio Source component.");
			return;
		}

		// Enable debug log output?
		if(m_EnableDebugLog)
		{
			// Issued before _Initialize, so it comes ahead of every other engine call in Start.
			WlaEnableDebugLog();
		}
				
		// Initialise the welove.audio Player
		int sample_rate = AudioSettings.outputSampleRate;
		// With the default subdirectory this is StreamingAssets/Music; both the project file check
		// and _SetAaacDataPath use this same path.
		string data_path = Application.streamingAssetsPath + "/" + m_MusicDataSubdirectory;
		if(!System.IO.Directory.Exists(data_path))
		{
			Debug.LogError("[wla] The directory '" + data_path + "' doesn't exist.\nPlease make sure the directory 'StreamingAssets' exists as a subdirectory of 'Assets'. Make sure '" + m_MusicDataSubdirectory + "' is a subdirectory of 'StreamingAssets' and it contains the extracted .zip file.");
			return;
		}
		Debug.Log("[wla] Data directory is '" + data_path + "'");
		
		// Load the audio project file (contains overview of project)
		string avp_filename = data_path + "/project/" + m_MusicProjectProductionCode + ".avalon_project";
		// The project file is expected at <data path>/project/<production code>.avalon_project;
		// with an empty production code the file name becomes just .avalon_project.
		if(!System.IO.File.Exists(avp_filename))
		{
			Debug.LogError("[wla] File '" + avp_filename + "' doesn't exist.");
			return;
		}

		// Initialise engine
		int status = _Initialize(1, 1, sample_rate, 2);
		// The engine is asked for native, in-game mode at Unity's output sample rate with 2
		// channels, matching the stereo clip created below. Status 1 is the only value treated as
		// a usable engine; for any other value the engine is shut down and Start returns, so no
		// page is activated and no clip is created.
		if(status == 1)
		{
			// The data path is set before the project is attached, pointing the engine at the same
			// directory where the project file was just found.
			_SetAaacDataPath(data_path);
			AttachToProject(m_MusicProjectProductionCode);
		}
		else
		{
			Debug.LogWarning("[wla] Another instance was running.");
			_Shutdown();
			return;
		}
			
		// Activate any startup page
		if(m_StartupMusicPage.Length > 0)
		{
            // Runs only after the project is attached; an empty name skips it, and the bool result
            // is not checked.
            WlaActivatePage(m_StartupMusicPage);
        }
        
        // Create audio clip used for playback		
		AudioClip clip = AudioClip.Create("welove.audio Player Output", sample_rate*2, 2, sample_rate, true, OnAudioRead);		
		// The clip is streamed: sample_rate*2 frames of 2 channels, which is two seconds at the
		// output rate, with OnAudioRead filling each buffer on demand. Looping keeps the source
		// requesting data for as long as it plays.
		audioSource.clip = clip;
		audioSource.loop = true;
		audioSource.Play();

		// Make this object persistent
		DontDestroyOnLoad(gameObject);
	}

	void Update()
	{
        DisplayAnyErrors();
    }

	void OnApplicationQuit()
	{
		// The flag is set before _Shutdown, so Instance stops handing out the component before the
		// engine goes down.
		m_bShuttingDown = true;
		Debug.Log("[wla] Shutting down");
		_Shutdown();
	}
	
	void OnDestroy()
	{
		// Only sets the flag; the engine is shut down in OnApplicationQuit, not here.
		m_bShuttingDown = true;
	}
#endregion // Public members

#region Private members
	/// <summary>
	/// Static, so once any instance sets it, it stays set for the rest of the run and Instance
	/// keeps returning null.
	/// </summary>
	private static bool m_bShuttingDown = false;
	private static object m_Lock = new object();
	private static WeloveAudioPlayer m_Instance = null;
    /// <summary>
    /// Starts at 0xFFFF, so the first poll that returns any other value is examined.
    /// </summary>
    private uint m_nLastErrorFlagsReported = 0xFFFF;

	//-----------------------------------------------------------------------------------------
	// welove.audio Player Plugin API (see wla.h)
	//-----------------------------------------------------------------------------------------
	[DllImport("wla", EntryPoint = "AAAC_Initialize")]
	static extern int	_Initialize(int native, int ingame_mode, int sample_rate, int channels);

	[DllImport("wla", EntryPoint = "AAAC_Shutdown")]
	static extern int	_Shutdown();

	/// <summary>
	/// LPStr marshals these strings as null-terminated ANSI text.
	/// </summary>
	[DllImport("wla", EntryPoint = "AAAC_AttachToProject")]
	static extern void	_AttachToProject([MarshalAs(UnmanagedType.LPStr)] string project_production_code);

	[DllImport("wla", EntryPoint = "AAAC_SetAaacDataPath")]
	static extern void	_SetAaacDataPath([MarshalAs(UnmanagedType.LPStr)] string aaac_data_path);

	[DllImport("wla", EntryPoint = "AAAC_GetProjectErrorFlags")]
	static extern uint	_GetProjectErrorFlags();

    [DllImport("wla", EntryPoint = "AAAC_ActivatePage")]
	static extern bool	_ActivatePage([MarshalAs(UnmanagedType.LPStr)] string page_production_code);
	
	[DllImport("wla", EntryPoint = "AAAC_DeactivatePage")]
	static extern bool	_DeactivatePage([MarshalAs(UnmanagedType.LPStr)] string page_production_code);

	[DllImport("wla", EntryPoint = "AAAC_SetRegisterValue")]
	static extern bool	_SetRegisterValue([MarshalAs(UnmanagedType.LPStr)] string page_name, [MarshalAs(UnmanagedType.LPStr)] string socket_name, double value);
	
	/// <summary>
	/// This import declares Cdecl explicitly; the others use DllImport's default calling
	/// convention. The [Out] array is filled by the native side with interleaved stereo shorts.
	/// </summary>
	[DllImport("wla", EntryPoint = "AAAC_GetAudioOutputStereo16bit", CallingConvention = CallingConvention.Cdecl)]
	static extern uint	_GetAudioOutputStereo16bit([Out] short[] destination, int num_sample_pairs);

	[DllImport("wla", EntryPoint = "AAAC_GetNextSample")]
	static extern float	_GetNextSample();

	[DllImport("wla", EntryPoint = "AAAC_GetLastNextSampleResult")]
	static extern int	_GetLastNextSampleResult();

	[DllImport("wla", EntryPoint = "AAAC_TransportPlay")]
	static extern void	_TransportPlay();

	[DllImport("wla", EntryPoint = "AAAC_TransportPause")]
	static extern void	_TransportPause();

	[DllImport("wla", EntryPoint = "AAAC_EnableDebugLog")]
    static extern void	_EnableDebugLog();

    /// <summary>
    /// The StringBuilder is marshaled as a writable buffer, and nMaxCount tells the native side how
    /// large it is.
    /// </summary>
    [DllImport("wla", EntryPoint = "AAAC_GetStatusAsJson")]
    static extern void  _GetStatusAsJson(StringBuilder lpString, int nMaxCount);

    [DllImport("wla", EntryPoint = "AAAC_GetActivePagesAsJson")]
    static extern void  _GetActivePagesAsJson(StringBuilder lpString, int nMaxCount);

	//-----------------------------------------------------------------------------------------
	// Additional public structure definitions (used for communicating to app)
	//-----------------------------------------------------------------------------------------
	[Serializable]
	public class ActivePageList
	{
		/// <summary>
		/// JsonUtility fills this only when the JSON key is exactly active_pages.
		/// </summary>
		public string[] active_pages;
	}

    [Serializable]
    public class PatternsList
    {
        [Serializable]
        public class Pattern
        {
            public string page;
            public string module;
            public string pattern;
            public float volume;
        }

        /// <summary>
        /// The JSON array must use the key patterns, and each element's keys must match the Pattern
        /// field names.
        /// </summary>
        public Pattern[] patterns;
    }

    //-----------------------------------------------------------------------------------------
    // Inspector instance data (configurable via editor)
    //-----------------------------------------------------------------------------------------
    [Header("Subdirectory of Assets/StreamingAssets")]
	public string	m_MusicDataSubdirectory = "Music";

	[Header("ID of the music project to play")]
	public string	m_MusicProjectProductionCode = "";

	/// <summary>
	/// Leaving this empty means no page is activated at start.
	/// </summary>
	[Header("Start-up settings")]
	public string	m_StartupMusicPage = "";

	[Header("Debug settings")]
	public bool		m_EnableDebugLog = false;

	//-----------------------------------------------------------------------------------------
	// OnAudioRead()
	//-----------------------------------------------------------------------------------------
	void OnAudioRead(float[] data)
	{
		// Any issues?
		if(_GetLastNextSampleResult() == AVALON_RESULT.AVALON_IS_SHUT_DOWN)
		{
			// When the last sample result is the shut-down code, the buffer is zeroed and the
			// native fetch is skipped, so the clip plays silence.
			for(int ii = 0; ii<data.Length; ++ii)
			{
				data[ii] = 0.0f;
			}
			return;
		}
		
		// Get samples from welove.audio C++ library and convert to Unity's float format
		short[] destination = new short[data.Length];
		// The buffer holds interleaved stereo floats, so data.Length/2 is the number of left/right
		// pairs: a 2048-float buffer asks for 1024 pairs, which fill all 2048 shorts.
		_GetAudioOutputStereo16bit(destination, data.Length/2);
		for(int ii = 0; ii<data.Length; ++ii)
		{
			// Dividing by 32768 maps the 16-bit range onto [-1,1).
			data[ii] = destination[ii] / 32768.0f;
		}
	}
#endregion // Private members
};
