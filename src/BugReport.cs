/*
 * Serializable record for a user bug report and its file name.
 */
using System;
using UnityEngine;

[Serializable]
public class BugReport
{
    public string user;
    public string message;
    public string version;
    public string date;
    public string filename;
}
