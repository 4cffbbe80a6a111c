using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds item parameters read from TSV resources: item ID → (column name → raw string).
/// </summary>
public static class ItemDatabase
{
    private static Dictionary<string, Dictionary<string, string>> _items = new Dictionary<string, Dictionary<string, string>>();
    private static bool _isInitialized = false; // Флаг для однократной загрузки

    public static void LoadFromTsv(string[] tsvReses)
    {
        // Loads only once; later calls with other paths are ignored.
        if (_isInitialized)
            return;

        _items.Clear(); // Всегда чистим словарь 
        foreach (string tsvPath in tsvReses)
        {
            // Splitting on '\n' only leaves '\r' on CRLF files; Trim below removes it from each
            // cell.
            string[] tsvLines = Resources.Load<TextAsset>(tsvPath).text.Split('\n');
            string[] paramNames = tsvLines[0].Split('\t');
            for (int i = 0; i < paramNames.Length; i++)
            {
                paramNames[i] = paramNames[i].Trim();
            }

            for (int i = 1; i < tsvLines.Length; i++)
            {                
                string[] tsvValues = tsvLines[i].Split('\t');
                for (int j = 0; j < tsvValues.Length; j++)
                {
                    tsvValues[j] = tsvValues[j].Trim();
                }
                // Only rows with an empty first column are read as items; other rows are skipped.
                if (string.IsNullOrEmpty(tsvValues[0]))
                {
                    // Проверка количества колонок
                    if (tsvValues.Length < 2)
                    {
                        Debug.Log($"Not enough columns in line {i + 1} in file {tsvPath}.");
                        // Any bad row stops the whole load and returns early, so _isInitialized
                        // stays false and items already added remain.
                        return;
                    }
                    // Проверка на несоответствие количества значений количеству имен параметров
                    if (tsvValues.Length != paramNames.Length)
                    {
                        Debug.Log($"Wrong Number of Columns in Line {i + 1} in {tsvPath}.");
                        return;
                    }
                    // Получение ID предмета (из второй колонки)
                    string itemId = tsvValues[1];
                    // Проверка на пустую строку ID предмета
                    if (string.IsNullOrEmpty(itemId))
                    {
                        Debug.Log($"Item Id in Line {i + 1} in File {tsvPath} is empty.");
                        return;
                    }
                    // Проверка на повторение ID предмета
                    if (_items.ContainsKey(itemId))
                    {
                        Debug.Log($"Dublicate ItemId '{itemId}' in line {i + 1} in file {tsvPath}.");
                        return;
                    }
                    // Создание словаря параметров предмета
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    // Заполнение словаря параметров предмета
                    for (int j = 2; j < paramNames.Length; j++) // Начинаем с 2, т.к. пропускаем RowID и ItemID
                    {
                        parameters[paramNames[j]] = tsvValues[j];
                    }
                    // Добавление словаря параметров предмета в общий словарь предмета
                    _items[itemId] = parameters;
                }
            }
        }
        _isInitialized = true;
    }

    // Метод для получения значения параметра (value) по ключу (key) и ID item в виде строки
    public static string GetString(string itemId, string key)
    {
        if (_items.TryGetValue(itemId, out var parameters))
        {
            if (parameters.TryGetValue(key, out var value))
            {
                return value;
            }
            Debug.Log("Parameter " + key + " for Item " + itemId + " not found.");
            // Missing item or key yields an empty string, which GetInt and GetFloat then turn into
            // 0.
            return "";
        }
        Debug.Log("Item with ID " + itemId + " not found");
        return "";
    }
    // Метод для получения значения параметра (value) по ключу (key) и ID item в виде целого числа
    public static int GetInt(string itemId, string key)
    {       
        // Empty or non-numeric cells give 0, so a missing stat such as HP silently becomes 0.
        if (int.TryParse(GetString(itemId, key), out int result))
        {
            return result;
        }
        Debug.Log("Can not convert parameter " + key + " of Item " + itemId + " to int.");
        return 0;      
    }
    // Метод для получения значения параметра (value) по ключу (key) и ID item в виде числа с плавающей точкой
    public static float GetFloat(string itemId, string key)
    {
        // float.TryParse uses the current culture, so the decimal separator in the table must
        // match it.
        if (float.TryParse(GetString(itemId, key), out float result))
        {
            return result;
        }
        Debug.Log("Can nto convert parameter " + key + " of Item " + itemId + " to float.");
        return 0f;
    }
}
