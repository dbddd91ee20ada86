/*
 * Locks outgoing registration cards for sending by adding check-in records, and Dispose deletes
 * those records, so it belongs in a using block. TryLock handles each card on its own. On success
 * the returned service uid and the card's Isn are kept. A DbUpdateException is taken as the card
 * being held elsewhere: the current locker info is logged and the card is skipped. Other
 * exceptions propagate.
 */
using IPO_SO_Persistent;
using IPO_SO_Loggers;
using IPO_SO_Shared;
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;

namespace IPO_SO {
    /*
     * Этот класс использовать в using.
     * В Dispose вызывается разблокировка
     */
    sealed class OutRcLocker : IDisposable {
        readonly CheckinTypeKind _kind;
        readonly ObjKind _objKind;
        /// <summary>
        /// Isns of the cards this instance locked, in lock order. Cards that failed to lock are
        /// absent.
        /// </summary>
        public List<int> LockedIsns;
        List<Guid> _serviceUidsToUnlock;
        public OutRcLocker(CheckinTypeKind kind) {
            _kind = kind;
            _objKind = ObjKind.REG_CARD__REF_REGCARDDOC;
            LockedIsns = new List<int>();
            _serviceUidsToUnlock = new List<Guid>();
        }
        public void TryLock(OutRcViewModel[] rcs) {
            foreach (var rc in rcs) {
                try {
                    Sender_Logger.Instance.Write("Блокировка " + rc.ShortCaption + " для отправки...");
                    _serviceUidsToUnlock.Add(CheckinRepo.Add(_kind, _objKind, rc.Isn));
                    LockedIsns.Add(rc.Isn);
                    Sender_Logger.Instance.Write("Блокировка " + rc.ShortCaption + " для отправки OK");
                }
                catch (DbUpdateException) {
                    var info = CheckinRepo.GetLockerInfo(_kind, _objKind, rc.Isn);
                    Sender_Logger.Instance.Write("Блокировка " + rc.ShortCaption + " для отправки: " + info);
                }
            }
        }
        public void Dispose() {
            // Only check-ins added by this instance are deleted, so records held by others remain.
            foreach (var checkinServiceUid in _serviceUidsToUnlock) {
                CheckinRepo.DeleteByServiceUid(checkinServiceUid);
            }
        }
    }
}
