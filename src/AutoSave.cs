/*
 * Throttles saving: once MarkDirty is called, each Tick adds the unscaled frame time, and after
 * autosaveInterval seconds it builds a snapshot and queues it with AsyncSaveManager. ForceSave
 * does the same at once and restarts the wait.
 */
using UnityEngine;

public static class AutoSave
{
    public static bool IsDirty { get; private set; } = false;

    // Интервал автосейва
    public static float autosaveInterval = 5f;
    private static float _timer = 0f;
    
    public static void MarkDirty()
    {
        IsDirty = true;
    }

    public static void Tick()
    {
        if (!IsDirty) return;

        _timer += Time.unscaledDeltaTime;
        if (_timer < autosaveInterval) return;        
        // The timer resets before the snapshot is built, so a null snapshot leaves IsDirty set and
        // the next attempt comes a full interval later.
        _timer = 0f;
        
        // строим снимок
        SaveGameData snap = SaveWorld.BuildSnapshot();
        if (snap == null) return;

        Debug.Log($"[AutoSave] Autosave at t={Time.time:0.00}");
        
        // асинхронно запускаем полноценное сохранение
        AsyncSaveManager.RequestSave(snap);

        IsDirty = false;
    }

    public static void ForceSave()
    {
        // строим снимок
        SaveGameData snap = SaveWorld.BuildSnapshot();
        if (snap == null) return;

        Debug.Log($"[AutoSave] Autosave at t={Time.time:0.00}");
        
        // асинхронно запускаем полноценное сохранение
        AsyncSaveManager.RequestSave(snap);

        IsDirty = false;
        _timer = 0f;
    }
}
