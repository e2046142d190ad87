/*
 * Loads the car catalogue and turns it into drivable cars. Start runs LoadSprites, which reads the
 * host text and the cardata.json catalogue from StreamingAssets, loads three sprites per car from
 * Resources, and then tunes each car's gears in SetCarProperties. Only after that does it start
 * the user, upgrade and dealer setup and raise UserData.IsLoaded. LoadCar then copies one
 * catalogue entry onto a GameCar: sprites, wheel offsets, exhaust particles and, if asked, the
 * engine sound. The catalogue in CData is the shared state, and it is null while a load is in
 * progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
public class CarData : MonoBehaviour
{
    /// <summary>
    /// Static pool of display names. Many entries carry trailing space padding of differing
    /// lengths, and it is kept as written.
    /// </summary>
    public static List<string> BotList = new List<string>()
    {
        "P2R_Fan","Per4m                  ","Per4Media              ","K20 Fan                ","B18C Monster           ","Killa J Swap           ","Jiggy Jay              ","72 Monster             ","IpWorks                ","Mama Topic             ","Sclectro               ","SkierTrump             ","Mr. Red Hat            ","Sowirepa               ","Stalker                ","Grab Em Hard           ","Gasumbo                ","Flashy Lena            ","Girls4ever             ","Wakanda Forever!       ","Iron Fist Masters      ","Honda Lights           ","L15 Fanatic            ","WheelieKing            ","That Acura Dude        ","tHatAcuragIrL          ","VsM/RaCiNgCoM          ","PowerRevRacing.com     ","Power Rev Racing       ","P2R                    ","Mount Minodex             ","BravavexStudios           ","Bravavex Studios          ","TaruMans               ","TurboTLs               ","TL Type S              ","SHGG Motorsports       ","NipponPowerz           ","MaxRPM                 ","KsKRacer               ","KskSpeed               ","Indoor Kart            ","Kart Champ 2019        ","Fk8 Owner 1723         ","Supras 4 Life          ","Thanos Snap            ","Hood Exit              ","Undefeaated            ","StrongTools            ","Snapping ON            ","SuperGT                ","Fuji Speedway          ","Spoon Hatch            ","Mugen Triple           ","Tripe Threat!          ","Son Goku               ","Kakarot Super          ","Super Saiyian          ","Future Trunks          ","4evEr UpON T0pp        ","Alpha Male             ","SendyouPacking         ","nova.yeah1             ","idk Minodex               ","NovaYeah1              ","Minodex10Y                ","SuperSaiyan_Nova       ","SuperSaiyan/Minodex       ","D.B.Zracer             ","1racer                 ","68496futfyui           ","Racer 9                ","Robo Machine!          ","I'm OK!                ","BrEaD_CrUmB            ","5.0_PoPo               ","Super DAD              ","dun dun dunnn          ","Swipe Master           ","SwipeKing!             ","Hard Parking!!         ","InTeRnET TRoll         ","#wicked__KiCK          ","WAFFLES                "
    };

    /// <summary>
    /// Ids that RandomLowLevelCar draws from. Each id needs a matching Car.Id in the loaded
    /// catalogue, because LoadCar looks cars up by exact Id and List.Find returns null when nothing
    /// matches.
    /// </summary>
    public static string[] LowLevelCars = new string[]
    {
        "D1.5 A/T","D1.6 E/F","D1.6 E/G","D1.6 A/T","L1.5 G/K","L1.5 Z/F","L1.5 Z/E"
    };

    /// <summary>
    /// LoadSprites replaces this with the parsed catalogue and sets it to null first, so it is null
    /// while a load is running.
    /// </summary>
    public Data CData = new Data();

    #region accessors
    [System.Serializable]
    public class Data
    {
        public List<Car> CarList = new List<Car>();
    }
    [System.Serializable]
    public class Car
    {
        public string Id;

        /// <summary>
        /// Not serialized. LoadSprites fills the three sprites from the Sprite* path strings below,
        /// which are relative to Resources/Sprites.
        /// </summary>
        [System.NonSerialized]
        public Sprite Back;
        [System.NonSerialized]
        public Sprite Body;
        [System.NonSerialized]
        public Sprite Tire;

        public string SpriteBack;
        public string SpriteBody;
        public string SpriteTire;

        /// <summary>
        /// The unlock price defaults to 100 Gold when the catalogue entry gives none.
        /// </summary>
        public UserData.Currency ToUnlock = new UserData.Currency(UserData.CurrencyTypes.Gold, 100);

        public string Sound = "";
        /// <summary>
        /// These three defaults (190, 2200, 1200) are the baselines that SetCarProperties measures
        /// each car against, so a car left at the defaults keeps the default gears.
        /// </summary>
        public float TopSpeed = 190;
        public float Acceleration = 2200;
        public float Mass = 1200;
        /// <summary>
        /// LoadCar recognises "FWD", "BWD" and "AWD" when it places the exhaust particles. Any
        /// other value leaves the particles untouched.
        /// </summary>
        public string Pull = "FWD";
        public float StartOffset = 0;

        /// <summary>
        /// Both are derived from MaxRPM. With 8500, RedLine is 7500 and Limiter is the midpoint,
        /// 8000; LoadEngineSound uses Limiter as the sound's RPM cap.
        /// </summary>
        public float RedLine { get { return MaxRPM - 1000; } } public float Limiter { get { return (MaxRPM + RedLine) / 2; } }

        public float MaxRPM = 8500;

        /// <summary>
        /// Local wheel offsets. LoadCar multiplies them by tireMod before applying them.
        /// </summary>
        public Vector3 FrontTire = new Vector3(0, -1.07f);
        public Vector3 RearTire = new Vector3(0, -1.07f);

        /// <summary>
        /// Five default gears with overlapping speed bands (min, top), each paired with an RPMPower
        /// value. SetCarProperties shifts them per car.
        /// </summary>
        private readonly List<Gear> Gears = new List<Gear>()
        {
            new Gear(1,0,60,2200),
            new Gear(2,40,90,2000),
            new Gear(3,70,120,1800),
            new Gear(4,100,160,1500),
            new Gear(5,120,190,1200)
        };

        /// <summary>
        /// Returns the live list, not a copy, so changes to the gears change the car itself.
        /// </summary>
        public List<Gear> GetGears { get { return Gears; } }

        [System.Serializable]
        public class Gear
        {
            public int Index = 0;
            public float TopSpeed = 0;
            public float MinSpeed = 0;
            public float RPMPower = 1;
            public Gear(int _Index, float _MinSpeed, float _TopSpeed, float _RPMPower)
            {
                this.Index = _Index;
                this.TopSpeed = _TopSpeed;
                this.MinSpeed = _MinSpeed;
                this.RPMPower = _RPMPower;
            }
            /// <summary>
            /// Each upgrade level adds one unit of top speed. For example, a top speed of 90 with 5
            /// upgrades gives 95.
            /// </summary>
            public float GetModifiedTopSpeed(int Upgrade)
            {
                return TopSpeed + Upgrade;
            }

            /// <summary>
            /// Scales RPMPower by the square root of how far the requested gear sits past this
            /// gear's Index. Each upgrade lowers the 2200 divisor by 10. For example, Index 1, Gear
            /// 1, RPMPower 2200 and no upgrades gives sqrt(1)*1 = 1.
            /// </summary>
            public float SpeedPower(int Gear, int Upgrades = 0)
            {
                return Mathf.Sqrt(Gear - Index+1)*(RPMPower/(2200 - (Upgrades*10)));
            }
            /// <summary>
            /// Maps speed linearly from MinSpeed to the upgraded top speed onto 3500 through
            /// MaxRPM. For example, gear 40–90 at speed 65 with MaxRPM 8500 gives 3500 + 0.5*5000 =
            /// 6000.
            /// </summary>
            public float GetRPMAtSpeed(float Speed,float MaxRPM, int Upgrades = 0)
            {
                return 3500 + (((Speed - MinSpeed) / (GetModifiedTopSpeed(Upgrades) - MinSpeed)) * (MaxRPM - 3500));
            }
        }
    }
    #endregion
    void Start()
    {
        StartCoroutine(LoadSprites());
    }

    /// <summary>
    /// Adds to each gear's current values, so every extra call shifts the gears again.
    /// </summary>
    public void SetCarProperties()
    {
        foreach (Car c in CData.CarList)
        {
            float speedDiff = c.TopSpeed - 190;
            float accelerationDiff = c.Acceleration - 2200;
            float massDiff = c.Mass - 1200;

            float mod = 0;
            for (int i = 0; i < c.GetGears.Count; i++)
            {
                // Top speed moves by one fifth of the speed difference plus the signed fourth root
                // of the mass difference. For example, TopSpeed 200 and Mass 1281 give 10/5 +
                // 81^0.25 = 2 + 3 = 5.
                mod = speedDiff / 5 + Mathf.Pow(Mathf.Abs(massDiff), 0.25f) * (massDiff > 0 ? 1 : -1);

                c.GetGears[i].TopSpeed += mod;
                // Heavier cars lose power one-for-one against extra acceleration. For example,
                // Acceleration 2300 and Mass 1281 add 100 - 81 = 19.
                c.GetGears[i].RPMPower += accelerationDiff - massDiff;

                // Floors stop extreme catalogue values from giving a gear under 60 top speed or
                // under 800 power.
                c.GetGears[i].TopSpeed = Mathf.Max(60, c.GetGears[i].TopSpeed);
                c.GetGears[i].RPMPower = Mathf.Max(800, c.GetGears[i].RPMPower);
            }


        }
    }

    /// <summary>
    /// Restarts the whole load, which rebuilds CData from disk and discards the tuned gears and
    /// sprites.
    /// </summary>
    public void Refresh()
    {
        Start();
    }
    IEnumerator LoadSprites()
    {
        ScreenManager.Instance.PanelAssetLoad.SetActive(true);
        CData = null;

        UnityWebRequest www = UnityWebRequest.Get(Application.streamingAssetsPath + "/serverip.txt");
        yield return www.SendWebRequest();
        // The text of serverip.txt is stored as it is in the network host.
        Valvizo.Network.Host = www.downloadHandler.text;
        www.Dispose();

        www = UnityWebRequest.Get(Application.streamingAssetsPath + "/cardata.json");
        yield return www.SendWebRequest();
        CData = JsonUtility.FromJson<Data>(www.downloadHandler.text);
        www.Dispose();

        ScreenManager.Instance.AssetLoadFill.fillAmount = 0.1f;
        // The first 0.1 of the bar covers the two file reads, and the remaining 0.9 is split over
        // three sprites per car. With 10 cars, each sprite adds 0.03.
        float fillPerSprite = 0.9f / (CData.CarList.Count * 3);

        foreach (Car c in CData.CarList)
        {
            // Each Resources load is awaited before its asset is read, so the sprites arrive one
            // at a time and in order.
            ResourceRequest load = Resources.LoadAsync<Sprite>("Sprites/" + c.SpriteBody);
            yield return load;

            c.Body = (Sprite)load.asset;
            ScreenManager.Instance.AssetLoadFill.fillAmount += fillPerSprite;

            load = Resources.LoadAsync<Sprite>("Sprites/" + c.SpriteBack);
            yield return load;

            c.Back = (Sprite)load.asset;
            ScreenManager.Instance.AssetLoadFill.fillAmount += fillPerSprite;

            load = Resources.LoadAsync<Sprite>("Sprites/" + c.SpriteTire);
            yield return load;

            c.Tire = (Sprite)load.asset;
            ScreenManager.Instance.AssetLoadFill.fillAmount += fillPerSprite;
        }

        // Gear tuning runs only once the catalogue exists. IsLoaded is raised last, after user
        // data, upgrade UI and dealer setup have returned.
        SetCarProperties();
        Manager.Instance._UserData.Load();
        Manager.Instance._Upgrades.InitializeUI();
        Dealer.Initialize();
        UserData.IsLoaded = true;
    }

    public void LoadCar(ref GameCar gameCar, string Id, bool DontSetPosition = false, float tireMod = 1, bool LoadSound = false)
    {
        // Any previous engine sound is removed first, so switching cars never leaves two sounds on
        // one GameCar.
        if(gameCar.EngineSound != null)
        {
            Destroy(gameCar.EngineSound.gameObject);
        }
        Car car = CData.CarList.Find(x => x.Id == Id);

        // World cars use SpriteRenderers and UI previews use Images. The renderer set wins when
        // both are assigned.
        if (gameCar.RendererBack != null)
        {
            gameCar.RendererBack.sprite = car.Back;
            gameCar.RendererBody.sprite = car.Body;
            gameCar.RendererTireBack.sprite = car.Tire;
            gameCar.RendererTireFront.sprite = car.Tire;
        }
        else if (gameCar.ImageBack != null)
        {
            gameCar.ImageBack.sprite = car.Back;
            gameCar.ImageBody.sprite = car.Body;
            gameCar.ImageTireBack.sprite = car.Tire;
            gameCar.ImageFireFront.sprite = car.Tire;
        }

        gameCar.CData = car;

        if (!DontSetPosition)
            gameCar.SetProperPosition(0f);

        // Wheel 0 is the rear and wheel 1 is the front. Both are scaled by tireMod.
        gameCar.Wheels[0].transform.localPosition = car.RearTire * tireMod;
        gameCar.Wheels[1].transform.localPosition = car.FrontTire * tireMod;

        if (LoadSound)
            Manager.Instance.StartCoroutine(LoadEngineSound(gameCar, car));

        if (gameCar.GasParticle.Count > 0)
            switch (car.Pull)
            {
                // A single-axle drive keeps one particle on the driven tire and destroys any
                // second particle.
                case "BWD":
                    gameCar.GasParticle[0].GetComponent<FollowTransform>().target = gameCar.RendererTireBack.transform;
                    if (gameCar.GasParticle.Count > 1)
                    {
                        Destroy(gameCar.GasParticle[1].gameObject);
                        gameCar.GasParticle.RemoveAt(1);
                    }
                    break;
                case "FWD":
                    gameCar.GasParticle[0].GetComponent<FollowTransform>().target = gameCar.RendererTireFront.transform;
                    if (gameCar.GasParticle.Count > 1)
                    {
                        Destroy(gameCar.GasParticle[1].gameObject);
                        gameCar.GasParticle.RemoveAt(1);
                    }
                    break;
                case "AWD":
                    // All-wheel drive needs two particles, so the first is cloned under the car
                    // when only one exists.
                    if (gameCar.GasParticle.Count < 2)
                        gameCar.GasParticle.Add(Instantiate(gameCar.GasParticle[0], gameCar.transform));

                    gameCar.GasParticle[0].GetComponent<FollowTransform>().target = gameCar.RendererTireBack.transform;
                    gameCar.GasParticle[1].GetComponent<FollowTransform>().target = gameCar.RendererTireFront.transform;
                    break;
            }
    }

    /// <summary>
    /// Loads the sound prefab from Resources/EngineSounds by the car's Sound name and attaches a
    /// copy to the car.
    /// </summary>
    public static IEnumerator LoadEngineSound(GameCar gameCar, Car car, bool PlayIgnition = false)
    {
        ResourceRequest load = Resources.LoadAsync<RealisticEngineSound_mobile>("EngineSounds/" + car.Sound);
        yield return load;

        // An earlier load for the same car may have finished first; its sound is replaced.
        if (gameCar.EngineSound != null)
            Destroy(gameCar.EngineSound.gameObject);
        gameCar.EngineSound = Instantiate((RealisticEngineSound_mobile)load.asset, gameCar.transform);
        gameCar.EngineSound.maxRPMLimit = car.Limiter;
        // A spatialBlend of 1 makes the sound fully 3D.
        gameCar.EngineSound.spatialBlend = 1f;
        // The player's engine is mixed at 0.3 and other cars at 0.05, both scaled by the global
        // volume.
        gameCar.EngineSound.masterVolume = (gameCar.IsPlayer ? 0.3f : 0.05f) * SoundManager.CurrentSoundVolume;

        if(PlayIgnition)
            AudioSource.PlayClipAtPoint(gameCar.EngineSound.IgnitionClip, Camera.main.transform.position, SoundManager.CurrentSoundVolume);
    }

    public string RandomCar()
    {
        // The integer Random.Range excludes its upper bound, so any index in the list can be
        // picked.
        return CData.CarList[UnityEngine.Random.Range(0, CData.CarList.Count)].Id;
    }

    public string RandomLowLevelCar()
    {
        return LowLevelCars[UnityEngine.Random.Range(0, LowLevelCars.Length)];
    }
}
