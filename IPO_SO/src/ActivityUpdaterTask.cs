/*
 * Runs a background loop, started once by Initialize, that every ten seconds while an IPO
 * connection string is set calls StreamOwnersRepo.NotifyActual and SemaforRepo.CheckSema,
 * refreshes the current user's activity record, and polls for appeals missing from
 * InAppealsRepo.LAST_IDS_BY_REFRESH. Each step catches its own errors, logs them and shows a
 * toast, so one failure does not stop the others. A failed activity update is the exception: it
 * shows a dialog, clears IsWorking and cancels the task. The wait between passes uses the base
 * class cancellation token, and on shutdown the loop removes the current user's activity row
 * before it exits.
 */
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using System;
using System.Threading.Tasks;
using EdExtensions;
using System.Data.SqlClient;
using System.Linq;

namespace IPO_SO
{
    internal sealed class ActivityUpdaterTask : BaseCycleTask<ActivityUpdaterTask>
    {
        /// <summary>
        /// Starts at 0, so the first pass always counts as a user switch.
        /// </summary>
        private int _lastUserId = 0;
        private int _lastValue = 0;
        /// <summary>
        /// Set only by CancelClear; while true, a user switch keeps the previous user's activity
        /// row.
        /// </summary>
        private bool _cancelClear { get; set; } = false;

        public override void Initialize()
        {
            if (IsInitialized == false)
            {
                _lastValue = 0;
                // The loop is started without being awaited. IsInitialized is set after the start,
                // so a second call before that line could start a second loop.
                Task.Run(() => DoWorkAsync());
                IsInitialized = true;
            }
        }

        private async Task DoWorkAsync()
        {
            IsWorking = true;
            while (true)
            {
                if (!string.IsNullOrEmpty(AppVariables.ActiveIpoConnectionString))
                {
                    try
                    {
                        StreamOwnersRepo.NotifyActual();
                        SemaforRepo.CheckSema();
                    }
                    catch (Exception ex)
                    {
                        Trace__Logger.Instance.Write("Проверка семафора и скачивания", ex, "DoWorkAsync");
                    }

                    try
                    {
                        UpdateActivityInternal();
                    }
                    catch (Exception e)
                    {
                        var txt = "Мониторинг активности пользователя: " + e.GetRootMessage();
                        Trace__Logger.Instance.Write(txt, "DoWorkAsync");
                        Notificator.ShowNotify(NotificationType.Error, txt);
                    }

                    // Polling is skipped while a download is running, before the repository is
                    // ready, for the database owner, and while IPO is not connected.
                    if (!AppealsDownloaderTask.Instance.IsReceiving && InAppealsRepo.ReadyToMonitor && !DatabaseLogic.CurrentUserIsDbOwner && DatabaseLogic.IpoConnected)
                    {
                        try
                        {
                            var newIdsFromDb = await InAppealsRepo.GetFor_00_NewAppealsCountAsync();

                            // Only ids absent from the set kept at the last refresh count as new.
                            var newIdsCount = newIdsFromDb.Except(InAppealsRepo.LAST_IDS_BY_REFRESH).Count();

                            if (newIdsCount > 0)
                            {
                                // The event fires only when the count changes. For example, counts
                                // of 3, 3, 4 on three passes fire with 3, then nothing, then 4.
                                if (_lastValue != newIdsCount)
                                {
                                    _lastValue = newIdsCount;
                                    AppealsDownloaderTask.Instance.FireAOR(newIdsCount);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // An error during shutdown ends the loop at once, without the delay
                            // and without the activity cleanup below.
                            if (AppVariables.ShutingDown)
                            {
                                IsWorking = false;
                                break;
                            }
                            var txt = "Мониторинг новых обращений: " + e.GetRootMessage();
                            Trace__Logger.Instance.Write(txt, "DoWorkAsync");
                            Notificator.ShowNotify(NotificationType.Error, txt);
                        }
                    }
                }

                try
                {
                    // Cancelling the token wakes the delay at once. The loop ends on shutdown or
                    // after an error stopped the task.
                    await Task.Delay(10000, CancellationTokenSource.Token);
                }
                catch (TaskCanceledException)
                {
                    if (AppVariables.ShutingDown)
                    {
                        try
                        {
                            // Errors are swallowed because the application is already closing.
                            UsersActivitiesRepo.ClearActivity(DatabaseLogic.CurrentUserId);
                        }
                        catch { }
                        IsWorking = false;
                        break;
                    }
                    if (!IsWorking) break;
                }
            }
        }

        private void UpdateActivityInternal()
        {
            // User id 0 means no user is logged in. The database owner is never tracked.
            if (DatabaseLogic.CurrentUserId == 0 || DatabaseLogic.CurrentUserIsDbOwner) return;
            try
            {
                if (_lastUserId != DatabaseLogic.CurrentUserId)
                {
                    // On the first pass this clears user 0, because _lastUserId starts at 0.
                    if (!_cancelClear)
                    {
                        UsersActivitiesRepo.ClearActivity(_lastUserId);
                    }
                    _lastUserId = DatabaseLogic.CurrentUserId;
                }
                UsersActivitiesRepo.UpdateActivity(DatabaseLogic.CurrentUserId);
            }
            catch (Exception e)
            {

                if (e.InnerException is SqlException)
                {
                    var inner = (SqlException)e.InnerException;
                    // For SQL errors the server name is shown first. The general message below is
                    // then shown as well.
                    EdMessa.ShowError("Поток отслеживания пользователя остановлен. Причина: " + inner.GetRootMessage() + " (сервер: " + inner.Server + "). ИПО_СО будет закрыто. Для дальнейшей работы запустите ИПО_СО.", "Ошибка");
                }

                EdMessa.ShowError("Поток отслеживания пользователя остановлен. Причина: " + e.GetRootMessage() + ". ИПО_СО будет закрыто. Для дальнейшей работы запустите ИПО_СО.", "Ошибка");
                // IsWorking is cleared before CancelTask, so the check after the cancelled delay
                // finds it false and leaves the loop.
                IsWorking = false;
                CancelTask();
            }
        }

        public void CancelClear()
        {
            _cancelClear = true;
        }

    }
}
