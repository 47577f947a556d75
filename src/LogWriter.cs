/*
 * Collects Unity warnings, errors and exceptions plus manual entries, and appends them to
 * ErrorLog.txt in the persistent data folder. Each write first adds a header line with the current
 * time, the version read on enable, the latest run details and the FastAI flag, then writes the
 * entries and clears the list. HandleLog attempts a write after every message it receives, so
 * pending entries are flushed on any log type.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class LogWriter : MonoBehaviour
{
    public static LogWriter instance;

    List<string> LogList = new List<string>();

    int VersionNumber;
    string LatestRunDetails;

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        instance = this;
    }

    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable means a disabled writer receives no
        // messages.
        Application.logMessageReceived += HandleLog;

        VersionNumber = GlobalVariables.CurrentVersion;
    }
    private void OnDisable()
    {
        Application.logMessageReceived -= HandleLog;
    }

    public void UpdateLatestRunDetails(string details)
    {
        LatestRunDetails = details;
    }

    private void HandleLog(string logString, string stackTrace, LogType type)
    {
        // Exceptions thrown while collecting or writing are swallowed instead of being raised from
        // inside the log callback.
        try
        {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Warning)
                LogList.Add(logString + "\n///\n" + stackTrace);
        }
        catch { }

        try
        {
            WriteLines();
        }
        catch { }
    }

    public void WriteLines()
    {
        // Returns before opening the file when nothing is pending, so a call with an empty list
        // leaves the file untouched.
        if (LogList.Count == 0) { return; }

        // The true argument opens the file in append mode, so entries from earlier sessions are
        // kept.
        StreamWriter writer = new StreamWriter(Application.persistentDataPath + "/ErrorLog.txt", true);
        string fastString = "";
        try { fastString = PlayerPreferences.instance.FastAI ? "1" : "0"; }
        catch { } //Might just die when quitting, idk. Plus this is not important

        try { writer.WriteLine(System.DateTime.Now.ToString() + " / " + VersionNumber.ToString() + " / " + LatestRunDetails + " / " + fastString); }
        catch { }
        foreach (string i in LogList)
        {
            writer.WriteLine(i);
        }

        LogList.Clear();
        writer.Close();
    }

    public void ClearList()
    {
        LogList.Clear();
    }

    /// <summary>
    /// Without WriteImmediately, the entry waits for the next log message of any type, a later
    /// immediate write, or application quit.
    /// </summary>
    public void AddToLog(string LogEntry, bool WriteImmediately = false)
    {
        LogList.Add(LogEntry);

        if (WriteImmediately)
        {
            WriteLines();
        }
    }

    private void OnApplicationQuit()
    {
        WriteLines();
    }
}
