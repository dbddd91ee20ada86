using System;
using System.Data.Entity.Infrastructure;
using IPO_SO_Persistent;
using IPO_SO_Shared;

namespace IPO_SO
{
    /*
     * Блокировка объекта записью в CHECKINS; использовать в using.
     * Check ставит блокировку или бросает исключение с тем, кто её держит; Dispose снимает свою.
     */
    internal sealed class Checkiner : IDisposable
    {
        readonly CheckinTypeKind _kind;
        readonly ObjKind _objKind;
        readonly int _objectId;
        Guid? _serviceUid;

        public Checkiner(CheckinTypeKind kind, ObjKind objKind, int objectId = -1)
        {
            _kind = kind;
            _objKind = objKind;
            _objectId = objectId;
        }

        public void Check()
        {
            try
            {
                _serviceUid = CheckinRepo.Add(_kind, _objKind, _objectId);
            }
            catch (DbUpdateException)
            {
                throw new Exception(CheckinRepo.GetLockerInfo(_kind, _objKind, _objectId));
            }
        }

        public void Dispose()
        {
            if (_serviceUid != null) CheckinRepo.DeleteByServiceUid(_serviceUid.Value);
        }
    }
}
