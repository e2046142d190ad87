/*
 * Checks the car motion model on the first car of the shipped catalogue. Car builds a GameCar in a
 * chosen gear and at a chosen speed. Each test then calls CalculateAfter with a start distance and
 * a time span, passing rpm and speed by reference so the call updates them, and checks the
 * returned distance and the updated values.
 */
using Newtonsoft.Json.Linq;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The rules a race rests on, on a car from the shipped catalogue.</summary>
public class PhysicsTests
{
    static GameCar Car(int gear, float speed)
    {
        // Only CarList[0] is used, turned back into JSON text so JsonUtility can map it onto
        // CarData.Car.
        string json = JObject.Parse(File.ReadAllText(Path.Combine(Host.Root, "Assets/StreamingAssets/cardata.json")))["CarList"][0].ToString();
        GameCar car = new GameObject("car").AddComponent<GameCar>();
        car.CData = JsonUtility.FromJson<CarData.Car>(json);
        car.UData = new UserData.Car(car.CData.Id);
        car.CurrentGear = gear;
        car.speed = speed;
        return car;
    }

    [Fact]
    public void NeutralGainsNoSpeedAndTheEngineRevsToTheLimiter()
    {
        GameCar car = Car(0, 20);
        float rpm = 2000, speed = 20;
        float x = car.CalculateAfter(0, 2, ref rpm, ref speed);
        Assert.Equal(20, speed);
        Assert.Equal(car.CData.Limiter, rpm);
        // Speed stays at 20 km/h, so the distance is 20 / 3.6 = 5.556 m/s times 2 s, about 11.111
        // m.
        Assert.Equal(20 / 3.6f * 2, x, 3);
    }

    [Fact]
    public void AGearHoldsItsTopSpeedAtMaxRpm()
    {
        GameCar car = Car(1, 20);
        float rpm = 0, speed = 20;
        car.CalculateAfter(0, 10, ref rpm, ref speed);
        Assert.Equal(car.CData.GetGears[0].TopSpeed, speed);
        Assert.Equal(car.CData.MaxRPM, rpm, 1);
    }

    [Fact]
    public void CalculateAfterMatchesTheStepsTheRaceTakes()
    {
        GameCar car = Car(2, 50);
        float rpm = 0, speed = 50, x = 0;
        for (int i = 0; i < 50; i++)
            x = car.CalculateAfter(x, Time.fixedDeltaTime, ref rpm, ref speed);
        float rpmOnce = 0, speedOnce = 50;
        // Fifty steps of Time.fixedDeltaTime add up to one second when the step is 0.02, so one
        // call over 1 s must give the same distance to 3 decimals and exactly the same speed and
        // rpm.
        Assert.Equal(x, car.CalculateAfter(0, 1, ref rpmOnce, ref speedOnce), 3);
        Assert.Equal(speed, speedOnce);
        Assert.Equal(rpm, rpmOnce);
        Assert.True(speed > 50);
    }
}
