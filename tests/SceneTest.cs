using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

// The stand-in's scene is global, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a new scene and an empty persistent data folder, with the scripts' requests sent
/// to the replacement server, which serves the data that the test writes.
/// </summary>
public abstract class SceneTest
{
    private static readonly string DataDir = Directory.CreateTempSubdirectory("weather-data").FullName;
    private static readonly string ServerUrl = StartServer();
    protected readonly ExampleScene scene;

    protected SceneTest()
    {
        Environment.SetEnvironmentVariable("WEB_REQUEST_BASE", ServerUrl);
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory("weather-app").FullName);
        scene = new ExampleScene();
    }

    private static string StartServer()
    {
        // The test thread and the server's handlers block pool threads; more of them at once keep
        // the responses from waiting for the pool to grow.
        ThreadPool.SetMinThreads(16, 16);
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        WeatherServer.Start(url, DataDir);
        return url;
    }

    protected NowCast nowCast => scene.Script.GetComponent<NowCast>();
    protected DispersingCast dispersingCast => scene.Script.GetComponent<DispersingCast>();
    protected WeatherGetter weatherGetter => scene.Script.GetComponent<WeatherGetter>();

    /// <summary>A frame whose tiles hold one area around the example place in the colour, or none.</summary>
    protected static string Frame(string validtime, string color)
    {
        string area = color == null ? "" : "{\"x0\":233990,\"y0\":96240,\"x1\":234010,\"y1\":96260,\"color\":\"" + color + "\"}";
        return "{\"basetime\":\"" + validtime + "\",\"validtime\":\"" + validtime + "\",\"elements\":[\"hrpns\",\"wm\"],\"areas\":[" + area + "]}";
    }

    /// <summary>A frame whose tiles the data lacks, so their downloads fail.</summary>
    protected static string FrameWithoutTiles(string validtime)
    {
        return "{\"basetime\":\"" + validtime + "\",\"validtime\":\"" + validtime + "\",\"elements\":[\"hrpns\"]}";
    }

    /// <summary>Writes the server's data: frames (newest first), forecasts by city and the area list.</summary>
    protected static void WriteData(string[] nowc = null, string[] wdist = null, string forecasts = "", params string[] cities)
    {
        File.WriteAllText(Path.Combine(DataDir, "weather.json"), "{\"nowc\":[" + string.Join(",", nowc ?? new string[0]) + "],\"wdist\":["
            + string.Join(",", wdist ?? new string[0]) + "],\"forecasts\":{" + forecasts + "}}");
        // PrimaryAreaGetter reads the channel's 13th child, and the city from each area's second child.
        File.WriteAllText(Path.Combine(DataDir, "primary_area.xml"), "<?xml version=\"1.0\" encoding=\"UTF-8\"?><rss><channel>"
            + string.Concat(Enumerable.Repeat("<item/>", 12)) + "<source>"
            + string.Concat(cities.Select(city => "<area><warning/><city title=\"" + city.Split('=')[0] + "\" id=\"" + city.Split('=')[1] + "\"/></area>"))
            + "</source></channel></rss>");
    }

    /// <summary>
    /// Saves a place inside the accepted box and a city, as an earlier login did, then starts the
    /// scene, which logs in from them, and runs it until the condition holds.
    /// </summary>
    protected void StartLoggedIn(Func<bool> until, string cityId = "016010")
    {
        PlayerPrefs.SetInt("z", 18);
        PlayerPrefs.SetInt("x", 233998);
        PlayerPrefs.SetInt("y", 96248);
        PlayerPrefs.SetString("CityID", cityId);
        PlayerPrefs.SetInt("LoginAuto", 1);
        Assert.True(scene.WaitUntil(until), "the awaited result did not come in");
    }
}
