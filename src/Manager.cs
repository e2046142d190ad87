/*
 * Runs a two-car race in which Cars[0] is always the opponent (a local AI, a bot or a remote
 * player) and Cars[1] is always the local player. FindMatch logs in and starts a 15-second
 * fallback that switches to a random bot. A connected player instead goes through OpponentFound,
 * StartMatch and a time handshake carried by MessageTypes.Time, after which both sides call
 * StartGame at an agreed moment. Network messages are JSON-serialized NetworkMessage subclasses.
 * OnRelayMessage reads their Type first and then decodes them into reused instances. The static
 * CurrentGameStatus setter updates the UI, music and throttle together. Update starts
 * CalculateWinner once both cars are disabled, and that method awards XP, records, achievements
 * and the payout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using static UserData;
using static RaceCosts;
using static RaceCosts.Cost;

#pragma warning disable CS1998 // Async methods lacks 'await' operators and will run synchronously
#pragma warning disable CS0618 // type or member is obsolete


public class Manager : MonoBehaviour
{
	/// <summary>
	/// Returns true only when the permission is already granted. Otherwise it fires the request and
	/// returns false, so FindMatch abandons this attempt and the user has to try again.
	/// </summary>
	public static bool RequestInternet()
    {
		Debug.Log("RequestInternet ()");
		if (!Permission.HasUserAuthorizedPermission(InternetPermission))
        {
			Debug.Log("Internet is restricted, requesting permission.");
			Permission.RequestUserPermission(InternetPermission);
			return false;
		}
		else
        {
			Debug.Log("True");
			return true;
        }
    }

	/// <summary>
	/// Android permission name that RequestInternet checks and requests.
	/// </summary>
	private const string InternetPermission = "android.permission.INTERNET";


	/// <summary>
	/// Tag written into every NetworkMessage. OnRelayMessage reads it first to decide which
	/// concrete type to decode the same JSON into.
	/// </summary>
	public enum MessageTypes
    {
		CarData,
		CurrentStatus,
		Time,
		UserFinish,
		ReRace,
		FacebookName

	}

	/// <summary>
	/// Every method here indexes exactly two cars: 0 is the opponent and 1 is the local player.
	/// </summary>
	public GameCar[] Cars = new GameCar[2];

	[System.Serializable]
	public class NetworkMessage
	{
		public MessageTypes Type;
	}

	/// <summary>
	/// Scratch object that OnRelayMessage overwrites with each incoming message only to read its
	/// Type.
	/// </summary>
	NetworkMessage _networkmessage = new NetworkMessage();
	/// <summary>
	/// Carries the sender's Car so the receiver can load the same model and upgrade data into
	/// Cars[0].
	/// </summary>
	class UserCarData : NetworkMessage
    {
		public Car CData;

		public UserCarData() { }
		public UserCarData(Car data)
        {
			Type = MessageTypes.CarData;
			CData = data;
		}
    }
	class UserFinish : NetworkMessage
    {
		public double finish;
		public bool IsWon;

		public UserFinish() { }
		/// <summary>
		/// The finish time is rounded to six decimals, so 12.3456789 is sent as 12.345679.
		/// </summary>
		public UserFinish(double f, bool _IsWon)
        {
			Type = MessageTypes.UserFinish;
			finish = Math.Round(f, 6);
			IsWon = _IsWon;
        }
	}

	[System.Serializable]
	class UserTime : NetworkMessage
    {
		public UserTime() { }
		public UserTime(float _time)
        {
			Type = MessageTypes.Time;
			time = _time;
        }
		public float time;
    }

	class UserCurrentStatus : NetworkMessage
    {
		public UserCurrentStatus() { }
		/// <summary>
		/// Values are rounded to four decimals and widened to double; for example, a distance of
		/// 153.123456 becomes 153.1235.
		/// </summary>
		public UserCurrentStatus(float _distance, double _time, int _gear, float _speed, float _ping)
        {
			Type = MessageTypes.CurrentStatus;
			distance = Math.Round(_distance, 4);
			gear = _gear;
			speed = Math.Round(_speed, 4);
			time = Math.Round(_time, 4);
			ping = Math.Round(_ping, 4);
        }
		public double distance;
		public double time;
		public int gear;
		public double speed;
		public double ping;
    }

	/// <summary>
	/// One reused instance per message type. JsonUtility.FromJsonOverwrite only replaces fields
	/// present in the JSON, so any field a message omits keeps the value from the previous message
	/// of that type.
	/// </summary>
	UserCarData _usercardata = new UserCarData();
	UserCurrentStatus _usercurrentstatus = new UserCurrentStatus();
	UserTime _usertime = new UserTime();
	UserFinish _userfinish = new UserFinish();


	public class FacebookName : NetworkMessage
    {
		public FacebookName() { }
		public FacebookName(string name)
        {
			Type = MessageTypes.FacebookName;
			_Name = name;
        }
		public string _Name;
	}
	FacebookName _facebookname = new FacebookName();


	/// <summary>
	/// Assigned in Start. The CurrentGameStatus setter reads Instance.Cars, so the status must not
	/// be set before Start has run.
	/// </summary>
	public static Manager Instance;
	public Upgrades _Upgrades;
	public Challenges _Challenges;
	public CarData _CarData;
	public UserData _UserData;
	public MobileInput _MobileInput;
	[SerializeField] Canvas MainCanvas;


	public enum GameType
    {
		AI,
		FakeOnline,
		Online
    }
	/// <summary>
	/// StartGame only forces AI when asked to. Otherwise the value comes from OpponentFound,
	/// OnLogout or OnPlayerDisconnected.
	/// </summary>
	public static GameType CurrentGameType = GameType.AI;

	
	public enum GameStatus
    {
		NotPlaying,
		Counting,
		Started
    }
	static GameStatus _CurrentGameStatus;
	/// <summary>
	/// Every assignment shows the disableWhilePlaying objects only for NotPlaying. It switches
	/// music for Counting and NotPlaying but leaves it as is for Started. It enables gas on both
	/// cars only for Started.
	/// </summary>
	public static GameStatus CurrentGameStatus
	{
		get
		{
			return _CurrentGameStatus;
		}
		set
		{
			_CurrentGameStatus = value;
			foreach (GameObject g in ScreenManager.Instance.disableWhilePlaying)
            {
				g.SetActive(value == GameStatus.NotPlaying);

			}
			if (value == GameStatus.Counting)
				SoundManager.Instance.PlayMusic(false);
			else if (value == GameStatus.NotPlaying)
				SoundManager.Instance.PlayMusic(true);
			foreach (GameCar g in Instance.Cars)
				g.EnableGas(value == GameStatus.Started);
		}
	}

	/// <summary>
	/// The countdown starts before the cars are prepared. For AI and FakeOnline the opponent car is
	/// chosen locally; for Online, Cars[0] is loaded by the CarData message. The local car comes
	/// from the current selection, or from a fixed id during the tutorial.
	/// </summary>
	public void StartGame(bool IsAI, string specificCar = null)
    {
		if (IsAI)
			CurrentGameType = GameType.AI;
		Debug.Log("StartGame(): " + CurrentGameType);
		ScreenManager.Instance.Game(true);
		StartCount();
		if (CurrentGameType == GameType.AI || CurrentGameType == GameType.FakeOnline)
		{
			if (specificCar == null)
			{
				// A level below 3 draws from the low-level pool; for example, level 2 gets a
				// low-level car and level 3 gets any car.
				_CarData.LoadCar(ref Cars[0], User.Currencies.Find(x => x.Type == CurrencyTypes.Level).Amount < 3 ? _CarData.RandomLowLevelCar() : _CarData.RandomCar(), false, 1f, true);
			}
			else
			{
				_CarData.LoadCar(ref Cars[0], specificCar, false, 1f, true);
			}
			// A new Car built from the loaded car's id gives the opponent its own upgrade data,
			// separate from any earlier race.
			Cars[0].UData = new Car(Cars[0].CData.Id);
			// From level 3 onward, items 0 to 5 each get a random level from 1 to 6, because the
			// int overload of Random.Range excludes its upper bound.
			if (User.Currencies.Find(x => x.Type == CurrencyTypes.Level).Amount >= 3)
				for (int a = 0; a < 6; a++)
				{
					Cars[0].UData.Items[a].Level = UnityEngine.Random.Range(1, 7);
				}
		}
		
		// Resets both cars' start state. A _Finish of -1 means no finish time has been recorded
		// yet.
		for (int c = 0; c < 2; c++)
        {
			
			Cars[c].speed = 20;
			Cars[c].CurrentGear = 0;
			Cars[c].rpm = 2000;
			Cars[c]._Finish = -1;
			Cars[c].enabled = true;
		}

		ScreenManager.Instance.OnlineUsername.SetActive(CurrentGameType != GameType.AI);
		Cars[1].UData = User.CarList[User.CurrentCar];
		_CarData.LoadCar(ref Cars[1], UserData.IsTutorial ? "J3.2 E/G" : Cars[1].UData.CarId, false, 1f, true);
	}

	/// <summary>
	/// The player's OnlineWon is true when the opponent car is still enabled, which means the
	/// player finished first. That flag and the time elapsed since RaceStartTime are sent to a
	/// lobby opponent. A failed race goes straight back to the menu.
	/// </summary>
	public void EndGame(bool success = true)
    {
		Cars[1].OnlineWon = Cars[0].enabled;
		Debug.Log("EndGame");
		if (success)
		{
			if (Valvizo.Network.IsInLobby)
			{
				SendNetworkMessage(new UserFinish((DateTime.Now - RaceStartTime).TotalSeconds, Cars[0].enabled));
			}
			// Fireworks need a win by more than 20 units on x; positions 500 and 470 differ by 30
			// and qualify.
			if (Cars[0].enabled && Mathf.Abs(Cars[0].transform.position.x - Cars[1].transform.position.x) > 20)
			{
				fireworks = StartCoroutine(FireworksEffect());
			}
		}
        else
        {
			BackToMenu();
        }
    }

	/// <summary>
	/// Kept so CalculateWinner can stop the effect.
	/// </summary>
	Coroutine fireworks;
	/// <summary>
	/// Stamped by CountEnd. Both finish and status messages measure elapsed time from this value.
	/// </summary>
	public static DateTime RaceStartTime;
	/// <summary>
	/// Ten cycles of a 4.4-second burst followed by a 1-second pause, about 54 seconds in total,
	/// unless CalculateWinner stops it earlier.
	/// </summary>
	IEnumerator FireworksEffect()
    {
		for (int count = 10; count > 0; count--)
		{
			ScreenManager.Instance.FireworkColorful.GetComponent<AudioSource>().enabled = true;
			ScreenManager.Instance.FireworkColorful.Open(true);
			yield return new WaitForSeconds(4.4f);
			ScreenManager.Instance.FireworkColorful.GetComponent<ParticleSystem>().Stop();
			ScreenManager.Instance.FireworkColorful.GetComponent<AudioSource>().enabled = false;
			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// The listener is added here and removed in CountEnd, so it fires once per countdown.
	/// </summary>
	void StartCount()
    {
		CurrentGameStatus = GameStatus.Counting;
		ScreenManager.Instance.GameCounter.GetComponent<Visibility>().Open(true);
		Debug.Log(ScreenManager.Instance.GameCounter.gameObject.activeSelf);
		ScreenManager.Instance.GameCounter.counterFinish.AddListener(CountEnd);
		ScreenManager.Instance.GameCounter.SetCounter(5, this);
	}

	/// <summary>
	/// Removes itself before setting Started, which is what enables gas, and then stamps the race
	/// start time.
	/// </summary>
	void CountEnd()
    {
		ScreenManager.Instance.GameCounter.counterFinish.RemoveListener(CountEnd);
		Debug.Log("Start Race!");
		CurrentGameStatus = GameStatus.Started;
		RaceStartTime = DateTime.Now;
	}

    /// <summary>
    /// Instance is set here, and it must exist before any status change. Swipes shift the player's
    /// gear. The network event handlers are wired once for the object's lifetime.
    /// </summary>
    void Start()
    {
		_UserData = new UserData();
		Instance = this;
		ScreenManager.Instance.UserRematch.onClick.AddListener(()=>
		{
			ScreenManager.Instance.OpponentWaiting.text = "Waiting response from " + Opponent;
			ScreenManager.Instance.OpponentWaiting.transform.parent.gameObject.SetActive(true);
			SendNetworkMessage(new NetworkMessage() { Type = MessageTypes.ReRace });
			// OpponentRematch text is filled by the ReRace handler when the opponent asked first
			// and cleared in CalculateWinner. Non-empty text means both sides agreed, so the match
			// starts immediately.
			if (!string.IsNullOrEmpty(ScreenManager.Instance.OpponentRematch.text))
			{
				StartMatch(true);
			}
			ScreenManager.Instance.UserRematch.gameObject.SetActive(false);
		});
		Cars[1].IsPlayer = true;
		_MobileInput.OnSwipe += Cars[1].ChangeGear;

		Valvizo.Network.Initialize(this);
		Valvizo.Network.OnLoginSuccess += OnLoginSuccess;
		Valvizo.Network.OnLobbyJoined += OnLobbyJoined;
		Valvizo.Network.OnLoginFailed += OnLoginFailed;
		Valvizo.Network.OnPlayerConnected += OnPlayerConnected;
		Valvizo.Network.OnPlayerDisconnected += OnPlayerDisconnected;
		Valvizo.Network.OnRelayMessage += OnRelayMessage;
		Valvizo.Network.OnLogout += OnLogout;
		ScreenManager.Instance.facebookLogin.onClick.AddListener(()=>FacebookLogin.Login());
		ScreenManager.Instance.facebookLogout.onClick.AddListener(()=>FacebookLogin.Logout());
	}
    /// <summary>
    /// CalculateWinner sets NotPlaying before its first yield, so the check below starts it only
    /// once per race. Q toggles the whole main canvas.
    /// </summary>
    void Update()
    {
		Valvizo.Network.Update();
		if (CurrentGameStatus == GameStatus.Started && !Cars[0].enabled && !Cars[1].enabled)
        {
			StartCoroutine(CalculateWinner());
        }
		if (Input.GetKeyDown(KeyCode.Q))
        {
			MainCanvas.gameObject.SetActive(!MainCanvas.gameObject.activeSelf);
		}
	}

	Coroutine fakeMatchListener;
	public static string Opponent;


	/// <summary>
	/// Advances once per frame for 15 seconds, turning the waiting gauge at -17.33 degrees per
	/// second; 15 × -17.33 ≈ -260. If no real player has stopped it by then, it logs out and
	/// matches against a random bot name.
	/// </summary>
	IEnumerator WaitForFakeMatch () {
		float w = 0;
        while (w < 15f)
        {
			yield return new WaitForSeconds(Time.deltaTime);
			w+= Time.deltaTime;
			gaugeRot = -17.33f * w;
			foreach (RectTransform r in ScreenManager.Instance.waitingGauge)
			{
				r.rotation = Quaternion.Euler(0, 0, gaugeRot);
			}
		}
		Debug.Log("Need to fake match now.");
		Valvizo.Network.Logout();
		OpponentFound(CarData.BotList[UnityEngine.Random.Range(0, CarData.BotList.Count)], true);
    }
	float gaugeRot;
	/// <summary>
	/// A diamond is required here but is only deducted in OpponentFound, for both real and bot
	/// matches.
	/// </summary>
	public void FindMatch()
    {
        if (User.Currencies.Find(x => x.Type == CurrencyTypes.Diamond).Amount < 1)
			return;
		if (ScreenManager.Instance.UsernameInput.text.Length < 1)
        {
			ScreenManager.Instance.UsernameInput.GetComponentInChildren<Text>().text = "Enter a username.";
			EventSystem.current.SetSelectedGameObject(ScreenManager.Instance.UsernameInput.gameObject);
			return;
        }
		ScreenManager.Instance.PanelWaiting.Open(true);
		if (!RequestInternet())
        {
			return;
        }
		// Logs in with the Facebook id when logged in to Facebook, otherwise with the typed
		// username. That value later becomes the opponent's Opponent name.
		Valvizo.Network.Login(FacebookLogin.IsLoggedIn ? FacebookLogin.FacebookId : ScreenManager.Instance.UsernameInput.text);
		fakeMatchListener = StartCoroutine(WaitForFakeMatch());
	}

	/// <summary>
	/// Clears the opponent state, closes the matchmaking panels, cancels the bot fallback and hides
	/// the game. It logs out only if still connected.
	/// </summary>
	public void BackToMenu()
    {
		foreach (GameCar g in Cars)
		{
			g.keepContinue.enabled = false;
		}
		Cars[0].IsOtherPlayer = false;
		Opponent = null;
		ScreenManager.Instance.PanelWaiting.Open(false);
		ScreenManager.Instance.PanelMatchFound.Open(false);
		Debug.Log("match closed.");
		if (fakeMatchListener != null)
			StopCoroutine(fakeMatchListener);
		ScreenManager.Instance.Game(false);
		if (Valvizo.Network.IsConnected)
			Valvizo.Network.Logout();
	}
	/// <summary>
	/// A successful login goes straight into Play. An opponent joining is reported later through
	/// OnPlayerConnected.
	/// </summary>
	private void OnLoginSuccess()
	{
		Valvizo.Network.Play();
	}

	/// <summary>
	/// Cancels the bot fallback so that a failed login does not turn into a fake match.
	/// </summary>
	private void OnLoginFailed(string error)
	{
		Debug.Log("OnLoginFailed () " + error);
		ScreenManager.Instance.PanelWaiting.Open(false);
		if (fakeMatchListener != null)
			StopCoroutine(fakeMatchListener);
	}

	private void OnLobbyJoined(bool Value)
	{
		
	}

	/// <summary>
	/// The player's own username is ignored, and any other connection is treated as the opponent. A
	/// Facebook display name is sent so the opponent's label can show it.
	/// </summary>
	private void OnPlayerConnected(string Username)
	{
		Debug.Log("OnPlayerConnected () " + Username);
		if (Username != Valvizo.Network.Username)
		{
			OpponentFound(Username);
			if (FacebookLogin.IsLoggedIn)
				SendNetworkMessage(new FacebookName(FacebookLogin.FacebookName));
		}
	}

	/// <summary>
	/// Shared by real and bot matches. Only a real match marks Cars[0] as another player. Opponent
	/// becomes both the name on the label and the target of SendNetworkMessage.
	/// </summary>
	void OpponentFound(string Username, bool IsFakeMatch = false)
    {
		AudioSource.PlayClipAtPoint(SoundManager.Instance.OpeningSound, Camera.main.transform.position, SoundManager.CurrentSoundVolume);
		User.AddCurrency(CurrencyTypes.Diamond, -1);
		ScreenManager.Instance.PanelWaiting.Open(false);
		ScreenManager.Instance.PanelMatchFound.Open(true);
		StartCoroutine(SpeedUpGauge());
		Cars[0].IsOtherPlayer = !IsFakeMatch;
		CurrentGameType = IsFakeMatch ? GameType.FakeOnline : GameType.Online;
		Opponent = Username;
		ScreenManager.Instance.OnlineUsername.GetComponentInChildren<Text>(true).text = Username;
		StartMatch();
		if (fakeMatchListener != null)
			StopCoroutine(fakeMatchListener);
	}

	/// <summary>
	/// For about one second, it turns the gauge a further 400 degrees per second until it passes
	/// -260. From -100, for example, it reaches the limit in about 0.4 seconds.
	/// </summary>
	IEnumerator SpeedUpGauge()
    {
		float t = 1;
        while (t > 0)
        {
			yield return new WaitForSeconds(Time.deltaTime);
			t -= Time.deltaTime;
			if (gaugeRot > -260f)
				gaugeRot -= Time.deltaTime * 400;
			foreach (RectTransform r in ScreenManager.Instance.waitingGauge)
			{
				r.rotation = Quaternion.Euler(0, 0, gaugeRot);
			}
		}
    }

	/// <summary>
	/// In a real match only the non-master starts the handshake through SendTime, while the master
	/// waits for that Time message. Fake matches always start through SendTime. IsLoading shows the
	/// loading panel for rematches.
	/// </summary>
	void StartMatch(bool IsLoading = false)
    {
		if (IsLoading)
			ScreenManager.Instance.PanelLoading.Open(true);
		Debug.Log("StartMatch");
		if (CurrentGameType != GameType.FakeOnline)
		{
			if (Valvizo.Network.CurrentLobby.Master != Valvizo.Network.Username)
				StartCoroutine(SendTime());
		}
		else
			StartCoroutine(SendTime());
	}

	/// <summary>
	/// After 3 seconds, a real match sends this client's Time.time and car; a fake match starts the
	/// bot race locally.
	/// </summary>
	IEnumerator SendTime()
    {
		yield return new WaitForSeconds(3f);
		if (CurrentGameType != GameType.FakeOnline)
		{
			SendNetworkMessage(new UserTime(Time.time));
			SendData();
		}
		else
			StartGame(false);
	}
	/// <summary>
	/// Both a logout and an opponent disconnect downgrade the game type to FakeOnline and stop
	/// treating Cars[0] as the remote player.
	/// </summary>
	private void OnLogout()
	{
		Debug.Log("OnDisconnected ()");
		CurrentGameType = GameType.FakeOnline;
		Cars[0].IsOtherPlayer = false;
	}

	private void OnPlayerDisconnected(string Username)
	{
		Debug.Log("OnPlayerDisconnected() " + Username);
		CurrentGameType = GameType.FakeOnline;
		Cars[0].IsOtherPlayer = false;
	}

	/// <summary>
	/// Last ping reported by the opponent. It is added to this client's ping and refresh rate to
	/// project the player's position ahead.
	/// </summary>
	float OpponentPing;

	/// <summary>
	/// rpm and speed are local copies passed by ref, so CalculateAfter projects them forward
	/// without changing Cars[1]. The message carries the projected distance and speed, the elapsed
	/// race time and this client's raw ping.
	/// </summary>
	public void UpdateUserStatus()
	{
		float rpm = Cars[1].rpm;
		float speed = Cars[1].speed;
		SendNetworkMessage(new UserCurrentStatus(Cars[1].CalculateAfter(Cars[1].transform.localPosition.x, Valvizo.Network.Ping+OpponentPing+Valvizo.Network.RefreshRate, ref rpm, ref speed),
														(DateTime.Now - RaceStartTime).TotalSeconds,
														Cars[1].CurrentGear,
														speed,
														Valvizo.Network.Ping));
	}

	void OnRelayMessage(Valvizo.Messages.P2PMessage message)
	{
		// Decodes in two passes: first only Type, then the full message into the instance that
		// matches that Type.
		JsonUtility.FromJsonOverwrite(message.message, _networkmessage);
		switch (_networkmessage.Type)
        {
            case MessageTypes.FacebookName:
				JsonUtility.FromJsonOverwrite(message.message, _facebookname);
				Debug.Log("Facebook name received: " + _facebookname);
				ScreenManager.Instance.OnlineUsername.GetComponentInChildren<Text>(true).text = _facebookname._Name;
				StartCoroutine(LoadFacebookImage());
				break;
            case MessageTypes.CarData:
				JsonUtility.FromJsonOverwrite(message.message, _usercardata);
                Cars[0].UData = _usercardata.CData;
				_CarData.LoadCar(ref Cars[0], _usercardata.CData.CarId, false, 1f, true);
				break;
			case MessageTypes.CurrentStatus:
				JsonUtility.FromJsonOverwrite(message.message, _usercurrentstatus);
				// Gear is synchronized as a difference; an opponent in gear 3 while Cars[0] is in
				// gear 1 gives ChangeGear(2).
				int shift = _usercurrentstatus.gear - Cars[0].CurrentGear;
				Cars[0].ChangeGear(shift);
				OpponentPing = (float)_usercurrentstatus.ping;
				// Speed and RPM are only taken over when the car is in gear, so in gear 0 the
				// local speed is kept.
				if (Cars[0].CurrentGear != 0)
				{
					Cars[0].speed = (float)_usercurrentstatus.speed;
                    Cars[0].CalculateRPM();
				}
				break;
			case MessageTypes.Time:
				Debug.Log("Time sync received.");
				JsonUtility.FromJsonOverwrite(message.message, _usertime);
				// The master receives the non-master's time T and replies with T+4 and its own
				// car, then starts in 4 seconds. The non-master waits T+4 minus its current time;
				// if the reply arrives at T+0.5, it waits 3.5 seconds.
				if (Valvizo.Network.CurrentLobby.Master == Valvizo.Network.Username)
                {
					SendNetworkMessage(new UserTime(_usertime.time + 4f));
					SendData();
					StartCoroutine(StartGameInSeconds(4f));
					Valvizo.Network.NextRelayUpdate = Time.time + 4f;
				}
                else
                {
					StartCoroutine(StartGameInSeconds(_usertime.time - Time.time));
					Valvizo.Network.NextRelayUpdate = _usertime.time;
				}
				break;
			case MessageTypes.UserFinish:
				// Stores the opponent's finish time and win claim, then puts the car at the finish
				// line and disables it. Once the player's car is also disabled, Update starts
				// CalculateWinner.
				JsonUtility.FromJsonOverwrite(message.message, _userfinish);
				Cars[0]._Finish = _userfinish.finish;
				Cars[0].OnlineWon = _userfinish.IsWon;
				Debug.Log("Opponent finish: " + _userfinish.finish);
                Cars[0].keepContinue.enabled = true;
                Cars[0].SetProperPosition(Cars[0].FinishLine.localPosition.x);
                Cars[0].enabled = false;
				break;
			case MessageTypes.ReRace:
				// The rematch button is hidden after the player presses it. A hidden button
				// therefore means the player already asked, so the match starts; otherwise the
				// player is only prompted.
				if (!ScreenManager.Instance.UserRematch.gameObject.activeSelf)
					StartMatch(true);
				else
					ScreenManager.Instance.OpponentRematch.text = Opponent + " wants to rematch.";
				break;
		}
	}

	IEnumerator LoadFacebookImage()
	{
		// Opponent is used as the Graph id. On the real-match path it holds the opponent's login
		// id, which is their Facebook id when they logged in through Facebook.
		string url = "https://graph.facebook.com/"+Opponent+"/picture";
		Debug.Log(url);
		var webrequest = UnityWebRequestTexture.GetTexture(url);
		yield return webrequest.SendWebRequest();

		Debug.Log(Opponent + " requesting image. ");
		// On error the existing icon stays in place, and the request is disposed in both cases.
		if (string.IsNullOrEmpty(webrequest.error))
		{
			Debug.Log("Facebook image received.");
			Texture2D texture = DownloadHandlerTexture.GetContent(webrequest);
			ScreenManager.Instance.OnlineUsername.transform.Find("icon").GetComponent<Image>().sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		}
		webrequest.Dispose();
	}

	/// <summary>
	/// Serializes any object with JsonUtility and addresses it to Opponent, which must already be
	/// set.
	/// </summary>
	public static void SendNetworkMessage(object networkmessage)
	{
		Valvizo.Network.SendMessage(Opponent, JsonUtility.ToJson(networkmessage));
	}

	/// <summary>
	/// Sends the player's currently selected car, which the receiver loads into its Cars[0].
	/// </summary>
	void SendData()
    {
		SendNetworkMessage(new UserCarData(User.CarList[User.CurrentCar]));
	}

	/// <summary>
	/// The match-found panel stays open until the agreed start time.
	/// </summary>
	IEnumerator StartGameInSeconds(float seconds)
    {
		Debug.Log("StartGameInSeconds()");
		yield return new WaitForSeconds(seconds);
		ScreenManager.Instance.PanelMatchFound.Open(false);
		StartGame(false);
	}


	private int _RewardPayout;
	/// <summary>
	/// The label suffix depends on _PayoutType, so that field must be set before the property is
	/// assigned.
	/// </summary>
	public int RewardPayout
    {
        get
        {
			return _RewardPayout;
        }
		set
        {
			_RewardPayout = value;
			ScreenManager.Instance.Payout.AdditionalString = _PayoutType == CostType.Diamond ? " GEMS" : " COINS";
			ScreenManager.Instance.Payout.text = value;
			Debug.Log("payout text: " + value);
        }
    }

	public System.Action UserWin;
	CostType _PayoutType;
	/// <summary>
	/// Credits Gold when the payout type is Gold and Diamond for any other type.
	/// </summary>
	public void GetReward()
    {
		User.AddCurrency(_PayoutType == CostType.Gold ? CurrencyTypes.Gold : CurrencyTypes.Diamond, _RewardPayout);
	}

	/// <summary>
	/// Boosts the payout by 25 percent and rounds it; 100 becomes 125, and 30 × 1.25 = 37.5 rounds
	/// to 38. Hiding the button allows the boost only once.
	/// </summary>
	void VideoWatched()
    {
		Debug.Log("Boost payout " + RewardPayout * 1.25f);
		ScreenManager.Instance.PayoutButton.SetActive(false);
		RewardPayout = Mathf.RoundToInt(RewardPayout * 1.25f);
	}

	/// <summary>
	/// Setting NotPlaying first stops Update from starting this again. When both OnlineWon flags
	/// agree, the lower finish time wins; a user time of 12.1 against 12.4 means the user wins.
	/// </summary>
	public IEnumerator CalculateWinner()
    {
		Advertisements.OnVideoWatched = VideoWatched;
		CurrentGameStatus = GameStatus.NotPlaying;
		Debug.Log($"CalculateWinner (): opponent {Cars[0]._Finish} user: {Cars[1]._Finish}");
		bool WinnerIsUser = false;
		if (Cars[0].OnlineWon == Cars[1].OnlineWon)
		{
			Debug.Log("Winner conflict");
			WinnerIsUser = Cars[1]._Finish < Cars[0]._Finish;
		}
		else
		{
			WinnerIsUser = Cars[1].OnlineWon;
		}
		// XP per race: an online race gives 20, an online win adds 20 more, a quick race gives 10,
		// and any win adds 15. An online win therefore totals 55 XP.
		if (CurrentGameType == GameType.Online || CurrentGameType == GameType.FakeOnline)
	    {
			_Challenges.MakeProgress(Challenges.Challenge.Type.CompleteXOnlineRaces, 1, "");
			User.AddCurrency(CurrencyTypes.XP, 20);
			if (WinnerIsUser)
			{
				_Challenges.MakeProgress(Challenges.Challenge.Type.WinXOnlineRaces, 1, "");
				User.AddCurrency(CurrencyTypes.XP, 20);
			}
		}
        else
        {
			User.AddCurrency(CurrencyTypes.XP, 10);
			_Challenges.MakeProgress(Challenges.Challenge.Type.CompleteXQuickRaces, 1, "");
		}
		if (WinnerIsUser)
        {
			User.AddCurrency(CurrencyTypes.XP, 15);
			_Challenges.MakeProgress(Challenges.Challenge.Type.WinXRacesWithYCar, 1, Cars[1].CData.Id);
        }
		ScreenManager.Instance.GearUpTutorial.Open(false);
		ScreenManager.Instance.PowerShift.Open(false);

		User._Records.CompletedAll++;
		StartCoroutine(User.CheckTenMatch(IsTutorial));

		// Removes spaces, slashes and dots, so "J3.2 E/G" becomes "J32EG", which is used as an
		// achievement key prefix.
		string carSlug = Cars[1].CData.Id.Replace(" ", "").Replace("/", "").Replace(".", "");

		if (CurrentGameType != GameType.AI)
		{
			SocialInterface.IncreaseMultipleAchievement(new string[] { carSlug + "OnlineRaces" });
			if (WinnerIsUser)
			{
				User._Records.WonOnline++;
				SocialInterface.IncreaseMultipleAchievement(new string[] { "Win", "OnlineRace" });
				SocialInterface.IncreaseMultipleAchievement(new string[] { carSlug + "OnlineWins" });
			}
			else
			{
				User._Records.LoseOnline++;
			}
			User._Records.CompletedOnline++;
		}
		else
        {
			if (WinnerIsUser)
			{
				User._Records.Won++;
				SocialInterface.IncreaseMultipleAchievement(new string[] { "Win", "Races" }, "Online");
				SocialInterface.IncreaseMultipleAchievement(new string[] { carSlug + "RaceWins" });
			}
			else
			{
				User._Records.Lose++;
			}
		}
		if (WinnerIsUser)
		{
			SocialInterface.IncreaseMultipleAchievement(new string[] { "Win", "st", "Race" });
			SocialInterface.IncreaseMultipleAchievement(new string[] { carSlug + "Wins" });
		}
		ScreenManager.Instance.UpdateOnlineRecord();
		User.Save();
		// Waits one second before stopping the fireworks and destroying both cars' engine sound
		// objects.
		yield return new WaitForSeconds(1f);
		if (fireworks != null)
			StopCoroutine(fireworks);
		ScreenManager.Instance.FireworkColorful.Open(false);

		foreach (GameCar g in Cars)
        {
			Destroy(g.EngineSound.gameObject);
		}


		ScreenManager.Instance.OpponentRematch.text = "";
		ScreenManager.Instance.OpponentWaiting.transform.parent.gameObject.SetActive(false);
		ScreenManager.Instance.UserRematch.gameObject.SetActive(true);
		ScreenManager.Instance.FinishTimeOpponent.text = Math.Round(Cars[0]._Finish, 6).ToString();
		ScreenManager.Instance.FinishTimeUser.text = Math.Round(Cars[1]._Finish, 6).ToString();
		Color c;
		ColorUtility.TryParseHtmlString("#43b759", out c);
		ScreenManager.Instance.FinishTimeUser.color = WinnerIsUser ? c : Color.red;

		// After a gesture is shown it is blocked for the next 15 calls. Otherwise it appears when
		// CompletedAll minus CurrentRaces is divisible by 3 (coins) or by 5 (gems); a difference
		// of 6 shows the coins gesture and sets Blocker[0] to 15.
		if (Blocker[0] <= 0)
		{
			if ((User._Records.CompletedAll - CurrentRaces) % 3 == 0)
			{
				ScreenManager.Instance.Gesture_Coins.SetActive(true);
				Blocker[0] = 15;
			}
		}
		else
			Blocker[0]--;
		if (Blocker[1] <= 0)
		{
			if ((User._Records.CompletedAll - CurrentRaces) % 5 == 0)
			{
				ScreenManager.Instance.Gesture_Gems.SetActive(true);
				Blocker[1] = 15;
			}
		}
		else
			Blocker[1]--;
		// The career reward applies only to a career win; every other race is priced by level,
		// online flag and result. Career is cleared afterwards either way.
		if (!Career.Active || !WinnerIsUser)
		{
			GetCost(User.Currencies.Find(x => x.Type == CurrencyTypes.Level).Amount, CurrentGameType!=GameType.AI, WinnerIsUser, out _RewardPayout, out _PayoutType);
		}
        else
        {
			_RewardPayout = Career.GetReward(out _PayoutType);
        }
		Career.Active = false;
		// UserWin fires only on a win and is then cleared, so a subscriber applies to a single
		// race.
		if (WinnerIsUser)
			UserWin?.Invoke();
		UserWin = null;
		// Assigned through the property only after GetCost or Career.GetReward has set
		// _PayoutType, so the label shows the right suffix.
		RewardPayout = _RewardPayout;
		ScreenManager.Instance.PayoutCoin.SetActive(_PayoutType == CostType.Gold);
		ScreenManager.Instance.PayoutDiamond.SetActive(_PayoutType == CostType.Diamond);
		ScreenManager.Instance.MatchResultWin.SetActive(WinnerIsUser);
		ScreenManager.Instance.MatchResultLose.SetActive(!WinnerIsUser);
		ScreenManager.Instance.PanelRaceFinished.Open(true);
		ScreenManager.Instance.PanelGame.Open(false);
		ScreenManager.Instance.PayoutButton.SetActive(WinnerIsUser);
		if (Valvizo.Network.IsConnected)
			Valvizo.Network.Logout();

        SocialInterface.AddRecord(SocialInterface.LeaderboardTypes.OnlineRacesWon, User._Records.WonOnline);
		SocialInterface.AddRecord(SocialInterface.LeaderboardTypes.RacesWon, User._Records.Won);
		// Cleared last, after CheckTenMatch has already received the race's tutorial flag.
		IsTutorial = false;
	}
}
