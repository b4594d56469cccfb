/*
 * Exercises the weather app end to end against a scene whose requests reach a local server, which
 * serves data each test writes first. Most tests save or enter a place and city, run the scene
 * until a result appears in the NowCast, DispersingCast or WeatherGetter components, then compare
 * those fields, saved PlayerPrefs and panel states with expected values. Feed times are in UTC,
 * and the expected times are nine hours later, in Japan time. DataInfo's formatting is checked on
 * its own, outside any scene.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class DataInfoTests
{
    [Fact]
    public void DataFormat_PadsOneCharacterPartsAndLeavesLongerAndEmptyOnes()
    {
        // DataInfo is added to a bare GameObject, so DataFormat runs with no scene or server
        // behind it.
        var info = new GameObject("Tile").AddComponent<DataInfo>();
        info.validTime_Year = "2026";
        info.validTime_Month = "1";
        info.validTime_Day = "";
        info.validTime_Hour = "9";
        info.validTime_Minute = "30";
        info.validTime_Second = "0";

        // Expected: "1", "9" and "0" gain a leading zero, "2026" and "30" keep their length, and
        // the empty day stays empty.
        info.DataFormat();

        Assert.Equal(new[] { "2026", "01", "", "09", "30", "00" }, new[] { info.validTime_Year, info.validTime_Month, info.validTime_Day, info.validTime_Hour, info.validTime_Minute, info.validTime_Second });
    }
}

public class LoginTests : SceneTest
{
    public LoginTests()
    {
        // Every login test sees these two cities, in this order, in the area list; each entry is
        // name=ID.
        WriteData(cities: new[] { "札幌=016010", "東京=130010" });
    }

    [Fact]
    public void Login_HandsTileAndPixelToCastersAndCityToForecast_SavesThem_AndShowsMainPanel()
    {
        // Zoom 18 tile 233998, 96248 must come back as zoom 10 tile 914, 375, which is each number
        // divided by 2^8 = 256 and rounded down, with PlaceX 14 and PlaceY 7.
        scene.Login("18", "233998", "96248", "東京");

        Assert.Equal((10, 914, 375, 14, 7), (nowCast.z, nowCast.x, nowCast.y, nowCast.PlaceX, nowCast.PlaceY));
        Assert.Equal((10, 914, 375, 14, 7), (dispersingCast.z, dispersingCast.x, dispersingCast.y, dispersingCast.PlaceX, dispersingCast.PlaceY));
        // The chosen name 東京 is turned into its ID from the area list, so the forecast gets 130010
        // rather than the name.
        Assert.Equal("130010", weatherGetter.CityID);
        // LoginAuto 1 is the same flag StartLoggedIn saves to have the next start log in by
        // itself.
        Assert.Equal((233998, 96248, 18, "130010", 1), (PlayerPrefs.GetInt("x"), PlayerPrefs.GetInt("y"), PlayerPrefs.GetInt("z"), PlayerPrefs.GetString("CityID"), PlayerPrefs.GetInt("LoginAuto")));
        Assert.True(scene.MainPanel.activeSelf && scene.Script.activeSelf);
        Assert.False(scene.LoginPanel.activeSelf);
    }

    /// <summary>
    /// The rows give the wrong zoom (17), a place outside the accepted box, and the dropdown's
    /// placeholder instead of a city.
    /// </summary>
    [Theory]
    [InlineData("17", "233998", "96248", "東京")]
    [InlineData("18", "220587", "115875", "東京")]
    [InlineData("18", "233998", "96248", "市町村を選択")]
    public void Login_RejectedInputLeavesLoginPanelUp(string z, string x, string y, string city)
    {
        scene.Login(z, x, y, city);

        Assert.True(scene.LoginPanel.activeSelf);
        Assert.False(scene.MainPanel.activeSelf || scene.Script.activeSelf);
        // A rejected login leaves LoginAuto unsaved, so the next start still shows the login
        // screen.
        Assert.False(PlayerPrefs.HasKey("LoginAuto"));
    }

    [Fact]
    public void SavedPlace_LogsInByItself()
    {
        // The saved place and city are the only input; no Login call is made, yet the casters
        // receive the same tile as a manual login would.
        StartLoggedIn(() => scene.MainPanel.activeSelf, "130010");

        Assert.Equal((914, 375, 7), (nowCast.x, nowCast.y, nowCast.PlaceY));
        Assert.Equal("130010", weatherGetter.CityID);
        Assert.False(scene.LoginPanel.activeSelf);
    }

    [Fact]
    public void CityList_FillsDropdownFromAreaXml()
    {
        var areas = scene.ScriptLoginController.GetComponent<PrimaryAreaGetter>();

        // The dropdown fills only after the area XML is fetched, so the test waits for more than
        // the placeholder option.
        Assert.True(scene.WaitUntil(() => scene.CityName.options.Count > 1));

        Assert.Equal(new[] { "市町村を選択", "札幌", "東京" }, scene.CityName.options.Select(option => option.text).Take(3));
        // CityID has no placeholder entry, so dropdown option i matches CityID[i - 1]: 札幌 at
        // option 1 is 016010.
        Assert.Equal(new[] { "016010", "130010" }, areas.CityID.Take(2));
    }

    [Fact]
    public void Logout_BringsLoginPanelBack_WithTheSameCities()
    {
        // The wait also covers the city list, so the count taken next is the full one and not just
        // the placeholder.
        StartLoggedIn(() => scene.MainPanel.activeSelf && scene.CityName.options.Count > 1);
        int cities = scene.CityName.options.Count;

        scene.Logout();

        Assert.True(scene.LoginPanel.activeSelf);
        Assert.False(scene.MainPanel.activeSelf || scene.Script.activeSelf);
        // Logout must reset the flag that StartLoggedIn set to 1.
        Assert.Equal(0, scene.ScriptLoginController.GetComponent<LoginController>().LoginAuto);
        // The login screen fills the city list again after 2.9 s.
        scene.Wait(3.5f);
        Assert.Equal(cities, scene.CityName.options.Count);
    }
}

public class NowCastTests : SceneTest
{
    /// <summary>
    /// Each row is one frame whose area over the place has the colour; no area (null) gives "0" and
    /// a colour outside the legend gives "?".
    /// </summary>
    [Theory]
    [InlineData("#b40068", "80+")]
    [InlineData("#ff2800", "80")]
    [InlineData("#ff9900", "50")]
    [InlineData("#faf500", "30")]
    [InlineData("#0041ff", "20")]
    [InlineData("#218cff", "10")]
    [InlineData("#a0d2ff", "5")]
    [InlineData("#f2f2ff", "1")]
    [InlineData(null, "0")]
    [InlineData("#123456", "?")]
    public void LegendColourGivesAmount(string color, string amount)
    {
        WriteData(nowc: new[] { Frame("20261213033000", color) });

        StartLoggedIn(() => nowCast.WeatherResult_NowCast?[0] != null);

        Assert.Equal(amount, nowCast.WeatherResult_NowCast[0]);
        // 03:30 UTC plus nine hours is 12:30 in Japan time.
        Assert.Equal("12時30分", nowCast.WeatherResultTime_NowCast[0]);
    }

    [Fact]
    public void TimesInJapanTime_PastMidnightAtMonthEnd()
    {
        // The frames are newest first: 15:30 UTC becomes 00:30 on 1 January 2027, and 14:30 UTC
        // becomes 23:30 on 31 December.
        WriteData(nowc: new[] { Frame("20261231153000", "#ff2800"), Frame("20261231143000", "#ff2800") });

        StartLoggedIn(() => nowCast.WeatherResult_NowCast?[1] != null);

        // The map's children run oldest first, the reverse of the feed, so child 0 holds 23:30.
        var first = scene.NowCastMap.transform.GetChild(0).GetComponent<DataInfo>();
        var second = scene.NowCastMap.transform.GetChild(1).GetComponent<DataInfo>();
        Assert.Equal(("2026", "12", "31", "23"), (first.validTime_Year, first.validTime_Month, first.validTime_Day, first.validTime_Hour));
        Assert.Equal(("2027", "01", "01", "00"), (second.validTime_Year, second.validTime_Month, second.validTime_Day, second.validTime_Hour));
        Assert.Equal(new[] { "23時30分", "00時30分" }, nowCast.WeatherResultTime_NowCast.Take(2));
        // Both frames are rain, so they merge into one period, written as month, day, hour and
        // minute, from the first to the last rainy frame.
        Assert.Equal(new[] { "Rain From 12312330 To 01010030" }, nowCast.ResultSentence_NowCast);
    }

    /// <summary>Frames five minutes apart from 12:00 in Japan time: R rain, 0 dry, ? an unknown colour.</summary>
    [Theory]
    [InlineData("R R R 0 R", "Rain From 12131200 To 12131210|Rain From 12131220")]
    [InlineData("0 0 0", "1時間以内に雨が降ることはありません")]
    [InlineData("0 ? 0", "1時間以内に雨が降ることはありません")]
    public void RainPeriodSentences(string frames, string sentences)
    {
        // R maps to a colour meaning 80, ? to one outside the legend, and 0 to a frame with no
        // area.
        var colors = frames.Split(' ').Select(frame => frame == "R" ? "#ff2800" : frame == "?" ? "#123456" : null).ToArray();
        // Frame i is at 03:00 UTC plus 5 i minutes, for instance 030500 for i = 1; Reverse puts
        // the newest first, as the server sends them.
        WriteData(nowc: colors.Select((color, i) => Frame("20261213" + (30000 + i * 500).ToString("000000"), color)).Reverse().ToArray());

        // The last index is filled last, so waiting for it waits for every frame.
        StartLoggedIn(() => nowCast.WeatherResult_NowCast?[colors.Length - 1] != null);

        // In "R R R 0 R" the dry frame at 12:15 ends the first period at 12:10, the last rainy
        // frame, and the rain at 12:20 runs to the end so it has no To; an unknown colour counts
        // as dry.
        Assert.Equal(sentences.Split('|'), nowCast.ResultSentence_NowCast);
    }

    /// <summary>A fetch whose only tile is missing, then thirteen dry frames, then one rain frame.</summary>
    [Fact]
    public void EachFetchStartsAfresh_WhateverTheFrameCount()
    {
        WriteData(nowc: new[] { FrameWithoutTiles("20261213030000") });
        // The one frame has no tile, so neither a period nor the no-rain sentence is made: the
        // list is empty.
        StartLoggedIn(() => nowCast.ResultSentence_NowCast?.Length == 0);
        // The map needs a thirteenth tile for the longer feed.
        ExampleScene.AddTile(scene.NowCastMap);

        // Thirteen frames five minutes apart from 03:00 UTC, all dry, newest first.
        WriteData(nowc: Enumerable.Range(0, 13).Select(i => Frame(new System.DateTime(2026, 12, 13, 3, 0, 0).AddMinutes(5 * i).ToString("yyyyMMddHHmmss"), null)).Reverse().ToArray());
        // The fetch is started directly, without a new scene or login.
        nowCast.GetNowCastInfo();
        Assert.True(scene.WaitUntil(() => nowCast.ResultSentence_NowCast.SequenceEqual(new[] { "1時間以内に雨が降ることはありません" })));
        Assert.Equal(13, nowCast.WeatherResult_NowCast.Count(value => value == "0"));

        WriteData(nowc: new[] { Frame("20261213030000", "#ff2800") });
        nowCast.GetNowCastInfo();
        // Only the new frame's period remains, so nothing from the thirteen-frame fetch carries
        // over.
        Assert.True(scene.WaitUntil(() => nowCast.ResultSentence_NowCast.SequenceEqual(new[] { "Rain From 12131200" })));
    }

    [Fact]
    public void FrameWithMissingTileIsLeftOut()
    {
        // The newer frame has rain; the older one's tile downloads fail.
        WriteData(nowc: new[] { Frame("20261213030500", "#ff2800"), FrameWithoutTiles("20261213030000") });

        StartLoggedIn(() => nowCast.WeatherResult_NowCast?[1] != null);

        // The failed frame is at index 0, oldest first, and stays null instead of being read as
        // dry.
        Assert.Null(nowCast.WeatherResult_NowCast[0]);
        Assert.Equal("80", nowCast.WeatherResult_NowCast[1]);
        // Its map tile is left with no texture.
        Assert.False(scene.NowCastMap.transform.GetChild(0).GetChild(0).GetComponent<Renderer>().material.GetTexture("_MainTex"));
    }
}

public class DispersingCastTests : SceneTest
{
    /// <summary>The feed's last entry is left out, so the first one is read.</summary>
    [Theory]
    [InlineData("#ffaa00", "Sunny")]
    [InlineData("#aaaaaa", "Cloudy")]
    [InlineData("#0041ff", "Rain")]
    [InlineData("#a0d2ff", "RainOrSnow")]
    [InlineData("#f2f2ff", "Snow")]
    [InlineData("#123456", "?")]
    public void LegendColourGivesWord_AtDayAndHourInJapanTime(string color, string word)
    {
        // 16:00 UTC on the 13th is 01:00 on the 14th in Japan time, written 14日01; the older 15:00
        // entry is the feed's last one.
        WriteData(wdist: new[] { Frame("20261213160000", color), Frame("20261213150000", "#ffaa00") });

        StartLoggedIn(() => dispersingCast.WeatherResult_Dispersing?[0] != null);

        // One word only, since the dropped entry gives none.
        Assert.Equal(new[] { word }, dispersingCast.WeatherResult_Dispersing);
        Assert.Equal(new[] { "14日01" }, dispersingCast.WeatherResultTime_Dispersing);
    }
}

public class ForecastAndScreenTests : SceneTest
{
    /// <summary>
    /// Builds one day of forecast JSON: chances holds four comma-separated slots for 00-06, 06-12,
    /// 12-18 and 18-24, and a null temperature is written as JSON null.
    /// </summary>
    private static string Day(string date, string label, string telop, string chances, string max, string min)
    {
        var slots = chances.Split(',');
        return "{\"date\":\"" + date + "\",\"dateLabel\":\"" + label + "\",\"telop\":\"" + telop + "\",\"chanceOfRain\":{\"T00_06\":\"" + slots[0]
            + "\",\"T06_12\":\"" + slots[1] + "\",\"T12_18\":\"" + slots[2] + "\",\"T18_24\":\"" + slots[3] + "\"},\"temperature\":{\"max\":{\"celsius\":"
            + (max == null ? "null" : "\"" + max + "\"") + "},\"min\":{\"celsius\":" + (min == null ? "null" : "\"" + min + "\"") + "}}}";
    }

    /// <summary>
    /// Two cities with three days each; 130010's minimum for today is null.
    /// </summary>
    private static readonly string Forecasts = "\"016010\":[" + string.Join(",", Day("2026-12-13", "今日", "雪", "--%,--%,--%,--%", "1", "-3"),
        Day("2026-12-14", "明日", "雪", "0%,0%,0%,0%", "1", "-3"), Day("2026-12-15", "明後日", "雪", "0%,0%,0%,0%", "1", "-3")) + "],"
        + "\"130010\":[" + string.Join(",", Day("2026-12-13", "今日", "晴れ", "--%,10%,30%,20%", "14", null),
        Day("2026-12-14", "明日", "晴時々曇", "--%,50%,40%,0%", "13", "5"), Day("2026-12-15", "明後日", "曇り", "0%,0%,20%,10%", "11", "6")) + "]";

    [Fact]
    public void ThreeDayForecastOfTheChosenCity()
    {
        WriteData(forecasts: Forecasts);
        // Set before the start because today's minimum in the data is null; the expected 4 shows
        // that a null leaves the field as it was.
        weatherGetter.MinTempretureToday = "4";

        StartLoggedIn(() => weatherGetter.TelopDayAfterTomorrow != null && weatherGetter.MinTempretureDayAfterTomorrow != null, "130010");

        var w = weatherGetter;
        Assert.Equal(new[] { "13", "14", "15" }, new[] { w.DateToday, w.DateTomorrow, w.DateDayAfterTomorrow });
        Assert.Equal(new[] { "今日", "明日", "明後日" }, new[] { w.DateLabelToday, w.DateLabelTomorrow, w.DateLabelDayAfterTomorrow });
        Assert.Equal(new[] { "晴れ", "晴時々曇", "曇り" }, new[] { w.TelopToday, w.TelopTomorrow, w.TelopDayAfterTomorrow });
        // The first value is today's 00-06 slot, where --% gives 0; the other three equal the
        // largest slot of each day with --% as 0 (today 30, tomorrow 50, day after 20).
        Assert.Equal(new[] { 0, 30, 50, 20 }, new[] { w.ChanceOfRainToday00_06, w.ChanceOfRainToday, w.ChanceOfRainTomorrow, w.ChanceOfRainDayAfterTomorrow });
        Assert.Equal(new[] { "14", "4", "5", "6" }, new[] { w.MaxTempretureToday, w.MinTempretureToday, w.MinTempretureTomorrow, w.MinTempretureDayAfterTomorrow });
    }

    [Fact]
    public void MainScreenShowsResultsAfterLogin_AndRefreshCopiesThemAgain()
    {
        // The NowCast frames are 12:05 rain and 12:00 dry; the DispersingCast's older entry is
        // dropped, leaving 14日01時.
        WriteData(nowc: new[] { Frame("20261213030500", "#ff2800"), Frame("20261213030000", null) },
            wdist: new[] { Frame("20261213160000", "#ffaa00"), Frame("20261213150000", "#ffaa00") }, forecasts: Forecasts);
        // Reads the Text component of a scene object found by name.
        var text = new System.Func<string, string>(name => GameObject.Find(name).GetComponent<UnityEngine.UI.Text>().text);

        // The start copies the results six times, so the last copy holds them all.
        StartLoggedIn(() => text("Text_NowCast") == "12時00分 0\r\n12時05分 80\r\n" && text("Text_DispersingCast") == "14日01時 Sunny\r\n"
            && text("Text_NormalForeCast") == "13：晴れ\r\n14：晴時々曇\r\n15：曇り\r\n", "130010");

        Assert.Equal(new[] { "降水量(1時間)", "天気(24時間)", "天気(72時間)" }, new[] { text("Text_NowCastTime"), text("Text_DispersingCastTime"), text("Text_NormalForeCastTime") });

        // The copies that the start made end after six rounds, 0.9 s apart.
        scene.Wait(5.5f);
        // A changed field shows that Refresh copies the current values again rather than keeping
        // the earlier text.
        weatherGetter.TelopToday = "雷";
        scene.Refresh();

        Assert.True(scene.WaitUntil(() => text("Text_NormalForeCast").StartsWith("13：雷"), 3));
    }
}

public class SceneObjectTests : SceneTest
{
    [Fact]
    public void TestMenu_HideShowHideLeavesEveryPlaneHidden()
    {
        // More than one root object has this name, and the menu items act on all of them.
        var planes = scene.Roots.Where(gameObject => gameObject.name == "Plane (1)").ToList();

        scene.Menu("TEST", "InActivateBaseMap");
        Assert.All(planes, plane => Assert.False(plane.activeSelf));
        scene.Menu("TEST", "ActivateBaseMap");
        Assert.All(planes, plane => Assert.True(plane.activeSelf));
        // Hiding a second time after showing must still hide every plane.
        scene.Menu("TEST", "InActivateBaseMap");
        Assert.All(planes, plane => Assert.False(plane.activeSelf));
    }

    [Fact]
    public void SystemConfiguration_TurnsPhysicsSteppingOffWhenSceneStarts()
    {
        // Set true first, so a false read afterwards can only come from the scene's start.
        Physics.autoSimulation = true;

        // A zero wait still runs the scene's start.
        scene.Wait(0);

        Assert.False(Physics.autoSimulation);
    }
}
