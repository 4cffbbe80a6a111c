/*
 * Keeps a single save file, save_slot_0.json, under Application.persistentDataPath. InitializePath
 * resolves the path once and caches it, so SaveJson can later run on AsyncSaveManager's worker
 * thread. HasSave and HasValidSave call InitializePath themselves, while Save, Load and DeleteSave
 * rely on the cached path. SaveJson writes to a .tmp file and then moves it over the old save.
 */
using System;
using System.IO;
using UnityEngine;

public static class SaveManager
{
    private const string SaveFileName = "save_slot_0.json";

    private static string _savePath;

    public static void InitializePath()
    {
        if (!string.IsNullOrEmpty(_savePath))
            return;

        _savePath = Path.Combine(Application.persistentDataPath, SaveFileName);
    }

    private static string GetSavePath()
    {
        if (string.IsNullOrEmpty(_savePath))
        {
            Debug.LogError("SaveManager: save path is not initialized. Call SaveManager.InitializePath() from main thread before using saves.");
            // Falls back to a file in the current working directory, so the save still happens,
            // but in a different place.
            return Path.Combine(".", SaveFileName);
        }

        return _savePath;
    }

    public static bool HasSave()
    {
        InitializePath();
        return File.Exists(GetSavePath());
    }

    public static bool HasValidSave()
    {
        InitializePath();
        string path = GetSavePath();
        if (!File.Exists(path))
            return false;
        try
        {
            string json = File.ReadAllText(path);
            var data = JsonUtility.FromJson<SaveGameData>(json);
            // Any JSON that parses counts as valid; the field contents are not checked.
            return data != null;
        }
        catch
        {
            return false;
        }
    }

    public static void Save(SaveGameData data)
    {
        if (data == null)
        {
            Debug.LogError("SaveManager.Save: data is null");
            return;
        }

        string json = JsonUtility.ToJson(data, Globals.prettyJSON);
        SaveJson(json);
    }

    internal static void SaveJson(string json)
    {
        if (string.IsNullOrEmpty(json))
            return;

        string path2 = GetSavePath();
        string tmp = path2 + ".tmp";
        File.WriteAllText(tmp, json);

        // If writing the .tmp file throws, the old save is left untouched; File.Move does not
        // overwrite an existing file, hence the Delete first.
        if (File.Exists(path2))
            File.Delete(path2);
        File.Move(tmp, path2);
    }
    
    public static SaveGameData Load()
    {
        string path = GetSavePath();
        if (!File.Exists(path))
            return null;

        // Unlike HasValidSave, read and parse exceptions propagate to the caller.
        string json = File.ReadAllText(path);
        var data = JsonUtility.FromJson<SaveGameData>(json);
        return data;
    }

    public static void DeleteSave()
    {
        try
        {
            string path2 = GetSavePath();
            string tmp = path2 + ".tmp";
            if (File.Exists(path2))
                File.Delete(path2);
            if (File.Exists(tmp))
                File.Delete(tmp);
        }
        catch (Exception ex)
        {
            Debug.LogError($"SaveManager.DeleteSave: {ex}");
        }
    }
}
