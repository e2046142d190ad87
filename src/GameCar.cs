using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A car on the track, in the menu or at the dealer. While a race runs, each physics step adds
/// the current gear's power to the speed up to that gear's top speed, sets the rpm from the
/// speed, and moves the car along x. The AI shifts by itself; an online opponent is driven by
/// Manager's messages and never finishes by itself.
/// </summary>
public class GameCar : MonoBehaviour
{
    /// <summary>
    /// Speed (km/h) gained per physics step at a SpeedPower of 1: 25 km/h a second.
    /// </summary>
    public const float Acceleration = 0.5f;

    public float speed;
    public float rpm;
    public int CurrentGear;
    public double _Finish = -1;

    [NonSerialized] public CarData.Car CData;
    [NonSerialized] public UserData.Car UData;

    public bool IsPlayer;
    public bool IsOtherPlayer;
    public bool OnlineWon;

    /// <summary>
    /// Milliseconds the AI waits at its shift point before shifting up.
    /// </summary>
    public float AISkill = 320 + Mathf.Max(1500 - 1 * 500, 0);

    public Transform FinishLine;
    public KeepContinue keepContinue;
    public RealisticEngineSound_mobile EngineSound;

    public SpriteRenderer RendererBack;
    public SpriteRenderer RendererBody;
    public SpriteRenderer RendererTireBack;
    public SpriteRenderer RendererTireFront;

    public Image ImageBack;
    public Image ImageBody;
    public Image ImageTireBack;
    public Image ImageFireFront;

    /// <summary>
    /// Rear, then front.
    /// </summary>
    public Transform[] Wheels = new Transform[2];
    public List<ParticleSystem> GasParticle = new List<ParticleSystem>();

    float shiftAt = -1;

    bool Racing { get { return Manager.CurrentGameStatus == Manager.GameStatus.Started && CData != null; } }

    void FixedUpdate()
    {
        if (!Racing)
            return;
        float x = transform.localPosition.x;
        Step(ref x, ref speed, ref rpm);
        transform.localPosition = new Vector3(x, transform.localPosition.y, transform.localPosition.z);

        if (!IsOtherPlayer && x + CData.StartOffset >= FinishLine.localPosition.x)
        {
            _Finish = (DateTime.Now - Manager.RaceStartTime).TotalSeconds;
            keepContinue.enabled = true;
            enabled = false;
            if (IsPlayer)
                Manager.Instance.EndGame();
        }
    }

    void Update()
    {
        if (!Racing)
            return;
        if (EngineSound != null)
            EngineSound.engineCurrentRPM = rpm;
        if (IsPlayer)
        {
            ScreenManager.Instance.CurrentGear.text = CurrentGear == 0 ? "N" : CurrentGear.ToString();
            ScreenManager.Instance.RPMPointer.rotation = Quaternion.Euler(0, 0, 90 - rpm / CData.MaxRPM * 180);
            if (UserData.IsTutorial && CurrentGear < 5 && rpm >= CData.RedLine - 250 && !ScreenManager.Instance.GearUpTutorial.activeSelf)
                ScreenManager.Instance.GearUpTutorial.Open(true);
            if (Manager.CurrentGameType == Manager.GameType.Online && Valvizo.Network.IsInLobby && Time.time >= Valvizo.Network.NextRelayUpdate)
            {
                Valvizo.Network.NextRelayUpdate = Time.time + Valvizo.Network.RefreshRate;
                Manager.Instance.UpdateUserStatus();
            }
        }
        else if (!IsOtherPlayer && CurrentGear < 5 && rpm >= CData.RedLine)
        {
            if (shiftAt < 0)
                shiftAt = Time.time + AISkill / 1000f;
            else if (Time.time >= shiftAt)
            {
                ChangeGear(1);
                shiftAt = -1;
            }
        }
    }

    /// <summary>
    /// One physics step: in gear the speed grows up to the gear's top speed; in neutral the car
    /// gains nothing and the engine revs freely up to the limiter.
    /// </summary>
    void Step(ref float x, ref float speed, ref float rpm)
    {
        if (CurrentGear == 0)
        {
            rpm = Mathf.MoveTowards(rpm, CData.Limiter, 100);
        }
        else
        {
            int upgrades = UData.TotalUpgrade();
            CarData.Car.Gear gear = CData.GetGears[CurrentGear - 1];
            speed = Mathf.Min(speed + gear.SpeedPower(CurrentGear, upgrades) * Acceleration, gear.GetModifiedTopSpeed(upgrades));
            rpm = gear.GetRPMAtSpeed(speed, CData.MaxRPM, upgrades);
        }
        x += speed / 3.6f * Time.fixedDeltaTime;
    }

    /// <summary>
    /// Where the car will be after the given seconds from x, with rpm and speed advanced by the
    /// same steps the race takes.
    /// </summary>
    public float CalculateAfter(float x, float seconds, ref float rpm, ref float speed)
    {
        for (int i = Mathf.RoundToInt(seconds / Time.fixedDeltaTime); i > 0; i--)
            Step(ref x, ref speed, ref rpm);
        return x;
    }

    public void CalculateRPM()
    {
        if (CurrentGear > 0)
            rpm = CData.GetGears[CurrentGear - 1].GetRPMAtSpeed(speed, CData.MaxRPM, UData.TotalUpgrade());
    }

    public void ChangeGear(int shift)
    {
        if (!enabled || CData == null)
            return;
        int gear = Mathf.Clamp(CurrentGear + shift, 0, 5);
        if (gear == CurrentGear)
            return;
        if (IsPlayer && gear > CurrentGear)
        {
            bool perfect = Mathf.Abs(rpm - CData.RedLine) <= 250;
            ScreenManager.Instance.PowerShift.Open(perfect);
            if (perfect)
                Manager.Instance._Challenges.MakeProgress(Challenges.Challenge.Type.XPerfectShifts, 1);
            ScreenManager.Instance.GearUpTutorial.Open(false);
        }
        CurrentGear = gear;
        CalculateRPM();
    }

    public void EnableGas(bool value)
    {
        foreach (ParticleSystem p in GasParticle)
        {
            if (value)
                p.Play();
            else
                p.Stop();
        }
    }

    public void SetProperPosition(float x)
    {
        transform.localPosition = new Vector3(x - CData.StartOffset, transform.localPosition.y, transform.localPosition.z);
    }
}
