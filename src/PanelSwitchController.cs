/*
 * Switches which UI panels and which script object are active: a successful login shows the main
 * panel and enables Script, and a logout shows only the login panel and disables Script.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PanelSwitchController : MonoBehaviour
{
    //主にUI関係の制御を担当

    [Header("UI")][SerializeField]
    private GameObject MainPanel;
    [SerializeField]
    private GameObject SettingPanel;
    [SerializeField] 
    private GameObject LoginPanel;

    [Header("プログラム制御")][SerializeField]
    private GameObject Script;
    [SerializeField]
    private GameObject ScriptLoginController;


    [ContextMenu("ログイン成功時の画面遷移")]
    public void OnLoginSucceded()
    {
        // The settings panel is hidden in both transitions.
        MainPanel.SetActive(true);
        SettingPanel.SetActive(false);
        LoginPanel.SetActive(false);
        Script.SetActive(true);
    }


    [ContextMenu("ログアウト時の画面遷移")]
    public void OnLogout()
    {
        MainPanel.SetActive(false);
        SettingPanel.SetActive(false);
        LoginPanel.SetActive(true);
        Script.SetActive(false);
    }



}
