/*
 * Stores settings, profile data and currency counts in PlayerPrefs through static properties, and
 * each setter writes and saves at once. Booleans are kept as the ints 1 and 0, and long counters
 * as decimal strings because PlayerPrefs has no 64-bit integer type. Awake runs a one-time reset
 * that wipes all stored keys and seeds defaults when a marker key is absent. The getter fallbacks
 * therefore matter only for keys that the reset does not seed.
 */
using UnityEngine;
using System;

public class PreferenceManager : MonoBehaviour 
{
	public static int profileID {
		get { return PlayerPrefs.GetInt ("profileID", 1); }
		set { PlayerPrefs.SetInt ("profileID", value); PlayerPrefs.Save (); }
	}

	/// <summary>
	/// Any stored value other than 1 reads as false, and the default of 0 makes an unset key false.
	/// </summary>
	public static bool isProfileSet {
		get { 
			int score = PlayerPrefs.GetInt ("isProfileSet", 0); 
			if (score == 1)
				return true;

			return false;
		}

		set { PlayerPrefs.SetInt ("isProfileSet", value == true ? 1 : 0); PlayerPrefs.Save (); }
	}

	public static bool isProfilePicChanged {
		get { 
			int score = PlayerPrefs.GetInt ("isProfilePicChanged", 0); 
			if (score == 1)
				return true;

			return false;
		}

		set { PlayerPrefs.SetInt ("isProfilePicChanged", value == true ? 1 : 0); PlayerPrefs.Save (); }
	}

	public static bool isProfileNameChanged {
		get { 
			int score = PlayerPrefs.GetInt ("isProfileNameChanged", 0); 
			if (score == 1)
				return true;

			return false;
		}
		set { PlayerPrefs.SetInt ("isProfileNameChanged", value == true ? 1 : 0); PlayerPrefs.Save (); }
	}

	public static bool isFirstLaunch {
		get { 
			// Unlike most flags, this one defaults to 1, so a missing key reads as true; it uses a
			// separate key from firstLaunch.
			int score = PlayerPrefs.GetInt ("isFirstLaunch", 1); 
			if (score == 1)
				return true;

			return false;
		}
		set { PlayerPrefs.SetInt ("isFirstLaunch", value == true ? 1 : 0); PlayerPrefs.Save (); }
	}

	public static bool isBgSoundEnabled {
		get { 
			// Reads and writes the key isSoundEnabled, not a key matching the property name.
			int score = PlayerPrefs.GetInt ("isSoundEnabled", 1); 
			if (score == 1)
				return true;

			return false;
		}
		set { PlayerPrefs.SetInt ("isSoundEnabled", value == true ? 1 : 0); PlayerPrefs.Save (); }
	}

	public static bool isSFXEnabled {
		get { 
			int score = PlayerPrefs.GetInt ("isSFXEnabled", 1); 
			if (score == 1)
				return true;

			return false;
		}
		set { PlayerPrefs.SetInt ("isSFXEnabled", value == true ? 1 : 0); PlayerPrefs.Save (); }
	}

	public static int gameType {
		get { return PlayerPrefs.GetInt ("gameType", 1); }
		set { PlayerPrefs.SetInt ("gameType", value); PlayerPrefs.Save (); }
	}

	public static int levelTheme {
		get { return PlayerPrefs.GetInt ("levelTheme", 1); }
		set { PlayerPrefs.SetInt ("levelTheme", value); PlayerPrefs.Save (); }
	}

	public static bool showTutorial {
		get { 
			// No default is passed, so GetInt returns 0 and an unset key reads as false.
			int score = PlayerPrefs.GetInt ("showTutorial"); 
			if (score == 1)
				return true;

			return false;
		}
		set { PlayerPrefs.SetInt ("showTutorial", value == true ? 1 : 0); PlayerPrefs.Save (); }
	}

	public static bool firstLaunch {
		get { 
			int score = PlayerPrefs.GetInt ("firstLaunch", 1); 
			if (score == 1)
				return true;

			return false;
		}
		set { PlayerPrefs.SetInt ("firstLaunch", value == true ? 1 : 0); PlayerPrefs.Save (); }
	}

	public static bool adsEnabled {
		get { 
			int score = PlayerPrefs.GetInt ("adsEnabled"); 
			if (score == 1)
				return true;

			return false;
		}
		set { PlayerPrefs.SetInt ("adsEnabled", value == true ? 1 : 0); PlayerPrefs.Save (); }
	}

	public static float sfxVolume {
		// An unset key reads as 0f; the first-launch setup seeds 1f here and 0.75f for
		// audioVolume.
		get { return PlayerPrefs.GetFloat ("sfxVolume"); }
		set { PlayerPrefs.SetFloat ("sfxVolume", value); PlayerPrefs.Save (); }
	}

	public static float audioVolume {
		get { return PlayerPrefs.GetFloat ("audioVolume"); }
		set { PlayerPrefs.SetFloat ("audioVolume", value); PlayerPrefs.Save (); }
	}

	public static long coins_guest {

		get { 
			// Int64.Parse throws if the stored string is not a valid integer, and an empty or
			// missing value falls back to 1000.
			string value = PlayerPrefs.GetString ("coins_guest");
			if (!String.IsNullOrEmpty (value)) {
				return Int64.Parse (value); 
			} else {
				return 1000;
			}
		}

		set { 
			// Negative amounts are clamped, so subtracting past zero stores 0: with 50 coins,
			// coins_guest -= 80 stores 0.
			if (value < 0) {
				value = 0;
			}

			PlayerPrefs.SetString ("coins_guest", Convert.ToString (value));
			PlayerPrefs.Save (); 
		}
	}

	public static long coins_fb {

		get { 
			string value = PlayerPrefs.GetString ("coins_fb");
			if (!String.IsNullOrEmpty (value)) {
				return Int64.Parse (value); 
			} else {
				// This fallback differs from the one in coins_guest; the first-launch setup writes
				// 10000 to both keys, so this value is seen only while the key is empty.
				return 11000;
			}
		}

		set { 
			if (value < 0) {
				value = 0;
			}

			PlayerPrefs.SetString ("coins_fb", Convert.ToString (value));
			PlayerPrefs.Save (); 
		}
	}

	public static long tickets {

		get { 
			string value = PlayerPrefs.GetString ("tickets");
			if (!String.IsNullOrEmpty (value)) {
				return Int64.Parse (value); 
			} else {
				return 0;
			}
		}

		set { 
			if (value < 0) {
				value = 0;
			}

			PlayerPrefs.SetString ("tickets", Convert.ToString (value));
			PlayerPrefs.Save (); 
		}
	}

	public static string playerName {
		get { return PlayerPrefs.GetString ("playerName", "Guest"); }
		set { PlayerPrefs.SetString ("playerName", value); PlayerPrefs.Save (); }
	}

	public static string playerAvatar {
		get { return PlayerPrefs.GetString ("playerAvatar", "0m"); }
		set { PlayerPrefs.SetString ("playerAvatar", value); PlayerPrefs.Save (); }
	}

	public static int playerLevel {
		get { return PlayerPrefs.GetInt ("playerLevel", 0); }
		set { PlayerPrefs.SetInt ("playerLevel", value); PlayerPrefs.Save (); }
	}

	public static int isAcceptedPolicy {
		get { return PlayerPrefs.GetInt ("isAcceptedPolicy", 0); }
		set { PlayerPrefs.SetInt ("isAcceptedPolicy", value); PlayerPrefs.Save (); }
	}

	public static int playerXPLevel {
		get { return PlayerPrefs.GetInt ("playerXPLevel", 0); }
		set { PlayerPrefs.SetInt ("playerXPLevel", value); PlayerPrefs.Save (); }
	}

	public static long playerXP {
		get { 
			string value = PlayerPrefs.GetString ("playerXP");
			if (!String.IsNullOrEmpty (value)) {
				return Int64.Parse (value); 
			} else {
				return 0;
			}
		}

		set { 
			if (value < 0) {
				value = 0;
			}

			PlayerPrefs.SetString ("playerXP", Convert.ToString (value));
			PlayerPrefs.Save (); 
		}
	}

	public static bool playAsGuest {
		get { 
			int score = PlayerPrefs.GetInt ("playAsGuest", 1); 
			if (score == 1)
				return true;

			return false;
		}
		set { PlayerPrefs.SetInt ("playAsGuest", value == true ? 1 : 0); PlayerPrefs.Save (); }
	}

	public static string playerLastSession {
		get { 
			// When unset, returns midnight of yesterday's local date encoded with
			// DateTime.ToBinary as a string, which Int64.Parse followed by DateTime.FromBinary
			// turns back into a date.
			DateTime lastLogin = DateTime.Now.Date.AddDays (-1);
			string session = PlayerPrefs.GetString ("playerLastSession", lastLogin.ToBinary ().ToString ());
			return session; 
		}
		set { PlayerPrefs.SetString ("playerLastSession", value); PlayerPrefs.Save (); }
	}

	/// <summary>
	/// Returns an empty string when unset.
	/// </summary>
	public static string playerTicketSession {
		get { 
			string session = PlayerPrefs.GetString ("playerTicketSession");
			return session; 
		}
		set { PlayerPrefs.SetString ("playerTicketSession", value); PlayerPrefs.Save (); }
	}

	void Awake ()
	{
		SetupGamePreferenceOnFirstLaunch ();
	}

	void SetupGamePreferenceOnFirstLaunch ()
	{
		int buildNo = 65;
		// The marker key is buildNo's decimal string. If it is missing, DeleteAll wipes every
		// stored preference, including coins and XP, and the marker is then written so the reset
		// runs only once per marker value.
		if (!PlayerPrefs.HasKey (buildNo.ToString ())) {
			PlayerPrefs.DeleteAll ();
			PlayerPrefs.Save ();

			PlayerPrefs.SetInt (buildNo.ToString (), buildNo);

			// Each assignment goes through the property setters above, which save one by one; the
			// final Save covers the marker written directly with SetInt.
			coins_guest = 10000;
			coins_fb = 10000;
			isBgSoundEnabled = true;
			audioVolume = 0.75f;
			sfxVolume = 1f;
			gameType = 1;
			playerAvatar = "0m";
			playerName = "GUEST";
			showTutorial = true;
			adsEnabled = true;
			PlayerPrefs.Save ();
		}
	}
}
