/*
 * Holds one forecast tile's valid time as separate text parts, which DispersingCast fills and then
 * pads through DataFormat.
 */
using UnityEngine;

public class DataInfo : MonoBehaviour
{
    public string validTime_Year;
    public string validTime_Month;
    public string validTime_Day;
    public string validTime_Hour;
    public string validTime_Minute;
    public string validTime_Second;

    /// <summary>
    /// Prefixes "0" to any field exactly one character long, so "9" becomes "09"; longer values
    /// stay as they are. Every field must be set before the call.
    /// </summary>
    public void DataFormat()
    {
        if (validTime_Year.Length == 1)
        {
            validTime_Year = "0" + validTime_Year;
        }
        if (validTime_Month.Length == 1)
        {
            validTime_Month = "0" + validTime_Month;
        }
        if (validTime_Day.Length == 1)
        {
            validTime_Day = "0" + validTime_Day;
        }
        if (validTime_Hour.Length == 1)
        {
            validTime_Hour = "0" + validTime_Hour;
        }
        if (validTime_Minute.Length == 1)
        {
            validTime_Minute = "0" + validTime_Minute;
        }
        if (validTime_Second.Length == 1)
        {
            validTime_Second = "0" + validTime_Second;
        }
    }
}
