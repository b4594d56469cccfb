/*
 * Downloads an area list as XML, saves it under persistentDataPath, reloads it and deletes the
 * file, then copies the title and id attributes from the children of one node into CityName and
 * CityID.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using System.Xml;
using UnityEngine.UI;

public class PrimaryAreaGetter : MonoBehaviour
{
    //一次細分区域コードと市町村コードを探す
    public string[] CityName;
    public string[] CityID;

    [ContextMenu("PrimaryAreaGetter")]void Start()
    {
        VariableReset();
        StartCoroutine(GetWeatherDistrict());
    }

    private void VariableReset()
    {
        // Both arrays have 51 slots and are written by child index, so the node read below can
        // have at most 51 children.
        CityName = new string[51];
        CityID = new string[51];
}
    IEnumerator GetWeatherDistrict()
    {
        // Waits for the download coroutine to finish; ReadXML runs afterwards whether or not the
        // download succeeded.
        yield return DownloadXML();
        // Reaches the node through a fixed chain of first-child and next-sibling steps, so the
        // result depends on the exact layout of the downloaded XML.
        XmlNode _Node = ReadXML().FirstChild.NextSibling.FirstChild.FirstChild.NextSibling.NextSibling.NextSibling.NextSibling.NextSibling.NextSibling.NextSibling.NextSibling.NextSibling.NextSibling.NextSibling.NextSibling;
        for (int i = 0; i < _Node.ChildNodes.Count; i++)
        {
            CityName[i] = _Node.ChildNodes[i].FirstChild.NextSibling.Attributes["title"].InnerText;
            CityID[i] = _Node.ChildNodes[i].FirstChild.NextSibling.Attributes["id"].InnerText;
        }
    }

    //XMLのダウンロード。XMLは使い終わったら削除。
    IEnumerator DownloadXML()
    {
        UnityWebRequest webRequest = UnityWebRequest.Get("https://weather.tsukumijima.net/primary_area.xml");
        yield return webRequest.SendWebRequest();
        if (webRequest.isHttpError || webRequest.isNetworkError) { Debug.Log(webRequest.error); }
        else
        {
            Debug.Log(webRequest.downloadHandler.text);
            //XMLファイルをこのツール内にダウンロードするコード
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "primary_area"), webRequest.downloadHandler.data);
        }
        webRequest.Dispose();
    }

    //XMLファイルのアクセス。XMLファイルを選択する。
    XmlDocument ReadXML()
    {
        string path = Path.Combine(Application.persistentDataPath, "primary_area");
        XmlDocument xmlDoc = new XmlDocument();
        // With no resolver set, external references in the XML are not fetched.
        xmlDoc.XmlResolver = null;

        xmlDoc.Load(path);
        // The file is deleted right after loading, so each run has to download it again.
        File.Delete(path);

        return xmlDoc;
    }
}
