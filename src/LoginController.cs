/*
 * Turns a zoom-18 tile position typed into three fields into the zoom-10 tile and in-tile pixel
 * that NowCast and DispersingCast sample. It also passes a city ID to WeatherGetter, saves the
 * entry in PlayerPrefs and switches panels. Start finds the UI objects and restores saved values
 * into the fields. When the saved LoginAuto flag is 1, Start validates those values at once
 * without user input. A separate coroutine fills the city dropdown after a delay, so automatic
 * login cannot rely on the dropdown.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoginController : MonoBehaviour
{    
    private InputField InputFieldZ, InputFieldX, InputFieldY;
    int z, x, y;
    private Dropdown CityName;
    PrimaryAreaGetter primaryAreaGetter;
    [SerializeField]
    GameObject Script;
    NowCast nowCast;
    DispersingCast dispersingCast;
    WeatherGetter weatherGetter;
    /// <summary>
    /// Set to 1 after a successful login and read back from PlayerPrefs at startup to trigger
    /// automatic validation.
    /// </summary>
    public int LoginAuto = 0;
    [Header("タイル座標データ")]
    public int z10, x10, y10, PixelX, PixelY;
    public string CityID="";
    // Start is called before the first frame update
    void Start()
    {
        // The lookups must come first, because PlaceDataLoad writes into the input fields and
        // validation then reads them back.
        ComponentInitializer();
        PlaceDataLoad();
        if (LoginAuto == 1)
        {
            OnValidateButtonPressed();
        }
        StartCoroutine(LoginDisplayInitializer());
    }

    private void ComponentInitializer()
    {
        // GameObject.Find matches by name among active objects only, so a renamed or inactive
        // field leaves a null here.
        InputFieldZ = GameObject.Find("InputField Z").GetComponent<InputField>();
        InputFieldX = GameObject.Find("InputField X").GetComponent<InputField>();
        InputFieldY = GameObject.Find("InputField Y").GetComponent<InputField>();
        CityName = GameObject.Find("Dropdown CityName").GetComponent<Dropdown>();
        primaryAreaGetter = GetComponent<PrimaryAreaGetter>();
        nowCast = Script.GetComponent<NowCast>();
        dispersingCast = Script.GetComponent<DispersingCast>();
        weatherGetter = Script.GetComponent<WeatherGetter>();
    }

    IEnumerator LoginDisplayInitializer()
    {
        // A fixed wait so that PrimaryAreaGetter can fill its city list first. If the list loads
        // later, the dropdown stays empty. Each call, including one from Logout, replaces the
        // options after the placeholder.
        yield return new WaitForSecondsRealtime(2.9f);
        CityName.options.RemoveRange(1, CityName.options.Count - 1);
        CityName.AddOptions(new List<string>(primaryAreaGetter.CityName));
    }

    public void OnValidateButtonPressed()
    {
        // An empty field or text that is not a number gives 0 and then fails the range check.
        int.TryParse(InputFieldZ.text, out z);
        int.TryParse(InputFieldX.text, out x);
        int.TryParse(InputFieldY.text, out y);

        if (XYZChecker(z, x, y))
        {
            (z10, x10, y10) = XYZConvert18To10(z, x, y);
            // Coordinates reach both fetchers before the city check. A later return for an
            // unselected city still leaves them changed, but nothing is saved.
            nowCast.x = x10;
            nowCast.y = y10;
            nowCast.z = z10;
            dispersingCast.x = x10;
            dispersingCast.y = y10;
            dispersingCast.z = z10;
        }
        else
        {
            return;
        }
        (PixelX, PixelY) = PixelPositionCalculator(z,x,y);
        nowCast.PlaceX = PixelX;
        nowCast.PlaceY = PixelY;
        dispersingCast.PlaceX = PixelX;
        dispersingCast.PlaceY = PixelY;
        if (LoginAuto==1)
        {
            // During automatic login the dropdown is not filled yet, so the saved CityID is used
            // directly.
            weatherGetter.CityID = CityID;
        }
        else if(CityName.value != 0)
        {
            // Option 0 is the placeholder that LoginDisplayInitializer keeps, so option n maps to
            // CityID[n-1].
            CityID = primaryAreaGetter.CityID[CityName.value - 1];
            weatherGetter.CityID= CityID;
        }
        else
        {
            return;
        }
        // Marks later launches for automatic login, then stores the flag together with the zoom-18
        // values.
        LoginAuto = 1;
        PlaceDataSave();
        Script.GetComponent<PanelSwitchController>().OnLoginSucceded();
    }

    /// <summary>
    ///18レベルの座標の入力チェックを行います。（切り捨てたZoomLv10番目の座標範囲内かの確認）
    ///埼玉→北海道 x方向
    ///左：220588
    ///右：243201
    ///幅:22614
    ///埼玉→沖縄 y方向
    ///上：93723
    ///下：115875
    ///幅:22153
    /// </summary>
    /// <param name="z">Zoomレベル 18</param>
    /// <param name="x">18レベルのx座標 石巻</param>
    /// <param name="y">18レベルのy座標 石巻</param>
    /// <returns></returns>
    bool XYZChecker(int z,int x,int y)
    {
        // Bounds are inclusive and the zoom must be exactly 18. For example, x 220588 passes and
        // 243202 fails.
        const int UpLeftX = 220588, DownRightX = 243201, UpLeftY = 93723, DownRightY = 115875;
        if(z == 18 && UpLeftX <= x && x <= DownRightX && UpLeftY <= y && y <= DownRightY)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    ///Zoomレベル18の座標を10に変換します。
    ///XYZ→ZYZのように2分木で捨てて行くことで変換します。
    /// </summary>
    /// <param name="z"></param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    (int, int, int) XYZConvert18To10(int z,int x,int y)
    {
        //2分木の構造からZ2Y2X2分割
        for (int i = 0; i < 8; i++)
        { 
            // Each pass halves both coordinates, rounding down, so eight passes divide by 256. For
            // example, x 232000 becomes 906, y 100000 becomes 390, and zoom 18 becomes 10.
            z--;
            if (x % 2 == 1)
            {
                x--;
                x /= 2;
            }
            else
            {
                x /= 2;
            }
            if (y % 2 == 1)
            {
                y--;
                y /= 2;
            }
            else
            {
                y /= 2;
            }
        }        
        return (z, x, y);
    }
    /// <summary>
    /// 画像座標のPixel座標を計算で表示
    /// y座標が下から数えるので、高さをピクセル分マイナスして逆並び替える
    /// </summary>
    /// <param name="z"></param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    (int,int) PixelPositionCalculator(int z,int x,int y)
    {
        
        // Relies on the x10 and y10 fields already holding this position's zoom-10 tile. For x
        // 232000, 906*256 is 231936, so pixel x is 64. For y 100000, 390*256 is 99840, the offset
        // is 160, and pixel y is 255-160 = 95.
        int TileX = x10 * (int)Math.Pow(2, 8);
        int TileY = y10 * (int)Math.Pow(2, 8);
        var Pixel_X = x - TileX;
        var Pixel_Y = 255 - (y - TileY);


        return (Pixel_X, Pixel_Y);
    }
    void PlaceDataSave()
    {
        // Stores the zoom-18 input rather than the converted values, so the conversion is redone
        // on each validation.
        PlayerPrefs.SetInt("x", x);
        PlayerPrefs.SetInt("y", y);
        PlayerPrefs.SetInt("z", z);
        PlayerPrefs.SetString("CityID", CityID);
        PlayerPrefs.SetInt("LoginAuto", LoginAuto);
    }
    void PlaceDataLoad()
    {
        // Each key is read only when present, so on first launch the fields keep their defaults
        // and LoginAuto stays 0.
        if (PlayerPrefs.HasKey("LoginAuto"))
        {
            LoginAuto = PlayerPrefs.GetInt("LoginAuto");
        }
        if (PlayerPrefs.HasKey("z"))
        {
            z = PlayerPrefs.GetInt("z");
            InputFieldZ.text = z.ToString();
        }
        if (PlayerPrefs.HasKey("x"))
        {
            x = PlayerPrefs.GetInt("x");
            InputFieldX.text = x.ToString();
        }
        if (PlayerPrefs.HasKey("y"))
        {
            y = PlayerPrefs.GetInt("y");
            InputFieldY.text = y.ToString();
        }
        if (PlayerPrefs.HasKey("CityID"))
        {
            CityID = PlayerPrefs.GetString("CityID");           
        }
    }
    public void Logout()
    {
        // Only the in-memory flag changes here. The stored LoginAuto key is rewritten only by a
        // successful validation.
        LoginAuto = 0;
        StartCoroutine(LoginDisplayInitializer());
    }
}
