/*
 * Shows the results of the NowCast, DispersingCast and WeatherGetter components on the same object
 * as text in three UI areas. DataGetter copies their public result fields into the texts several
 * times in a row, so values that arrive while a fetch is still running appear shortly after.
 * AutoUpdator wakes once a minute and, based on the minute of the hour, starts the fetches and
 * these repaints.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

public class MainGUIController : MonoBehaviour
{
    //Panel_Main
    private GameObject Text_NowCastTime;
    private GameObject Text_NowCast;
    private NowCast nowcast;
    [SerializeField]
    private string String_WeatherNowCast;
    private GameObject Text_DispersingCastTime;
    private GameObject Text_DispersingCast;
    private DispersingCast dispersingcast;
    [SerializeField]
    private string String_WeatherDispersingCast;
    private GameObject Text_NormalForeCastTime;
    private GameObject Text_NormalForeCast;
    private WeatherGetter weathergetter;
    [SerializeField]
    private string String_WeatherNormalForeCast;
    private float previousScreenWidth = 1024, previousScreenHeight = 768;
    /// <summary>
    /// A single wait instance shared by every DataGetter run.
    /// </summary>
    private WaitForSecondsRealtime WaitSecForGUI = new WaitForSecondsRealtime(0.9f);


    // Start is called before the first frame update
    void Start()
    {
        InitialComponentResetter();
        StartCoroutine(DataGetter());
        StartCoroutine(AutoUpdator());
    }

    private void InitialComponentResetter()
    {
        // Each object is looked up by name only when the field is not already set. Unity also
        // treats a destroyed object as false here.
        if (!Text_NowCastTime)
        {
            Text_NowCastTime = GameObject.Find("Text_NowCastTime");
        }
        if (!Text_NowCast)
        {
            Text_NowCast = GameObject.Find("Text_NowCast");
        }
        if (!Text_DispersingCastTime)
        {
            Text_DispersingCastTime = GameObject.Find("Text_DispersingCastTime");
        }
        if (!Text_DispersingCast)
        {
            Text_DispersingCast = GameObject.Find("Text_DispersingCast");
        }
        if (!Text_NormalForeCastTime)
        {
            Text_NormalForeCastTime = GameObject.Find("Text_NormalForeCastTime");
        }
        if (!Text_NormalForeCast)
        {
            Text_NormalForeCast = GameObject.Find("Text_NormalForeCast");
        }        
        // The three data components must sit on this same GameObject.
        nowcast = GetComponent<NowCast>();
        dispersingcast = GetComponent<DispersingCast>();
        weathergetter = GetComponent<WeatherGetter>();
    }
    private void AdjustScreenSize()
    {
        if (Screen.height==previousScreenHeight)
        {
            var width = Screen.width;
        }
    }
    public void DataSetToGUI()
    {
        StartCoroutine(DataGetter());
    }
    IEnumerator DataGetter()
    {
        // Six passes 0.9 s apart mean that results arriving within about 5.4 s of the start are
        // shown.
        for (int i=0; i < 6;i++) 
        {   
            yield return WaitSecForGUI;
            String_WeatherNowCast = "";
            // Each text is rebuilt from empty on every pass, one line per array entry, using the
            // sizes that the fetchers set.
            for (int j = 0; j < nowcast.NowCastArraySize; j++)
            {
                String_WeatherNowCast += nowcast.WeatherResultTime_NowCast[j] + " " + nowcast.WeatherResult_NowCast[j] + "\r\n";
            }
            Text_NowCast.GetComponent<Text>().text = String_WeatherNowCast;
            Text_NowCastTime.GetComponent<Text>().text = "降水量(1時間)";

            String_WeatherDispersingCast = "";
            for (int j = 0; j < dispersingcast.DispersingCastArraySize; j++)
            {
                // A line reads, for example, "05日09時 Sunny".
                String_WeatherDispersingCast += dispersingcast.WeatherResultTime_Dispersing[j] + "時 " + dispersingcast.WeatherResult_Dispersing[j] + "\r\n";
            }
            Text_DispersingCast.GetComponent<Text>().text = String_WeatherDispersingCast;
            Text_DispersingCastTime.GetComponent<Text>().text = "天気(24時間)";

            String_WeatherNormalForeCast = weathergetter.DateToday + "：" + weathergetter.TelopToday + "\r\n" + weathergetter.DateTomorrow + "：" + weathergetter.TelopTomorrow + "\r\n" + weathergetter.DateDayAfterTomorrow + "：" + weathergetter.TelopDayAfterTomorrow + "\r\n";
            Text_NormalForeCast.GetComponent<Text>().text = String_WeatherNormalForeCast;
            Text_NormalForeCastTime.GetComponent<Text>().text = "天気(72時間)";
        }
        // After the last pass, unused assets are unloaded and a garbage collection is forced.
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }
    IEnumerator AutoUpdator()
    {
        // Real-time waits keep working when Time.timeScale changes. The first wait is 60 s; each
        // later one ends at the start of the next minute, so no minute is skipped.
        WaitForSecondsRealtime WaitSec= new WaitForSecondsRealtime(60);
        while(true)
        {            
            yield return WaitSec;
            DateTime time = System.DateTime.Now;
            int minute= Convert.ToInt32(time.ToString("mm"));
            // The now-cast fetch runs at :04, :09 and so on, one minute before each five-minute
            // repaint. GetDispersingCastInfo runs at :00 and :30, and GetWeatherInfo runs only at
            // :00.
            if(minute%5==4)
            {
                nowcast.GetNowCastInfo();                
            }
            if(minute%30==0)
            {
                dispersingcast.GetDispersingCastInfo();
            }
            if(minute%60==0)
            {
                weathergetter.GetWeatherInfo();
            }
            if(minute%5==0)
            {
                StartCoroutine(DataGetter());
            }
            Debug.Log("AutoUpdator");
            // For example, woken at 10:30:02, the next wait is 58 s and ends near 10:31:00.
            WaitSec.waitTime = 60 - time.Second;
        }
    }
}
