using System;
using System.Threading;
using UnityEngine;

/// <summary>
/// Асинхронный менеджер сохранений.
/// Делает НЕ больше, чем SaveManager.Save(...), плюс очередь.
/// </summary>
public static class AsyncSaveManager
{
    private static readonly object _lock = new object();

    /// <summary>
    /// Holds only the newest request; a newer one overwrites an unsaved older one.
    /// </summary>
    private static string _pendingJson;
    private static bool _hasPending;

    private static readonly AutoResetEvent _signal = new AutoResetEvent(false);
    private static Thread _workerThread;
    private static bool _running;
    private static bool _initialized;

    /// <summary>
    /// Вызывать один раз при старте игры (после InitializePath).
    /// </summary>
    public static void Initialize()
    {
        if (_initialized)
            return;

        _initialized = true;
        _running = true;

        _workerThread = new Thread(WorkerLoop);
        _workerThread.IsBackground = true;
        _workerThread.Start();
    }

    /// <summary>
    /// Запрос на сохранение (асинхронный). 
    /// Внутри: JsonUtility.ToJson(..., Globals.prettyJSON) + SaveManager.SaveJson in worker thread
    /// </summary>
    public static void RequestSave(SaveGameData data)
    {
        if (data == null)
        {
            return;
        }

        // Nothing is saved before the tutorial location is complete.
        if (!Globals.tutorialLocationComplete)
        {
            Debug.Log("[AsyncSave] Tutorial Not Complete - NO SAVE");
            return;
        }
        
        if (!_initialized)
            Initialize();

        // JSON is built on the calling thread, since JsonUtility and the game objects are used
        // from the main thread; only the file write runs in the worker.
        string json = JsonUtility.ToJson(data, Globals.prettyJSON);

        lock (_lock)
        {
            _pendingJson = json;
            _hasPending = true;
        }
        Debug.Log($"[AsyncSave] Save requested at t={Time.time:0.00}");
        // AutoResetEvent merges several Set calls into one wake, which is fine because only the
        // last snapshot is kept.
        _signal.Set();
    }

    /// <summary>
    /// Остановка фонового потока.
    /// Можно вызывать в OnDestroy/OnApplicationQuit.
    /// </summary>
    public static void Shutdown()
    {
        if (!_initialized)
            return;

        _running = false;
        _signal.Set();
        try
        {
            // Waits at most 200 ms; a write still running may finish after Shutdown returns.
            _workerThread.Join(200);
        }
        catch (Exception)
        {
            // игнорим
        }

        _initialized = false;
        _workerThread = null;
    }

    // ------------------------------------------------------------------------
    // Фоновый поток
    // ------------------------------------------------------------------------

    private static void WorkerLoop()
    {
        while (_running)
        {
            _signal.WaitOne();

            if (!_running)
                break;

            string json = null;

            lock (_lock)
            {
                // A continue inside the lock block still releases the lock and goes back to
                // waiting.
                if (!_hasPending)
                    continue;

                // Берём только последний снимок
                json = _pendingJson;

                _hasPending = false;
            }

            try
            {
                SaveManager.SaveJson(json);
            }
            catch (Exception ex)
            {
                Debug.LogError($"AsyncSaveManager: save failed: {ex}");
            }
        }
    }
    
    public static void ClearPending()
    {
        lock (_lock)
        {
            _pendingJson = null;   // сбрасываем сообщение
            // A request already taken by the worker is still written.
            _hasPending = false;   // и в WorkerLoop не попадём в ветку записи
        }
    }

}
