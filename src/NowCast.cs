/*
 * Fetches a list of rain nowcast frames as JSON, downloads one map tile per frame, shows each tile
 * on a child of NowCastMap, and reads the colour of one pixel per tile to build a rain-level
 * string, a JST time label and a set of rain-period sentences. Start and GetNowCastInfo both run
 * Get_NowCastInfo, which parses the frame list into jsonData and only then starts GetTexture,
 * which reads jsonData. The public result arrays are rebuilt on every fetch, so readers see them
 * change while GetTexture is still yielding between tile downloads.
 */
using System.Collections;
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using LitJson;
using System.Linq;

public class NowCast : MonoBehaviour
{
    /// <summary>
    /// Holds a readable RGBA32 copy of the latest successfully downloaded tile; it is replaced on
    /// every frame, so after a fetch it holds the last tile that loaded.
    /// </summary>
    [SerializeField]
    public Texture2D tex;
    /// <summary>
    /// basetime, validtime and elements hold the URL parts of each frame in display order, which is
    /// the reverse of the JSON list.
    /// </summary>
    string[] basetime ;
    string[] validtime;
    string[] elements ;
    [SerializeField]
    [Tooltip("NowCast Mapというオブジェクトをアタッチ")] GameObject NowCastMap;
    /// <summary>
    /// Frame list from the last successful fetch; GetTexture reads its Count and the basetime,
    /// validtime and first elements entry of each item.
    /// </summary>
    JsonData jsonData;
    [ContextMenu("NowCast")] void Start()
    {
        // The coroutine runs only up to its first yield, the web request, so the arrays below are
        // still created before any response is parsed.
        StartCoroutine(Get_NowCastInfo());
        // The arrays are sized from the default NowCastArraySize of 12 until the first fetch;
        // GetTexture sizes them again to the frame count of each feed.
        basetime = new string[NowCastArraySize];
        validtime = new string[NowCastArraySize];
        elements = new string[NowCastArraySize];
        WeatherResult_NowCast = new string[NowCastArraySize];
        WeatherResultTime_NowCast = new string[NowCastArraySize];
        // Starts with one empty sentence slot, because GetTexture treats an empty last slot as "no
        // rain period open yet". Each fetch starts again from one empty slot.
        ResultSentence_NowCast = new string[1];
        ResultSentence_NowCast[0] = "";
    }
    /// <summary>
    /// Public refresh trigger; calling it while a fetch is still running starts a second pair of
    /// coroutines that write the same arrays.
    /// </summary>
    public void GetNowCastInfo()
    {
        StartCoroutine(Get_NowCastInfo());
    }
    IEnumerator Get_NowCastInfo()
    {
        UnityWebRequest webRequest = UnityWebRequest.Get("https://www.jma.go.jp/bosai/jmatile/data/nowc/targetTimes_N2.json");
        yield return webRequest.SendWebRequest();
        // On an HTTP or network error only the error is logged; jsonData keeps its earlier value
        // and no tile download starts.
        if (webRequest.isHttpError || webRequest.isNetworkError) { Debug.Log(webRequest.error); }
        else
        {
            Debug.Log(webRequest.downloadHandler.text);
            jsonData = JsonMapper.ToObject(webRequest.downloadHandler.text);

            StartCoroutine(GetTexture());
        }
        // Disposed after either branch; GetTexture runs as its own coroutine and does not use this
        // request.
        webRequest.Dispose();

    }

    IEnumerator GetTexture()
    {
        // The arrays are made again at the frame count, and the sentences start from one empty slot.
        NowCastArraySize = jsonData.Count;
        basetime = new string[NowCastArraySize];
        validtime = new string[NowCastArraySize];
        elements = new string[NowCastArraySize];
        WeatherResult_NowCast = new string[NowCastArraySize];
        WeatherResultTime_NowCast = new string[NowCastArraySize];
        ResultSentence_NowCast = new string[1];
        ResultSentence_NowCast[0] = "";

        // Frame i reads JSON entry Count - i - 1, so with 12 entries i = 0 reads entry 11 and i =
        // 11 reads entry 0. Tile i goes to child i of NowCastMap, which therefore needs at least
        // that many children, each with a DataInfo and a first child with a Renderer.
        for (int i = 0; i < NowCastArraySize; i++)
        {
            basetime[i] = (string)jsonData[NowCastArraySize - i - 1]["basetime"];
            validtime[i] = (string)jsonData[NowCastArraySize - i - 1]["validtime"];
            elements[i] = (string)jsonData[NowCastArraySize - i - 1]["elements"][0];

            // The URL is built from the frame's basetime, validtime and element plus the z, x and
            // y fields; each tile is awaited before the next one is requested.
            UnityWebRequest www = UnityWebRequestTexture.GetTexture("https://www.jma.go.jp/bosai/jmatile/data/nowc/" + basetime[i] + "/none/" + validtime[i] + "/surf/" + elements[i] + "/" + z + "/" + x + "/" + y + ".png");
            yield return www.SendWebRequest();
            // A failed tile is only logged: its result and time slots stay null, its child keeps
            // its old texture, and it neither opens nor closes a rain period.
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                Texture myTexture = ((DownloadHandlerTexture)www.downloadHandler).texture;
                // Copied through ToTexture2D so that GetPixel below reads from a CPU-side RGBA32
                // texture.
                this.tex = myTexture.ToTexture2D();
                NowCastMap.transform.GetChild(i).GetChild(0).GetComponent<Renderer>().material.SetTexture("_MainTex", myTexture);


                System.DateTime dt;

                // validtime is parsed as a yyyyMMddHHmmss string, and every field below is then
                // shifted by 9 hours.
                dt = DateTime.ParseExact(validtime[i], "yyyyMMddHHmmss", null);


                // Year and month always come from the shifted time, so they roll over as well,
                // e.g. 20:00 on the last day of a month becomes 05:00 in the next month.
                NowCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Year = dt.AddHours(9).ToString("yyyy");
                NowCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Month = dt.AddHours(9).ToString("MM");

                //JSTに変更
                if (Convert.ToInt32(dt.ToString("HH")) + 9 >= 24)
                {
                    // Adds 9 hours for JST. Past midnight the day, month and year are taken 9 hours
                    // on, e.g. 16:30 UTC on 31 December gives 1 January, hour "1" (DataFormat pads
                    // it to "01").
                    NowCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Day = dt.AddHours(9).ToString("dd");
                    NowCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Hour = (Convert.ToInt32(dt.ToString("HH")) + 9 - 24).ToString();
                }
                else
                {
                    NowCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Day = dt.ToString("dd");
                    // Before midnight only the hour shifts, e.g. 03:15 gives hour "12" on the same
                    // day.
                    NowCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Hour = (Convert.ToInt32(dt.ToString("HH")) + 9).ToString();
                }
                NowCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Minute = dt.ToString("mm");
                NowCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Second = dt.ToString("ss");
                // The sentence stamps further down read Day and Hour back from DataInfo after this
                // call rather than from local values.
                NowCastMap.transform.GetChild(i).GetComponent<DataInfo>().DataFormat();



                // Samples pixel (PlaceX, PlaceY) and maps its colour to a level string, testing
                // from the highest level down; the two fully transparent colours both give "0",
                // and a colour matching none of the listed ones gives "?".
                if (tex.GetPixel(PlaceX, PlaceY) == Purple)
                {
                    WeatherResult_NowCast[i] = "80+";
                }
                else if (tex.GetPixel(PlaceX, PlaceY) == Red)
                {
                    WeatherResult_NowCast[i] = "80";
                }
                else if (tex.GetPixel(PlaceX, PlaceY) == Orange)
                {
                    WeatherResult_NowCast[i] = "50";
                }
                else if (tex.GetPixel(PlaceX, PlaceY) == Yellow)
                {
                    WeatherResult_NowCast[i] = "30";
                }
                else if (tex.GetPixel(PlaceX, PlaceY) == Blue)
                {
                    WeatherResult_NowCast[i] = "20";
                }
                else if (tex.GetPixel(PlaceX, PlaceY) == Aqua)
                {
                    WeatherResult_NowCast[i] = "10";
                }
                else if (tex.GetPixel(PlaceX, PlaceY) == Sky)
                {
                    WeatherResult_NowCast[i] = "5";
                }
                else if (tex.GetPixel(PlaceX, PlaceY) == White)
                {
                    WeatherResult_NowCast[i] = "1";
                }
                else if (tex.GetPixel(PlaceX, PlaceY) == None)
                {
                    WeatherResult_NowCast[i] = "0";
                }
                else if (tex.GetPixel(PlaceX, PlaceY) == None2)
                {
                    WeatherResult_NowCast[i] = "0";
                }
                else { WeatherResult_NowCast[i] = "?"; }



                // The label is the JST hour, the 時 character, the minute and the 分 character, e.g.
                // hour 12 and minute 15 give "12時15分".
                WeatherResultTime_NowCast[i] = NowCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Hour + "時" + dt.ToString("mm") + "分";

                // Builds rain periods from consecutive frames whose level is neither "0" nor "?":
                // the first such frame opens "Rain From <stamp>", the second appends " To
                // <stamp>", and each later one replaces that end stamp. For stamps A, B and C the
                // slot ends as "Rain From A To C".
                if (WeatherResult_NowCast[i] != "0" && WeatherResult_NowCast[i] != "?")
                {
                    if (ResultSentence_NowCast[ResultSentence_NowCast.Length - 1] == "")
                    {
                        // Stamp is MM + day + hour + mm with no separators, e.g. month 06, day 14,
                        // hour 9, minute 30 gives "06140930"; DataFormat has padded day and hour.
                        ResultSentence_NowCast[ResultSentence_NowCast.Length - 1] = "Rain From " + dt.AddHours(9).ToString("MM") + NowCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Day + NowCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Hour + dt.ToString("mm");
                    }
                    else if (ResultSentence_NowCast[ResultSentence_NowCast.Length - 1].StartsWith("Rain From") && !ResultSentence_NowCast[ResultSentence_NowCast.Length - 1].Contains("To"))
                    {
                        ResultSentence_NowCast[ResultSentence_NowCast.Length - 1] = ResultSentence_NowCast[ResultSentence_NowCast.Length - 1] + " To " + dt.AddHours(9).ToString("MM") + NowCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Day + NowCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Hour + dt.ToString("mm");
                    }
                    else if (ResultSentence_NowCast[ResultSentence_NowCast.Length - 1].StartsWith("Rain From") && ResultSentence_NowCast[ResultSentence_NowCast.Length - 1].Contains("To"))
                    {

                        // Cuts the previous 8-character end stamp before appending the new one.
                        ResultSentence_NowCast[ResultSentence_NowCast.Length - 1] = ResultSentence_NowCast[ResultSentence_NowCast.Length - 1].Remove(ResultSentence_NowCast[ResultSentence_NowCast.Length - 1].Length - 8);
                        ResultSentence_NowCast[ResultSentence_NowCast.Length - 1] = ResultSentence_NowCast[ResultSentence_NowCast.Length - 1] + dt.AddHours(9).ToString("MM") + NowCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Day + NowCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Hour + dt.ToString("mm");
                    }
                }
                else
                {
                    // A dry or unknown frame closes an open period by appending a new empty slot,
                    // so rain, dry, rain gives two sentences; a dry frame with no period open
                    // changes nothing.
                    try
                    {
                        if (ResultSentence_NowCast[ResultSentence_NowCast.Length - 1].StartsWith("Rain From"))
                        {
                            Array.Resize(ref ResultSentence_NowCast, ResultSentence_NowCast.Length + 1);
                            ResultSentence_NowCast[ResultSentence_NowCast.Length - 1] = "";
                        }
                    }
                    catch (Exception e) { Debug.Log(e); }
                }




            }
            www.Dispose();
        }
        // If every frame is "0", the last slot is overwritten with a message saying no rain will
        // fall within an hour; if exactly one frame is not "0", it is overwritten only when that
        // frame is "?". Frames that failed to download hold null and count as neither.
        if(WeatherResult_NowCast.Count(value => value == "0") >= NowCastArraySize)
        {
            ResultSentence_NowCast[ResultSentence_NowCast.Length - 1] = "1時間以内に雨が降ることはありません";
        }
        else if (WeatherResult_NowCast.Count(value => value == "0") >= NowCastArraySize - 1)
        {
            if (WeatherResult_NowCast.Count(value => value == "?") >= 1)
            {
                ResultSentence_NowCast[ResultSentence_NowCast.Length - 1] = "1時間以内に雨が降ることはありません";
            }
        }
            // Drops a trailing empty slot, e.g. ["Rain From A To C", ""] becomes one sentence and
            // a lone "" becomes an empty array.
            if (ResultSentence_NowCast[ResultSentence_NowCast.Length - 1] == "")
        {
            Array.Resize(ref ResultSentence_NowCast, ResultSentence_NowCast.Length - 1);
        }
    }

    //x,y,zは任意で座標指定できます
    public int x = 914;
    /// <summary>
    /// z, x and y fill the last three path segments of each tile URL.
    /// </summary>
    public int y = 375;
    public int z = 10;
    /// <summary>
    /// After a fetch, WeatherResult_NowCast and WeatherResultTime_NowCast have one entry per frame
    /// in display order, while ResultSentence_NowCast has one entry per rain period.
    /// </summary>
    public string[] WeatherResult_NowCast;
    public string[] WeatherResultTime_NowCast;
    public string[] ResultSentence_NowCast;
    /// <summary>
    /// This pixel is sampled on every tile, so it has to lie within the tile's width and height.
    /// </summary>
    public int PlaceX = 14;
    public int PlaceY = 7;
    private static Color Purple = new Color32(180, 0,104,255);
    private static Color Red = new Color32(255, 40, 0, 255);
    private static Color Orange = new Color32(255, 153, 0, 255);
    private static Color Yellow = new Color32(250, 245, 0, 255);
    private static Color Blue = new Color32(0, 65, 255, 255);
    private static Color Aqua = new Color32(33, 140, 255, 255);
    private static Color Sky = new Color32(160, 210, 255, 255);
    private static Color White = new Color32(242, 242, 255, 255);
    private static Color None = new Color32(255, 255, 255, 0);
    private static Color None2 = new Color32(0,0,0, 0);
    /// <summary>
    /// Public, so a value set in the Inspector sizes the arrays made in Start, but the first
    /// successful fetch replaces it with the frame count.
    /// </summary>
    public int NowCastArraySize  =12;
    /// <summary>
    /// Returns persistentDataPath/folderName/paint.png in both branches, creating the folder first
    /// when it does not exist.
    /// </summary>
    string GetSavePath(string folderName)
    {
        string path = Application.persistentDataPath + "/" + folderName + "/";

        //指定のフォルダがなかったら作る
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
            return path + "paint.png";
        }
        return path + "paint.png";
    }
    void ConvertToPngAndSave(string path)
    {
        // Encodes tex as PNG and writes it to the given path, replacing any existing file there.
        byte[] bytes = tex.EncodeToPNG();
        File.WriteAllBytes(path, bytes);
    }
}
public static class TextureExt
{
    /// <summary>
    /// Copies any Texture into a new RGBA32 Texture2D without mipmaps by rendering it to a
    /// temporary RenderTexture and reading the pixels back.
    /// </summary>
    public static Texture2D ToTexture2D(this Texture self)
    {
        var width = self.width;
        var height = self.height;
        var format = TextureFormat.RGBA32;

        var t2d = new Texture2D(width, height, format, false);

        // ReadPixels reads from RenderTexture.active, so the temporary target is made active for
        // the read, and the previous one is restored afterwards to leave other rendering
        // unchanged.
        var preRT = RenderTexture.active;
        var tmpRT = new RenderTexture(width, height, 32);
        Graphics.Blit(self, tmpRT); // テクスチャの内容を転送
        RenderTexture.active = tmpRT;

        var rect = new Rect(0, 0, tmpRT.width, tmpRT.height);
        t2d.ReadPixels(rect, 0, 0);
        t2d.Apply();

        RenderTexture.active = preRT;
        tmpRT.Release();

        return t2d;
    }
}
