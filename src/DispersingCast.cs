/*
 * Fetches a JSON list of forecast target times, then downloads one weather-map tile per time,
 * shows each tile on a child of the assigned map object, and classifies the weather at one pixel
 * by its colour. Start and GetDispersingCastInfo both run the same request coroutine, and
 * GetTexture starts only after the JSON has arrived and been parsed. The tiles are then requested
 * one after another. The tile coordinates x, y, z and the pixel PlaceX, PlaceY are set from
 * outside before a fetch, and the GUI code reads the two result arrays afterwards.
 */
using System.Collections;
using LitJson;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class DispersingCast : MonoBehaviour
{
    private string[] basetime;
    private string[] validtime;
    private string[] elements;
    [SerializeField]
    public Texture2D tex;

    /// <summary>
    /// The sampled pixel is compared against these legend colours in turn. A pixel that matches
    /// none of them yields "?".
    /// </summary>
    private static Color Sunny = new Color32(0xff, 0xaa, 0x00, 0xff);

    private static Color Cloudy = new Color32(0xaa, 0xaa, 0xaa, 0xff);

    private static Color Rain = new Color32(0x00, 0x41, 0xff, 0xff);

    private static Color RainOrSnow = new Color32(0xa0, 0xd2, 0xff, 0xff);

    private static Color Snow = new Color32(0xf2, 0xf2, 0xff, 0xff);
    /// <summary>
    /// Zoom-10 tile coordinates placed into each tile URL. LoginController overwrites these
    /// defaults.
    /// </summary>
    public int x = 914, y = 375, z = 10;
    /// <summary>
    /// The pixel inside the tile to sample. It is counted from the bottom edge, as GetPixel does.
    /// </summary>
    public int PlaceX = 14, PlaceY = 7;
    [SerializeField]
    [Tooltip("DispersingCast Mapというオブジェクトをアタッチ")]
    private GameObject DispersingCastMap;
    private JsonData jsonData;
    /// <summary>
    /// Replaced by the JSON element count minus one once GetTexture runs.
    /// </summary>
    public int DispersingCastArraySize=17;
    public string[] WeatherResult_Dispersing;
    public string[] WeatherResultTime_Dispersing;
    /// <summary>
    /// The attribute also lets Start be run from the component's context menu in the editor.
    /// </summary>
    [ContextMenu("DispersingCast")] 
    void Start()
    {
        StartCoroutine(Get_DispersingCastInfo());
    }
    public void GetDispersingCastInfo()
    {
        StartCoroutine(Get_DispersingCastInfo());
    }
    IEnumerator Get_DispersingCastInfo()
    {
        //webRequestを用いてレスポンスを取得
        UnityWebRequest webRequest = UnityWebRequest.Get("https://www.jma.go.jp/bosai/jmatile/data/wdist/targetTimes.json");
        //レスポンスが返ってくるまで待機
        yield return webRequest.SendWebRequest();

        //もし例外エラーが発生したら
        if (webRequest.isHttpError || webRequest.isNetworkError)
        {
            // On failure GetTexture is not started, so the arrays keep the results of the previous
            // fetch.
            Debug.Log(webRequest.error);
        }
        else
        {
            Debug.Log(webRequest.downloadHandler.text);
            jsonData = JsonMapper.ToObject(webRequest.downloadHandler.text);

            StartCoroutine(GetTexture());
        }
        webRequest.Dispose();
    }

    IEnumerator GetTexture()
    {
        // With N entries in the JSON array, N-1 tiles are read in reverse order. For N=18, i=0
        // reads entry 16, i=16 reads entry 0, and entry 17 is not read.
        DispersingCastArraySize = jsonData.Count - 1;
        basetime = new string[DispersingCastArraySize];
        validtime = new string[DispersingCastArraySize];
        elements = new string[DispersingCastArraySize];
        WeatherResult_Dispersing = new string[DispersingCastArraySize];
        WeatherResultTime_Dispersing = new string[DispersingCastArraySize];

        //jsonの配列
        for (int i = 0; i < DispersingCastArraySize; i++)
        {
            basetime[i] = (string)jsonData[DispersingCastArraySize - i - 1]["basetime"];
            validtime[i] = (string)jsonData[DispersingCastArraySize - i - 1]["validtime"];
            elements[i] = "wm";
            UnityWebRequest www = UnityWebRequestTexture.GetTexture("https://www.jma.go.jp/bosai/jmatile/data/wdist/"+ basetime[i] + "/none/"+ validtime[i] + "/surf/"+ elements[i] + "/" + z + "/" + x + "/" + y + ".png");

            // Each tile is awaited before the next request starts, so the loop lasts as long as
            // all the downloads together.
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                // A failed tile is logged and skipped. Its slots in both result arrays stay null.
                Debug.Log(www.error);
            }
            else
            {
                Texture myTexture = ((DownloadHandlerTexture)www.downloadHandler).texture;
                tex = myTexture.ToTexture2D();

                // Child i of the map object must exist for every i below the array size, and its
                // first child must carry a Renderer.
                DispersingCastMap.transform.GetChild(i).GetChild(0).GetComponent<Renderer>().material.SetTexture("_MainTex", myTexture);
                // The text must be exactly 14 digits in this pattern, or ParseExact throws and the
                // loop stops.
                DateTime validTime = DateTime.ParseExact(validtime[i], "yyyyMMddHHmmss", null);
                DispersingCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Year = validTime.AddHours(9).ToString("yyyy");
                DispersingCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Month = validTime.AddHours(9).ToString("MM");             
                // Moves the UTC valid time forward 9 hours. For 15:00 UTC, 15+9=24 gives hour 0
                // and the next day. The year and month are taken after the shift too.
                if ((Convert.ToInt32(validTime.ToString("HH")) + 9) >= 24)
                {
                    DispersingCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Day = validTime.AddHours(9).ToString("dd");
                    DispersingCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Hour = (Convert.ToInt32(validTime.ToString("HH")) + 9 - 24).ToString();
                }
                else
                {
                    DispersingCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Day = validTime.ToString("dd");                    
                    // In the same-day case, UTC 03 gives hour "12" and the unshifted day, while
                    // UTC 00 gives "9", which DataFormat then pads to "09".
                    DispersingCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Hour = (Convert.ToInt32(validTime.ToString("HH"))+9).ToString();
                }
                DispersingCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Minute = validTime.ToString("mm");
                DispersingCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Second = validTime.ToString("ss");
                DispersingCastMap.transform.GetChild(i).GetComponent<DataInfo>().DataFormat();


                // The pixel is read from tex, the converted copy of this tile, so PlaceX and
                // PlaceY must lie inside the texture.
                if (tex.GetPixel(PlaceX, PlaceY) == Sunny)
                {
                    WeatherResult_Dispersing[i] = "Sunny";
                }
                else if (tex.GetPixel(PlaceX, PlaceY) == Cloudy)
                {
                    WeatherResult_Dispersing[i] = "Cloudy";
                }
                else if (tex.GetPixel(PlaceX, PlaceY) == Rain)
                {
                    WeatherResult_Dispersing[i] = "Rain";
                }
                else if (tex.GetPixel(PlaceX, PlaceY) == RainOrSnow)
                {
                    WeatherResult_Dispersing[i] = "RainOrSnow";
                }
                else if (tex.GetPixel(PlaceX, PlaceY) == Snow)
                {
                    WeatherResult_Dispersing[i] = "Snow";
                }
                else
                {
                    WeatherResult_Dispersing[i] = "?";
                }
                // Stored as day, "日" and hour, e.g. "05日09". MainGUIController appends "時" when it
                // shows the value.
                WeatherResultTime_Dispersing[i] = DispersingCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Day + "日" + DispersingCastMap.transform.GetChild(i).GetComponent<DataInfo>().validTime_Hour;
            }
            www.Dispose();
        }
    }
    string GetSavePath(string folderName)
    {
        // Creates the folder under persistentDataPath when it is missing. Both branches return the
        // same file name inside it.
        string path = Application.persistentDataPath + "/" + folderName + "/";
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
            return path + "paint.png";
        }

        return path + "paint.png";
    }

    void ConvertToPngAndSave(string path)
    {
        // Writes the tile last converted into tex, replacing any file already at path.
        byte[] byteArray = tex.EncodeToPNG();
        File.WriteAllBytes(path, byteArray);
    }
}
