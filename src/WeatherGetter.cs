/*
 * Requests a three-day forecast for CityID from a web forecast service and copies fields from the
 * first three entries of its forecasts array into public fields: the day of the month, date
 * labels, rain chances per six-hour block with their daily maximum, the weather text and
 * temperatures. Start and GetWeatherInfo both run the same coroutine, so a caller can change
 * CityID and then call GetWeatherInfo to refresh. Fields are written only after a successful
 * response.
 */
using System.Collections;
using UnityEngine.Networking;
using UnityEngine;
using System.Linq;
using System;
using LitJson;
//weather.tsukumijimaの一般向け天気情報の取得行う

public class WeatherGetter : MonoBehaviour
{

    /// <summary>
    /// The city whose forecast the request below asks for.
    /// </summary>
    public string CityID = "016010";

    //期間ラベル
    public string DateToday;
    public string DateTomorrow;
    public string DateDayAfterTomorrow;

    //期間ラベル。不定なので日本語表記
    public string DateLabelToday;
    public string DateLabelTomorrow;
    public string DateLabelDayAfterTomorrow;

    //降水確率
    public int ChanceOfRainToday;
    /// <summary>
    /// Per-block chances for 00–06, 06–12, 12–18 and 18–24, read from the keys T00_06 to T18_24; 0
    /// when a value is missing or not a number.
    /// </summary>
    public int ChanceOfRainToday00_06;
    public int ChanceOfRainToday06_12;
    public int ChanceOfRainToday12_18;
    public int ChanceOfRainToday18_24;
    public int ChanceOfRainTomorrow;
    public int ChanceOfRainTomorrow00_06;
    public int ChanceOfRainTomorrow06_12;
    public int ChanceOfRainTomorrow12_18;
    public int ChanceOfRainTomorrow18_24;
    public int ChanceOfRainDayAfterTomorrow;
    public int ChanceOfRainDayAfterTomorrow00_06;
    public int ChanceOfRainDayAfterTomorrow06_12;
    public int ChanceOfRainDayAfterTomorrow12_18;
    public int ChanceOfRainDayAfterTomorrow18_24;

    //天気
    public string TelopToday;
    public string TelopTomorrow;
    public string TelopDayAfterTomorrow;
    //気温
    public string MaxTempretureToday;
    /// <summary>
    /// Temperatures are kept as the strings received, without parsing.
    /// </summary>
    public string MaxTempretureTomorrow;
    public string MaxTempretureDayAfterTomorrow;
    public string MinTempretureToday;
    public string MinTempretureTomorrow;
    public string MinTempretureDayAfterTomorrow;

    [ContextMenu("WeatherGetter")]
    void Start()
    {

        StartCoroutine(Get_WeatherInfo());

    }
    /// <summary>
    /// Public refresh trigger; it does not stop a request that is already running, so two calls can
    /// overlap, and whichever finishes last sets the fields.
    /// </summary>
    public void GetWeatherInfo()
    {
        StartCoroutine(Get_WeatherInfo());
    }
    IEnumerator Get_WeatherInfo()
    {
        // CityID is appended as it stands as the city query value.
        UnityWebRequest webRequest = UnityWebRequest.Get("https://weather.tsukumijima.net/api/forecast?city=" + CityID);
        yield return webRequest.SendWebRequest();
        // On failure only the error is logged, and every field keeps its previous value.
        if (webRequest.isHttpError || webRequest.isNetworkError) { Debug.Log(webRequest.error); }
        else
        {
            Debug.Log(webRequest.downloadHandler.text);

            JsonData jsonData = JsonMapper.ToObject(webRequest.downloadHandler.text);


            //予想日付
            DateToday = ((string)jsonData["forecasts"][0]["date"]).Substring(8, 2);
            // Each date field keeps the two characters at indices 8 and 9 of that entry's date
            // string.
            DateTomorrow = ((string)jsonData["forecasts"][1]["date"]).Substring(8, 2);
            DateDayAfterTomorrow = ((string)jsonData["forecasts"][2]["date"]).Substring(8, 2);

            // Labels are stored exactly as received.
            DateLabelToday = (string)jsonData["forecasts"][0]["dateLabel"];
            DateLabelTomorrow = (string)jsonData["forecasts"][1]["dateLabel"];
            DateLabelDayAfterTomorrow = (string)jsonData["forecasts"][2]["dateLabel"];

           //降水確率

            try
            {
                // Each block removes "%" and parses the rest, e.g. "30%" gives 30; any exception
                // while reading or parsing gives 0 through the catch.
                ChanceOfRainToday00_06 = Convert.ToInt32(((string)jsonData["forecasts"][0]["chanceOfRain"]["T00_06"]).Replace("%", ""));
            }
            catch { ChanceOfRainToday00_06 = 0; }
            try
            {
                ChanceOfRainToday06_12 = Convert.ToInt32(((string)jsonData["forecasts"][0]["chanceOfRain"]["T06_12"]).Replace("%", ""));
            }
            catch { ChanceOfRainToday06_12 = 0; }
            try
            {
                ChanceOfRainToday12_18 = Convert.ToInt32(((string)jsonData["forecasts"][0]["chanceOfRain"]["T12_18"]).Replace("%", ""));
            }
            catch { ChanceOfRainToday12_18 = 0; }
            try
            {
                ChanceOfRainToday18_24 = Convert.ToInt32(((string)jsonData["forecasts"][0]["chanceOfRain"]["T18_24"]).Replace("%", ""));
            }
            catch { ChanceOfRainToday18_24 = 0; }

            // The daily chance is the largest of the four blocks, e.g. 10, 20, 0 and 50 give 50;
            // blocks that fell back to 0 never raise it.
            ChanceOfRainToday = new int[] { ChanceOfRainToday00_06, ChanceOfRainToday06_12 , ChanceOfRainToday12_18 , ChanceOfRainToday18_24 }.Max();

            // Tomorrow and later take a value that is not a number, such as "--%", as 0 too.
            try
            {
                ChanceOfRainTomorrow00_06 = Convert.ToInt32(((string)jsonData["forecasts"][1]["chanceOfRain"]["T00_06"]).Replace("%", ""));
            }
            catch { ChanceOfRainTomorrow00_06 = 0; }
            try
            {
                ChanceOfRainTomorrow06_12 = Convert.ToInt32(((string)jsonData["forecasts"][1]["chanceOfRain"]["T06_12"]).Replace("%", ""));
            }
            catch { ChanceOfRainTomorrow06_12 = 0; }
            try
            {
                ChanceOfRainTomorrow12_18 = Convert.ToInt32(((string)jsonData["forecasts"][1]["chanceOfRain"]["T12_18"]).Replace("%", ""));
            }
            catch { ChanceOfRainTomorrow12_18 = 0; }
            try
            {
                ChanceOfRainTomorrow18_24 = Convert.ToInt32(((string)jsonData["forecasts"][1]["chanceOfRain"]["T18_24"]).Replace("%", ""));
            }
            catch { ChanceOfRainTomorrow18_24 = 0; }

            // Tomorrow's and the following day's maxima use the same rule over their own four
            // blocks.
            ChanceOfRainTomorrow = new int[] { ChanceOfRainTomorrow00_06, ChanceOfRainTomorrow06_12, ChanceOfRainTomorrow12_18, ChanceOfRainTomorrow18_24 }.Max();

            try
            {
                ChanceOfRainDayAfterTomorrow00_06 = Convert.ToInt32(((string)jsonData["forecasts"][2]["chanceOfRain"]["T00_06"]).Replace("%", ""));
            }
            catch { ChanceOfRainDayAfterTomorrow00_06 = 0; }
            try
            {
                ChanceOfRainDayAfterTomorrow06_12 = Convert.ToInt32(((string)jsonData["forecasts"][2]["chanceOfRain"]["T06_12"]).Replace("%", ""));
            }
            catch { ChanceOfRainDayAfterTomorrow06_12 = 0; }
            try
            {
                ChanceOfRainDayAfterTomorrow12_18 = Convert.ToInt32(((string)jsonData["forecasts"][2]["chanceOfRain"]["T12_18"]).Replace("%", ""));
            }
            catch { ChanceOfRainDayAfterTomorrow12_18 = 0; }
            try
            {
                ChanceOfRainDayAfterTomorrow18_24 = Convert.ToInt32(((string)jsonData["forecasts"][2]["chanceOfRain"]["T18_24"]).Replace("%", ""));
            }
            catch { ChanceOfRainDayAfterTomorrow18_24 = 0; }

            ChanceOfRainDayAfterTomorrow = new int[] { ChanceOfRainDayAfterTomorrow00_06, ChanceOfRainDayAfterTomorrow06_12, ChanceOfRainDayAfterTomorrow12_18, ChanceOfRainDayAfterTomorrow18_24 }.Max();

            //天気
            TelopToday = (string)jsonData["forecasts"][0]["telop"];
            // Unlike the temperatures, the weather text reads have no try, so an exception here
            // ends the coroutine before any temperature is read.
            TelopTomorrow = (string)jsonData["forecasts"][1]["telop"];
            TelopDayAfterTomorrow = (string)jsonData["forecasts"][2]["telop"];


            try
            {
                // Each temperature has its own try: a failed read logs a warning and leaves that
                // field at its previous value rather than clearing it, and the remaining reads
                // still run.
                MaxTempretureToday = (string)jsonData["forecasts"][0]["temperature"]["max"]["celsius"];
            }
            catch (Exception e) { Debug.LogWarning("最高温度→エラー" + e); }
            try
            {
                MaxTempretureTomorrow = (string)jsonData["forecasts"][1]["temperature"]["max"]["celsius"];
            }
            catch (Exception e) { Debug.LogWarning("最高温度→エラー" + e); }
            try
            {
                MaxTempretureDayAfterTomorrow = (string)jsonData["forecasts"][2]["temperature"]["max"]["celsius"];
            }
            catch (Exception e) { Debug.LogWarning("最高温度→エラー" + e); }

            try
            {
                MinTempretureToday = (string)jsonData["forecasts"][0]["temperature"]["min"]["celsius"];
            }
            catch (Exception e) { Debug.LogWarning("最低温度→エラー" + e); }
            try
            {
                MinTempretureTomorrow = (string)jsonData["forecasts"][1]["temperature"]["min"]["celsius"];
            }
            catch (Exception e) { Debug.LogWarning("最低温度→エラー" + e); }
            try
            {
                MinTempretureDayAfterTomorrow = (string)jsonData["forecasts"][2]["temperature"]["min"]["celsius"];
            }
            catch (Exception e) { Debug.LogWarning("最低温度→エラー" + e); }

        }
        // Releases the request after either branch, once all fields have been set.
        webRequest.Dispose();
    }
}
